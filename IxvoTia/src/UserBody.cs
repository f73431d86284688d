/*
 * Holds a user's stored profile, billing, usage and connection data as nullable properties, and
 * converts it to and from a string-keyed dictionary of plain values. toJSON goes through the
 * properties in a fixed order and writes only those that are not null, under camelCase keys. It
 * turns nested records, lists of records and the McpConnection map into dictionaries through each
 * type's own toJSON. fromJSON builds a new instance by reading every key through helpers imported
 * statically from Structs. Most keys are passed to field under both a camelCase and a snake_case
 * spelling.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Acheron;
using static IxvoTia.Structs;

namespace IxvoTia;

public sealed record UserBody
{
    public UserSettings? settings { get; set; }

    public List<MemoryStruct>? memory { get; set; }

    public Carrier? carrier { get; set; }

    public Iap? iap { get; set; }

    public Dictionary<string, string>? pushTokens { get; set; }

    public int? voiceCloneLimit { get; set; }

    public List<string>? alternatePhoneNos { get; set; }

    public Referral? referral { get; set; }

    public string? email { get; set; }

    public Acheron.Date? emailVerifiedAt { get; set; }

    public string? emailSource { get; set; }

    public string? signupProvider { get; set; }

    public Acquisition? acquisition { get; set; }

    public Setup? setup { get; set; }

    public string? pronunciation { get; set; }

    public string? timezone { get; set; }

    public string? pendingEmail { get; set; }

    public string? pendingEmailTokenHash { get; set; }

    /// <summary>
    /// Stays a string in both directions; unlike emailVerifiedAt, neither method reads it through
    /// date.
    /// </summary>
    public string? pendingEmailExpiresAt { get; set; }

    public List<InboundRoadStruct>? inboundRoads { get; set; }

    /// <summary>
    /// Also a plain string that neither conversion parses.
    /// </summary>
    public string? complimentaryProUntil { get; set; }

    public string? firstTextStage { get; set; }

    public Dictionary<string, string>? assistantFolders { get; set; }

    public StripeBillingDetails? stripeBilling { get; set; }

    public List<PurchasedCreditEntry>? purchasedCredits { get; set; }

    public string? subscriptionTerm { get; set; }

    /// <summary>
    /// Read back through values with integer, not through list like the other lists.
    /// </summary>
    public List<int>? revokedSessions { get; set; }

    public GoogleBillingDetails? googleBilling { get; set; }

    public List<WorkStream>? workStreams { get; set; }

    public Dictionary<string, McpConnection>? mcpConnections { get; set; }

    public UsageMeter? usage { get; set; }

    public UsageWarnings? usageWarnings { get; set; }

    public string? devicePhoto { get; set; }

    /// <summary>
    /// A null property gives no key at all, while an empty list or dictionary is still written. For
    /// example, memory = [] yields "memory": [], but memory = null leaves "memory" out of the map.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        // Starts empty, so a body with every property null serialises to an empty dictionary.
        Dictionary<string, object?> atts = [];
        if (settings != null) { atts["settings"] = settings.toJSON(); }
        if (memory != null)
        {
            // The cast to object? makes the value a List<object?> of per-item dictionaries rather
            // than a list of MemoryStruct.
            atts["memory"] = memory.Select(value => (object?)value.toJSON()).ToList();
        }
        if (carrier != null) { atts["carrier"] = carrier.toJSON(); }
        if (iap != null) { atts["iap"] = iap.toJSON(); }
        // The same dictionary instance goes into the map, so later changes to pushTokens show
        // through the returned dictionary; alternatePhoneNos, assistantFolders and revokedSessions
        // are stored the same way.
        if (pushTokens != null) { atts["pushTokens"] = pushTokens; }
        // Goes in as a boxed int, not a nested dictionary.
        if (voiceCloneLimit != null) { atts["voiceCloneLimit"] = voiceCloneLimit; }
        if (alternatePhoneNos != null) { atts["alternatePhoneNos"] = alternatePhoneNos; }
        if (referral != null) { atts["referral"] = referral.toJSON(); }
        if (email != null) { atts["email"] = email; }
        // The Acheron.Date value goes in as it is, with no toJSON call, unlike the nested record
        // properties.
        if (emailVerifiedAt != null) { atts["emailVerifiedAt"] = emailVerifiedAt; }
        if (emailSource != null) { atts["emailSource"] = emailSource; }
        if (signupProvider != null) { atts["signupProvider"] = signupProvider; }
        if (acquisition != null) { atts["acquisition"] = acquisition.toJSON(); }
        if (setup != null) { atts["setup"] = setup.toJSON(); }
        if (pronunciation != null) { atts["pronunciation"] = pronunciation; }
        if (timezone != null) { atts["timezone"] = timezone; }
        if (pendingEmail != null) { atts["pendingEmail"] = pendingEmail; }
        if (pendingEmailTokenHash != null) { atts["pendingEmailTokenHash"] = pendingEmailTokenHash; }
        if (pendingEmailExpiresAt != null) { atts["pendingEmailExpiresAt"] = pendingEmailExpiresAt; }
        if (inboundRoads != null)
        {
            atts["inboundRoads"] = inboundRoads.Select(value => (object?)value.toJSON()).ToList();
        }
        if (complimentaryProUntil != null) { atts["complimentaryProUntil"] = complimentaryProUntil; }
        if (firstTextStage != null) { atts["firstTextStage"] = firstTextStage; }
        if (assistantFolders != null) { atts["assistantFolders"] = assistantFolders; }
        if (stripeBilling != null) { atts["stripeBilling"] = stripeBilling.toJSON(); }
        if (purchasedCredits != null)
        {
            atts["purchasedCredits"] = purchasedCredits.Select(value => (object?)value.toJSON()).ToList();
        }
        if (subscriptionTerm != null) { atts["subscriptionTerm"] = subscriptionTerm; }
        if (revokedSessions != null) { atts["revokedSessions"] = revokedSessions; }
        if (googleBilling != null) { atts["googleBilling"] = googleBilling.toJSON(); }
        if (workStreams != null)
        {
            atts["workStreams"] = workStreams.Select(value => (object?)value.toJSON()).ToList();
        }
        if (mcpConnections != null)
        {
            // Builds a new dictionary with the same keys and each connection converted. For
            // example, {"a": connA} becomes {"a": connA.toJSON()}. The original mcpConnections
            // dictionary is left as it is.
            atts["mcpConnections"] = mcpConnections.ToDictionary(keySelector: entry => entry.Key, elementSelector: entry => (object?)entry.Value.toJSON());
        }
        if (usage != null) { atts["usage"] = usage.toJSON(); }
        if (usageWarnings != null) { atts["usageWarnings"] = usageWarnings.toJSON(); }
        if (devicePhoto != null) { atts["devicePhoto"] = devicePhoto; }
        // Keys are always the camelCase spellings, which are also the first names fromJSON passes
        // to field.
        return atts;
    }

    /// <summary>
    /// Assigns every property in the same order as toJSON, each from its own key lookup, and never
    /// reads the property it just set. The returned object is always a new instance, even when atts
    /// holds none of the keys.
    /// </summary>
    public static UserBody fromJSON(Dictionary<string, object?> atts)
    {
        UserBody result = new();
        // Single-word keys such as settings, memory, carrier, iap, email, timezone and usage are
        // looked up under one name only.
        result.settings = body<UserSettings>(field(atts, "settings"), UserSettings.fromJSON);
        // Each list element goes through body with MemoryStruct.fromJSON, the same pattern used
        // for inboundRoads, purchasedCredits and workStreams.
        result.memory = list<MemoryStruct>(field(atts, "memory"), value => body<MemoryStruct>(value, MemoryStruct.fromJSON));
        result.carrier = body<Carrier>(field(atts, "carrier"), Carrier.fromJSON);
        result.iap = body<Iap>(field(atts, "iap"), Iap.fromJSON);
        // Both the camelCase and snake_case names go to field; the string values go through str.
        result.pushTokens = map<string>(field(atts, "pushTokens", "push_tokens"), str);
        result.voiceCloneLimit = integer(field(atts, "voiceCloneLimit", "voice_clone_limit"));
        result.alternatePhoneNos = list<string>(field(atts, "alternatePhoneNos", "alternate_phone_nos"), str);
        result.referral = body<Referral>(field(atts, "referral"), Referral.fromJSON);
        result.email = str(field(atts, "email"));
        // The one property read through date, matching the Acheron.Date type that toJSON writes
        // unchanged.
        result.emailVerifiedAt = date(field(atts, "emailVerifiedAt", "email_verified_at"));
        result.emailSource = str(field(atts, "emailSource", "email_source"));
        result.signupProvider = str(field(atts, "signupProvider", "signup_provider"));
        result.acquisition = body<Acquisition>(field(atts, "acquisition"), Acquisition.fromJSON);
        result.setup = body<Setup>(field(atts, "setup"), Setup.fromJSON);
        result.pronunciation = str(field(atts, "pronunciation"));
        result.timezone = str(field(atts, "timezone"));
        result.pendingEmail = str(field(atts, "pendingEmail", "pending_email"));
        result.pendingEmailTokenHash = str(field(atts, "pendingEmailTokenHash", "pending_email_token_hash"));
        result.pendingEmailExpiresAt = str(field(atts, "pendingEmailExpiresAt", "pending_email_expires_at"));
        result.inboundRoads = list<InboundRoadStruct>(field(atts, "inboundRoads", "inbound_roads"), value => body<InboundRoadStruct>(value, InboundRoadStruct.fromJSON));
        result.complimentaryProUntil = str(field(atts, "complimentaryProUntil", "complimentary_pro_until"));
        result.firstTextStage = str(field(atts, "firstTextStage", "first_text_stage"));
        result.assistantFolders = map<string>(field(atts, "assistantFolders", "assistant_folders"), str);
        result.stripeBilling = body<StripeBillingDetails>(field(atts, "stripeBilling", "stripe_billing"), StripeBillingDetails.fromJSON);
        result.purchasedCredits = list<PurchasedCreditEntry>(field(atts, "purchasedCredits", "purchased_credits"), value => body<PurchasedCreditEntry>(value, PurchasedCreditEntry.fromJSON));
        result.subscriptionTerm = str(field(atts, "subscriptionTerm", "subscription_term"));
        // Goes through values with integer for each item, where other lists use list.
        result.revokedSessions = values<int>(field(atts, "revokedSessions", "revoked_sessions"), integer);
        result.googleBilling = body<GoogleBillingDetails>(field(atts, "googleBilling", "google_billing"), GoogleBillingDetails.fromJSON);
        result.workStreams = list<WorkStream>(field(atts, "workStreams", "work_streams"), value => body<WorkStream>(value, WorkStream.fromJSON));
        // Each map value goes through body with McpConnection.fromJSON, mirroring the per-entry
        // toJSON on the way out.
        result.mcpConnections = map<McpConnection>(field(atts, "mcpConnections", "mcp_connections"), value => body<McpConnection>(value, McpConnection.fromJSON));
        result.usage = body<UsageMeter>(field(atts, "usage"), UsageMeter.fromJSON);
        result.usageWarnings = body<UsageWarnings>(field(atts, "usageWarnings", "usage_warnings"), UsageWarnings.fromJSON);
        result.devicePhoto = str(field(atts, "devicePhoto", "device_photo"));
        // Properties whose helper returned null stay null, so toJSON on this result leaves those
        // keys out.
        return result;
    }
}
