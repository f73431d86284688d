/*
 * Gives typed read and write access to app settings kept in the shared UserDefaults store, with
 * each property bound to one Key whose rawValue is the stored key name. Reads apply per-property
 * fallbacks and normalization, such as a true default for missing flags, GUID checking and JSON
 * decoding. The class holds no state of its own, so every access goes straight to
 * UserDefaults.standard and all instances see the same values. clear removes every key except
 * those in persistentKeys, and onReset also clears assistant avatars.
 * migrateCallAnsweringModeIfNeeded seeds callAnsweringMode once from recent call history, and
 * UserDefaultsObserverKey maps stored names back to Key members.
 */
using Acheron;
using Windows.System.UserProfile;
using System.Text.Json;
namespace IxvoTia;
public class UserDefaultsObserver
{
    /// <summary>
    /// Keys that clear() leaves in place. hasBeenPromptedForReview is kept together with
    /// lastReviewMilestone because the lastReviewMilestone getter combines both, so keeping only
    /// one would change what it returns. userId and isOnboardingComplete are not listed, so clear()
    /// removes them.
    /// </summary>
    private static readonly HashSet<Key> persistentKeys = [
        Key.userName,
        Key.phoneNumber,
        Key.currentOnboardingStep,
        Key.hasBeenPromptedForReview,
        Key.lastReviewMilestone,
        Key.hapticFeedbackEnabled,
        Key.browseFromThisMacEnabled,
        Key.notificationsEnabled,
        Key.microphoneLanguage,
        Key.callAnsweringMode,
        Key.outboundCallingMode,
        Key.hasSeenAlternateCallerIDMemoryPrompt,
        Key.hasTappedLiveCallRing,
        Key.hasPromptedHeardAbout
    ];

    /// <summary>
    /// Resolved on every access rather than cached, so each property reads and writes the store
    /// directly with no copy that could go stale.
    /// </summary>
    private static UserDefaults defaults => UserDefaults.standard;

    public bool desktopSidebarCollapsed
    {
        get => defaults.@bool(Key.desktopSidebarCollapsed.rawValue);
        set => defaults.@set(value, Key.desktopSidebarCollapsed.rawValue);
    }
    // Core Identity & Onboarding
    public string? userId
    {
        get => defaults.@string(Key.userId.rawValue);
        set => defaults.@set(value, Key.userId.rawValue);
    }

    public string? userName
    {
        get => defaults.@string(Key.userName.rawValue);
        set => defaults.@set(value, Key.userName.rawValue);
    }

    public string? phoneNumber
    {
        get => defaults.@string(Key.phoneNumber.rawValue);
        set => defaults.@set(value, Key.phoneNumber.rawValue);
    }

    public bool isOnboardingComplete
    {
        get => defaults.@bool(Key.isOnboardingComplete.rawValue);
        set => defaults.@set(value, Key.isOnboardingComplete.rawValue);
    }

    public string? currentOnboardingStep
    {
        get => defaults.@string(Key.currentOnboardingStep.rawValue);
        set => defaults.@set(value, Key.currentOnboardingStep.rawValue);
    }

    public string? currentAssistantId
    {
        get
        {
            // A stored value that is missing or does not parse as a GUID reads as null rather than
            // being passed on.
            var raw = defaults.@string(Key.currentAssistantId.rawValue);
            if (raw == null || !Guid.TryParse(raw, out _)) return null;
            // Lowercasing on both read and write keeps comparisons consistent. For example, a
            // stored "3F2504E0-4F89-11D3-9A0C-0305E82C3301" reads back as
            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301", while a stored "abc" reads as null.
            return raw.ToLowerInvariant();
        }
        // The setter lowercases but does not validate, so a non-GUID string is stored and then
        // reads back as null.
        set => defaults.@set(value?.ToLowerInvariant(), Key.currentAssistantId.rawValue);
    }

    public int lastReviewMilestone
    {
        get
        {
            int milestone = defaults.integer(Key.lastReviewMilestone.rawValue);
            int previouslyPrompted = defaults.@bool(Key.hasBeenPromptedForReview.rawValue) ? 1 : 0;
            // A true hasBeenPromptedForReview lifts the result to at least 1. For example, a
            // stored milestone of 0 with the flag set gives 1, and a stored 3 gives 3. The setter
            // writes only the integer key and never touches the flag.
            return Math.Max(milestone, previouslyPrompted);
        }
        set => defaults.@set(value, Key.lastReviewMilestone.rawValue);
    }

    public string? pendingRegistrationTrackingUserId
    {
        get => defaults.@string(Key.pendingRegistrationTrackingUserId.rawValue);
        set => defaults.@set(value, Key.pendingRegistrationTrackingUserId.rawValue);
    }

    public bool browseFromThisMacEnabled
    {
        // Reading through @object and casting to bool? separates a missing or non-boolean value
        // from a stored false, so this flag reads true until it is set explicitly.
        get => defaults.@object(Key.browseFromThisMacEnabled.rawValue) as bool? ?? true;
        set => defaults.@set(value, Key.browseFromThisMacEnabled.rawValue);
    }

    // Haptic feedback isn't currently implemented, assume disabled
    public bool hapticFeedbackEnabled
    {
        get => false;
        set => defaults.@set(value, Key.hapticFeedbackEnabled.rawValue);
    }

    public Date? emailSignupAt
    {
        get => defaults.date(Key.emailSignupAt.rawValue);
        set => defaults.@set(value, Key.emailSignupAt.rawValue);
    }

    public List<string> seenHomeCardIds
    {
        // Like dismissedHomeCardIds, a missing value reads as an empty list.
        get => defaults.stringArray(Key.seenHomeCardIds.rawValue) ?? [];
        set => defaults.@set(value, Key.seenHomeCardIds.rawValue);
    }

    public List<string> dismissedHomeCardIds
    {
        get => defaults.stringArray(Key.dismissedHomeCardIds.rawValue) ?? [];
        set => defaults.@set(value, Key.dismissedHomeCardIds.rawValue);
    }

    public Date? referralCardShownOn
    {
        get => defaults.date(Key.referralCardShownOn.rawValue);
        set => defaults.@set(value, Key.referralCardShownOn.rawValue);
    }

    public Date? referralCardSnoozedUntil
    {
        get => defaults.date(Key.referralCardSnoozedUntil.rawValue);
        set => defaults.@set(value, Key.referralCardSnoozedUntil.rawValue);
    }

    public Date? desktopCardShownOn
    {
        get => defaults.date(Key.desktopCardShownOn.rawValue);
        set => defaults.@set(value, Key.desktopCardShownOn.rawValue);
    }

    public Date? desktopCardSnoozedUntil
    {
        get => defaults.date(Key.desktopCardSnoozedUntil.rawValue);
        set => defaults.@set(value, Key.desktopCardSnoozedUntil.rawValue);
    }

    public Date? reviewCardShownOn
    {
        get => defaults.date(Key.reviewCardShownOn.rawValue);
        set => defaults.@set(value, Key.reviewCardShownOn.rawValue);
    }

    public Date? reviewCardSnoozedUntil
    {
        get => defaults.date(Key.reviewCardSnoozedUntil.rawValue);
        set => defaults.@set(value, Key.reviewCardSnoozedUntil.rawValue);
    }

    public bool notificationsEnabled
    {
        // As with browseFromThisMacEnabled, a missing or non-boolean value reads as true.
        get => defaults.@object(Key.notificationsEnabled.rawValue) as bool? ?? true;
        set => defaults.@set(value, Key.notificationsEnabled.rawValue);
    }

    public string microphoneLanguage
    {
        // Falls back first to the user's preferred Windows language list and then to "en-US". The
        // fallback is never written back, so the value follows the system setting until it is set
        // here.
        get => defaults.@string(Key.microphoneLanguage.rawValue) ?? Windows.System.UserProfile.GlobalizationPreferences.Languages.FirstOrDefault() ?? "en-US";
        set => defaults.@set(value, Key.microphoneLanguage.rawValue);
    }

    public string callAnsweringMode
    {
        // A missing value reads as "off", which also makes isCallForwardingActive false.
        get => defaults.@string(Key.callAnsweringMode.rawValue) ?? "off";
        set => defaults.@set(value, Key.callAnsweringMode.rawValue);
    }

    public bool callAnsweringModeClaimed
    {
        get => defaults.@object(Key.callAnsweringModeClaimed.rawValue) as bool? ?? false;
        set => defaults.@set(value, Key.callAnsweringModeClaimed.rawValue);
    }

    public Dictionary<string, string> reportedDevicePreferences
    {
        get
        {
            try
            {
                // The value is stored as a JSON string. A missing key decodes "{}" to an empty
                // dictionary, and a stored JSON null also ends in a new empty one. Each read
                // returns a freshly built dictionary, so changes only persist when the whole
                // dictionary is assigned back.
                return JsonSerializer.Deserialize<Dictionary<string, string>>(
                    defaults.@string(Key.reportedDevicePreferences.rawValue) ?? "{}") ?? new();
            }
            catch (JsonException)
            {
                // Malformed JSON reads as empty rather than throwing to the caller.
                return new();
            }
        }
        set => defaults.@set(JsonSerializer.Serialize(value), Key.reportedDevicePreferences.rawValue);
    }

    public string? reportedTimezone
    {
        get => defaults.@string(Key.reportedTimezone.rawValue);
        set => defaults.@set(value, Key.reportedTimezone.rawValue);
    }

    public OutboundCallingMode? outboundCallingMode
    {
        // A missing key reaches OutboundCallingModeDaltalia.from as an empty string rather than
        // null. The setter stores the mode's rawValue, or null when the mode is cleared.
        get => OutboundCallingModeDaltalia.from(defaults.@string(Key.outboundCallingMode.rawValue) ?? "");
        set => defaults.@set(value == null ? null : value.Value.rawValue, Key.outboundCallingMode.rawValue);
    }

    /// <summary>
    /// Callers that need a concrete mode get always whenever outboundCallingMode reads as null.
    /// </summary>
    public OutboundCallingMode effectiveOutboundCallingMode => this.outboundCallingMode ?? OutboundCallingMode.always;

    public bool usesForwardingNumber
    {
        get => defaults.@bool(Key.usesForwardingNumber.rawValue);
        set => defaults.@set(value, Key.usesForwardingNumber.rawValue);
    }

    public bool hasSeenAlternateCallerIDMemoryPrompt
    {
        get => defaults.@bool(Key.hasSeenAlternateCallerIDMemoryPrompt.rawValue);
        set => defaults.@set(value, Key.hasSeenAlternateCallerIDMemoryPrompt.rawValue);
    }

    public bool hasPromptedHeardAbout
    {
        get => defaults.@bool(Key.hasPromptedHeardAbout.rawValue);
        set => defaults.@set(value, Key.hasPromptedHeardAbout.rawValue);
    }

    public bool hasTappedLiveCallRing
    {
        get => defaults.@bool(Key.hasTappedLiveCallRing.rawValue);
        set => defaults.@set(value, Key.hasTappedLiveCallRing.rawValue);
    }
    public bool didNormalizeReceptionist
    {
        get => defaults.@bool(Key.didNormalizeReceptionist.rawValue);
        set => defaults.@set(value, Key.didNormalizeReceptionist.rawValue);
    }

    public bool hasSeenReferralPrompt
    {
        get => defaults.@bool(Key.hasSeenReferralPrompt.rawValue);
        set => defaults.@set(value, Key.hasSeenReferralPrompt.rawValue);
    }

    public bool pendingReferralPrompt
    {
        get => defaults.@bool(Key.pendingReferralPrompt.rawValue);
        set => defaults.@set(value, Key.pendingReferralPrompt.rawValue);
    }

    public double lastInvokedKeyboardHeight
    {
        get => defaults.@double(Key.lastInvokedKeyboardHeight.rawValue);
        set => defaults.@set(value, Key.lastInvokedKeyboardHeight.rawValue);
    }

    public string? myReferralCode
    {
        get => defaults.@string(Key.myReferralCode.rawValue);
        set => defaults.@set(value, Key.myReferralCode.rawValue);
    }

    public string? pendingReferralCode
    {
        get => defaults.@string(Key.pendingReferralCode.rawValue);

        set => defaults.@set(value, Key.pendingReferralCode.rawValue);
    }

    public bool pendingReferralWelcome
    {
        get => defaults.@bool(Key.pendingReferralWelcome.rawValue);
        set => defaults.@set(value, Key.pendingReferralWelcome.rawValue);
    }

    public string? pendingReferralWelcomePartner
    {
        get => defaults.@string(Key.pendingReferralWelcomePartner.rawValue);
        set => defaults.@set(value, Key.pendingReferralWelcomePartner.rawValue);
    }

    public string? pendingReferralWelcomePartnerName
    {
        get => defaults.@string(Key.pendingReferralWelcomePartnerName.rawValue);
        set => defaults.@set(value, Key.pendingReferralWelcomePartnerName.rawValue);
    }

    public bool pendingComplimentaryProWelcome
    {
        get => defaults.@bool(Key.pendingComplimentaryProWelcome.rawValue);
        set => defaults.@set(value, Key.pendingComplimentaryProWelcome.rawValue);
    }

    public string? pendingMcpReturnClient
    {
        get => defaults.@string(Key.pendingMcpReturnClient.rawValue);
        set => defaults.@set(value, Key.pendingMcpReturnClient.rawValue);
    }

    public string? pendingMcpReturnURL
    {
        get => defaults.@string(Key.pendingMcpReturnURL.rawValue);
        set => defaults.@set(value, Key.pendingMcpReturnURL.rawValue);
    }

    public bool pendingFirstText
    {
        get => defaults.@bool(Key.pendingFirstText.rawValue);
        set => defaults.@set(value, Key.pendingFirstText.rawValue);
    }

    /// Whether incoming calls are being actively forwarded.
    public bool isCallForwardingActive
    {
        get
        {
            var mode = this.callAnsweringMode;
            // Only "missed" and "all" count as active; "off", the default and any other string
            // give false.
            return mode == "missed" || mode == "all";
        }
    }

    public void migrateCallAnsweringModeIfNeeded()
    {
        // Once callAnsweringMode has been written, with any value, this method makes no further
        // changes. If the call list is still empty when it runs, it records "off" and the check is
        // never repeated.
        if (defaults.contains(Key.callAnsweringMode.rawValue)) { return; }
        // Cutoff in whole Unix seconds, 259,200 seconds before now. For example, a current time of
        // 1,000,000 gives 740,800.
        var threeDaysAgo = (long)new Date().addingTimeInterval(-3 * 24 * 3600).timeIntervalSince1970;
        var hadRecentMissed = Observers.calls.calls.Any(call =>
        {
            var c = call.raw;
            if (c.direction != "inbound") { return false; }
            // Calls with no start timestamp, or one earlier than the cutoff, are skipped.
            if (call.start_timestamp is not { } ts || ts < threeDaysAgo) { return false; }
            if (string.IsNullOrEmpty(c.toPhoneNo) || string.IsNullOrEmpty(c.fromPhoneNo)) { return false; }
            // A qualifying call must be inbound and have both numbers present and different. Any
            // single such call sets the mode to "missed".
            return c.toPhoneNo != c.fromPhoneNo;
        });
        this.callAnsweringMode = hadRecentMissed ? "missed" : "off";
    }

    /// Logout-safe clear: wipes everything except `persistentKeys`.
    public void clear()
    {
        // Walks every Key member, so adding a member to the enum makes it removable here unless it
        // is also added to persistentKeys. Stored keys with no Key member are never touched.
        foreach (var key in Enum.GetValues<Key>().Where(key => !persistentKeys.Contains(key)))
        {
            // Removal goes through rawValue, so keys with custom names such as
            // "current_assistant_id" are removed under the name they are actually stored with.
            defaults.removeObject(key.rawValue);
        }
    }

    public void onReset()
    {
        // Settings are cleared before the assistant avatars.
        this.clear();
        SharedConstants.clearAssistantAvatars();
    }

    /// <summary>
    /// Each member's name is its stored key unless rawValue overrides it. Renaming a member without
    /// an override changes the key that is read, and values saved under the old name are no longer
    /// found.
    /// </summary>
    public enum Key
    {
        // Core Identity & Onboarding
        userId,
        lastSyncCarrierDate,
        lastKnownVoipNumber,
        contactVoipNumber,
        userName,
        phoneNumber,
        isOnboardingComplete,
        currentOnboardingStep,
        currentAssistantId,

        // Feedback and permission prompting
        hasBeenPromptedForReview,
        hasShownJoinCallAlert,
        lastReviewMilestone,

        pendingRegistrationTrackingUserId,

        hapticFeedbackEnabled,
        browseFromThisMacEnabled,
        notificationsEnabled,

        // Home cards
        seenHomeCardIds,
        dismissedHomeCardIds,
        reviewCardShownOn,
        reviewCardSnoozedUntil,
        referralCardShownOn,
        referralCardSnoozedUntil,
        desktopCardShownOn,
        desktopCardSnoozedUntil,

        // Settings screen
        microphoneLanguage,
        callAnsweringMode,
        callAnsweringModeClaimed,
        reportedDevicePreferences,
        outboundCallingMode,
        reportedTimezone,
        usesForwardingNumber,
        hasSeenAlternateCallerIDMemoryPrompt,
        hasTappedLiveCallRing,
        didNormalizeReceptionist,
        hasSeenReferralPrompt,
        pendingReferralPrompt,
        lastInvokedKeyboardHeight,
        myReferralCode,
        pendingReferralCode,
        pendingReferralWelcome,
        pendingReferralWelcomePartner,
        pendingReferralWelcomePartnerName,
        pendingComplimentaryProWelcome,
        pendingMcpReturnClient,
        pendingMcpReturnURL,

        pendingFirstText,
        hasPromptedHeardAbout,
        emailSignupAt,
        desktopSidebarCollapsed,
    }
}

public static class UserDefaultsObserverKey
{
    extension(UserDefaultsObserver.Key key)
    {
        // Only currentAssistantId and microphoneLanguage have explicit snake_case names; every
        // other member uses its own name from ToString.
        public string rawValue => key switch
        {
            UserDefaultsObserver.Key.currentAssistantId => "current_assistant_id",
            UserDefaultsObserver.Key.microphoneLanguage => "microphone_language",
            _ => key.ToString()
        };
    }

    public static UserDefaultsObserver.Key? from(string rawValue)
        => Enum.GetValues<UserDefaultsObserver.Key>().Cast<UserDefaultsObserver.Key?>().FirstOrDefault(key => key!.Value.rawValue == rawValue);
}
