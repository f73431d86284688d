/*
 * converts the recorded intro clip to and from a string-keyed dictionary. toJSON adds only the
 * fields that are set, and fromJSON reads each one through the Structs helpers, looking up
 * durationSeconds under both durationSeconds and duration_seconds.
 */
using System.Collections.Generic;

namespace IxvoTia {
    // the intro audio clip the user recorded: where it is, its transcript and its length.
    public sealed record IntroRecording
    {
        public string path { get; set; }

        public string transcript { get; set; }

        public double? durationSeconds { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (this.path != null) d["path"] = this.path;
            if (this.transcript != null) d["transcript"] = this.transcript;
            // the set value is boxed as a plain double, so a null duration leaves the key out
            // rather than storing a null entry.
            if (this.durationSeconds.HasValue) d["durationSeconds"] = this.durationSeconds;
            return d;
        }

        public static IntroRecording fromJSON(Dictionary<string, object> atts)
        {
            return new IntroRecording
            {
                path = Structs.str(Structs.field(atts, "path")),
                transcript = Structs.str(Structs.field(atts, "transcript")),
                durationSeconds = Structs.number(Structs.field(atts, "durationSeconds", "duration_seconds")),
            };
        }
    }
}
