using System.Collections.Generic;

namespace IxvoTia
{
    /// <summary>
    /// Provider-specific connection information for telephony integrations
    /// </summary>
    public sealed record ConversationProvider
    {
        /// <summary>
        /// The phone associated with the assistant or agent
        /// </summary>
        public string? agentPhoneNo { get; set; }

        /// <summary>
        /// Call identifier
        /// </summary>
        public string? callSid { get; set; }

        /// <summary>
        /// Session identifier
        /// </summary>
        public string? sessionId { get; set; }

        /// <summary>
        /// Conference identifier for group calls
        /// </summary>
        public string? conferenceId { get; set; }

        /// <summary>
        /// Room name
        /// </summary>
        public string? roomName { get; set; }

        /// <summary>
        /// Writes only the identifiers that are not null. Keys are always in camel case, so a
        /// snake-case input does not come back out in the same form.
        /// </summary>
        public Dictionary<string, object?> toJSON()
        {
            var map = new Dictionary<string, object?>();
            if (agentPhoneNo != null) map["agentPhoneNo"] = agentPhoneNo;
            if (callSid != null) map["callSid"] = callSid;
            if (sessionId != null) map["sessionId"] = sessionId;
            if (conferenceId != null) map["conferenceId"] = conferenceId;
            if (roomName != null) map["roomName"] = roomName;
            return map;
        }

        /// <summary>
        /// Accepts each identifier under its camel-case or snake-case key, so maps written by
        /// toJSON and snake-case payloads both parse. Any key not found leaves its property null.
        /// </summary>
        public static ConversationProvider fromJSON(Dictionary<string, object?> atts)
        {
            return new ConversationProvider
            {
                agentPhoneNo = Structs.str(Structs.field(atts, "agentPhoneNo", "agent_phone_no")),
                callSid = Structs.str(Structs.field(atts, "callSid", "call_sid")),
                sessionId = Structs.str(Structs.field(atts, "sessionId", "session_id")),
                conferenceId = Structs.str(Structs.field(atts, "conferenceId", "conference_id")),
                roomName = Structs.str(Structs.field(atts, "roomName", "room_name"))
            };
        }
    }
}
