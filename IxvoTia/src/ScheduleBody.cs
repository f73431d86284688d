/*
 * Converts a scheduling request and its nested call settings to and from loosely typed
 * dictionaries shaped like JSON objects. Each record's toJSON writes only its non-null properties
 * under camelCase keys, and ScheduleBody nests its settings by calling ScheduleConfig.toJSON.
 * fromJSON goes the other way through the Structs helpers: each field is looked up by its
 * camelCase key, then its snake_case key, and a value of the wrong type becomes null instead of
 * throwing.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Threading.Tasks;
namespace IxvoTia {
public sealed record ScheduleBody {
    public string toPhoneNo { get; set; }
    public string dbContactName { get; set; }
    public string contactContext { get; set; }
    public string recurrencePattern { get; set; }
    public ScheduleConfig config { get; set; }
    public string description { get; set; }
    public Dictionary<string, object> toJSON() {
        var json = new Dictionary<string, object>();
        // Null properties are left out, so after a round trip a property that was null and a key
        // that was absent both come back as null.
        if (toPhoneNo != null) json["toPhoneNo"] = toPhoneNo;
        if (dbContactName != null) json["dbContactName"] = dbContactName;
        if (contactContext != null) json["contactContext"] = contactContext;
        if (recurrencePattern != null) json["recurrencePattern"] = recurrencePattern;
        // The settings go in as a nested dictionary, not as the record itself.
        if (config != null) json["config"] = config.toJSON();
        if (description != null) json["description"] = description;
        return json;
    }
    /// <summary>
    /// For example, {"to_phone_no": "123"} gives toPhoneNo "123". The snake_case key is tried only
    /// when the camelCase key is missing or null, and a number under either key gives null. config
    /// is null unless its value is a dictionary.
    /// </summary>
    public static ScheduleBody fromJSON(Dictionary<string, object> atts) => new ScheduleBody {
        toPhoneNo = Structs.str(Structs.field(atts, "toPhoneNo", "to_phone_no")),
        dbContactName = Structs.str(Structs.field(atts, "dbContactName", "db_contact_name")),
        contactContext = Structs.str(Structs.field(atts, "contactContext", "contact_context")),
        recurrencePattern = Structs.str(Structs.field(atts, "recurrencePattern", "recurrence_pattern")),
        config = Structs.body(Structs.field(atts, "config"), ScheduleConfig.fromJSON),
        description = Structs.str(Structs.field(atts, "description"))
    };
}
public sealed record ScheduleConfig {
    public string timezone { get; set; }
    public string voice { get; set; }
    public string speechRecognition { get; set; }
    /// <summary>
    /// Nullable, so an unset flag is left out of toJSON instead of being sent as false.
    /// </summary>
    public bool? recording { get; set; }
    public bool? callbacks { get; set; }
    public string messageBackLanguage { get; set; }
    public string agentPhoneNo { get; set; }
    public string memoryScope { get; set; }
    public string channel { get; set; }
    public Dictionary<string, object> toJSON() {
        var json = new Dictionary<string, object>();
        if (timezone != null) json["timezone"] = timezone;
        if (voice != null) json["voice"] = voice;
        if (speechRecognition != null) json["speechRecognition"] = speechRecognition;
        if (recording != null) json["recording"] = recording.Value;
        if (callbacks != null) json["callbacks"] = callbacks.Value;
        if (messageBackLanguage != null) json["messageBackLanguage"] = messageBackLanguage;
        if (agentPhoneNo != null) json["agentPhoneNo"] = agentPhoneNo;
        if (memoryScope != null) json["memoryScope"] = memoryScope;
        if (channel != null) json["channel"] = channel;
        return json;
    }
    /// <summary>
    /// recording and callbacks decode only from real booleans; a string "true" or the number 1
    /// gives null.
    /// </summary>
    public static ScheduleConfig fromJSON(Dictionary<string, object> atts) => new ScheduleConfig {
        timezone = Structs.str(Structs.field(atts, "timezone")),
        voice = Structs.str(Structs.field(atts, "voice")),
        speechRecognition = Structs.str(Structs.field(atts, "speechRecognition", "speech_recognition")),
        recording = Structs.boolean(Structs.field(atts, "recording")),
        callbacks = Structs.boolean(Structs.field(atts, "callbacks")),
        messageBackLanguage = Structs.str(Structs.field(atts, "messageBackLanguage", "message_back_language")),
        agentPhoneNo = Structs.str(Structs.field(atts, "agentPhoneNo", "agent_phone_no")),
        memoryScope = Structs.str(Structs.field(atts, "memoryScope", "memory_scope")),
        channel = Structs.str(Structs.field(atts, "channel"))
    };
}
}
