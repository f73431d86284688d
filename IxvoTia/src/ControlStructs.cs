/*
 * Converts the control-table records between typed records and string-keyed dictionaries.
 * DeletedStruct and DirectiveStruct map to database rows through toRow and fromRow. Their
 * snake_case column names are written, and on reading, a camelCase name is also passed to
 * Structs.field. The diary and directive-body records convert to and from embedded JSON bodies
 * instead. DirectiveStruct.body is the link between the two, written and read through
 * DirectiveBody.toJSON and fromJSON.
 */
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

// Client-side structs for the control tables (Deleted, Diary, Directive):
// `toRow()` / `fromRow()` for the table's database row, plus `toJSON()` /
// `fromJSON()` for embedded bodies.

public sealed record DeletedStruct
{
    // Row id.
    public required string id { get; set; }

    // Owner user id.
    public required string userId { get; set; }

    // Entity type.
    public string? objectType { get; set; }

    // Entity id.
    public string? objectId { get; set; }

    // When the row was written.
    public required Date createdAt { get; set; }

    /// <summary>
    /// Every property is written, including null optional ones, so the row always has all five
    /// columns. createdAt goes in as the Date value itself.
    /// </summary>
    public Dictionary<string, object?> toRow()
    {
        return new Dictionary<string, object?>
        {
            ["id"] = this.id,
            ["user_id"] = this.userId,
            ["object_type"] = this.objectType,
            ["object_id"] = this.objectId,
            ["created_at"] = this.createdAt
        };
    }

    /// <summary>
    /// Returns null as soon as id, user_id or created_at comes back null from Structs, checked in
    /// that order. Missing objectType or objectId only leaves that property null.
    /// </summary>
    public static DeletedStruct? fromRow(Dictionary<string, object?> atts)
    {
        var id = Structs.str(Structs.field(atts, "id", null));
        if (id is null) return null;
        var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
        if (userId is null) return null;
        // Structs.date yields a nullable value, so .Value below is only reached after this null
        // check.
        var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt"));
        if (createdAt is null) return null;

        return new DeletedStruct
        {
            id = id,
            userId = userId,
            objectType = Structs.str(Structs.field(atts, "object_type", "objectType")),
            objectId = Structs.str(Structs.field(atts, "object_id", "objectId")),
            createdAt = createdAt.Value
        };
    }
}

public sealed record DiaryDayStruct
{
    // Day key.
    public string? date { get; set; }

    // Entries for the day.
    public List<string>? entries { get; set; }

    /// <summary>
    /// Unlike toRow, null properties are left out entirely, so a record with nothing set serializes
    /// to an empty dictionary.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        var atts = new Dictionary<string, object?>();
        if (this.date is not null) atts["date"] = this.date;
        if (this.entries is not null) atts["entries"] = this.entries;

        return atts;
    }

    /// <summary>
    /// Never returns null. Each absent key leaves its property null, and entries are converted
    /// element by element with Structs.str.
    /// </summary>
    public static DiaryDayStruct fromJSON(Dictionary<string, object?> atts)
    {
        var obj = new DiaryDayStruct();
        obj.date = Structs.str(Structs.field(atts, "date", null));
        obj.entries = Structs.list(Structs.field(atts, "entries", null), Structs.str);

        return obj;
    }
}

public sealed record DiaryStruct
{
    // Format version.
    public string? version { get; set; }

    // One entry per day.
    public List<DiaryDayStruct>? days { get; set; }

    public Dictionary<string, object?> toJSON()
    {
        var atts = new Dictionary<string, object?>();
        if (this.version is not null) atts["version"] = this.version;
        // Each day is serialized through its own toJSON, so the stored list holds dictionaries
        // rather than records, matching what fromJSON reads back.
        if (this.days is not null) atts["days"] = this.days.Select<DiaryDayStruct, object?>((value) => value.toJSON()).ToList();

        return atts;
    }

    public static DiaryStruct fromJSON(Dictionary<string, object?> atts)
    {
        var obj = new DiaryStruct();
        obj.version = Structs.str(Structs.field(atts, "version", null));
        // Each list element is passed to Structs.body together with DiaryDayStruct.fromJSON to
        // rebuild a day record.
        obj.days = Structs.list(Structs.field(atts, "days", null), (value) => Structs.body<DiaryDayStruct>(value, DiaryDayStruct.fromJSON));

        return obj;
    }
}

public sealed record DirectiveStruct
{
    // Directive row id.
    public required string id { get; set; }

    // Owner user id.
    public required string userId { get; set; }

    // Device the directive belongs to.
    public string? deviceId { get; set; }

    // Lifecycle status.
    public string? status { get; set; }

    // The directive payload.
    public required DirectiveBody body { get; set; }

    // When the directive was created.
    public required Date createdAt { get; set; }

    // When the directive was last updated.
    public required Date updatedAt { get; set; }

    /// <summary>
    /// body is stored as the nested dictionary produced by DirectiveBody.toJSON. Null optional
    /// columns such as device_id are still written.
    /// </summary>
    public Dictionary<string, object?> toRow()
    {
        return new Dictionary<string, object?>
        {
            ["id"] = this.id,
            ["user_id"] = this.userId,
            ["device_id"] = this.deviceId,
            ["status"] = this.status,
            ["body"] = this.body.toJSON(),
            ["created_at"] = this.createdAt,
            ["updated_at"] = this.updatedAt
        };
    }

    /// <summary>
    /// Returns null if id, user_id, created_at or updated_at comes back null from Structs. The body
    /// never causes a null result.
    /// </summary>
    public static DirectiveStruct? fromRow(Dictionary<string, object?> atts)
    {
        var id = Structs.str(Structs.field(atts, "id", null));
        if (id is null) return null;
        var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
        if (userId is null) return null;
        // A missing body, or one that is not a Dictionary<string, object?>, becomes an empty
        // dictionary through the as cast and ??. That yields a DirectiveBody with command,
        // response and notification all null.
        var body = DirectiveBody.fromJSON(Structs.field(atts, "body", null) as Dictionary<string, object?> ?? new Dictionary<string, object?>());
        var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt"));
        if (createdAt is null) return null;
        var updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt"));
        if (updatedAt is null) return null;

        return new DirectiveStruct
        {
            id = id,
            userId = userId,
            deviceId = Structs.str(Structs.field(atts, "device_id", "deviceId")),
            status = Structs.str(Structs.field(atts, "status", null)),
            body = body,
            createdAt = createdAt.Value,
            updatedAt = updatedAt.Value
        };
    }
}

public sealed record DirectiveBody
{
    // Command and its args.
    public Dictionary<string, string>? command { get; set; }

    // Outcome of the executed command.
    public Dictionary<string, string>? response { get; set; }

    // Notification attached to the directive.
    public DirectiveNotification? notification { get; set; }

    /// <summary>
    /// Only non-null parts are written. The notification is nested as its own toJSON dictionary,
    /// while command and response go in as the dictionaries they are.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        var atts = new Dictionary<string, object?>();
        if (this.command is not null) atts["command"] = this.command;
        if (this.response is not null) atts["response"] = this.response;
        if (this.notification is not null) atts["notification"] = this.notification.toJSON();

        return atts;
    }

    /// <summary>
    /// command and response are read with Structs.map, using Structs.str for their values. The
    /// notification is rebuilt through Structs.body with DirectiveNotification.fromJSON.
    /// </summary>
    public static DirectiveBody fromJSON(Dictionary<string, object?> atts)
    {
        var obj = new DirectiveBody();
        obj.command = Structs.map(Structs.field(atts, "command", null), Structs.str);
        obj.response = Structs.map(Structs.field(atts, "response", null), Structs.str);
        obj.notification = Structs.body<DirectiveNotification>(Structs.field(atts, "notification", null), DirectiveNotification.fromJSON);

        return obj;
    }
}
