/*
 * Maps a card record to and from a flat dictionary row keyed by snake_case column names. toRow
 * writes each property under its snake_case key. fromRow rebuilds the record from such a row, and
 * for multi-word keys it also passes the camelCase name, so rows using either naming can be read.
 * fromRow returns null when a required text or date value cannot be read, while the three optional
 * fields simply stay null.
 */
using Acheron;

namespace IxvoTia;

public sealed record CardStruct
{
    public required string id { get; set; }
    public string? userId { get; set; }
    public string? assistantId { get; set; }
    public required string title { get; set; }
    public required string message { get; set; }
    public required string source { get; set; }
    public required string icon { get; set; }
    public string? action { get; set; }
    public required Date createdAt { get; set; }
    public required Date updatedAt { get; set; }

    /// <summary>
    /// Dates go in as Date values without conversion, and the nullable ids and action are written
    /// even when null, so the row always has all ten keys.
    /// </summary>
    public Dictionary<string, object> toRow() => new()
    {
        ["id"] = id,
        ["user_id"] = userId,
        ["assistant_id"] = assistantId,
        ["title"] = title,
        ["message"] = message,
        ["source"] = source,
        ["icon"] = icon,
        ["action"] = action,
        ["created_at"] = createdAt,
        ["updated_at"] = updatedAt,
    };

    public static CardStruct? fromRow(Dictionary<string, object?> atts)
    {
        var idValue = Structs.str(Structs.@field(atts, "id"));
        if (idValue is null) return null;
        var titleValue = Structs.str(Structs.@field(atts, "title"));
        if (titleValue is null) return null;
        var messageValue = Structs.str(Structs.@field(atts, "message"));
        if (messageValue is null) return null;
        var sourceValue = Structs.str(Structs.@field(atts, "source"));
        if (sourceValue is null) return null;
        var iconValue = Structs.str(Structs.@field(atts, "icon"));
        if (iconValue is null) return null;
        // Required dates are checked through a property pattern because Structs.date yields a
        // nullable value, so a row whose created_at cannot be read under either spelling rejects
        // the whole card.
        if (Structs.date(Structs.@field(atts, "created_at", "createdAt")) is not { } createdAtValue) return null;
        if (Structs.date(Structs.@field(atts, "updated_at", "updatedAt")) is not { } updatedAtValue) return null;
        return new()
        {
            id = idValue,
            userId = Structs.str(Structs.@field(atts, "user_id", "userId")),
            assistantId = Structs.str(Structs.@field(atts, "assistant_id", "assistantId")),
            title = titleValue,
            message = messageValue,
            source = sourceValue,
            icon = iconValue,
            action = Structs.str(Structs.@field(atts, "action")),
            createdAt = createdAtValue,
            updatedAt = updatedAtValue,
        };
    }
}
