/*
 * Wraps the account service's remote endpoints as callback-style methods on a FirebaseWrapper
 * bound to Config.accountServiceURLString. Each public method builds a parameter dictionary, sends
 * a POST through the inherited requestJSON, and turns the JSON reply into typed values, defaults
 * or a plain success or failure call. Several reply handlers also write into
 * Observers.userDefaults or other Daltalia state. requestHealthSetup and syncDevicePermissions
 * record Observers.generation before sending and ignore the reply if it has changed by the time
 * the reply arrives. The private numericCompare lets requiresForceUpgrade compare version strings
 * one number run at a time.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;
using static Acheron.AttributesAcheron;
using static IxvoTia.DaltaliaAPI;

namespace IxvoTia;


/// <summary>
/// Sealed and stateless beyond its base: every call is independent, and results reach callers only
/// through the callbacks they pass in.
/// </summary>
public sealed class AccountWrapper : FirebaseWrapper
{
    /// <summary>
    /// All endpoint paths below are resolved against this base URL by the inherited request
    /// machinery.
    /// </summary>
    public AccountWrapper() : base(Config.accountServiceURLString) {}

    /// <summary>
    /// The running app's version, compared against the server minimum in requiresForceUpgrade.
    /// </summary>
    private string currentVersion => Daltalia.version;
    
    /// <summary>
    /// Uploads the whole contact list in one request; the server's reply body and any failure
    /// reason are discarded, so callers learn only whether the request succeeded.
    /// </summary>
    public void sync(List<Contact> contacts, Action success, Action failure)
    {
        // Each contact becomes a flat map; a null sourceContactId is sent as an empty string
        // rather than omitted.
        var entries = contacts.Select(contact => new Dictionary<string, object?>
        {
            ["contact_name"] = contact.name,
            ["contact_number"] = contact.phoneNo,
            ["source_contact_id"] = contact.sourceContactId ?? "",
            ["phone_label"] = contact.displayPhoneLabel,
            ["emails"] = contact.emails
        }).ToList();

        // The entries are serialized to a compact JSON string, so the server receives them as one
        // string-valued parameter, not a nested structure.
        var arguments = new Dictionary<string, object?>
        {
            ["contacts"] = entries.toJSON(pretty: false)
        };
        
        // Uses a longer timeout than the other calls because a large contact list can take a while
        // to upload.
        this.requestJSON(
            path: "syncContacts",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            timeout: 300,
            success: _ => success(),
            failure: _ => failure()
        );
    }
    
    /// <summary>
    /// Passes the server's raw reply straight to the caller; the since date travels as an
    /// ISO-formatted string together with this device's id.
    /// </summary>
    public void syncData(Date since, Action<Dictionary<string, object?>> success, Action<string?> failure) =>
        this.requestJSON(
            path: "syncData",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?>
            {
                ["since"] = since.toISOFormattedString(),
                ["deviceId"] = deviceId
            },
            requiresAuth: true,
            success: success,
            failure: failure
        );
    
    /// <summary>
    /// Reports through completion whether the server applied the setup, unless the app's generation
    /// changes before the reply arrives.
    /// </summary>
    public void requestHealthSetup(string setup, Action<bool> completion)
    {
        // Captured before sending so the reply handlers can tell whether Observers.generation has
        // moved on in the meantime.
        var generation = Observers.generation;
        this.requestJSON(
            path: "requestHealthSetup",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?> { ["setup"] = setup },
            requiresAuth: true,
            success: json =>
            {
                // A stale reply is dropped without calling completion at all.
                if (generation != Observers.generation) return;
                // True only when successCount is present and positive; a missing value or 0 both
                // yield false.
                completion(AttributesAcheron.@int(json, "successCount") is > 0);
            },
            failure: _ =>
            {
                // A stale failure is dropped the same way, so completion may never be called.
                if (generation != Observers.generation) return;
                completion(false);
            });
    }

    /// <summary>
    /// Sends this device's permissions and then applies whatever settings the server returns to
    /// local state; preferences are not sent and are used only to reconcile this device's entry in
    /// the reply.
    /// </summary>
    public void syncDevicePermissions(Dictionary<string, string> globalPermissions, Dictionary<string, object?> devicePermissions, Dictionary<string, string?> preferences, Action? success = null, Action<string?>? failure = null)
    {
        var arguments = new Dictionary<string, object?>
        {
            ["deviceId"] = deviceId,
            ["globalPermissions"] = globalPermissions,
            ["devicePermissions"] = devicePermissions
        };
        // Snapshot for the same staleness check as in requestHealthSetup.
        var generation = Observers.generation;
        this.requestJSON(
            path: "syncDevicePermissions",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            success: json =>
            {
                // A stale reply skips every local update and does not call success either.
                if (generation != Observers.generation) return;

                // A missing deviceApps list is recorded as empty.
                ConnectorAPI.rememberDeviceApps(AttributesAcheron.strings(json, "deviceApps") ?? []);
                // Partial responses may omit permissions; claiming still follows — the
                // verdict part above is independent of the rest.
                Observers.userDefaults.callAnsweringModeClaimed = true;
                // Everything below depends on the permissions map; without it only the app list
                // and the claim flag above change.
                if (AttributesAcheron.map(json, "permissions") is { } staged)
                {
                    // Outbound mode changes only when the string parses; an absent or unknown
                    // value leaves the stored mode as it was.
                    if (OutboundCallingModeDaltalia.from(AttributesAcheron.@string(staged, "outbound_calling_mode") ?? "") is { } outboundMode)
                        Observers.userDefaults.outboundCallingMode = outboundMode;
                    // Only these three values are accepted; any other value, or a missing one,
                    // keeps the current answering mode.
                    if (AttributesAcheron.@string(staged, "call_answering_mode") is "off" or "missed" or "all")
                        Observers.userDefaults.callAnsweringMode = AttributesAcheron.@string(staged, "call_answering_mode");
                    // Every browser step is passed to set_mode, including steps missing from the
                    // reply, which are parsed from an empty string.
                    foreach (var step in Enum.GetValues<BrowserPermissionStep>())
                        BrowserPermissionStepDaltalia.set_mode(step, BrowserPermissionModeDaltalia.from(AttributesAcheron.@string(staged, BrowserPermissionStepDaltalia.get_rawValue(step)) ?? ""));
                    // Link steps are read from the same map and parsed with the browser permission
                    // modes.
                    foreach (var step in Enum.GetValues<DaltaliaLinkStep>())
                        DaltaliaLinkStepDaltalia.set_mode(step, BrowserPermissionModeDaltalia.from(AttributesAcheron.@string(staged, DaltaliaLinkStepDaltalia.get_rawValue(step)) ?? ""));

                    // Each desktop call app reads its own settings from the staged map.
                    foreach (var app in Enum.GetValues<DesktopCallApp>())
                        DesktopCallAppDaltalia.adopt(app, staged);
                    // Preferences are reconciled only when the devices map holds an entry keyed by
                    // this device's id.
                    if (AttributesAcheron.map(staged, "devices") is { } devices && AttributesAcheron.map(devices, deviceId) is { } own)
                        settleDevicePreferences(preferences, own);
                }
                // Called after all local updates, so callers see the new settings already in
                // place.
                success?.Invoke();
            },
            failure: failure
        );
    }

    /// <summary>
    /// complete runs after both success and failure, so callers can always continue; failures are
    /// only logged.
    /// </summary>
    public void updateTodoStatus(string id, string status, Dictionary<string, string>? response, Action complete)
    {
        var arguments = new Dictionary<string, object?>
        {
            ["device_id"] = deviceId, // registry devices are keyed by deviceId, not deviceName
            ["todo_id"] = id,
            ["status"] = status
        };
        // The response key is left out entirely rather than sent as null.
        if (response != null)
            arguments["response"] = response;

        this.requestJSON(
            path: "deviceUpdateTodo",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            success: _ => complete(),
            failure: reason =>
            {
                Log.print("Error updating todo status: " + reason);
                complete();
            }
        );
    }
    
    /// <summary>
    /// Reports through success whether the app version is below the server's minimum; a missing
    /// minimum or a failed request both report false.
    /// </summary>
    public void requiresForceUpgrade(Action<bool> success, Action failure)
    {
        this.requestJSON(
            path: "minimumRequiredVersion",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?>(),
            requiresAuth: false,
            success: attributes =>
            {
                // Without a minimum version there is nothing to enforce, so the answer is false.
                var requiredVersion = AttributesAcheron.@string(attributes, "minimumRequiredVersion");
                if (requiredVersion == null)
                {
                    success(false);
                    return;
                }
                // Negative means the current version is older, e.g. "2.9" vs "2.10" compares 9
                // against 10 and requires the upgrade.
                var result = numericCompare(currentVersion, requiredVersion) < 0;
                success(result);
            },
            failure: _ => success(false)
        );
    }

    /// <summary>
    /// Ends the session for this device only, identified by deviceId.
    /// </summary>
    public void logoutSession(Action success, Action failure)
    {
        this.requestJSON(
            path: "auth/logout",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?>
            {
                ["deviceId"] = deviceId
            },
            requiresAuth: true,
            success: _ => success(),
            failure: _ => failure()
        );
    }

    /// <summary>
    /// The server identifies the account from the authenticated request, so no parameters are sent.
    /// </summary>
    public void deleteAccount(Action success, Action failure)
    {
        this.requestJSON(
            path: "deleteAccount",
            method: Acheron.Wrapper.Method.post,
            @params: null,
            requiresAuth: true,
            success: _ => success(),
            failure: _ => failure()
        );
    }
    
    /// <summary>
    /// Returns whether the email is already verified, plus a link only when the server reports the
    /// email was not sent.
    /// </summary>
    public void sendEmailVerificationLink(
        string email,
        Action<bool, string?> success,
        Action<string?> failure
    ) {
        // Trimmed and lowercased so that case and whitespace variants of the same address are
        // treated the same.
        var arguments = new Dictionary<string, object?>
        {
            ["email"] = email.Trim().ToLowerInvariant()
        };
        this.requestJSON(
            path: "sendEmailVerificationLink",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            timeout: 30,
            success: json =>
            {
                // A missing sent flag counts as sent, so the link is null unless sent is
                // explicitly false.
                var link = (AttributesAcheron.@bool(json, "sent") ?? true) ? null : AttributesAcheron.@string(json, "devLink");
                // alreadyVerified must be explicitly true; absent counts as not verified.
                success(AttributesAcheron.@bool(json, "alreadyVerified") == true, link);
            },
            failure: failure
        );
    }
    
    /// <summary>
    /// Asks the server to confirm the email it expects and returns the email the server reports, or
    /// an empty string if it names none.
    /// </summary>
    public void confirmEmailVerification(
        string email,
        Action<string> success,
        Action<string?> failure
    ) {
        var arguments = new Dictionary<string, object?>
        {
            ["expectedEmail"] = email.Trim().ToLowerInvariant()
        };
        this.requestJSON(
            path: "confirmEmailVerification",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            success: attributes => success(AttributesAcheron.@string(attributes, "email") ?? ""),
            failure: failure
        );
    }

    /// <summary>
    /// Records the sign-in email with its source and provider; only the email is normalized.
    /// </summary>
    public void setAuthIdentity(string email, string emailSource, string signupProvider, Action success, Action<string?> failure)
    {
        var arguments = new Dictionary<string, object?>
        {
            ["email"] = email.Trim().ToLowerInvariant(),
            ["emailSource"] = emailSource,
            ["signupProvider"] = signupProvider
        };
        this.requestJSON(
            path: "setAuthIdentity",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            timeout: 30,
            success: _ => success(),
            failure: failure
        );
    }

    /// <summary>
    /// No parameters and no reply data; the server works from the authenticated account.
    /// </summary>
    public void lookupCarrier(Action success, Action failure)
    {
        this.requestJSON(
            path: "lookupCarrier",
            method: Acheron.Wrapper.Method.post,
            @params: null,
            requiresAuth: true,
            success: _ => success(),
            failure: _ => failure()
        );
    }
    
    /// <summary>
    /// Succeeds either on an explicit success flag or when the server says the user already has a
    /// custom VOIP number.
    /// </summary>
    public void purchaseUSCAVOIPNumber(string carrierName, string phoneNumber, Action success, Action failure)
    {
        var arguments = new Dictionary<string, object?>
        {
            ["carrier_name"] = carrierName,
            ["phone_number"] = phoneNumber
        };
        
        this.requestJSON(
            path: "purchaseUSCAVOIPNumber",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            success: json =>
            {
                var globallySuccessful = AttributesAcheron.@bool(json, "success") == true;
                // Matched by exact string, so any wording change on the server turns this case
                // into a failure.
                var userAlreadyHasCustomVoipNumber = AttributesAcheron.@string(json, "reason") == "User already has a custom VOIP number"; // required to be success
                if (globallySuccessful || userAlreadyHasCustomVoipNumber)
                    success();
                else failure();
            },
            failure: _ => failure()
        );
    }

    /// <summary>
    /// Returns the SIP address used for call answering; a missing or empty address counts as
    /// failure.
    /// </summary>
    public void fetchSipAnsweringAddress(Action<string> success, Action failure)
    {
        this.requestJSON(
            path: "sipAnsweringAddress",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?>(),
            requiresAuth: true,
            success: json =>
            {
                var address = AttributesAcheron.@string(json, "sipAddress");
                if (address == null || address.Length == 0) failure();
                else success(address);
            },
            failure: _ => failure()
        );
    }

    /// <summary>
    /// Returns the server-issued account token for a purchase, normalized to standard GUID text.
    /// </summary>
    public void prepareHoursPurchase(Action<string> success, Action failure)
    {
        this.requestJSON(
            path: "prepareHoursPurchase",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?>(),
            requiresAuth: true,
            success: attributes =>
            {
                var serverToken = AttributesAcheron.@string(attributes, "appAccountToken");
                // A token that does not parse as a GUID is treated like a missing one.
                if (serverToken == null || !Guid.TryParse(serverToken, out var guid))
                {
                    failure();
                    return;
                }
                // Re-rendered in lowercase hyphenated form, so a braced or uppercase token from
                // the server comes back in one canonical shape.
                success(guid.ToString());
            },
            failure: _ => failure()
        );
    }

    /// <summary>
    /// Submits a signed purchase transaction and returns the number of credits the server added.
    /// </summary>
    public void purchaseHours(string productId, string signedTransaction, Action<int> success, Action failure)
    {
        var arguments = new Dictionary<string, object?>
        {
            ["productId"] = productId,
            ["signedTransaction"] = signedTransaction
        };
        
        this.requestJSON(
            path: "purchaseHours",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            success: attributes =>
            {
                // A missing creditsAdded reports 0 rather than failing.
                success(AttributesAcheron.@int(attributes, "creditsAdded") ?? 0);
            },
            failure: _ => failure()
        );
    }

    /// <summary>
    /// Starts a phone number switch and returns the validation code with whatever carrier details
    /// the reply contains.
    /// </summary>
    public void initiatePhoneSwitch(string phoneNumber, string purpose, string friendlyName, Action<PhoneSwitchStart> success, Action<string?> failure)
    {
        var arguments = new Dictionary<string, object?>
        {
            ["phone_number"] = phoneNumber,
            ["purpose"] = purpose,
            ["friendlyName"] = friendlyName
        };
        
        this.requestJSON(
            path: "initiatePhoneSwitch",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            success: attributes =>
            {
                // The validation code is the only required field; without it the caller gets a
                // fixed error string.
                var result = AttributesAcheron.@string(attributes, "validationCode");
                if (result == null)
                {
                    failure("missing_validation_code");
                    return;
                }
                // Carrier identification lives under a nested object; accept a
                // flat value too.
                var carrierObject = AttributesAcheron.map(attributes, "carrier") ?? new Dictionary<string, object?>();
                // Lookup order is camelCase top-level, snake_case top-level, then the nested
                // carrier name, falling back to an empty string.
                var carrierName = AttributesAcheron.@string(attributes, "carrierName") ?? AttributesAcheron.@string(attributes, "carrier_name") ?? AttributesAcheron.@string(carrierObject, "name") ?? "";
                // Carrier type is resolved in the same order as the name.
                var carrierType = AttributesAcheron.@string(attributes, "carrierType") ?? AttributesAcheron.@string(attributes, "carrier_type") ?? AttributesAcheron.@string(carrierObject, "type") ?? "";
                success(new PhoneSwitchStart(result, carrierName, carrierType));
            },
            failure: failure
        );
    }
    
    /// <summary>
    /// Takes no parameters; the server identifies the account from the authenticated request.
    /// </summary>
    public void removeAlternatePhoneNumber(Action success, Action failure)
    {
        this.requestJSON(
            path: "removeAlternatePhoneNumber",
            method: Acheron.Wrapper.Method.post,
            @params: null,
            requiresAuth: true,
            success: _ => success(),
            failure: _ => failure()
        );
    }
    
    /// <summary>
    /// Builds a UserStatus from the reply, filling every missing field with false or an empty
    /// string rather than failing.
    /// </summary>
    public void fetchUserStatus(Action<DaltaliaAPI.UserStatus> success, Action<string> failure) =>
        this.requestJSON(
            path: "userStatus",
            method: Acheron.Wrapper.Method.post,
            @params: null,
            requiresAuth: true,
            success: json =>
            {
                // exists and verified are true only when explicitly true in the reply.
                var exists = AttributesAcheron.@bool(json, "exists") == true;
                var name = AttributesAcheron.@string(json, "name") ?? "";
                var phoneNumber = AttributesAcheron.@string(json, "phoneNumber") ?? "";
                var voipNumber = AttributesAcheron.@string(json, "voipNumber") ?? "";
                var verified = AttributesAcheron.@bool(json, "verified") == true;
                var status = new DaltaliaAPI.UserStatus(
                    exists, name, phoneNumber, voipNumber, verified
                );

                success(status);
            },
            failure: failure
        );
    
    /// <summary>
    /// Creates the user's account and stores follow-up state from the reply in user defaults before
    /// returning the server's message.
    /// </summary>
    public void onboardUser(string phoneNumber, string userName, string language, string referralCode, Action<string> success, Action<CreateAgentError> failure)
    {
        // The device's local time zone identifier is sent alongside the user's chosen language.
        var arguments = new Dictionary<string, object?>
        {
            ["phoneNumber"] = phoneNumber,
            ["user_name"] = userName,
            ["language"] = language,
            ["timezone"] = TimeZoneInfo.Local.identifier
        };
        // An empty referral code is left out entirely.
        if (referralCode.Length > 0) arguments["referralCode"] = referralCode;

        // Longer timeout than most calls.
        this.requestJSON(
            path: "onboardUser",
            method: Acheron.Wrapper.Method.post,
            @params: arguments,
            requiresAuth: true,
            timeout: 120,
            success: json =>
            {
                // Carrier sync is recorded only when the server confirms it happened.
                if (AttributesAcheron.@bool(json, "carrierSynced") == true) recordCarrierSync();
                // Only a non-empty code replaces the stored referral code.
                if (AttributesAcheron.@string(json, "referralCode") is { Length: > 0 } code) Observers.userDefaults.myReferralCode = code;
                // Welcome flags are set only when a referral was applied, and only for the two
                // known kinds; other kinds set nothing.
                if (AttributesAcheron.@bool(json, "referralApplied") == true)
                {
                    if (AttributesAcheron.@string(json, "referralKind") == "complimentaryPro")
                        Observers.userDefaults.pendingComplimentaryProWelcome = true;
                    else if (AttributesAcheron.@string(json, "referralKind") == "promotion")
                    {
                        // The partner fields may be stored as null if the reply omits them, but
                        // the welcome flag is still set.
                        Observers.userDefaults.pendingReferralWelcomePartner = AttributesAcheron.@string(json, "promotionPartner");
                        Observers.userDefaults.pendingReferralWelcomePartnerName = AttributesAcheron.@string(json, "promotionPartnerName");
                        Observers.userDefaults.pendingReferralWelcome = true;
                    }
                }
                // Return client and URL default to empty strings when the nested map lacks them.
                if (AttributesAcheron.map(json, "mcpReturn") is { } mcpReturn)
                {
                    Observers.userDefaults.pendingMcpReturnClient = AttributesAcheron.@string(mcpReturn, "client") ?? "";
                    Observers.userDefaults.pendingMcpReturnURL = AttributesAcheron.@string(mcpReturn, "url") ?? "";
                }
                // Falls back to "Success" when the reply carries no message.
                success(AttributesAcheron.@string(json, "success") ?? "Success");
            },
            failure: error => failure(CreateAgentErrorExtensions.from(error))
        );
    }

    /// <summary>
    /// Unauthenticated check; eligibility must be explicitly true, and the reason may be null.
    /// </summary>
    public void checkSignupEligibility(string phoneNumber, Action<bool, string?> success, Action failure)
    {
        this.requestJSON(
            path: "checkSignupEligibility",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?> { ["phoneNumber"] = phoneNumber },
            requiresAuth: false,
            success: json => success(
                AttributesAcheron.@bool(json, "eligible") == true,
                AttributesAcheron.@string(json, "reason")
            ),
            failure: _ => failure()
        );
    }

    // Live validation behind the onboarding referral field's checkmark.
    public void validateReferralCode(string code, Action<bool> success, Action failure)
    {
        // Unauthenticated; anything but an explicit true counts as invalid.
        this.requestJSON(
            path: "validateReferralCode",
            method: Acheron.Wrapper.Method.post,
            @params: new Dictionary<string, object?> { ["code"] = code },
            requiresAuth: false,
            success: json => success(AttributesAcheron.@bool(json, "valid") == true),
            failure: _ => failure()
        );
    }

    /// <summary>
    /// Hands the raw reply dictionary to the caller without interpretation.
    /// </summary>
    public void fetchReferralInfo(Action<Dictionary<string, object?>> success, Action<string?> failure)
    {
        this.requestJSON(
            path: "referralInfo",
            method: Acheron.Wrapper.Method.post,
            @params: null,
            requiresAuth: true,
            success: success,
            failure: failure
        );
    }
    
    /// <summary>
    /// Compares version-like strings so that digit runs compare as numbers and other characters
    /// compare one at a time; negative means a is older.
    /// </summary>
    private static int numericCompare(string a, string b)
    {
        var i = 0;
        var j = 0;

        // Stops when either string runs out; the leftover lengths decide the result after the
        // loop.
        while (i < a.Length && j < b.Length)
        {
            // Number runs are only compared as numbers when both sides start a digit at the same
            // point; a digit against a non-digit goes to the character branch.
            if (char.IsAsciiDigit(a[i]) && char.IsAsciiDigit(b[j]))
            {
                // Extract full numeric sequences
                int startA = i;
                int startB = j;

                while (i < a.Length && char.IsAsciiDigit(a[i])) i++;
                while (j < b.Length && char.IsAsciiDigit(b[j])) j++;

                // Leading zeros are dropped so "007" and "7" compare equal; after trimming, the
                // longer run is the larger number, so "10" beats "9".
                string numA = a[startA..i].TrimStart('0');
                string numB = b[startB..j].TrimStart('0');

                // Compare by length first (more digits = larger number)
                if (numA.Length != numB.Length)
                    return numA.Length.CompareTo(numB.Length);

                // Then compare lexicographically
                int cmp = string.CompareOrdinal(numA, numB);
                // Equal runs fall through and the loop continues after them, since i and j have
                // already moved past the digits.
                if (cmp != 0)
                    return cmp;
            }
            else
            {
                // Compare characters directly
                if (a[i] != b[j])
                    return a[i].CompareTo(b[j]);

                // Both indexes advance together because the characters just matched.
                i++;
                j++;
            }
        }

        // If all compared characters are equal, longer string is greater
        return (a.Length - i).CompareTo(b.Length - j);
    }
}
