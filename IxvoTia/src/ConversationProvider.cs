/*
 * Holds five optional string identifiers of a conversation's provider and converts them to and
 * from a string-keyed dictionary, in the same way as ConversationBody. Unset fields are left out
 * on output, and each field is read by its camelCase or snake_case name.
 */
using System.Collections.Generic;

namespace IxvoTia;

/** Provider */
public sealed record ConversationProvider {
    public string? agentPhoneNo { get; set; }
    public string? callSid { get; set; }
    public string? sessionId { get; set; }
    public string? conferenceId { get; set; }
    public string? roomName { get; set; }
    // toJSON
    public Dictionary<string, object?> toJSON() {
        // Only non-null strings are written, so a record with only callSid set gives a one-entry
        // dictionary.
        Dictionary<string, object?> result = new();
        if (this.agentPhoneNo != null) { result["agentPhoneNo"] = this.agentPhoneNo; }
        if (this.callSid != null) { result["callSid"] = this.callSid; }
        if (this.sessionId != null) { result["sessionId"] = this.sessionId; }
        if (this.conferenceId != null) { result["conferenceId"] = this.conferenceId; }
        if (this.roomName != null) { result["roomName"] = this.roomName; }
        return result;
    }
    // fromJSON
    public static ConversationProvider fromJSON(Dictionary<string, object?> atts) {
        // Every field here has a multiword name, so each lookup passes both spellings, for example
        // callSid and call_sid.
        return new ConversationProvider {
            agentPhoneNo = Structs.str(Structs.field(atts, "agentPhoneNo", "agent_phone_no")),
            callSid = Structs.str(Structs.field(atts, "callSid", "call_sid")),
            sessionId = Structs.str(Structs.field(atts, "sessionId", "session_id")),
            conferenceId = Structs.str(Structs.field(atts, "conferenceId", "conference_id")),
            roomName = Structs.str(Structs.field(atts, "roomName", "room_name")) };
    }
}
