/*
 * Maps a conversation record to and from a string-keyed row dictionary. toRow writes every
 * property under a snake_case key and turns body into its JSON form through
 * ConversationBody.toJSON. fromRow reads such a row back and passes both the snake_case and the
 * camelCase spelling of each multiword key to Structs.field. fromRow gives up with null when a
 * required value cannot be read, while optional values are kept even when null.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// Properties marked required must be set in every object initializer, so fromRow has to
    /// resolve all of them before it can build an instance.
    /// </summary>
    public sealed record ConversationStruct
    {
        public required string id { get; set; }
        public required string userId { get; set; }
        public required string assistantId { get; set; }
        public string? projectId { get; set; }
        public string? taskId { get; set; }
        public string? contactId { get; set; }
        public string? title { get; set; }
        public string? status { get; set; }
        public string? direction { get; set; }
        public string? fromPhoneNo { get; set; }
        public string? toPhoneNo { get; set; }
        public string? providersId { get; set; }
        public Date? startedAt { get; set; }
        public Date? endedAt { get; set; }
        public string? summary { get; set; }
        public required bool deleted { get; set; }
        public required ConversationBody body { get; set; }
        public required Date createdAt { get; set; }
        public required Date updatedAt { get; set; }

        /// <summary>
        /// Optional properties are added even when null, so the row always holds the same nineteen
        /// keys, and only the snake_case spelling is written.
        /// </summary>
        public Dictionary<string, object> toRow() =>
            new()
            {
                ["id"] = id,
                ["user_id"] = userId,
                ["assistant_id"] = assistantId,
                ["project_id"] = projectId,
                ["task_id"] = taskId,
                ["contact_id"] = contactId,
                ["title"] = title,
                ["status"] = status,
                ["direction"] = direction,
                ["from_phone_no"] = fromPhoneNo,
                ["to_phone_no"] = toPhoneNo,
                ["providers_id"] = providersId,
                ["started_at"] = startedAt,
                ["ended_at"] = endedAt,
                ["summary"] = summary,
                ["deleted"] = deleted,
                ["body"] = body.toJSON(),
                ["created_at"] = createdAt,
                ["updated_at"] = updatedAt,
            };

        /// <summary>
        /// Each required value is checked right after it is read, and the first one whose
        /// conversion yields null ends the method with null. Callers must therefore handle a null
        /// result; they never get a half-filled record.
        /// </summary>
        public static ConversationStruct? fromRow(Dictionary<string, object> atts)
        {
            var id = Structs.str(Structs.field(atts, "id"));
            if(id is null) return null;
            var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
            if(userId is null) return null;
            var assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId"));
            if(assistantId is null) return null;
            var deleted = Structs.boolean(Structs.field(atts, "deleted"));
            // deleted is required too, so a row without a usable flag is rejected rather than
            // defaulting to false.
            if(!deleted.HasValue) return null;
            // A body entry that is absent or not a Dictionary<string, object> is replaced with an
            // empty dictionary, so the body check never makes the method return null.
            var body = ConversationBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object> ?? new Dictionary<string, object>());
            var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt"));
            if(!createdAt.HasValue) return null;
            var updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt"));
            if(!updatedAt.HasValue) return null;
            // Optional fields are read here without checks, so any null their conversion yields is
            // stored as is.
            return new()
            {
                id = id,
                userId = userId,
                assistantId = assistantId,
                projectId = Structs.str(Structs.field(atts, "project_id", "projectId")),
                taskId = Structs.str(Structs.field(atts, "task_id", "taskId")),
                contactId = Structs.str(Structs.field(atts, "contact_id", "contactId")),
                title = Structs.str(Structs.field(atts, "title")),
                status = Structs.str(Structs.field(atts, "status")),
                direction = Structs.str(Structs.field(atts, "direction")),
                fromPhoneNo = Structs.str(Structs.field(atts, "from_phone_no", "fromPhoneNo")),
                toPhoneNo = Structs.str(Structs.field(atts, "to_phone_no", "toPhoneNo")),
                providersId = Structs.str(Structs.field(atts, "providers_id", "providersId")),
                startedAt = Structs.date(Structs.field(atts, "started_at", "startedAt")),
                endedAt = Structs.date(Structs.field(atts, "ended_at", "endedAt")),
                summary = Structs.str(Structs.field(atts, "summary")),
                deleted = deleted.Value,
                body = body,
                createdAt = createdAt.Value,
                updatedAt = updatedAt.Value,
            };
        }
    }
}
