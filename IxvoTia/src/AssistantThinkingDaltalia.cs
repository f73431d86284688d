/*
 * Defines the AssistantThinking levels, their localized titles, and a parser that turns stored
 * strings back into a level.
 */
using System;
using Acheron;

namespace IxvoTia;

public enum AssistantThinking { none, low, medium, high }

public static class AssistantThinkingDaltalia
{
	public static string get_rawValue(AssistantThinking level) => level.ToString();

	public static string get_title(AssistantThinking level) => level switch
	{
		AssistantThinking.none => StringAcheron.get_localized("Off"),
		AssistantThinking.low => StringAcheron.get_localized("Low"),
		AssistantThinking.medium => StringAcheron.get_localized("Medium"),
		AssistantThinking.high => StringAcheron.get_localized("High"),
		_ => StringAcheron.get_localized("Extra High"),
	};

	/// <summary>
	/// Parsing is case-sensitive and does not trim, so "Low" and " low" both fall back. A numeric
	/// string such as "2" is accepted because IsDefined confirms it names medium.
	/// </summary>
	public static AssistantThinking from(string raw)
	{
		// Unknown or unsupported values fall back to high.
		return Enum.TryParse<AssistantThinking>(raw ?? "", out AssistantThinking level)
			&& Enum.IsDefined(level)
			? level
			: AssistantThinking.high;
	}
}
