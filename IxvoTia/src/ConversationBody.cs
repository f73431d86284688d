/*
 * Holds the data of one conversation as a record of nullable fields, and converts it to and from a
 * loosely typed dictionary with string keys. toJSON writes only the fields that are set, under
 * camelCase keys, and passes nested records to their own toJSON. fromJSON builds a new instance by
 * looking up each field through Structs.field with its camelCase name and, for multiword fields, a
 * snake_case alternative. It then converts the value found with the Structs helper that matches
 * the field's type.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

/// <summary>
/// Every property is nullable, so an absent value stays null instead of taking a default. The
/// setters are public, so callers can fill in or change fields after fromJSON returns.
/// </summary>
public sealed record ConversationBody {
    public string? callerId { get; set; }
    public string? userName { get; set; }
    public string? disconnectionReason { get; set; }
    public double? creditsConsumed { get; set; }
    public string? message { get; set; }
    public string? recording { get; set; }
    public List<TranscriptEntry>? transcript { get; set; }
    /// <summary>
    /// Each key maps to a list of numbers, and fromJSON converts every element of that list with
    /// Structs.number through Structs.values.
    /// </summary>
    public Dictionary<string, List<double>>? summaryTimestamps { get; set; }
    public List<string>? otherParticipants { get; set; }
    public Dictionary<string, string>? participantPhoneMap { get; set; }
    public ConversationProvider? provider { get; set; }
    public ConversationFlags? flags { get; set; }
    public ConversationConfig? config { get; set; }
    public string? tier { get; set; }
    public string? activeAssistantId { get; set; }
    public ConnectorVoiceProvenance? connectorProvenance { get; set; }
    /// <summary>
    /// The keys are strings and each value is a nested record, which toJSON and fromJSON convert
    /// one entry at a time.
    /// </summary>
    public Dictionary<string, CallerIdFallbackAttempt>? callerIdFallbacks { get; set; }
    public RecordingProcessing? recordingProcessing { get; set; }
    public string? channel { get; set; }
    public double? contextTokens { get; set; }
    public Dictionary<string, double>? contextParts { get; set; }
    public double? creditsPerMinute { get; set; }
    public CostStruct? actionsCost { get; set; }
    // toJSON
    public Dictionary<string, object?> toJSON() {
        // A null field gets no key at all, so a caller tells a missing field from a present one
        // with ContainsKey, not by a null value. An empty string or empty list is still written,
        // because only null is tested.
        Dictionary<string, object?> result = new();
        if (this.callerId != null) { result["callerId"] = this.callerId; }
        if (this.userName != null) { result["userName"] = this.userName; }
        if (this.disconnectionReason != null) { result["disconnectionReason"] = this.disconnectionReason; }
        if (this.creditsConsumed != null) { result["creditsConsumed"] = this.creditsConsumed; }
        if (this.message != null) { result["message"] = this.message; }
        if (this.recording != null) { result["recording"] = this.recording; }
        // Each transcript entry becomes its own dictionary in a new list. An empty transcript
        // gives an empty list under the key, not a missing key.
        if (this.transcript != null) { result["transcript"] = this.transcript.Select<TranscriptEntry, object?>((TranscriptEntry value) => value.toJSON()).ToList(); }
        // Dictionaries and lists of plain values are stored as the same instance the property
        // holds. Changing that collection inside the returned map also changes it in this record.
        if (this.summaryTimestamps != null) { result["summaryTimestamps"] = this.summaryTimestamps; }
        if (this.otherParticipants != null) { result["otherParticipants"] = this.otherParticipants; }
        if (this.participantPhoneMap != null) { result["participantPhoneMap"] = this.participantPhoneMap; }
        if (this.provider != null) { result["provider"] = this.provider.toJSON(); }
        if (this.flags != null) { result["flags"] = this.flags.toJSON(); }
        if (this.config != null) { result["config"] = this.config.toJSON(); }
        if (this.tier != null) { result["tier"] = this.tier; }
        if (this.activeAssistantId != null) { result["activeAssistantId"] = this.activeAssistantId; }
        if (this.connectorProvenance != null) { result["connectorProvenance"] = this.connectorProvenance.toJSON(); }
        // Keys are kept and only the values are converted. A map with two fallback attempts gives
        // a new two-entry dictionary, each value being that attempt's own toJSON dictionary.
        if (this.callerIdFallbacks != null) { result["callerIdFallbacks"] = this.callerIdFallbacks.ToDictionary<KeyValuePair<string, CallerIdFallbackAttempt>, string, object?>((KeyValuePair<string, CallerIdFallbackAttempt> entry) => entry.Key, (KeyValuePair<string, CallerIdFallbackAttempt> entry) => entry.Value.toJSON()); }
        if (this.recordingProcessing != null) { result["recordingProcessing"] = this.recordingProcessing.toJSON(); }
        if (this.channel != null) { result["channel"] = this.channel; }
        if (this.contextTokens != null) { result["contextTokens"] = this.contextTokens; }
        if (this.contextParts != null) { result["contextParts"] = this.contextParts; }
        if (this.creditsPerMinute != null) { result["creditsPerMinute"] = this.creditsPerMinute; }
        if (this.actionsCost != null) { result["actionsCost"] = this.actionsCost.toJSON(); }
        return result;
    }
    // fromJSON
    public static ConversationBody fromJSON(Dictionary<string, object?> atts) {
        // The second name passed to Structs.field is the property's snake_case spelling. It is
        // null for single-word properties such as message, tier or channel, so only one name is
        // offered for those. Nested values go through Structs.body with the nested type's
        // fromJSON. Collections go through Structs.list, Structs.map or Structs.valueMap with a
        // converter for each element.
        return new ConversationBody {
            callerId = Structs.str(Structs.field(atts, "callerId", "caller_id")),
            userName = Structs.str(Structs.field(atts, "userName", "user_name")),
            disconnectionReason = Structs.str(Structs.field(atts, "disconnectionReason", "disconnection_reason")),
            creditsConsumed = Structs.number(Structs.field(atts, "creditsConsumed", "credits_consumed")),
            message = Structs.str(Structs.field(atts, "message", null)),
            recording = Structs.str(Structs.field(atts, "recording", null)),
            transcript = Structs.list(Structs.field(atts, "transcript", null), (object? value) => Structs.body(value, TranscriptEntry.fromJSON)),
            summaryTimestamps = Structs.map(Structs.field(atts, "summaryTimestamps", "summary_timestamps"), (object? value) => Structs.values(value, Structs.number)),
            otherParticipants = Structs.list(Structs.field(atts, "otherParticipants", "other_participants"), Structs.str),
            participantPhoneMap = Structs.map(Structs.field(atts, "participantPhoneMap", "participant_phone_map"), Structs.str),
            provider = Structs.body(Structs.field(atts, "provider", null), ConversationProvider.fromJSON),
            flags = Structs.body(Structs.field(atts, "flags", null), ConversationFlags.fromJSON),
            config = Structs.body(Structs.field(atts, "config", null), ConversationConfig.fromJSON),
            tier = Structs.str(Structs.field(atts, "tier", null)),
            activeAssistantId = Structs.str(Structs.field(atts, "activeAssistantId", "active_assistant_id")),
            connectorProvenance = Structs.body(Structs.field(atts, "connectorProvenance", "connector_provenance"), ConnectorVoiceProvenance.fromJSON),
            callerIdFallbacks = Structs.map(Structs.field(atts, "callerIdFallbacks", "caller_id_fallbacks"), (object? value) => Structs.body(value, CallerIdFallbackAttempt.fromJSON)),
            recordingProcessing = Structs.body(Structs.field(atts, "recordingProcessing", "recording_processing"), RecordingProcessing.fromJSON),
            channel = Structs.str(Structs.field(atts, "channel", null)),
            contextTokens = Structs.number(Structs.field(atts, "contextTokens", "context_tokens")),
            contextParts = Structs.valueMap(Structs.field(atts, "contextParts", "context_parts"), Structs.number),
            creditsPerMinute = Structs.number(Structs.field(atts, "creditsPerMinute", "credits_per_minute")),
            actionsCost = Structs.body(Structs.field(atts, "actionsCost", "actions_cost"), CostStruct.fromJSON) };
    }
}
