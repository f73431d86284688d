using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Record for a task row; the row uses snake_case keys while the body map uses camelCase keys.
/// </summary>
public sealed record TaskStruct
{
    /// <summary>The task id</summary>
    public required string id { get; set; }
    /// <summary>The user id</summary>
    public required string userId { get; set; }
    /// <summary>The assistant id, can be null</summary>
    public string? assistantId { get; set; }
    /// <summary>The project id, can be null</summary>
    public string? projectId { get; set; }
    /// <summary>The task name, can be null</summary>
    public string? name { get; set; }
    /// <summary>The task status e.g. waiting,pending,done,undone</summary>
    public string? status { get; set; }
    /// <summary>The body of the task containing task attributes</summary>
    public required TaskBody body { get; set; }
    /// <summary>The date the task was created</summary>
    public required Date createdAt { get; set; }
    /// <summary>The date the task was updated</summary>
    public required Date updatedAt { get; set; }

    /// <summary>
    /// Writes the row with snake_case keys and the body flattened to a map, so fromRow can read the
    /// result back.
    /// </summary>
    public Dictionary<string,object?> toRow()
    {
        return new Dictionary<string,object?>
        {
            ["id"] = id,
            ["user_id"] = userId,
            ["assistant_id"] = assistantId,
            ["project_id"] = projectId,
            ["name"] = name,
            ["status"] = status,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// Returns null when id, user_id, created_at or updated_at is missing or not convertible,
    /// rather than throwing; the optional ids, name and status simply stay null.
    /// </summary>
    public static TaskStruct? fromRow(Dictionary<string,object?> atts)
    {
        var id = Structs.str(Structs.field(atts, "id", null)); if (id == null) return null;
        // Each lookup passes the snake_case key and then the camelCase key, so rows and camelCase
        // maps are both accepted.
        var userId = Structs.str(Structs.field(atts, "user_id", "userId")); if (userId == null) return null;
        // A missing or non-map body becomes an empty body instead of rejecting the row, so body
        // never blocks parsing.
        var body = TaskBody.fromJSON(Structs.field(atts, "body", null) as Dictionary<string, object?> ?? new Dictionary<string,object?>());
        var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt")); if (createdAt == null) return null;
        var updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt")); if (updatedAt == null) return null;
        // createdAt and updatedAt are known non-null here, which is what makes .Value safe to use.
        return new TaskStruct
        {
            id = id,
            userId = userId,
            assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId")),
            projectId = Structs.str(Structs.field(atts, "project_id", "projectId")),
            name = Structs.str(Structs.field(atts, "name", null)),
            status = Structs.str(Structs.field(atts, "status", null)),
            body = body,
            createdAt = createdAt.Value,
            updatedAt = updatedAt.Value,
        };
    }
}

public sealed record TaskBody
{
    /// <summary>The task description, can be null</summary>
    public string? description { get; set; }
    /// <summary>The context explaining what event or conversation led to the task, can be null</summary>
    public string? context { get; set; }
    /// <summary>The task due date, can be null</summary>
    public Date? dueAt { get; set; }
    /// <summary>The task suggested from, can be null</summary>
    public string? suggestedFrom { get; set; }
    /// <summary>The task suggested calls from, can be null</summary>
    public List<string>? suggestedCalls { get; set; }

    /// <summary>
    /// Null fields are left out entirely, so a body with nothing set serialises to an empty map,
    /// not to keys holding null.
    /// </summary>
    public Dictionary<string,object?> toJSON()
    {
        var d = new Dictionary<string,object?>();
        if (description != null) d["description"] = description;
        if (context != null) d["context"] = context;
        if (dueAt.HasValue) d["dueAt"] = dueAt;
        if (suggestedFrom != null) d["suggestedFrom"] = suggestedFrom;
        if (suggestedCalls != null) d["suggestedCalls"] = suggestedCalls;
        return d;
    }

    /// <summary>
    /// Every field is optional; an empty map gives a TaskBody with all fields null.
    /// </summary>
    public static TaskBody fromJSON(Dictionary<string,object?> atts)
    {
        return new TaskBody
        {
            description = Structs.str(Structs.field(atts, "description", null)),
            context = Structs.str(Structs.field(atts, "context", null)),
            dueAt = Structs.date(Structs.field(atts, "dueAt", "due_at")),
            suggestedFrom = Structs.str(Structs.field(atts, "suggestedFrom", "suggested_from")),
            suggestedCalls = Structs.list(Structs.field(atts, "suggestedCalls", "suggested_calls"), Structs.str),
        };
    }
}
