/*
 * Converts call transcript entries and connector and caller-ID records between typed objects and
 * loosely typed string-keyed dictionaries, in both directions. Each record's toJSON writes only
 * non-null properties, under camelCase keys, so an unset property leaves no key at all rather than
 * a null entry. Each fromJSON reads every property through Structs.field, passing the camelCase
 * key and, for multi-word names, a snake_case alternative, then converts the raw value with the
 * Structs helper for that property's type. ConnectorVoiceProvenance nests ConnectorSourceSnapshot,
 * writing each source through its toJSON and reading each through
 * ConnectorSourceSnapshot.fromJSON.
 */
namespace IxvoTia;

/// <summary>
/// Record equality compares the List-typed timeRange by reference, so two entries whose ranges hold
/// the same numbers in different list instances are not equal.
/// </summary>
public sealed record TranscriptEntry() {
    public string? role { get; set; }
    public string? text { get; set; }
    public double? timestamp { get; set; }
    public List<double>? timeRange { get; set; }
    public string? announcementType { get; set; }
    public string? phoneNumber { get; set; }
    public string? speakerId { get; set; }
    public string? speakerLabel { get; set; }
    public string? toolName { get; set; }
    public string? participantPhone { get; set; }
    public string? modelTier { get; set; }
    public string? currentModel { get; set; }
    public string? reason { get; set; }
    public string? assistantId { get; set; }
    public string? toAssistantId { get; set; }
    public string? transcriptId { get; set; }
    public string? translatedText { get; set; }
    public string? sourceLanguage { get; set; }
    public string? translationLanguage { get; set; }
    public string? translationState { get; set; }
    public bool? isFinal { get; set; }

    /// <summary>
    /// Builds a new dictionary on each call and writes only camelCase keys, even for properties
    /// that fromJSON also accepts under snake_case names.
    /// </summary>
    public Dictionary<string, object?> toJSON() {
        var r = new Dictionary<string, object?>();
        if (role is not null) r["role"] = role;
        if (text is not null) r["text"] = text;
        if (timestamp is not null) r["timestamp"] = timestamp;
        // The list itself is stored, not a copy, so changes made through the dictionary's entry
        // show up in timeRange, and the reverse.
        if (timeRange is not null) r["timeRange"] = timeRange;
        if (announcementType is not null) r["announcementType"] = announcementType;
        if (phoneNumber is not null) r["phoneNumber"] = phoneNumber;
        if (speakerId is not null) r["speakerId"] = speakerId;
        if (speakerLabel is not null) r["speakerLabel"] = speakerLabel;
        if (toolName is not null) r["toolName"] = toolName;
        if (participantPhone is not null) r["participantPhone"] = participantPhone;
        if (modelTier is not null) r["modelTier"] = modelTier;
        if (currentModel is not null) r["currentModel"] = currentModel;
        if (reason is not null) r["reason"] = reason;
        if (assistantId is not null) r["assistantId"] = assistantId;
        if (toAssistantId is not null) r["toAssistantId"] = toAssistantId;
        if (transcriptId is not null) r["transcriptId"] = transcriptId;
        if (translatedText is not null) r["translatedText"] = translatedText;
        if (sourceLanguage is not null) r["sourceLanguage"] = sourceLanguage;
        if (translationLanguage is not null) r["translationLanguage"] = translationLanguage;
        if (translationState is not null) r["translationState"] = translationState;
        // Only null is skipped, so an isFinal of false is still written as a key.
        if (isFinal is not null) r["isFinal"] = isFinal;
        return r;
    }

    /// <summary>
    /// Single-word properties such as role, text, timestamp and reason pass null as the alternative
    /// key because their name has no separate snake_case form. timeRange is converted element by
    /// element, with Structs.values applying Structs.number to each item.
    /// </summary>
    public static TranscriptEntry fromJSON(Dictionary<string, object?> atts) {
        return new TranscriptEntry {
            role = Structs.str(Structs.field(atts, "role", null)),
            text = Structs.str(Structs.field(atts, "text", null)),
            timestamp = Structs.number(Structs.field(atts, "timestamp", null)),
            timeRange = Structs.values(Structs.field(atts, "timeRange", "time_range"), Structs.number),
            announcementType = Structs.str(Structs.field(atts, "announcementType", "announcement_type")),
            phoneNumber = Structs.str(Structs.field(atts, "phoneNumber", "phone_number")),
            speakerId = Structs.str(Structs.field(atts, "speakerId", "speaker_id")),
            speakerLabel = Structs.str(Structs.field(atts, "speakerLabel", "speaker_label")),
            toolName = Structs.str(Structs.field(atts, "toolName", "tool_name")),
            participantPhone = Structs.str(Structs.field(atts, "participantPhone", "participant_phone")),
            modelTier = Structs.str(Structs.field(atts, "modelTier", "model_tier")),
            currentModel = Structs.str(Structs.field(atts, "currentModel", "current_model")),
            reason = Structs.str(Structs.field(atts, "reason", null)),
            assistantId = Structs.str(Structs.field(atts, "assistantId", "assistant_id")),
            toAssistantId = Structs.str(Structs.field(atts, "toAssistantId", "to_assistant_id")),
            transcriptId = Structs.str(Structs.field(atts, "transcriptId", "transcript_id")),
            translatedText = Structs.str(Structs.field(atts, "translatedText", "translated_text")),
            sourceLanguage = Structs.str(Structs.field(atts, "sourceLanguage", "source_language")),
            translationLanguage = Structs.str(Structs.field(atts, "translationLanguage", "translation_language")),
            translationState = Structs.str(Structs.field(atts, "translationState", "translation_state")),
            isFinal = Structs.boolean(Structs.field(atts, "isFinal", "is_final")),
        };
    }
}

/// <summary>
/// Holds one connector's identifier, generation string and requireRuntime flag. It follows the same
/// null-skipping pattern as TranscriptEntry, so a requireRuntime of false is still written.
/// </summary>
public sealed record ConnectorSourceSnapshot() {
    public string? connectorId { get; set; }
    public string? generation { get; set; }
    public bool? requireRuntime { get; set; }

    public Dictionary<string, object?> toJSON() {
        var r = new Dictionary<string, object?>();
        if (connectorId is not null) r["connectorId"] = connectorId;
        if (generation is not null) r["generation"] = generation;
        if (requireRuntime is not null) r["requireRuntime"] = requireRuntime;
        return r;
    }

    public static ConnectorSourceSnapshot fromJSON(Dictionary<string, object?> atts) {
        return new ConnectorSourceSnapshot {
            connectorId = Structs.str(Structs.field(atts, "connectorId", "connector_id")),
            generation = Structs.str(Structs.field(atts, "generation", null)),
            requireRuntime = Structs.boolean(Structs.field(atts, "requireRuntime", "require_runtime")),
        };
    }
}

public sealed record ConnectorVoiceProvenance() {
    /// <summary>
    /// Nothing here keeps connectorIds in step with the connectorId values inside sources; the two
    /// lists are written and read independently.
    /// </summary>
    public List<string>? connectorIds { get; set; }
    public List<ConnectorSourceSnapshot>? sources { get; set; }

    public Dictionary<string, object?> toJSON() {
        var r = new Dictionary<string, object?>();
        // Like timeRange, the list is stored by reference, not copied.
        if (connectorIds is not null) r["connectorIds"] = connectorIds;
        // Each snapshot becomes its own dictionary in a new list, so the output holds plain
        // dictionaries rather than snapshot records.
        if (sources is not null) r["sources"] = sources.Select(v => (object?)v.toJSON()).ToList();
        return r;
    }

    public static ConnectorVoiceProvenance fromJSON(Dictionary<string, object?> atts) {
        // Each sources element goes through Structs.body with ConnectorSourceSnapshot.fromJSON,
        // the reverse of the per-element toJSON above.
        return new ConnectorVoiceProvenance {
            connectorIds = Structs.list(Structs.field(atts, "connectorIds", "connector_ids"), Structs.str),
            sources = Structs.list(Structs.field(atts, "sources", null), v => Structs.body(v, ConnectorSourceSnapshot.fromJSON)),
        };
    }
}

public sealed record CallerIdFallbackAttempt() {
    /// <summary>
    /// claimedAt is carried as a string and never parsed here, so its format passes through
    /// unchanged.
    /// </summary>
    public string? claimedAt { get; set; }
    public string? status { get; set; }
    public string? callSid { get; set; }

    public Dictionary<string, object?> toJSON() {
        var r = new Dictionary<string, object?>();
        if (claimedAt is not null) r["claimedAt"] = claimedAt;
        if (status is not null) r["status"] = status;
        if (callSid is not null) r["callSid"] = callSid;
        return r;
    }

    public static CallerIdFallbackAttempt fromJSON(Dictionary<string, object?> atts) {
        return new CallerIdFallbackAttempt {
            claimedAt = Structs.str(Structs.field(atts, "claimedAt", "claimed_at")),
            status = Structs.str(Structs.field(atts, "status", null)),
            callSid = Structs.str(Structs.field(atts, "callSid", "call_sid")),
        };
    }
}
