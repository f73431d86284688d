using System.Collections.Generic;

namespace IxvoTia {
    /// <summary>
    /// How the user answered the "Where did you hear about us?"
    /// question: the source label and when they answered.
    /// </summary>
    public sealed record Acquisition {
        public string source { get; set; }
        public string answeredAt { get; set; }

        /// <summary>
        /// answeredAt is passed through as a string, so its format is whatever the source supplied.
        /// </summary>
        public Dictionary<string, object> toJSON() {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (source != null) obj["source"] = source;
            if (answeredAt != null) obj["answeredAt"] = answeredAt;
            return obj;
        }

        /// <summary>
        /// source is looked up only under its own name, while answeredAt also accepts answered_at.
        /// </summary>
        public static Acquisition fromJSON(Dictionary<string, object> atts) {
            Acquisition res = new Acquisition();
            res.source = Structs.str(Structs.field(atts, "source", null));
            res.answeredAt = Structs.str(Structs.field(atts, "answeredAt", "answered_at"));
            return res;
        }
    }
}
