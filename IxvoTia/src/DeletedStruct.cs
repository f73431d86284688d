/*
 * Maps a deletion record, which names a user and the deleted object's type and id, to and from a
 * database-style row. toRow writes snake_case keys, and fromRow looks up both the snake_case and
 * camelCase key for each multiword column.
 */
using System.Collections.Generic;
using System.Text.Json;
using Acheron;

namespace IxvoTia
{
    public sealed record DeletedStruct
    {
        public required string id { get; set; }
        public required string userId { get; set; }
        public string objectType { get; set; }
        public string objectId { get; set; }
        public required Date createdAt { get; set; }

        /// <summary>
        /// Unlike the toJSON methods in the other records, every key is written here, even when
        /// objectType or objectId is null.
        /// </summary>
        public Dictionary<string, object> toRow()
        {
            return new Dictionary<string, object>
            {
                ["id"] = id,
                ["user_id"] = userId,
                ["object_type"] = objectType,
                ["object_id"] = objectId,
                ["created_at"] = createdAt
            };
        }

        public static DeletedStruct fromRow(Dictionary<string, object> atts)
        {
            string id = Structs.str(Structs.field(atts, "id"));
            if (id == null) return null;
            string userId = Structs.str(Structs.field(atts, "user_id", "userId"));
            if (userId == null) return null;
            // A null or non-Date result fails the type pattern, so a row missing id, userId or
            // createdAt yields null rather than a record with a required member unset.
            if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not Date createdAt) return null;
            return new DeletedStruct
            {
                id = id,
                userId = userId,
                objectType = Structs.str(Structs.field(atts, "object_type", "objectType")),
                objectId = Structs.str(Structs.field(atts, "object_id", "objectId")),
                createdAt = createdAt
            };
        }
    }
}
