/*
 * Converts introduction settings between stored structs and typed values. IntroductionMode is
 * turned to and from its enum member name. IntroductionScope says whether a recording belongs to
 * the default introduction, unknown callers or one contact, and yields the API scope string.
 * IntroductionRecordingValue holds a complete recording and turns it into an IntroRecording or an
 * IntroductionPreferenceStruct. Reading a preference back gives its mode, defaulting to custom,
 * and a recording only when all recording fields are valid.
 */
using System;
using System.Linq;

namespace IxvoTia;

public static class IntroductionModeIntroduction
{
    extension(IntroductionMode mode)
    {
        // The enum member's name, so renaming a member changes the strings that are stored and
        // matched.
        public string rawValue => mode.ToString();
    }
    /// <summary>
    /// Exact, case-sensitive name match. The cast to nullable makes an unknown string yield null
    /// rather than the enum's zero value.
    /// </summary>
    public static IntroductionMode? from(string rawValue) =>
        Enum.GetValues<IntroductionMode>().Cast<IntroductionMode?>().FirstOrDefault(mode => mode.Value.rawValue == rawValue);
}

// Scopes an introduction recording can belong to: the default introduction, all unknown
// callers, or a single contact.
public abstract record IntroductionScope
{
    public sealed record DefaultIntroduction : IntroductionScope;
    public sealed record UnknownCallers : IntroductionScope;
    /// <summary>
    /// Inside this record, the name Contact means this nested scope, not the IxvoTia.Contact class.
    /// </summary>
    public sealed record Contact(string id) : IntroductionScope;

    /// The API's `scope` request field.
    public string apiValue => this switch
    {
        DefaultIntroduction => "default",
        UnknownCallers => "unknown",
        _ => "contact"
    };
    /// <summary>
    /// Null for the default and unknown-callers scopes.
    /// </summary>
    public string? contactId => (this as Contact)?.id;

    /// <summary>
    /// Shared instances; since records compare by value, newly built scopes of the same kind are
    /// equal to these.
    /// </summary>
    public static readonly IntroductionScope defaultIntroduction = new DefaultIntroduction();
    public static readonly IntroductionScope unknownCallers = new UnknownCallers();
    public static IntroductionScope contact(string id) => new Contact(id);
}

// One recording value for a scope: the saved file path, its transcript and its duration.
// Built through `make` so all three are set together.
public sealed record IntroductionRecordingValue
{
    public readonly string path;
    public readonly string transcript;
    public readonly double durationSeconds;

    private IntroductionRecordingValue(string path, string transcript, double durationSeconds)
    {
        this.path = path;
        this.transcript = transcript;
        this.durationSeconds = durationSeconds;
    }

    public IntroRecording raw => new()
    {
        path = path,
        transcript = transcript,
        durationSeconds = durationSeconds,
    };

    /// <summary>
    /// The mode defaults to custom; path, transcript and duration are copied from this value.
    /// </summary>
    public IntroductionPreferenceStruct preference(IntroductionMode mode = IntroductionMode.custom) => new()
    {
        mode = mode.rawValue,
        path = path,
        transcript = transcript,
        durationSeconds = durationSeconds
    };

    public static IntroductionRecordingValue? from(IntroRecording? recording) => make(recording?.path, recording?.transcript, recording?.durationSeconds);
    public static IntroductionRecordingValue? from(IntroductionPreferenceStruct? preference) => make(preference?.path, preference?.transcript, preference?.durationSeconds);

    /// <summary>
    /// Path and transcript must be non-empty and the duration above zero; a null or zero duration,
    /// for example, yields null instead of a partial value.
    /// </summary>
    private static IntroductionRecordingValue? make(string? path, string? transcript, double? durationSeconds) =>
        !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(transcript) && durationSeconds is > 0 and var duration
            ? new IntroductionRecordingValue(path, transcript, duration)
            : null;
}

public static class IntroductionPreferenceStructIntroduction
{
    extension(IntroductionPreferenceStruct preference)
    {
        public IntroductionMode introductionMode
            => IntroductionModeIntroduction.from(preference.mode ?? "") ?? IntroductionMode.custom;
        public IntroductionRecordingValue? recordingValue
            => IntroductionRecordingValue.from(preference);
    }
}
