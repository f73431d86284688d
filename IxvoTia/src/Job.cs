/*
 * Three records hold a job's provider identifiers, an artifact and a voice action, and each one
 * converts itself to and from a string-keyed dictionary. toJSON builds the dictionary by copying
 * only the properties that are not null, under camelCase keys, so an unset value leaves no key at
 * all. fromJSON reads the other way through the Acheron Structs helpers: it fetches each value
 * with Structs.field and converts it with str, integer, date or list. For most properties fromJSON
 * also passes a snake_case name next to the camelCase one, but toJSON only ever writes the
 * camelCase names.
 */
namespace IxvoTia
{
    using System.Collections.Generic;
    using Acheron;

    /// <summary>
    /// Groups three optional identifiers. Because it is a record, two instances are equal when all
    /// three strings are equal.
    /// </summary>
    public sealed record JobProvider
    {
        public string? agentId
        {
            get;
            set;
        }
        public string? runId
        {
            get;
            set;
        }
        public string? sandboxId
        {
            get;
            set;
        }
        /// <summary>
        /// Returns a new dictionary on every call. A provider with all three ids null gives an
        /// empty dictionary, and one with only runId set to "r1" gives the single entry runId →
        /// "r1".
        /// </summary>
        public Dictionary<string, object> toJSON()
        {
            var atts = new Dictionary<string, object>();
            if (agentId != null)
            {
                atts["agentId"] = agentId;
            }
            if (runId != null)
            {
                atts["runId"] = runId;
            }
            if (sandboxId != null)
            {
                atts["sandboxId"] = sandboxId;
            }
            return atts;
        }
        /// <summary>
        /// For each property, passes both the camelCase key and its snake_case spelling to
        /// Structs.field. The keys toJSON writes are the first names in each call here.
        /// </summary>
        public static JobProvider fromJSON(Dictionary<string, object> atts)
        {
            return new JobProvider()
            {
                agentId = Structs.str(Structs.field(atts, "agentId", "agent_id")), 
                runId = Structs.str(Structs.field(atts, "runId", "run_id")), 
                sandboxId = Structs.str(Structs.field(atts, "sandboxId", "sandbox_id"))
            };
        }
    }

    /// <summary>
    /// Title, url and type are single lowercase words, so they read the same in camelCase and
    /// snake_case.
    /// </summary>
    public sealed record JobArtifact
    {
        public string? title
        {
            get;
            set;
        }
        public string? url
        {
            get;
            set;
        }
        public string? type
        {
            get;
            set;
        }
        public Dictionary<string, object> toJSON()
        {
            var atts = new Dictionary<string, object>();
            if (title != null)
            {
                atts["title"] = title;
            }
            if (url != null)
            {
                atts["url"] = url;
            }
            if (type != null)
            {
                atts["type"] = type;
            }
            return atts;
        }
        /// <summary>
        /// Passes null as the second name for all three fields, so "title", "url" and "type" are
        /// the only keys named.
        /// </summary>
        public static JobArtifact fromJSON(Dictionary<string, object> atts)
        {
            return new JobArtifact()
            {
                title = Structs.str(Structs.field(atts, "title", null)), 
                url = Structs.str(Structs.field(atts, "url", null)), 
                type = Structs.str(Structs.field(atts, "type", null))
            };
        }
    }

    /// <summary>
    /// Holds the state of a voice action across execution, delivery and acknowledgment. Record
    /// equality compares the attachments and images lists by reference, so two actions holding
    /// separate lists with identical contents are not equal.
    /// </summary>
    public sealed record JobVoiceAction
    {
        public string? callId
        {
            get;
            set;
        }
        public string? providerCallId
        {
            get;
            set;
        }
        public List<string>? attachments
        {
            get;
            set;
        }
        public List<string>? images
        {
            get;
            set;
        }
        public string? language
        {
            get;
            set;
        }
        public string? origin
        {
            get;
            set;
        }
        public string? deliveryMode
        {
            get;
            set;
        }
        public string? executionState
        {
            get;
            set;
        }
        public Date? executionStartedAt
        {
            get;
            set;
        }
        public string? deliveryState
        {
            get;
            set;
        }
        public string? resultEventId
        {
            get;
            set;
        }
        public string? errorCode
        {
            get;
            set;
        }
        /// <summary>
        /// Stays null, not 0, when no count is set, and that is what lets toJSON leave the key out;
        /// a count of 0 is a real value and is written.
        /// </summary>
        public int? deliveryAttemptCount
        {
            get;
            set;
        }
        public Date? lastDeliveryAt
        {
            get;
            set;
        }
        public Date? acknowledgedAt
        {
            get;
            set;
        }
        public string? acknowledgmentOutcome
        {
            get;
            set;
        }
        /// <summary>
        /// Applies the same null-skipping pattern to all sixteen properties. The attachments and
        /// images lists go into the dictionary as the same List objects, so changing those lists
        /// through the returned dictionary also changes this action.
        /// </summary>
        public Dictionary<string, object> toJSON()
        {
            var atts = new Dictionary<string, object>();
            if (callId != null)
            {
                atts["callId"] = callId;
            }
            if (providerCallId != null)
            {
                atts["providerCallId"] = providerCallId;
            }
            if (attachments != null)
            {
                atts["attachments"] = attachments;
            }
            if (images != null)
            {
                atts["images"] = images;
            }
            if (language != null)
            {
                atts["language"] = language;
            }
            if (origin != null)
            {
                atts["origin"] = origin;
            }
            if (deliveryMode != null)
            {
                atts["deliveryMode"] = deliveryMode;
            }
            if (executionState != null)
            {
                atts["executionState"] = executionState;
            }
            if (executionStartedAt != null)
            {
                atts["executionStartedAt"] = executionStartedAt;
            }
            if (deliveryState != null)
            {
                atts["deliveryState"] = deliveryState;
            }
            if (resultEventId != null)
            {
                atts["resultEventId"] = resultEventId;
            }
            if (errorCode != null)
            {
                atts["errorCode"] = errorCode;
            }
            // A non-null int? is boxed as a plain int, so a count of 3 is stored as a boxed int 3.
            if (deliveryAttemptCount != null)
            {
                atts["deliveryAttemptCount"] = deliveryAttemptCount;
            }
            if (lastDeliveryAt != null)
            {
                atts["lastDeliveryAt"] = lastDeliveryAt;
            }
            if (acknowledgedAt != null)
            {
                atts["acknowledgedAt"] = acknowledgedAt;
            }
            if (acknowledgmentOutcome != null)
            {
                atts["acknowledgmentOutcome"] = acknowledgmentOutcome;
            }
            return atts;
        }
        /// <summary>
        /// Twelve properties pass a snake_case alternate. Attachments, images, language and origin
        /// pass null because they are single words that read the same in both styles. The two lists
        /// are built by applying Structs.str to each element, and the timestamps go through
        /// Structs.date and the count through Structs.integer.
        /// </summary>
        public static JobVoiceAction fromJSON(Dictionary<string, object> atts)
        {
            return new JobVoiceAction()
            {
                callId = Structs.str(Structs.field(atts, "callId", "call_id")), 
                providerCallId = Structs.str(Structs.field(atts, "providerCallId", "provider_call_id")), 
                attachments = Structs.list<string>(Structs.field(atts, "attachments", null), x => Structs.str(x)), 
                images = Structs.list<string>(Structs.field(atts, "images", null), x => Structs.str(x)), 
                language = Structs.str(Structs.field(atts, "language", null)), 
                origin = Structs.str(Structs.field(atts, "origin", null)), 
                deliveryMode = Structs.str(Structs.field(atts, "deliveryMode", "delivery_mode")), 
                executionState = Structs.str(Structs.field(atts, "executionState", "execution_state")), 
                executionStartedAt = Structs.date(Structs.field(atts, "executionStartedAt", "execution_started_at")), 
                deliveryState = Structs.str(Structs.field(atts, "deliveryState", "delivery_state")), 
                resultEventId = Structs.str(Structs.field(atts, "resultEventId", "result_event_id")), 
                errorCode = Structs.str(Structs.field(atts, "errorCode", "error_code")), 
                deliveryAttemptCount = Structs.integer(Structs.field(atts, "deliveryAttemptCount", "delivery_attempt_count")), 
                lastDeliveryAt = Structs.date(Structs.field(atts, "lastDeliveryAt", "last_delivery_at")), 
                acknowledgedAt = Structs.date(Structs.field(atts, "acknowledgedAt", "acknowledged_at")), 
                acknowledgmentOutcome = Structs.str(Structs.field(atts, "acknowledgmentOutcome", "acknowledgment_outcome"))
            };
        }
    }
}
