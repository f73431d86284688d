/*
 * Holds a carrier name and connection type as strings and converts them to and from a string-keyed
 * dictionary, with toJSON and fromJSON using the same two keys.
 */
using System.Collections.Generic;

namespace IxvoTia {
    /// <summary>
    /// The user's mobile carrier: its `name` and the connection `type`.
    /// </summary>
    public sealed record Carrier {
        public string name { get; set; }
        public string type { get; set; }

        /// <summary>
        /// Only non-null properties become keys, so a carrier with nothing set yields an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, object> toJSON() {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (name != null) obj["name"] = name;
            if (type != null) obj["type"] = type;
            return obj;
        }

        public static Carrier fromJSON(Dictionary<string, object> atts) {
            Carrier res = new Carrier();
            res.name = Structs.str(Structs.field(atts, "name", null));
            res.type = Structs.str(Structs.field(atts, "type", null));
            return res;
        }
    }
}
