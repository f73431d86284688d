/*
 * Holds the data attached to one conversation and converts it to and from a string-keyed
 * dictionary. toJSON builds that dictionary from only the members that are set, and hands nested
 * records such as the provider, flags, config and fallback attempts to their own toJSON. fromJSON
 * works the other way: it reads each member through the Structs helpers and passes nested
 * dictionaries to the matching type's fromJSON. The two methods share no state, and each call
 * builds its own new dictionary or new record.
 */
using System.Linq;
using System.Collections.Generic;

namespace IxvoTia
{
    /// <summary>
    /// Dynamic data attached to conversations
    /// </summary>
    public sealed record ConversationBody
    {
        /// <summary>
        /// Caller's phone number
        /// </summary>
        public string? callerId { get; set; }

        /// <summary>
        /// Caller's name
        /// </summary>
        public string? userName { get; set; }

        /// <summary>
        /// Reason for call disconnection
        /// </summary>
        public string? disconnectionReason { get; set; }

        /// <summary>
        /// Credits consumed in this conversation
        /// </summary>
        public double? creditsConsumed { get; set; }

        /// <summary>
        /// System or end-of-conversation message
        /// </summary>
        public string? message { get; set; }

        /// <summary>
        /// Recording URL
        /// </summary>
        public string? recording { get; set; }

        /// <summary>
        /// Conversation transcript
        /// </summary>
        public List<TranscriptEntry>? transcript { get; set; }

        /// <summary>
        /// Timestamps for summary points
        /// </summary>
        public Dictionary<string, List<double>>? summaryTimestamps { get; set; }

        /// <summary>
        /// Other participant names in group calls
        /// </summary>
        public List<string>? otherParticipants { get; set; }

        /// <summary>
        /// Phone numbers for other participants in group calls
        /// </summary>
        public Dictionary<string, string>? participantPhoneMap { get; set; }

        /// <summary>
        /// Provider-specific data for active call management
        /// </summary>
        public ConversationProvider? provider { get; set; }

        /// <summary>
        /// Conversation state flags
        /// </summary>
        public ConversationFlags? flags { get; set; }

        /// <summary>
        /// Runtime configuration for this conversation
        /// </summary>
        public ConversationConfig? config { get; set; }

        /// <summary>
        /// Pricing tier
        /// </summary>
        public string? tier { get; set; }

        /// <summary>
        /// ID of the assistant that handled this conversation
        /// </summary>
        public string? activeAssistantId { get; set; }

        /// <summary>
        /// Connector voice provenance
        /// </summary>
        public ConnectorVoiceProvenance? connectorProvenance { get; set; }

        /// <summary>
        /// Caller ID fallback attempts, keyed by route
        /// </summary>
        public Dictionary<string, CallerIdFallbackAttempt>? callerIdFallbacks { get; set; }

        /// <summary>
        /// Recording processing state
        /// </summary>
        public RecordingProcessing? recordingProcessing { get; set; }

        /// <summary>
        /// Channel the conversation came in on
        /// </summary>
        public string? channel { get; set; }

        /// <summary>
        /// Produces a new dictionary keyed by the camelCase member names. A member that is null is
        /// left out entirely rather than written as a null value, so a record with nothing set
        /// yields an empty dictionary.
        /// </summary>
        public Dictionary<string, object?> toJSON()
        {
            var map = new Dictionary<string, object?>();
            if (callerId != null) map["callerId"] = callerId;
            if (userName != null) map["userName"] = userName;
            if (disconnectionReason != null) map["disconnectionReason"] = disconnectionReason;
            // The nullable double is tested with HasValue, so a set value of 0 is still written
            // while an unset one is skipped.
            if (creditsConsumed.HasValue) map["creditsConsumed"] = creditsConsumed;
            if (message != null) map["message"] = message;
            if (recording != null) map["recording"] = recording;
            // Each transcript entry becomes its own dictionary through its toJSON, collected into
            // a new list of object. An empty transcript list still produces the key, with an empty
            // list.
            if (transcript != null) map["transcript"] = transcript.Select(value => (object)value.toJSON()).ToList();
            // This and the next two collections are stored as the same instances the record holds,
            // not converted. Changing them after this call therefore also changes what the
            // returned dictionary contains.
            if (summaryTimestamps != null) map["summaryTimestamps"] = summaryTimestamps;
            if (otherParticipants != null) map["otherParticipants"] = otherParticipants;
            if (participantPhoneMap != null) map["participantPhoneMap"] = participantPhoneMap;
            // Nested records are written as the dictionaries returned by their own toJSON, not as
            // the record objects themselves.
            if (provider != null) map["provider"] = provider.toJSON();
            if (flags != null) map["flags"] = flags.toJSON();
            if (config != null) map["config"] = config.toJSON();
            if (tier != null) map["tier"] = tier;
            if (activeAssistantId != null) map["activeAssistantId"] = activeAssistantId;
            if (connectorProvenance != null) map["connectorProvenance"] = connectorProvenance.toJSON();
            // Keeps each route key as it stands and replaces each attempt with its toJSON
            // dictionary, building a new dictionary of object? values.
            if (callerIdFallbacks != null) map["callerIdFallbacks"] = callerIdFallbacks.ToDictionary(entry => entry.Key, entry => (object?)entry.Value.toJSON());
            if (recordingProcessing != null) map["recordingProcessing"] = recordingProcessing.toJSON();
            if (channel != null) map["channel"] = channel;
            return map;
        }

        /// <summary>
        /// Builds a new record from atts. Each member is looked up with Structs.field, which
        /// receives the camelCase key and, for multi-word names, a snake_case spelling as well;
        /// single-word names pass null as the second key.
        /// </summary>
        public static ConversationBody fromJSON(Dictionary<string, object?> atts)
        {
            // The Structs helpers then shape each value: str for text, number for the credit
            // amount and each timestamp in the lists, list and map for collections, and body
            // paired with a type's fromJSON for nested records, including each transcript entry
            // and each fallback attempt value.
            return new ConversationBody
            {
                callerId = Structs.str(Structs.field(atts, "callerId", "caller_id")),
                userName = Structs.str(Structs.field(atts, "userName", "user_name")),
                disconnectionReason = Structs.str(Structs.field(atts, "disconnectionReason", "disconnection_reason")),
                creditsConsumed = Structs.number(Structs.field(atts, "creditsConsumed", "credits_consumed")),
                message = Structs.str(Structs.field(atts, "message", null)),
                recording = Structs.str(Structs.field(atts, "recording", null)),
                transcript = Structs.list(Structs.field(atts, "transcript", null), value => Structs.body(value, TranscriptEntry.fromJSON)),
                summaryTimestamps = Structs.map(Structs.field(atts, "summaryTimestamps", "summary_timestamps"), value => Structs.values(value, Structs.number)),
                otherParticipants = Structs.list(Structs.field(atts, "otherParticipants", "other_participants"), Structs.str),
                participantPhoneMap = Structs.map(Structs.field(atts, "participantPhoneMap", "participant_phone_map"), Structs.str),
                provider = Structs.body(Structs.field(atts, "provider", null), ConversationProvider.fromJSON),
                flags = Structs.body(Structs.field(atts, "flags", null), ConversationFlags.fromJSON),
                config = Structs.body(Structs.field(atts, "config", null), ConversationConfig.fromJSON),
                tier = Structs.str(Structs.field(atts, "tier", null)),
                activeAssistantId = Structs.str(Structs.field(atts, "activeAssistantId", "active_assistant_id")),
                connectorProvenance = Structs.body(Structs.field(atts, "connectorProvenance", "connector_provenance"), ConnectorVoiceProvenance.fromJSON),
                callerIdFallbacks = Structs.map(Structs.field(atts, "callerIdFallbacks", "caller_id_fallbacks"), value =>
                    Structs.body(value, CallerIdFallbackAttempt.fromJSON)),
                recordingProcessing = Structs.body(Structs.field(atts, "recordingProcessing", "recording_processing"), RecordingProcessing.fromJSON),
                channel = Structs.str(Structs.field(atts, "channel", null))
            };
        }
    }
}
