/*
 * Maps a contact to and from a dictionary keyed by snake_case column names. toRow always writes
 * all eight keys, nulls included, turning the body into its own dictionary through
 * ContactBody.toJSON; fromRow reads that shape back, also passing camelCase spellings to
 * Structs.field, and returns null instead of a partial contact when a required value can't be
 * read.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public sealed record ContactStruct
{
    public required string id { get; set; }

    public required string userId { get; set; }

    public string? name { get; set; }

    public string? phoneNo { get; set; }

    public string? imageUrl { get; set; }

    public required ContactBody body { get; set; }

    public required Date createdAt { get; set; }

    public required Date updatedAt { get; set; }

    public Dictionary<string, object?> toRow()
    {
        return new Dictionary<string, object?>
        {
            ["id"] = id,
            ["user_id"] = userId,
            ["name"] = name,
            ["phone_no"] = phoneNo,
            ["image_url"] = imageUrl,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    public static ContactStruct? fromRow(Dictionary<string, object?> atts)
    {
        var id = Structs.str(Structs.field(atts, "id", null));
        // A null id from Structs.str rejects the whole row; userId just below is handled the same
        // way.
        if (id == null) return null;
        var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
        if (userId == null) return null;
        // A missing or non-dictionary body is replaced by an empty dictionary, so the body alone
        // never rejects the row.
        var body = ContactBody.fromJSON(Structs.field(atts, "body", null)
            is Dictionary<string, object?> b ? b : new Dictionary<string, object?>());
        // Both timestamps must come back from Structs.date, whereas name, phoneNo and imageUrl may
        // stay null.
        if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not Date createdAt)
            return null;
        if (Structs.date(Structs.field(atts, "updated_at", "updatedAt")) is not Date updatedAt)
            return null;

        return new ContactStruct
        {
            id = id,
            userId = userId,
            name = Structs.str(Structs.field(atts, "name", null)),
            phoneNo = Structs.str(Structs.field(atts, "phone_no", "phoneNo")),
            imageUrl = Structs.str(Structs.field(atts, "image_url", "imageUrl")),
            body = body,
            createdAt = createdAt,
            updatedAt = updatedAt,
        };
    }
}
