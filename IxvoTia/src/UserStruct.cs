/*
 * Converts a user record to and from a dictionary row keyed by snake_case column names. toRow
 * writes each property under its column name, turning body into its JSON form. fromRow reads the
 * same keys back, also passing the camelCase property name for multi-word fields, and rebuilds the
 * record.
 */
using System.Collections.Generic;

namespace IxvoTia;

public sealed record UserStruct
{
    public required string id { get; set; }
    public string? receptionistAssistantId { get; set; }
    public string? referredByUserId { get; set; }
    public string? name { get; set; }
    public string? phoneNo { get; set; }
    public string? daltaliaPhoneNo { get; set; }
    public string? tier { get; set; }
    public double? credits { get; set; }
    public Acheron.Date? numberVerifiedAt { get; set; }
    public required bool deleted { get; set; }
    public required UserBody body { get; set; }
    public required Acheron.Date createdAt { get; set; }
    public required Acheron.Date updatedAt { get; set; }

    /// <summary>
    /// Values are stored as held, with nulls kept for unset optional fields, so all thirteen keys
    /// are always present.
    /// </summary>
    public Dictionary<string, object?> toRow() => new()
    {
        ["id"] = id,
        ["receptionist_assistant_id"] = receptionistAssistantId,
        ["referred_by_user_id"] = referredByUserId,
        ["name"] = name,
        ["phone_no"] = phoneNo,
        ["daltalia_phone_no"] = daltaliaPhoneNo,
        ["tier"] = tier,
        ["credits"] = credits,
        ["number_verified_at"] = numberVerifiedAt,
        ["deleted"] = deleted,
        ["body"] = body.toJSON(),
        ["created_at"] = createdAt,
        ["updated_at"] = updatedAt,
    };

    /// <summary>
    /// Returns null rather than a partial record when id, deleted, created_at or updated_at cannot
    /// be read; the other columns take whatever the Structs helpers yield.
    /// </summary>
    public static UserStruct? fromRow(Dictionary<string, object?> atts)
    {
        var idV = Structs.str(Structs.field(atts, "id"));
        if (idV == null) return null;
        // The is-not pattern unwraps the nullable result and rejects a row only when deleted is
        // absent; a false value still passes.
        if (Structs.boolean(Structs.field(atts, "deleted")) is not { } deletedV) return null;
        // A missing body, or one that is not a Dictionary<string, object?>, falls back to an empty
        // dictionary, so body alone never triggers the null return.
        var bodyV = UserBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object?> ?? new());
        if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not { } createdAtV) return null;
        if (Structs.date(Structs.field(atts, "updated_at", "updatedAt")) is not { } updatedAtV) return null;
        return new UserStruct
        {
            id = idV,
            receptionistAssistantId = Structs.str(Structs.field(atts, "receptionist_assistant_id", "receptionistAssistantId")),
            referredByUserId = Structs.str(Structs.field(atts, "referred_by_user_id", "referredByUserId")),
            name = Structs.str(Structs.field(atts, "name")),
            phoneNo = Structs.str(Structs.field(atts, "phone_no", "phoneNo")),
            daltaliaPhoneNo = Structs.str(Structs.field(atts, "daltalia_phone_no", "daltaliaPhoneNo")),
            tier = Structs.str(Structs.field(atts, "tier")),
            credits = Structs.number(Structs.field(atts, "credits")),
            numberVerifiedAt = Structs.date(Structs.field(atts, "number_verified_at", "numberVerifiedAt")),
            deleted = deletedV,
            body = bodyV,
            createdAt = createdAtV,
            updatedAt = updatedAtV,
        };
    }
}
