using Acheron;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;

namespace IxvoTia
{
    /// <summary>
    /// A long-running thread that may span multiple contacts with different assistants.
    /// </summary>
    public sealed record WorkStream
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        public  string id { get; set; }

        /// <summary>
        /// Display name of the work stream.
        /// </summary>
        public  string name { get; set; }

        /// <summary>
        /// The assistant handling this work stream.
        /// </summary>
        public  string assistantId { get; set; }

        /// <summary>
        /// Current status of the work stream.
        /// </summary>
        public  string status { get; set; }

        /// <summary>
        /// Summary of the current state, progress, and next steps.
        /// </summary>
        public  string summary { get; set; }

        /// <summary>
        /// Contact UUIDs associated with this work stream.
        /// </summary>
        public  List<string> contactIds { get; set; }

        /// <summary>
        /// When this work stream was created.
        /// </summary>
        public  string createdAt { get; set; }

        /// <summary>
        /// When this work stream was last updated.
        /// </summary>
        public  string updatedAt { get; set; }

        /// <summary>
        /// When this work stream was closed.
        /// </summary>
        public  string closedAt { get; set; }

        /// <summary>
        /// Converts an instance into a Dictionary.
        /// </summary>
        public Dictionary<string, object> toJSON() {
            // Null members are left out rather than written as null, so a record with nothing set
            // gives an empty dictionary and a consumer must treat a missing key as unset.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (id != null) {
                dictionary["id"] = id;
            }
            if (name != null) {
                dictionary["name"] = name;
            }
            if (assistantId != null) {
                dictionary["assistantId"] = assistantId;
            }
            if (status != null) {
                dictionary["status"] = status;
            }
            if (summary != null) {
                dictionary["summary"] = summary;
            }
            // An empty list is still written, since only null is skipped, so an empty contact set
            // and an unknown one stay distinct.
            if (contactIds != null) {
                // The record's own list is stored, not a copy, so changing the dictionary's list
                // afterwards also changes this work stream's contactIds.
                dictionary["contactIds"] = contactIds;
            }
            if (createdAt != null) {
                dictionary["createdAt"] = createdAt;
            }
            if (updatedAt != null) {
                dictionary["updatedAt"] = updatedAt;
            }
            if (closedAt != null) {
                dictionary["closedAt"] = closedAt;
            }
            return dictionary;
        }

        /// <summary>
        /// Creates an instance from a Dictionary.
        /// </summary>
        public static WorkStream fromJSON(Dictionary<string, object> atts) {
            // Keys are looked up by camel-case name, with the snake-case spelling as the second
            // choice where one is given; single-word keys pass null because both spellings match.
            // Output from toJSON uses only camel-case keys, so it round-trips through this method.
            return new WorkStream {
                id = Structs.str(Structs.field(atts, "id", null)),
                name = Structs.str(Structs.field(atts, "name", null)),
                assistantId = Structs.str(Structs.field(atts, "assistantId", "assistant_id")),
                status = Structs.str(Structs.field(atts, "status", null)),
                summary = Structs.str(Structs.field(atts, "summary", null)),
                contactIds = Structs.list<string>(Structs.field(atts, "contactIds", "contact_ids"), Structs.str),
                createdAt = Structs.str(Structs.field(atts, "createdAt", "created_at")),
                updatedAt = Structs.str(Structs.field(atts, "updatedAt", "updated_at")),
                closedAt = Structs.str(Structs.field(atts, "closedAt", "closed_at"))
            };
        }
    }
}
