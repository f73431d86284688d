/*
 * Holds the user's voice, language, privacy and call-audio preferences and converts them to and
 * from a nested string-keyed dictionary. Nested settings objects and audio entries use their own
 * toJSON and fromJSON, so the dictionary mirrors the object tree: plain values at the top level, a
 * dictionary for each single nested object and a list of dictionaries for callAudioFiles. For
 * multi-word names, reading passes the camelCase key plus its snake_case spelling.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia {
    /// <summary>
    /// The user's settings. All fields are nullable; only the fields that are
    /// set are written out.
    /// </summary>
    public sealed record UserSettings {
        public string voice { get; set; }
        public string language { get; set; }
        public string agentLanguage { get; set; }
        public string microphoneLanguage { get; set; }
        /// <summary>
        /// These flags are nullable so that an unset flag can be told apart from an explicit false;
        /// toJSON writes false but leaves out null.
        /// </summary>
        public bool? dataRetention { get; set; }
        public bool? personalization { get; set; }
        public bool? recording { get; set; }
        public bool? voicemail { get; set; }
        public bool? callbacks { get; set; }
        public bool? contactsAutosave { get; set; }
        public bool? introduceDaltalia { get; set; }
        public IntroRecording introRecording { get; set; }
        public IntroductionPreferenceStruct unknownIntroduction { get; set; }
        public bool? typingSound { get; set; }
        /// <summary>
        /// holdMusic and backgroundAudio use the same CallAudioStruct type as the entries of
        /// callAudioFiles.
        /// </summary>
        public CallAudioStruct holdMusic { get; set; }
        public CallAudioStruct backgroundAudio { get; set; }
        public List<CallAudioStruct> callAudioFiles { get; set; }

        public Dictionary<string, object> toJSON() {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (voice != null) obj["voice"] = voice;
            if (language != null) obj["language"] = language;
            if (agentLanguage != null) obj["agentLanguage"] = agentLanguage;
            if (microphoneLanguage != null) obj["microphoneLanguage"] = microphoneLanguage;
            // Putting a bool? that has a value into the object dictionary boxes it as a plain
            // bool, so readers see true or false, not a nullable wrapper.
            if (dataRetention.HasValue) obj["dataRetention"] = dataRetention;
            if (personalization.HasValue) obj["personalization"] = personalization;
            if (recording.HasValue) obj["recording"] = recording;
            if (voicemail.HasValue) obj["voicemail"] = voicemail;
            if (callbacks.HasValue) obj["callbacks"] = callbacks;
            if (contactsAutosave.HasValue) obj["contactsAutosave"] = contactsAutosave;
            if (introduceDaltalia.HasValue) obj["introduceDaltalia"] = introduceDaltalia;
            // Nested objects are written as their own dictionaries, not as the objects themselves.
            if (introRecording != null) obj["introRecording"] = introRecording.toJSON();
            if (unknownIntroduction != null) obj["unknownIntroduction"] = unknownIntroduction.toJSON();
            if (typingSound.HasValue) obj["typingSound"] = typingSound;
            if (holdMusic != null) obj["holdMusic"] = holdMusic.toJSON();
            if (backgroundAudio != null) obj["backgroundAudio"] = backgroundAudio.toJSON();
            // Each entry is converted and cast to object, so the value is a List<object> of
            // dictionaries; an empty list is still written, as an empty list.
            if (callAudioFiles != null) obj["callAudioFiles"] = callAudioFiles.Select(value => (object)value.toJSON()).ToList();
            return obj;
        }

        public static UserSettings fromJSON(Dictionary<string, object> atts) {
            UserSettings res = new UserSettings();
            res.voice = Structs.str(Structs.field(atts, "voice", null));
            res.language = Structs.str(Structs.field(atts, "language", null));
            res.agentLanguage = Structs.str(Structs.field(atts, "agentLanguage", "agent_language"));
            res.microphoneLanguage = Structs.str(Structs.field(atts, "microphoneLanguage", "microphone_language"));
            res.dataRetention = Structs.boolean(Structs.field(atts, "dataRetention", "data_retention"));
            res.personalization = Structs.boolean(Structs.field(atts, "personalization", null));
            res.recording = Structs.boolean(Structs.field(atts, "recording", null));
            res.voicemail = Structs.boolean(Structs.field(atts, "voicemail", null));
            res.callbacks = Structs.boolean(Structs.field(atts, "callbacks", null));
            res.contactsAutosave = Structs.boolean(Structs.field(atts, "contactsAutosave", "contacts_autosave"));
            res.introduceDaltalia = Structs.boolean(Structs.field(atts, "introduceDaltalia", "introduce_daltalia"));
            // Nested objects are read through Structs.body with the matching fromJSON, the reverse
            // of the toJSON calls above.
            res.introRecording = Structs.body(Structs.field(atts, "introRecording", "intro_recording"), atts => IntroRecording.fromJSON(atts));
            res.unknownIntroduction = Structs.body(Structs.field(atts, "unknownIntroduction", "unknown_introduction"), atts => IntroductionPreferenceStruct.fromJSON(atts));
            res.typingSound = Structs.boolean(Structs.field(atts, "typingSound", "typing_sound"));
            res.holdMusic = Structs.body(Structs.field(atts, "holdMusic", "hold_music"), atts => CallAudioStruct.fromJSON(atts));
            res.backgroundAudio = Structs.body(Structs.field(atts, "backgroundAudio", "background_audio"), atts => CallAudioStruct.fromJSON(atts));
            // The list is read element by element, each through the same Structs.body call used
            // for holdMusic, so list entries and single audio fields parse the same way.
            res.callAudioFiles = Structs.list<CallAudioStruct>(Structs.field(atts, "callAudioFiles", "call_audio_files"), value => Structs.body(value, atts => CallAudioStruct.fromJSON(atts)));
            return res;
        }
    }
}
