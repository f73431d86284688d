using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

/// <summary>
/// A voice as stored in a row of <c>voice</c>: its ids, name, provider,
/// deleted flag, JSON body, and timestamps.
/// </summary>
public sealed record VoiceStruct
{
    public required string id { get; set; }
    public string? userId { get; set; }
    public string? name { get; set; }
    public string? providerId { get; set; }
    public required bool deleted { get; set; }
    public required VoiceBody body { get; set; }
    public required Date createdAt { get; set; }
    public required Date updatedAt { get; set; }

    /// <summary>
    /// This voice as a row: every column under its snake_case key, with
    /// the body in its JSON form.
    /// </summary>
    public Dictionary<string, object?> toRow()
    {
        // Unlike the JSON records, every column is written even when null, so a row update clears
        // fields the voice no longer has.
        return new()
        {
            ["id"] = id,
            ["user_id"] = userId,
            ["name"] = name,
            ["provider_id"] = providerId,
            ["deleted"] = deleted,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// The voice named by a row's attributes, or null when the id, the
    /// deleted flag, or a timestamp is missing. A missing body reads as
    /// an empty one.
    /// </summary>
    public static VoiceStruct? fromRow(Dictionary<string, object?> atts)
    {
        // id, deleted and both timestamps are required members, so a row lacking any of them
        // cannot build a VoiceStruct and is dropped as null.
        string? id = Structs.str(Structs.field(atts, "id"));
        if (id is null) return null;
        if (Structs.boolean(Structs.field(atts, "deleted")) is not bool deleted) return null;
        // The body is optional in a row; a missing or non-object body becomes an empty VoiceBody
        // so the required member is always set.
        var body = VoiceBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object?> ?? new());
        // Timestamps accept both the column name and the camelCase key, so rows and JSON-shaped
        // objects both parse.
        if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not Date createdAt)
            return null;
        if (Structs.date(Structs.field(atts, "updated_at", "updatedAt")) is not Date updatedAt)
            return null;
        return new()
        {
            id = id,
            userId = Structs.str(Structs.field(atts, "user_id", "userId")),
            name = Structs.str(Structs.field(atts, "name")),
            providerId = Structs.str(Structs.field(atts, "provider_id", "providerId")),
            deleted = deleted,
            body = body,
            createdAt = createdAt,
            updatedAt = updatedAt,
        };
    }
}

/// <summary>
/// The attributes carried inline as a voice's JSON body: its url, its
/// provider, and the live voice.
/// </summary>
public sealed record VoiceBody
{
    public string? url { get; set; }
    public string? provider { get; set; }
    public string? liveVoice { get; set; }

    /// <summary>
    /// This body as its JSON form: only the url, provider, and live voice
    /// it carries.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        // Only set keys are written, so an empty body serialises as an empty object.
        var atts = new Dictionary<string, object?>();
        if (url is not null) atts["url"] = url;
        if (provider is not null) atts["provider"] = provider;
        if (liveVoice is not null) atts["liveVoice"] = liveVoice;
        return atts;
    }

    /// <summary>
    /// The body from its JSON form, reading the url, provider, and live
    /// voice keys; absent keys come back null.
    /// </summary>
    public static VoiceBody fromJSON(Dictionary<string, object?> atts)
    {
        return new()
        {
            url = Structs.str(Structs.field(atts, "url")),
            provider = Structs.str(Structs.field(atts, "provider")),
            liveVoice = Structs.str(Structs.field(atts, "liveVoice", "live_voice")),
        };
    }
}
