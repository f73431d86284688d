/*
 * Maps a project record to and from a flat dictionary keyed by snake_case column names, with the
 * free-form details nested under a body entry. toRow writes every column and turns the body into a
 * dictionary through ProjectBody.toJSON. fromRow reads the columns back with the Structs helpers
 * and rebuilds the body through ProjectBody.fromJSON. So a row produced by toRow carries the
 * nested dictionary that fromRow expects.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public sealed record ProjectStruct {
    public required string id { get; set; }
    public required string userId { get; set; }
    public string? assistantId { get; set; }
    public string? name { get; set; }
    public string? status { get; set; }
    public required ProjectBody body { get; set; }
    public required Date createdAt { get; set; }
    public required Date updatedAt { get; set; }

    /// <summary>
    /// Every key is written even when its value is null, so a row always holds all eight columns.
    /// </summary>
    public Dictionary<string, object?> toRow() {
        return new Dictionary<string, object?> {
            ["id"] = id,
            ["user_id"] = userId,
            ["assistant_id"] = assistantId,
            ["name"] = name,
            ["status"] = status,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// Returns null instead of throwing when id, user id or either timestamp comes back null from
    /// the Structs helpers. Assistant id, name and status may be null without rejecting the row.
    /// Each lookup is given the snake_case column name and, where it differs, the camelCase
    /// property name.
    /// </summary>
    public static ProjectStruct? fromRow(Dictionary<string, object?> atts) {
        var id = Structs.str(Structs.field(atts, "id"));
        if (id == null) return null;
        var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
        if (userId == null) return null;
        // A body that is absent or is not a dictionary is replaced by an empty dictionary, so a
        // project always gets a ProjectBody.
        var body = ProjectBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object?> ?? new());
        if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not Date createdAt) return null;
        if (Structs.date(Structs.field(atts, "updated_at", "updatedAt")) is not Date updatedAt) return null;
        return new ProjectStruct {
            id = id,
            userId = userId,
            assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId")),
            name = Structs.str(Structs.field(atts, "name")),
            status = Structs.str(Structs.field(atts, "status")),
            body = body,
            createdAt = createdAt,
            updatedAt = updatedAt,
        };
    }
}

public sealed record ProjectBody {
    public string? description { get; set; }
    public string? context { get; set; }
    public string? rationale { get; set; }

    public List<string>? suggestedTasks { get; set; }

    public List<string>? suggestedCalls { get; set; }

    /// <summary>
    /// Only non-null fields are written, so a body with every field null becomes an empty
    /// dictionary. The two lists go into the result as the same instances, not copies.
    /// </summary>
    public Dictionary<string, object?> toJSON() {
        var r = new Dictionary<string, object?>();
        if (description != null) r["description"] = description;
        if (context != null) r["context"] = context;
        if (rationale != null) r["rationale"] = rationale;
        if (suggestedTasks != null) r["suggestedTasks"] = suggestedTasks;
        if (suggestedCalls != null) r["suggestedCalls"] = suggestedCalls;
        return r;
    }

    /// <summary>
    /// The suggestion lists are looked up under the camelCase keys that toJSON writes and also
    /// under snake_case keys, with Structs.str applied to each element.
    /// </summary>
    public static ProjectBody fromJSON(Dictionary<string, object?> atts) {
        return new ProjectBody {
            description = Structs.str(Structs.field(atts, "description")),
            context = Structs.str(Structs.field(atts, "context")),
            rationale = Structs.str(Structs.field(atts, "rationale")),
            suggestedTasks = Structs.list(Structs.field(atts, "suggestedTasks", "suggested_tasks"), Structs.str),
            suggestedCalls = Structs.list(Structs.field(atts, "suggestedCalls", "suggested_calls"), Structs.str),
        };
    }
}
