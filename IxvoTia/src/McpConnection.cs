using Acheron;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;

namespace IxvoTia
{
    /// <summary>
    /// An MCP client connection for an external AI coding app.
    /// </summary>
    public sealed record McpConnection
    {
        /// <summary>
        /// Name of the AI coding app.
        /// </summary>
        public  string app { get; set; }

        /// <summary>
        /// Hostname of the machine where the app is running.
        /// </summary>
        public  string host { get; set; }

        /// <summary>
        /// When the connection was established.
        /// </summary>
        public  Acheron.Date? connectedAt { get; set; }

        /// <summary>
        /// When the connection was last used.
        /// </summary>
        public  Acheron.Date? lastUsedAt { get; set; }

        /// <summary>
        /// When the connection was disconnected.
        /// </summary>
        public  Acheron.Date? disconnectedAt { get; set; }

        /// <summary>
        /// Converts an instance into a Dictionary.
        /// </summary>
        public Dictionary<string, object> toJSON() {
            // Absent dates are omitted rather than written as null, so readers should check for
            // the key before reading it.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (app != null) {
                dictionary["app"] = app;
            }
            if (host != null) {
                dictionary["host"] = host;
            }
            // Boxing a nullable that has a value stores the underlying Date, so the dictionary
            // holds a Date and never a boxed empty nullable.
            if (connectedAt.HasValue) {
                dictionary["connectedAt"] = connectedAt;
            }
            if (lastUsedAt.HasValue) {
                dictionary["lastUsedAt"] = lastUsedAt;
            }
            if (disconnectedAt.HasValue) {
                dictionary["disconnectedAt"] = disconnectedAt;
            }
            return dictionary;
        }

        /// <summary>
        /// Creates an instance from a Dictionary.
        /// </summary>
        public static McpConnection fromJSON(Dictionary<string, object> atts) {
            // The three timestamps accept either camel-case or snake-case keys, while app and host
            // are read under one name only. The dates go through Structs.date, so a reader of
            // toJSON output gets Date values back.
            return new McpConnection {
                app = Structs.str(Structs.field(atts, "app", null)),
                host = Structs.str(Structs.field(atts, "host", null)),
                connectedAt = Structs.date(Structs.field(atts, "connectedAt", "connected_at")),
                lastUsedAt = Structs.date(Structs.field(atts, "lastUsedAt", "last_used_at")),
                disconnectedAt = Structs.date(Structs.field(atts, "disconnectedAt", "disconnected_at"))
            };
        }
    }
}
