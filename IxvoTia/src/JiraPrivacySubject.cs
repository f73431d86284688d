/*
 * Two records of optional string fields convert to and from string-keyed dictionaries: one holds a
 * privacy subject's account, times, erasure flag and labels, the other who owns a thread, by what
 * route and over what span. Each toJSON writes camelCase keys and leaves out any null field, so
 * absent values stay absent instead of being stored as explicit nulls. Each fromJSON passes
 * Structs.field the camelCase key plus a snake_case spelling where one exists, and always returns
 * a new record, leaving unreadable fields null.
 */
using System.Collections.Generic;

namespace IxvoTia;

public sealed record JiraPrivacySubject
{
    public string? accountId { get; set; }

    /// <summary>
    /// Times here are kept as raw strings; nothing in this record parses or validates them.
    /// </summary>
    public string? retrievedAt { get; set; }

    public string? nextReportAt { get; set; }

    public string? pendingErasure { get; set; }

    public List<string>? labels { get; set; }

    public Dictionary<string, object?> toJSON()
    {
        var result = new Dictionary<string, object?>();
        if (accountId != null) result["accountId"] = accountId;
        if (retrievedAt != null) result["retrievedAt"] = retrievedAt;
        if (nextReportAt != null) result["nextReportAt"] = nextReportAt;
        if (pendingErasure != null) result["pendingErasure"] = pendingErasure;
        // The dictionary gets the same list instance, not a copy, so later edits to that list also
        // change this record.
        if (labels != null) result["labels"] = labels;
        return result;
    }

    public static JiraPrivacySubject fromJSON(Dictionary<string, object?> atts)
    {
        // Each labels element goes through Structs.str; the ! only silences the nullable warning
        // and filters nothing out.
        return new JiraPrivacySubject
        {
            accountId = Structs.str(Structs.field(atts, "accountId", "account_id")),
            retrievedAt = Structs.str(Structs.field(atts, "retrievedAt", "retrieved_at")),
            nextReportAt = Structs.str(Structs.field(atts, "nextReportAt", "next_report_at")),
            pendingErasure = Structs.str(Structs.field(atts, "pendingErasure", "pending_erasure")),
            labels = Structs.list(Structs.field(atts, "labels", null), v => Structs.str(v)!),
        };
    }
}

public sealed record ThreadOwner
{
    public string? threadKey { get; set; }

    public string? kind { get; set; }

    public string? label { get; set; }

    public string? assistantId { get; set; }

    public string? streamId { get; set; }

    public string? via { get; set; }

    /// <summary>
    /// at and until are unparsed strings, so nothing here checks that until comes after at.
    /// </summary>
    public string? at { get; set; }

    public string? until { get; set; }

    public Dictionary<string, object?> toJSON()
    {
        var result = new Dictionary<string, object?>();
        if (threadKey != null) result["threadKey"] = threadKey;
        if (kind != null) result["kind"] = kind;
        if (label != null) result["label"] = label;
        if (assistantId != null) result["assistantId"] = assistantId;
        if (streamId != null) result["streamId"] = streamId;
        if (via != null) result["via"] = via;
        if (at != null) result["at"] = at;
        if (until != null) result["until"] = until;
        return result;
    }

    /// <summary>
    /// Keys with one spelling, such as kind, label, via, at and until, pass null as the second
    /// name.
    /// </summary>
    public static ThreadOwner fromJSON(Dictionary<string, object?> atts)
    {
        return new ThreadOwner
        {
            threadKey = Structs.str(Structs.field(atts, "threadKey", "thread_key")),
            kind = Structs.str(Structs.field(atts, "kind", null)),
            label = Structs.str(Structs.field(atts, "label", null)),
            assistantId = Structs.str(Structs.field(atts, "assistantId", "assistant_id")),
            streamId = Structs.str(Structs.field(atts, "streamId", "stream_id")),
            via = Structs.str(Structs.field(atts, "via", null)),
            at = Structs.str(Structs.field(atts, "at", null)),
            until = Structs.str(Structs.field(atts, "until", null)),
        };
    }
}
