/*
 * Carries an assistant's settings as a record of optional fields and converts it to and from a
 * string-keyed dictionary. toJSON writes only the fields that are set, under camelCase keys, and
 * turns memory entries and the diary into nested dictionaries through their own toJSON. fromJSON
 * reads each field through the Structs helpers and builds nested MemoryStruct and DiaryStruct
 * values, so the camelCase keys that toJSON writes are the ones fromJSON tries first.
 */
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Record equality compares memory and customAvatars by list reference, not by their contents, so
/// two bodies with equal but separate lists are not equal.
/// </summary>
public sealed record AssistantBody
{
    public string? topic { get; set; }

    public string? avatar { get; set; }

    public string? instructions { get; set; }

    public string? model { get; set; }

    public string? thinking { get; set; }

    public List<MemoryStruct>? memory { get; set; }

    public int? askBudget { get; set; }

    public string? customAvatar { get; set; }

    public List<string>? customAvatars { get; set; }

    public string? publicStatus { get; set; }

    public DiaryStruct? diary { get; set; }

    public bool? isPinned { get; set; }

    public string? folderId { get; set; }

    public string? proactivity { get; set; }

    public bool? isHidden { get; set; }

    public bool? isMarkedUnread { get; set; }

    public Dictionary<string, object?> toJSON()
    {
        // A null field is left out rather than stored as null, so an unset field shows only as a
        // missing key; AssistantStruct.toRow differs, since it writes every key.
        var result = new Dictionary<string, object?>();
        if (topic is not null)
        {
            result["topic"] = topic;
        }

        if (avatar is not null)
        {
            result["avatar"] = avatar;
        }

        if (instructions is not null)
        {
            result["instructions"] = instructions;
        }

        if (model is not null)
        {
            result["model"] = model;
        }

        if (thinking is not null)
        {
            result["thinking"] = thinking;
        }

        if (memory is not null)
        {
            // Each memory entry becomes its own dictionary, and the cast to object? makes the
            // result a List<object?> rather than a list of dictionaries.
            result["memory"] = memory.Select(value => (object?)value.toJSON()).ToList();
        }

        if (askBudget.HasValue)
        {
            // Boxing the nullable stores the plain int, so a budget of 3 goes in as a boxed 3, not
            // as a nullable wrapper.
            result["askBudget"] = askBudget;
        }

        if (customAvatar is not null)
        {
            result["customAvatar"] = customAvatar;
        }

        if (customAvatars is not null)
        {
            // The list instance itself is stored, not a copy, so later edits to customAvatars show
            // through in the returned dictionary.
            result["customAvatars"] = customAvatars;
        }

        if (publicStatus is not null)
        {
            result["publicStatus"] = publicStatus;
        }

        if (diary != null)
        {
            result["diary"] = diary.toJSON();
        }

        if (isPinned.HasValue)
        {
            result["isPinned"] = isPinned;
        }

        if (folderId is not null)
        {
            result["folderId"] = folderId;
        }

        if (proactivity is not null)
        {
            result["proactivity"] = proactivity;
        }

        if (isHidden.HasValue)
        {
            result["isHidden"] = isHidden;
        }

        if (isMarkedUnread.HasValue)
        {
            result["isMarkedUnread"] = isMarkedUnread;
        }

        return result;
    }

    /// <summary>
    /// Keys are read in camelCase first, with the snake_case spelling as the fallback where one is
    /// given; topic, avatar, instructions, model, thinking, memory, diary and proactivity have one spelling
    /// only.
    /// </summary>
    public static AssistantBody fromJSON(Dictionary<string, object?> atts)
    {
        // memory and customAvatars are converted element by element through Structs.list, and each
        // memory entry is built by MemoryStruct.fromJSON through Structs.body.
        return new AssistantBody
        {
            topic = Structs.str(Structs.field(atts, "topic", null)),
            avatar = Structs.str(Structs.field(atts, "avatar", null)),
            instructions = Structs.str(Structs.field(atts, "instructions", null)),
            model = Structs.str(Structs.field(atts, "model", null)),
            thinking = Structs.str(Structs.field(atts, "thinking", null)),
            memory = Structs.list(
                Structs.field(atts, "memory", null),
                static value => Structs.body(value, MemoryStruct.fromJSON)
            ),
            askBudget = Structs.integer(Structs.field(atts, "askBudget", "ask_budget")),
            customAvatar = Structs.str(Structs.field(atts, "customAvatar", "custom_avatar")),
            customAvatars = Structs.list(
                Structs.field(atts, "customAvatars", "custom_avatars"),
                Structs.str
            ),
            publicStatus = Structs.str(Structs.field(atts, "publicStatus", "public_status")),
            diary = Structs.body(Structs.field(atts, "diary", null), DiaryStruct.fromJSON),
            isPinned = Structs.boolean(Structs.field(atts, "isPinned", "is_pinned")),
            folderId = Structs.str(Structs.field(atts, "folderId", "folder_id")),
            proactivity = Structs.str(Structs.field(atts, "proactivity", null)),
            isHidden = Structs.boolean(Structs.field(atts, "isHidden", "is_hidden")),
            isMarkedUnread = Structs.boolean(Structs.field(atts, "isMarkedUnread", "is_marked_unread")),
        };
    }
}
