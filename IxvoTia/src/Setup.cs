/*
 * maps three optional yes/no preferences to and from a dictionary. toJSON leaves out any flag that
 * is null, so an unset flag becomes an absent key, and fromJSON reads each key back through
 * Structs.boolean.
 */
using System.Collections.Generic;

namespace IxvoTia {
    // the small preference flags.
    public sealed record Setup
    {
        public bool? pronunciation { get; set; }

        public bool? people { get; set; }

        public bool? introduce { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            // HasValue, not the flag's truth, decides the write, so false is stored and only null
            // is skipped.
            if (this.pronunciation.HasValue) d["pronunciation"] = this.pronunciation;
            if (this.people.HasValue) d["people"] = this.people;
            if (this.introduce.HasValue) d["introduce"] = this.introduce;
            return d;
        }

        public static Setup fromJSON(Dictionary<string, object> atts)
        {
            return new Setup
            {
                pronunciation = Structs.boolean(Structs.field(atts, "pronunciation")),
                people = Structs.boolean(Structs.field(atts, "people")),
                introduce = Structs.boolean(Structs.field(atts, "introduce")),
            };
        }
    }
}
