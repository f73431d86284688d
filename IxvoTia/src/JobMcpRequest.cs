/*
 * Holds the fields of a job request and converts them to and from a string-keyed dictionary.
 * toJSON emits only the properties that are set, under camelCase keys. fromJSON builds a new
 * record by reading each property through Structs.field and converting the value with the matching
 * Structs helper. Each read passes a camelCase key, plus a snake_case alternative where one
 * exists.
 */
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public sealed record JobMcpRequest
{
    public string host { get; set; }                = null;
    public string? clientId { get; set; }           = null;
    public string? executionState { get; set; }     = null;
    public Date? executionStartedAt { get; set; }   = null;
    public List<string>? callIds { get; set; }      = null;
    public string? errorCode { get; set; }          = null;

    public Dictionary<string, object> toJSON()
    {
        Dictionary<string, object> atts = new Dictionary<string, object>();
        if (host != null)                atts["host"]              = host;
        if (clientId != null)            atts["clientId"]          = clientId;
        if (executionState != null)      atts["executionState"]    = executionState;
        // executionStartedAt is stored as the Date object itself, and callIds as the same list
        // reference, so later changes to that list show up in the returned dictionary.
        if (executionStartedAt != null)   atts["executionStartedAt"]= executionStartedAt;
        if (callIds != null)             atts["callIds"]           = callIds;
        if (errorCode != null)           atts["errorCode"]         = errorCode;
        return atts;
    }

    public static JobMcpRequest fromJSON(Dictionary<string, object> atts) => new JobMcpRequest
    {
        host                = Structs.str(Structs.field(atts, "host", null)),
        clientId           = Structs.str(Structs.field(atts, "clientId", "client_id")),
        executionState     = Structs.str(Structs.field(atts, "executionState", "execution_state")),
        executionStartedAt = Structs.date(Structs.field(atts, "executionStartedAt", "execution_started_at")),
        callIds            = Structs.list<string>(Structs.field(atts, "callIds", "call_ids"), Structs.str),
        errorCode          = Structs.str(Structs.field(atts, "errorCode", "error_code"))
    };
}
