using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Record for a to-do row; unlike TaskStruct, assistantId, name and status are required as well.
/// </summary>
public sealed record TodoStruct
{
    /// <summary>The todo id</summary>
    public required string id { get; set; }
    /// <summary>The user id</summary>
    public required string userId { get; set; }
    /// <summary>The project id, can be null</summary>
    public string? projectId { get; set; }
    /// <summary>The task id, can be null</summary>
    public string? taskId { get; set; }
    /// <summary>The assistant id who created the todo</summary>
    public required string assistantId { get; set; }
    /// <summary>The todo item, reminder or note</summary>
    public required string name { get; set; }
    /// <summary>The todo status e.g. Completed, Waiting, Pending, Hold, Notice, InActive</summary>
    public required string status { get; set; }
    /// <summary>The task due date, can be null</summary>
    public Date? dueAt { get; set; }
    /// <summary>The completed at date, can be null</summary>
    public Date? completedAt { get; set; }
    /// <summary>The body of the todo containing todo attributes</summary>
    public required TodoBody body { get; set; }
    /// <summary>The date the todo was created</summary>
    public required Date createdAt { get; set; }
    /// <summary>The date the todo was updated</summary>
    public required Date updatedAt { get; set; }

    /// <summary>
    /// Unlike the body, the row always writes every key, so nullable columns such as due_at and
    /// completed_at appear with null values.
    /// </summary>
    public Dictionary<string,object?> toRow()
    {
        return new Dictionary<string,object?>
        {
            ["id"] = id,
            ["user_id"] = userId,
            ["project_id"] = projectId,
            ["task_id"] = taskId,
            ["assistant_id"] = assistantId,
            ["name"] = name,
            ["status"] = status,
            ["due_at"] = dueAt,
            ["completed_at"] = completedAt,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// Returns null if any of id, user_id, assistant_id, name, status, created_at or updated_at is
    /// missing; a missing body does not reject the row.
    /// </summary>
    public static TodoStruct? fromRow(Dictionary<string,object?> atts)
    {
        var id = Structs.str(Structs.field(atts, "id", null)); if (id == null) return null;
        var userId = Structs.str(Structs.field(atts, "user_id", "userId")); if (userId == null) return null;
        var assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId")); if (assistantId == null) return null;
        var name = Structs.str(Structs.field(atts, "name", null)); if (name == null) return null;
        var status = Structs.str(Structs.field(atts, "status", null)); if (status == null) return null;
        var body = TodoBody.fromJSON(Structs.field(atts, "body", null) as Dictionary<string, object?> ?? new Dictionary<string,object?>());
        var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt")); if (createdAt == null) return null;
        var updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt")); if (updatedAt == null) return null;
        // dueAt and completedAt stay null when absent, and they do not cause rejection.
        return new TodoStruct
        {
            id = id,
            userId = userId,
            projectId = Structs.str(Structs.field(atts, "project_id", "projectId")),
            taskId = Structs.str(Structs.field(atts, "task_id", "taskId")),
            assistantId = assistantId,
            name = name,
            status = status,
            dueAt = Structs.date(Structs.field(atts, "due_at", "dueAt")),
            completedAt = Structs.date(Structs.field(atts, "completed_at", "completedAt")),
            body = body,
            createdAt = createdAt.Value,
            updatedAt = updatedAt.Value,
        };
    }
}

/// <summary>
/// Extra to-do attributes kept in the body map rather than in their own columns.
/// </summary>
public sealed record TodoBody
{
    /// <summary>The todo or task detail e.g. wrap up the meeting and write a report (optional)</summary>
    public string? detail { get; set; }
    /// <summary>The todo priority level</summary>
    public int? priority { get; set; }
    /// <summary>The todo origin e.g. telegram/whatsapp/sms/email/terminal etc (optional)</summary>
    public string? origin { get; set; }
    /// <summary>The todo docketDate (optional)</summary>
    public string? docketDate { get; set; }
    /// <summary>The todo docketRank (optional)</summary>
    public double? docketRank { get; set; }

    /// <summary>
    /// Only set fields are written, so reading the map back with fromJSON gives the same values.
    /// </summary>
    public Dictionary<string,object?> toJSON()
    {
        var d = new Dictionary<string,object?>();
        if (detail != null) d["detail"] = detail;
        if (priority.HasValue) d["priority"] = priority;
        if (origin != null) d["origin"] = origin;
        if (docketDate != null) d["docketDate"] = docketDate;
        if (docketRank.HasValue) d["docketRank"] = docketRank;
        return d;
    }

    /// <summary>
    /// All fields are optional; keys are tried in camelCase first, then snake_case for the docket
    /// fields.
    /// </summary>
    public static TodoBody fromJSON(Dictionary<string,object?> atts)
    {
        return new TodoBody
        {
            detail = Structs.str(Structs.field(atts, "detail", null)),
            priority = Structs.integer(Structs.field(atts, "priority", null)),
            origin = Structs.str(Structs.field(atts, "origin", null)),
            docketDate = Structs.str(Structs.field(atts, "docketDate", "docket_date")),
            docketRank = Structs.number(Structs.field(atts, "docketRank", "docket_rank")),
        };
    }
}
