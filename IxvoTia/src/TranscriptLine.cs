/*
 * Turns raw transcript text lines into TranscriptLine values. TranscriptParse trims each line,
 * skips blank ones and hands the line to the first parser whose claims accepts it. Both parsers
 * split speaker from content at the first colon, so a line without a colon is claimed by neither
 * and is dropped. The announcement parser takes speakers containing 'Announcement', and the
 * message parser takes the rest. Each parser pulls a time from the content before stripping
 * annotations. TranscriptLine has only readonly fields, so withTimeRange builds a changed copy.
 */
using System.Text.RegularExpressions;
using Acheron;

namespace IxvoTia;

public class TranscriptLine
{
	public readonly string text;
	public readonly bool isUser;
	public readonly bool isAnnouncement;
	public readonly string? announcementType;
	public readonly string? toolName;
	public readonly string? rawText;
	public readonly Date? time;
	public readonly List<double> timeRange;
	public readonly string? phoneNumber;
	public readonly string? speakerId;
	public readonly List<string> activeParticipants;
	public readonly string? participantPhone;
	public readonly string? rawAnnouncementType;
	public readonly string? assistantId;
	public readonly string? toAssistantId;
	public readonly string? translatedText;
	public readonly string? sourceLanguage;
	public readonly string? translationLanguage;
	public readonly string? translationState;
	public readonly bool isFinal;

	public TranscriptLine(
		string text,
		bool isUser,
		bool isAnnouncement = false,
		string? announcementType = null,
		string? toolName = null,
		string? rawText = null,
		Date? time = null,
		List<double>? timeRange = null,
		string? phoneNumber = null,
		string? speakerId = null,
		List<string>? activeParticipants = null,
		string? participantPhone = null,
		string? rawAnnouncementType = null,
		string? assistantId = null,
		string? toAssistantId = null,
		string? translatedText = null,
		string? sourceLanguage = null,
		string? translationLanguage = null,
		string? translationState = null,
		bool isFinal = true)
	{
		this.text = text;
		this.isUser = isUser;
		this.isAnnouncement = isAnnouncement;
		this.announcementType = announcementType;
		this.toolName = toolName;
		this.rawText = rawText;
		this.time = time;
		this.timeRange = timeRange ?? new();
		this.phoneNumber = phoneNumber;
		this.speakerId = speakerId;
		this.activeParticipants = activeParticipants ?? new();
		this.participantPhone = participantPhone;
		this.rawAnnouncementType = rawAnnouncementType;
		this.assistantId = assistantId;
		this.toAssistantId = toAssistantId;
		this.translatedText = translatedText;
		this.sourceLanguage = sourceLanguage;
		this.translationLanguage = translationLanguage;
		this.translationState = translationState;
		this.isFinal = isFinal;
	}

	public TranscriptLine withTimeRange(List<double> timeRange)
	{
		// Every other field is carried over, so the new line shares this line's activeParticipants
		// list.
		return new TranscriptLine(
			this.text,
			this.isUser,
			this.isAnnouncement,
			this.announcementType,
			this.toolName,
			this.rawText,
			this.time,
			timeRange,
			this.phoneNumber,
			this.speakerId,
			this.activeParticipants,
			this.participantPhone,
			this.rawAnnouncementType,
			this.assistantId,
			this.toAssistantId,
			this.translatedText,
			this.sourceLanguage,
			this.translationLanguage,
			this.translationState,
			this.isFinal
		);
	}

	/// <summary>
	/// True only for a non-empty translation in the 'translated' or 'pending' state; any other
	/// state leaves the row shown as plain text.
	/// </summary>
	public bool hasTranslation => this.translatedText?.Length > 0 && (this.translationState == "translated" || this.translationState == "pending");

	/// The assistant this line belongs to, for avatar/name display. A transfer
	/// line shows the incoming assistant (toAssistantId) when it is known.
	public string? activeAssistantId
	{
		get
		{
			if (this.rawAnnouncementType == "transfer") return this.toAssistantId ?? this.assistantId;
			return this.assistantId;
		}
	}

	public Assistant? assistant(string? callAssistantId)
	{
		// The line's own assistant wins, and the call's id is used only when the line names none;
		// with neither, the result is null.
		var id = this.activeAssistantId ?? callAssistantId;
		return id is null ? null : Observers.assistants.assistant(id);
	}

	/// The incoming assistant a transfer line hands off to, if any.
	public Assistant? toAssistant
	{
		get
		{
			var id = this.toAssistantId;
			return id is null ? null : Observers.assistants.assistant(id);
		}
	}
}

public abstract class TranscriptParser
{
	public abstract bool claims(string line);
	public abstract TranscriptLine? parse(string line);

	protected (string speaker, string content)? extractSpeakerAndContent(string line)
	{
		var colonIndex = line.IndexOf(':');
		if (colonIndex < 0) return null;
		// Splits at the first colon only, so 'Mitra: note: hi' gives speaker 'Mitra' and content
		// 'note: hi'; only spaces and tabs are trimmed.
		return (line[..colonIndex].Trim(' ', '\t'), line[(colonIndex + 1)..].Trim(' ', '\t'));
	}

	protected Date? extractTime(string text)
	{
		// A parenthesized run of seven or more digits is read as a seconds value for Date and
		// takes precedence over the older time-of-day form.
		var preciseMatch = Regex.Match(text, @"\((\d{7,})\)");
		if (preciseMatch.Success && double.TryParse(preciseMatch.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
		{
			return new Date(seconds);
		}

		var oldTimeMatch = Regex.Match(text, @"\((\d{1,2}\.\d{2}\.\d{2}\s*[APap][Mm])\)");
		if (oldTimeMatch.Success)
		{
			// Older logs carry only the time of day; anchor it to a fixed
			// local date so it formats as a wall-clock time.
			var value = Regex.Replace(oldTimeMatch.Groups[1].Value, @"\s+", " ");
			// The value has whitespace collapsed to one space, and the second format allows none,
			// so '(3.45.12 PM)' and '(3.45.12PM)' both parse.
			if (DateTime.TryParseExact(value, new[] { "h.mm.ss tt", "h.mm.sstt" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var timeOfDay))
			{
				return Date.fromInstant(new DateTimeOffset(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local).Add(timeOfDay.TimeOfDay)));
			}
		}

		return null;
	}

	protected string stripAnnotations(string text)
	{
		// Removes, in order, digit timestamps, any parenthesized group containing an AM/PM letter
		// pair, all bracketed groups and one trailing parenthesized group; e.g. 'Hi (12345678)
		// [note]' becomes 'Hi'.
		string[] patterns = {
			@"\s*\(\d{7,}\)",
			@"\s*\([^)]*[APap][Mm][^)]*\)",
			@"\s*\[[^\]]*\]",
			@"\s*\([^)]*\)$"
		};
		var result = text;
		foreach (var pattern in patterns)
		{
			result = Regex.Replace(result, pattern, "");
		}
		return result.Trim(' ', '\t');
	}

	protected string stripParentheses(string text)
	{
		return Regex.Replace(text, @"\s*\([^)]*\)", "").Trim(' ', '\t');
	}

	protected bool containsMediaURL(string text)
	{
		return text.Contains("/media/sign") || text.Contains("-DALTALIA-");
	}
}

public class AnnouncementParser : TranscriptParser
{
	public override bool claims(string line)
	{
		var parsed = this.extractSpeakerAndContent(line);
		return parsed?.speaker.Contains("Announcement") == true;
	}

	public override TranscriptLine? parse(string line)
	{
		if (this.extractSpeakerAndContent(line) is not (var speaker, var content)) return null;

		var time = this.extractTime(content);
		var stripped = this.stripAnnotations(content);
		// Content that is only annotations but has a media marker becomes '[Media]' rather than
		// being dropped.
		var text = stripped.Length == 0 && this.containsMediaURL(content) ? "[Media]" : stripped;
		if (text.Length == 0) return null;

		// The speaker is kept as announcementType and the whole trimmed line as rawText.
		return new TranscriptLine(text, false, true, speaker, rawText: line, time: time);
	}
}

public class MessageParser : TranscriptParser
{
	public override bool claims(string line)
	{
		var parsed = this.extractSpeakerAndContent(line);
		return parsed?.speaker.Contains("Announcement") == false;
	}

	public override TranscriptLine? parse(string line)
	{
		if (this.extractSpeakerAndContent(line) is not (var speaker, var content)) return null;

		var time = this.extractTime(content);
		// Beyond stripAnnotations, every parenthesized group anywhere is removed, not only a
		// trailing one.
		var text = this.stripParentheses(this.stripAnnotations(content));
		if (text.Length == 0) return null;

		// Only the exact speaker 'Mitra' is treated as non-user; any other speaker, including
		// other casing, counts as the user.
		var isUser = speaker != "Mitra";
		return new TranscriptLine(text, isUser, time: time);
	}
}

public class TranscriptParse
{
	public static readonly IReadOnlyList<TranscriptParser> parsers = new TranscriptParser[]
	{
		new AnnouncementParser(),
		new MessageParser()
	};

	public static List<TranscriptLine> parse(List<string> lines)
	{
		var parsed = new List<TranscriptLine>();
		foreach (var rawLine in lines)
		{
			var line = rawLine.Trim(' ', '\t');
			if (line.Length == 0) continue;

			foreach (var parser in TranscriptParse.parsers)
			{
				if (parser.claims(line))
				{
					var result = parser.parse(line);
					// The first claiming parser decides; if it returns null, the line is dropped
					// without trying later parsers.
					if (result is null) break;
					parsed.Add(result);
					break;
				}
			}
		}
		return parsed;
	}
}
