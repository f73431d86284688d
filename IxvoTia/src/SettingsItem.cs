/*
 * Defines a closed set of settings rows: each row kind is a sealed record nested in SettingsItem.
 * Rows without data share one static instance, and rows that carry a name, topic, level or id are
 * built by small factory methods. The display property pattern-matches on the runtime type and
 * returns a tuple of icon asset name, label, optional value text and trailing accessory. Some
 * cases read live state from Observers each time display is read, so the same item can render
 * differently between reads. Device rows hand off to deviceDisplay, which looks the id up in the
 * current user's device list.
 */
using Acheron;

namespace IxvoTia;

/// <summary>
/// Records compare by value, so two instances of a field-less case are equal because they share a
/// type, and data-carrying cases are equal when their fields match; the static instances save
/// allocations but are not required for equality checks.
/// </summary>
public abstract record SettingsItem
{
    // ----- Generic factory helpers -----

    // Create a 'device' item with a device's id
    public static SettingsItem device(string id) => new Device(id);

    // ----- Voice management -----

    public sealed record VlCurrentVoice : SettingsItem;
    /// <summary>
    /// Every voice-management case falls into the empty branch of display, which gives an empty
    /// label, no icon and no accessory.
    /// </summary>
    public static readonly SettingsItem vlCurrentVoice = new VlCurrentVoice();
    public sealed record VlTabs : SettingsItem;
    public static readonly SettingsItem vlTabs = new VlTabs();
    public sealed record VlIdentity : SettingsItem;
    public static readonly SettingsItem vlIdentity = new VlIdentity();
    public sealed record VlAccent : SettingsItem;
    public static readonly SettingsItem vlAccent = new VlAccent();
    public sealed record VlLanguage : SettingsItem;
    public static readonly SettingsItem vlLanguage = new VlLanguage();
    /// <summary>
    /// The name is kept for equality and matching; display ignores it and returns the same empty
    /// row as the other voice cases.
    /// </summary>
    public sealed record VlVoiceItem(string name) : SettingsItem;
    public static SettingsItem vlVoiceItem(string name) => new VlVoiceItem(name);
    public sealed record VlPreview : SettingsItem;
    public static readonly SettingsItem vlPreview = new VlPreview();

    // ----- Assistant settings -----

    public sealed record AsName(string name) : SettingsItem;
    // Create an 'asName' item with an assistant's name
    public static SettingsItem asName(string name) => new AsName(name);

    /// <summary>
    /// The topic string is shown as the row's value text, in the same way AsName shows its name.
    /// </summary>
    public sealed record AsTopic(string topic) : SettingsItem;
    // Create an 'asTopic' item with an assistant's topic
    public static SettingsItem asTopic(string topic) => new AsTopic(topic);

    public sealed record AsAvatar : SettingsItem;
    public static readonly SettingsItem asAvatar = new AsAvatar();

    public sealed record AsVoice(string name) : SettingsItem;
    // Create an 'asVoice' item with the current voice
    public static SettingsItem asVoice(string name) => new AsVoice(name);

    /// <summary>
    /// The level string is passed through unchanged as the value text; display does not check or
    /// map it.
    /// </summary>
    public sealed record AsProactivity(string level) : SettingsItem;
    // Create an 'asProactivity' item with the current proactivity level
    public static SettingsItem asProactivity(string level) => new AsProactivity(level);
    
    public sealed record AsMemories : SettingsItem;
    public static readonly SettingsItem asMemories = new AsMemories();

    /// <summary>
    /// Only the id is stored; display resolves the assistant's name on each read, so a later rename
    /// shows up without rebuilding the item.
    /// </summary>
    public sealed record AssistantSettings(string id) : SettingsItem;
    // Create an 'assistantSettings' item with an assistant's id
    public static SettingsItem assistantSettings(string id) => new AssistantSettings(id);

    // ----- App-level -----

    public sealed record Subscription : SettingsItem;
    /// <summary>
    /// Its label switches between two texts depending on subscription state at the moment display
    /// is read.
    /// </summary>
    public static readonly SettingsItem subscription = new Subscription();

    public sealed record Account : SettingsItem;
    public static readonly SettingsItem account = new Account();

    public sealed record UsageBilling : SettingsItem;
    public static readonly SettingsItem usageBilling = new UsageBilling();

    public sealed record Appearance : SettingsItem;
    public static readonly SettingsItem appearance = new Appearance();

    /// <summary>
    /// Notifications and HapticFeedback are the only app-level rows with a toggle accessory; the
    /// other app-level rows use a chevron.
    /// </summary>
    public sealed record Notifications : SettingsItem;
    public static readonly SettingsItem notifications = new Notifications();

    public sealed record DataControls : SettingsItem;
    public static readonly SettingsItem dataControls = new DataControls();

    public sealed record Archive : SettingsItem;
    public static readonly SettingsItem archive = new Archive();

    public sealed record Memories : SettingsItem;
    public static readonly SettingsItem memories = new Memories();

    public sealed record Vault : SettingsItem;
    public static readonly SettingsItem vault = new Vault();

    public sealed record CallSettings : SettingsItem;
    public static readonly SettingsItem callSettings = new CallSettings();

    public sealed record Connectors : SettingsItem;
    public static readonly SettingsItem connectors = new Connectors();

    public sealed record Devices : SettingsItem;
    public static readonly SettingsItem devices = new Devices();

    /// <summary>
    /// This is the only app-level case with no static instance; it is built per device through the
    /// device(id) factory at the top.
    /// </summary>
    public sealed record Device(string id) : SettingsItem;

    public sealed record Contacts : SettingsItem;

    public static readonly SettingsItem contacts = new Contacts();

    public sealed record HapticFeedback : SettingsItem;

    public static readonly SettingsItem hapticFeedback = new HapticFeedback();

    public sealed record InviteFriends : SettingsItem;
    public static readonly SettingsItem inviteFriends = new InviteFriends();
    public sealed record GetStarted : SettingsItem;
    public static readonly SettingsItem getStarted = new GetStarted();
    public sealed record HelpFAQ : SettingsItem;
    public static readonly SettingsItem helpFAQ = new HelpFAQ();

    /// <summary>
    /// X and Instagram keep literal labels that do not pass through localized.
    /// </summary>
    public sealed record X : SettingsItem;
    public static readonly SettingsItem x = new X();
    public sealed record Instagram : SettingsItem;
    public static readonly SettingsItem instagram = new Instagram();
    public sealed record Community : SettingsItem;
    public static readonly SettingsItem community = new Community();

    public sealed record TermsOfUse : SettingsItem;
    public static readonly SettingsItem termsOfUse = new TermsOfUse();

    public sealed record PrivacyPolicy : SettingsItem;
    public static readonly SettingsItem privacyPolicy = new PrivacyPolicy();

    // ----- Data Controls -----
    public sealed record DcMemories : SettingsItem;
    /// <summary>
    /// The first three data-control rows render as toggles; the archive and delete rows use no
    /// accessory.
    /// </summary>
    public static readonly SettingsItem dcMemories = new DcMemories();

    public sealed record DcImprove : SettingsItem;
    public static readonly SettingsItem dcImprove = new DcImprove();

    public sealed record DcContacts : SettingsItem;
    public static readonly SettingsItem dcContacts = new DcContacts();

    public sealed record DcArchiveChats : SettingsItem;
    public static readonly SettingsItem dcArchiveChats = new DcArchiveChats();

    public sealed record DcArchiveConversations : SettingsItem;
    public static readonly SettingsItem dcArchiveConversations = new DcArchiveConversations();

    public sealed record DcDelete : SettingsItem;
    public static readonly SettingsItem dcDelete = new DcDelete();

    // ----- Appearance -----

    public sealed record ApSample : SettingsItem;
    /// <summary>
    /// All three appearance rows return an empty label and no accessory from display.
    /// </summary>
    public static readonly SettingsItem apSample = new ApSample();

    public sealed record ApLightDark : SettingsItem;
    public static readonly SettingsItem apLightDark = new ApLightDark();

    public sealed record ApIcon : SettingsItem;
    public static readonly SettingsItem apIcon = new ApIcon();

    // ----- Archive screen -----

    public sealed record AxChats : SettingsItem;
    public static readonly SettingsItem axChats = new AxChats();
    public sealed record AxConversations : SettingsItem;
    public static readonly SettingsItem axConversations = new AxConversations();

    // ----- Call settings -----

    public static readonly SettingsItem caIntro = new CaIntro();
    /// <summary>
    /// Here the static fields come before their record declarations; C# type declarations do not
    /// depend on source order, so this compiles the same as the other sections.
    /// </summary>
    public sealed record CaIntro : SettingsItem;

    public static readonly SettingsItem caRecordings = new CaRecordings();
    public sealed record CaRecordings : SettingsItem;

    public static readonly SettingsItem caVoicemail = new CaVoicemail();
    public sealed record CaVoicemail : SettingsItem;

    public static readonly SettingsItem caCallbacks = new CaCallbacks();
    public sealed record CaCallbacks : SettingsItem;

    public static readonly SettingsItem caTyping = new CaTyping();
    public sealed record CaTyping : SettingsItem;

    public static readonly SettingsItem caHoldMusic = new CaHoldMusic();
    public sealed record CaHoldMusic : SettingsItem;

    public static readonly SettingsItem caBackgroundAudio = new CaBackgroundAudio();
    public sealed record CaBackgroundAudio : SettingsItem;

    public static readonly SettingsItem caLocation = new CaLocation();
    public sealed record CaLocation : SettingsItem;

    /// <summary>
    /// Matched first in display and given the phone icon with a chevron.
    /// </summary>
    public sealed record DownloadMobile : SettingsItem;
    public static readonly SettingsItem downloadMobile = new DownloadMobile();

    // ----- Display -----

    // Human-readable 'label' and optional 'value' shown inside an item
    public enum Accessory { chevron, toggle, none }
    /// <summary>
    /// Tuple elements are icon asset name (null for none), label, optional value text, and
    /// accessory. Nothing is cached: every get reruns the switch and any Observers lookups.
    /// </summary>
    public (string? icon, string label, string? value, Accessory) display
    {
        get {
            // Each case tests a distinct sealed record type, so no case can hide another; the case
            // order only groups rows for reading.
            switch(this)
            {
            case DownloadMobile:
                return ("iPhone", "Download for mobile".localized, null, Accessory.chevron);

            case Subscription:
                // isPaidSubscriber is read on every access; a paid user gets "Manage
                // Subscription", and anyone else gets "Upgrade to Pro".
                return ("sSparkles", Observers.appStore.isPaidSubscriber ? "Manage Subscription".localized : "Upgrade to Pro".localized, null, Accessory.chevron);
            case Account:
                return ("sAccount", "Account".localized, null, Accessory.chevron);
            case UsageBilling:
                return ("sCreditCard", "Usage & Billing".localized, null, Accessory.chevron);

            case AsName asName:
                return ("sAssistantName", "Name".localized, asName.name, Accessory.chevron);
            case AsTopic asTopic:
                return ("sAssistantTopic", "Topic".localized, asTopic.topic, Accessory.chevron);
            case AsAvatar:
                return ("sAssistantAvatar", "Avatar".localized, null, Accessory.chevron);
            case AsVoice asVoice:
                return ("sVoice", "Voice".localized, asVoice.name, Accessory.chevron);
            case AsProactivity asProactivity:
                return ("sProactivity", "Proactivity".localized, asProactivity.level, Accessory.chevron);
            case AsMemories:
                return ("sMemories", "Memories".localized, null, Accessory.chevron);
            case AssistantSettings assistantSettings:
                // The null-conditional chain gives null when the assistant id is unknown. The
                // label falls back to "Daltalia" both for null and for an empty name, so a row for
                // an unknown id or a nameless assistant still shows text.
                string? name = Observers.assistants.assistant(assistantSettings.id)?.raw.name;
                return (null, (name != null && name.Length > 0) ? name : "Daltalia".localized, null, Accessory.chevron);

            case Appearance:
                return ("sAppearance", "Theme".localized, null, Accessory.chevron);
            case Notifications:
                return ("sNotifications", "Notifications".localized, null, Accessory.toggle);
            case DataControls:
                return ("sDataControls", "Data Controls".localized, null, Accessory.chevron);
            case Archive:
                return ("sArchive", "Archive (screen)".localized, null, Accessory.chevron);
            case Memories:
                return ("sMemories", "Memories".localized, null, Accessory.chevron);
            case Vault:
                return ("lock", "Credentials Vault".localized, null, Accessory.chevron);
            case CallSettings:
                return ("sCalls", "Call Settings".localized, null, Accessory.chevron);
            case Connectors:
                return ("sConnectors", "Connectors".localized, null, Accessory.chevron);
            case Devices:
                return ("iPhone", "Devices".localized, null, Accessory.chevron);
            case Device device:
                // Device rows need the device list and the local device id, so the work is moved
                // to the static helper below.
                return deviceDisplay(device.id);
            case Contacts:
                return ("sContacts", "Contacts".localized, null, Accessory.chevron);
            case HapticFeedback:
                return ("sHaptic", "Haptic Feedback".localized, null, Accessory.toggle);
            case InviteFriends:
                return ("ReferralInvite", "Invite a Friend".localized, null, Accessory.chevron);
            case GetStarted:
                return (null, "Get Started".localized, null, Accessory.chevron);
            case HelpFAQ:
                return (null, "Help & FAQ".localized, null, Accessory.chevron);

            case X:
                return ("sX", "X", null, Accessory.chevron);
            case Instagram:
                return ("sInstagram", "Instagram", null, Accessory.chevron);
            case Community:
                return ("sCommunity", "Community".localized, null, Accessory.chevron);

            case TermsOfUse:
                return (null, "Terms of Use".localized, null, Accessory.chevron);
            case PrivacyPolicy:
                return (null, "Privacy Policy".localized, null, Accessory.chevron);

            // Data Controls
            case DcMemories:
                return (null, "Personalize with Memories".localized, null, Accessory.toggle);
            case DcImprove:
                return (null, "Improve the Model".localized, null, Accessory.toggle);
            case DcContacts:
                return (null, "Manage Contacts Automatically".localized, null, Accessory.toggle);
            case DcArchiveChats:
                // The label is built from two separately localized words joined by a space, giving
                // "Archive All Assistants" in English; "Calls" is used the same way in the next
                // case.
                return (null, "Archive All".localized + " " + "Assistants".localized, null, Accessory.none);
            case DcArchiveConversations:
                return (null, "Archive All".localized + " " + "Calls".localized, null, Accessory.none);
            case DcDelete:
                return (null, "Delete Account".localized, null, Accessory.none);

            // Appearance
            case ApSample:
            case ApLightDark:
            case ApIcon:
                return (null, "", null, Accessory.none);

            // Archive screen
            case AxChats:
                return (null, "Assistants".localized, null, Accessory.chevron);
            case AxConversations:
                return (null, "Calls".localized, null, Accessory.chevron);

            // Call settings
            case CaIntro:
                return (null, "Introduce Daltalia".localized, null, Accessory.chevron);
            case CaRecordings:
                // In these call rows the value slot carries a fixed explanatory sentence rather
                // than the current setting, and the toggle accessory is separate from that text.
                return (null, "Recordings".localized, "Recording is disabled. Daltalia will not record any calls unless you explicitly request it.".localized, Accessory.toggle);
            case CaVoicemail:
                return (null, "Voicemail".localized, "Voicemail is disabled.  Daltalia will not leave voicemails if someone doesn't answer, unless you explicitly request it.".localized, Accessory.toggle);
            case CaCallbacks:
                return (null, "Callbacks".localized, "Daltalia can call you back or add you into an ongoing call for emergencies, important decisions, or urgent tasks.".localized, Accessory.toggle);
            case CaTyping:
                return (null, "Typing Sounds".localized, null, Accessory.toggle);
            case CaHoldMusic:
                return (null, "Hold Music".localized, null, Accessory.chevron);
            case CaBackgroundAudio:
                return (null, "Background Audio".localized, null, Accessory.chevron);
            case CaLocation:
                return (null, "Location".localized, "Daltalia can use your location to provide relevant local information.".localized, Accessory.toggle);

            // Voice management
            case VlCurrentVoice:
            case VlTabs:
            case VlIdentity:
            case VlAccent:
            case VlLanguage:
            case VlVoiceItem:
            case VlPreview:
                return (null, "", null, Accessory.none);

            // Every nested case is matched above, so this branch is reached only by a subtype
            // declared elsewhere, and it returns the same empty row.
            default:
                return (null, "", null, Accessory.none);
            }
        }
    }

    /// <summary>
    /// Builds a device row from the current user's device list, the local device id and the primary
    /// device id. It returns fallback values when the device is not in the list.
    /// </summary>
    static (string? icon, string label, string? value, Accessory) deviceDisplay(string id)
    {
        // dev is null when there is no current user or no device in the list has this id; the
        // return statement below handles that.
        var dev = Observers.user.user?.raw.devices.FirstOrDefault(candidate => candidate.id == id);
        // Marks the row for the device the app is running on, by comparing the id with
        // DaltaliaAPI.deviceId.
        bool main = (id == DaltaliaAPI.deviceId); // this one is 'self'
        // lastUsed is called only when lastSeen is present, so a device with no lastSeen, or one
        // not found, gets a null value here.
        var last = dev?.lastSeen == null ? null : DevicesViewController.lastUsed((Date) dev.lastSeen);
        // Primary status counts only for the local device: another device that the user marked
        // primary still gets isPrimary false and therefore a chevron.
        bool isPrimary = main == true && (Observers.user.user?.raw.primaryDeviceId == id);
        // Examples: the local device that is also primary gives the value "This device" and no
        // accessory; another known device gives its own icon and name, the lastUsed text and a
        // chevron; an unknown id gives the "iPhone" icon, an empty label, a null value and a
        // chevron, unless it is the local id, which still shows "This device".
        return (dev != null ? DevicesViewController.icon(dev) : "iPhone", dev != null ? DevicesViewController.name(dev) : "", main ? "This device".localized : last, isPrimary ? Accessory.none : Accessory.chevron);
    }
}
