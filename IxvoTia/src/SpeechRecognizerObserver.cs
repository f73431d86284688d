/*
 * Defines dictation errors with localized messages, a transcript made of finalized and
 * still-changing text, and the name of the microphone-language notification.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using Acheron;

namespace IxvoTia;

public sealed class SpeechError : Exception {
	SpeechError(string message) : base(message) { }

	/// <summary>
	/// Each access creates a new exception instance.
	/// </summary>
	public static SpeechError unavailable => new("Dictation is unavailable.".localized);
	public static SpeechError modelUnavailable => new("Speech model is not available for this language".localized);

	public string errorDescription => Message;
}

public sealed record DictationTranscript(
	string finalized,
	string @volatile)
{
	public static readonly DictationTranscript empty = new("", "");

	/// <summary>
	/// Joins the two parts with no separator; isEmpty is true for whitespace-only text, e.g. ("", "
	/// ").
	/// </summary>
	public string combined => finalized + @volatile;
	public bool isEmpty => combined.Trim().Length == 0;
}

public static class NotificationSpeechRecognitionObserver {
	public static string micLanguageDidChange => "micLanguageDidChange";
}
