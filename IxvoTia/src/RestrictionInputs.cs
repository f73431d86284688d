/*
 * Three records carry inbound call settings, an introduction preference and a notification, and
 * each converts itself to and from a string-keyed dictionary. toJSON adds a key only when its
 * field is set, so null references and empty nullable values are omitted rather than written as
 * null. Nested audio settings are written as their own dictionaries. fromJSON builds a new record
 * by passing each key through the Structs helpers, and names a snake_case spelling alongside the
 * camelCase key for multi-word fields. The records share no state and need no call order.
 */
using System.Collections.Generic;

namespace IxvoTia
{
    /// <summary>
    /// Inbound call settings in which every member may be left unset, so a partial object carries
    /// only the settings it names.
    /// </summary>
    public sealed record InboundRoadStruct
    {
        /// <summary>
        /// Record equality compares this list by reference, so two records holding lists with equal
        /// contents are not equal unless they share the same list.
        /// </summary>
        public System.Collections.Generic.List<string> days { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string assistantId { get; set; }
        /// <summary>
        /// A nullable flag keeps three states: true, false, and unset. Only the unset state is left
        /// out of the output.
        /// </summary>
        public bool? blocked { get; set; }
        public string language { get; set; }
        public bool? languageLock { get; set; }
        public bool? recording { get; set; }
        public string daltalia { get; set; }
        public string transferTo { get; set; }
        public bool? typingSound { get; set; }
        /// <summary>
        /// Holds a nested record that toJSON converts to a dictionary rather than storing the
        /// object itself.
        /// </summary>
        public CallAudioStruct holdMusic { get; set; }
        public CallAudioStruct backgroundAudio { get; set; }
        public bool? voicemail { get; set; }
        public bool? callbacks { get; set; }

        /// <summary>JSON adapters keep the wire shape: unset fields absent.</summary>
        public System.Collections.Generic.Dictionary<string, object> toJSON()
        {
            // Writes keys in camelCase whatever spelling fromJSON read them from, so snake_case
            // input comes back out with camelCase keys.
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            // An empty list is still written, because only null is skipped.
            if (days != null) { dict["days"] = days; }
            if (start != null) { dict["start"] = start; }
            if (end != null) { dict["end"] = end; }
            if (assistantId != null) { dict["assistantId"] = assistantId; }
            // HasValue tests whether the flag is set, not whether it is true: blocked = false
            // writes "blocked": false, while blocked = null writes nothing.
            if (blocked.HasValue) { dict["blocked"] = blocked; }
            if (language != null) { dict["language"] = language; }
            if (languageLock.HasValue) { dict["languageLock"] = languageLock; }
            if (recording.HasValue) { dict["recording"] = recording; }
            if (daltalia != null) { dict["daltalia"] = daltalia; }
            if (transferTo != null) { dict["transferTo"] = transferTo; }
            if (typingSound.HasValue) { dict["typingSound"] = typingSound; }
            // The nested toJSON call keeps the output made only of dictionaries, lists and plain
            // values.
            if (holdMusic != null) { dict["holdMusic"] = holdMusic.toJSON(); }
            if (backgroundAudio != null) { dict["backgroundAudio"] = backgroundAudio.toJSON(); }
            if (voicemail.HasValue) { dict["voicemail"] = voicemail; }
            if (callbacks.HasValue) { dict["callbacks"] = callbacks; }
            return dict;
        }

        /// <summary>
        /// Every member is filled from the Structs helpers. A key that is absent from atts leaves
        /// whatever value those helpers return for it.
        /// </summary>
        public static InboundRoadStruct fromJSON(System.Collections.Generic.Dictionary<string, object> atts)
        {
            // Multi-word keys pass both spellings to Structs.field, for example "transferTo" and
            // "transfer_to".
            return new InboundRoadStruct
            {
                days = Structs.list(Structs.field(atts, "days"), Structs.str),
                start = Structs.str(Structs.field(atts, "start")),
                end = Structs.str(Structs.field(atts, "end")),
                assistantId = Structs.str(Structs.field(atts, "assistantId", "assistant_id")),
                blocked = Structs.boolean(Structs.field(atts, "blocked")),
                language = Structs.str(Structs.field(atts, "language")),
                languageLock = Structs.boolean(Structs.field(atts, "languageLock", "language_lock")),
                recording = Structs.boolean(Structs.field(atts, "recording")),
                daltalia = Structs.str(Structs.field(atts, "daltalia")),
                transferTo = Structs.str(Structs.field(atts, "transferTo", "transfer_to")),
                typingSound = Structs.boolean(Structs.field(atts, "typingSound", "typing_sound")),
                holdMusic = Structs.body(Structs.field(atts, "holdMusic", "hold_music"), CallAudioStruct.fromJSON),
                backgroundAudio = Structs.body(Structs.field(atts, "backgroundAudio", "background_audio"), CallAudioStruct.fromJSON),
                voicemail = Structs.boolean(Structs.field(atts, "voicemail")),
                callbacks = Structs.boolean(Structs.field(atts, "callbacks")),
            };
        }
    }

    public sealed record IntroductionPreferenceStruct
    {
        public string mode { get; set; }
        public string path { get; set; }
        public string transcript { get; set; }
        /// <summary>
        /// Nullable double, so a duration of zero is kept apart from an unset duration.
        /// </summary>
        public double? durationSeconds { get; set; }

        /// <summary>JSON adapters keep the wire shape: unset fields absent.</summary>
        public System.Collections.Generic.Dictionary<string, object> toJSON()
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            if (mode != null) { dict["mode"] = mode; }
            if (path != null) { dict["path"] = path; }
            if (transcript != null) { dict["transcript"] = transcript; }
            // A duration of 0.0 is still written, because HasValue checks for presence and not for
            // a non-zero value.
            if (durationSeconds.HasValue) { dict["durationSeconds"] = durationSeconds; }
            return dict;
        }

        /// <summary>
        /// Only durationSeconds has a second key spelling, "duration_seconds". The other three keys
        /// are single words.
        /// </summary>
        public static IntroductionPreferenceStruct fromJSON(System.Collections.Generic.Dictionary<string, object> atts)
        {
            return new IntroductionPreferenceStruct
            {
                mode = Structs.str(Structs.field(atts, "mode")),
                path = Structs.str(Structs.field(atts, "path")),
                transcript = Structs.str(Structs.field(atts, "transcript")),
                durationSeconds = Structs.number(Structs.field(atts, "durationSeconds", "duration_seconds")),
            };
        }
    }

    /// <summary>
    /// A title and body pair in which either part may be absent.
    /// </summary>
    public sealed record DirectiveNotification
    {
        public string title { get; set; }
        public string body { get; set; }

        /// <summary>JSON adapters keep the wire shape: unset fields absent.</summary>
        public System.Collections.Generic.Dictionary<string, object> toJSON()
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            if (title != null) { dict["title"] = title; }
            if (body != null) { dict["body"] = body; }
            return dict;
        }

        /// <summary>
        /// Neither key has a snake_case form, so each lookup names one key.
        /// </summary>
        public static DirectiveNotification fromJSON(System.Collections.Generic.Dictionary<string, object> atts)
        {
            return new DirectiveNotification
            {
                title = Structs.str(Structs.field(atts, "title")),
                body = Structs.str(Structs.field(atts, "body")),
            };
        }
    }
}
