/*
 * Holds one assistant as stored in a row and maps it to and from a row dictionary. toRow writes
 * snake_case column keys with every column present, nulls included, and nests the settings as
 * body.toJSON(). fromRow reads each column under its snake_case name with the camelCase name as
 * the second spelling, and returns null instead of a record when a required column can't be read.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public sealed record AssistantStruct
{
    public required string id { get; set; }

    public required string userId { get; set; }

    public string? voiceId { get; set; }

    public string? name { get; set; }

    public Date? lastReadAt { get; set; }

    public bool? archived { get; set; }

    public required bool deleted { get; set; }

    public required AssistantBody body { get; set; }

    public required Date createdAt { get; set; }

    public required Date updatedAt { get; set; }

    public Dictionary<string, object?> toRow()
    {
        return new Dictionary<string, object?>
        {
            ["id"] = id,
            ["user_id"] = userId,
            ["voice_id"] = voiceId,
            ["name"] = name,
            ["last_read_at"] = lastReadAt,
            ["archived"] = archived,
            ["deleted"] = deleted,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// Returns null when id, user_id, deleted, created_at or updated_at reads as null; the optional
    /// columns just stay null.
    /// </summary>
    public static AssistantStruct? fromRow(Dictionary<string, object?> atts)
    {
        if (Structs.str(Structs.field(atts, "id", null)) is not { } id)
        {
            return null;
        }

        if (Structs.str(Structs.field(atts, "user_id", "userId")) is not { } userId)
        {
            return null;
        }

        if (Structs.boolean(Structs.field(atts, "deleted", null)) is not { } deleted)
        {
            return null;
        }

        // A body that is missing or isn't a Dictionary<string, object?> is replaced by an empty
        // dictionary, so the body column alone never causes a null result; it is parsed before the
        // date checks and is dropped if those return null.
        var body =
            AssistantBody.fromJSON(
                Structs.field(atts, "body", null) as Dictionary<string, object?> ?? []
            );
        if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not { } createdAt)
        {
            return null;
        }

        if (Structs.date(Structs.field(atts, "updated_at", "updatedAt")) is not { } updatedAt)
        {
            return null;
        }

        return new AssistantStruct
        {
            id = id,
            userId = userId,
            voiceId = Structs.str(Structs.field(atts, "voice_id", "voiceId")),
            name = Structs.str(Structs.field(atts, "name", null)),
            lastReadAt = Structs.date(Structs.field(atts, "last_read_at", "lastReadAt")),
            archived = Structs.boolean(Structs.field(atts, "archived", null)),
            deleted = deleted,
            body = body,
            createdAt = createdAt,
            updatedAt = updatedAt,
        };
    }
}
