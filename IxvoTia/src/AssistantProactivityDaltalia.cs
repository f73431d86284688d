/*
 * Maps AssistantProactivity levels to localized titles and descriptions, and parses stored strings
 * back into a level.
 */
using System;
using Acheron;

namespace IxvoTia;

public static class AssistantProactivityDaltalia
{
	public static string get_rawValue(AssistantProactivity level) => level.ToString();

	public static string get_title(AssistantProactivity level) => level switch
	{
		AssistantProactivity.off => StringAcheron.get_localized("Off"),
		AssistantProactivity.chill => StringAcheron.get_localized("Chill"),
		AssistantProactivity.standard => StringAcheron.get_localized("Standard"),
		_ => StringAcheron.get_localized("High"),
	};

	public static string get_detail(AssistantProactivity level) => level switch
	{
		AssistantProactivity.off => StringAcheron.get_localized("Only respond when I ask."),
		AssistantProactivity.chill => StringAcheron.get_localized("Bring me things I really need to know."),
		AssistantProactivity.standard => StringAcheron.get_localized("Stay on top of my life and bring me useful next steps."),
		_ => StringAcheron.get_localized("Actively help me stay ahead and keep track of loose ends."),
	};

	/// <summary>
	/// The input is trimmed and lowercased before parsing, so " Chill " gives chill. Null,
	/// unparsable and undefined numeric input all give standard. Because of the lowercasing, only
	/// members with all-lowercase names, such as off, chill and standard, round-trip through
	/// get_rawValue.
	/// </summary>
	public static AssistantProactivity from(string raw)
	{
		return Enum.TryParse<AssistantProactivity>((raw ?? "").Trim().ToLowerInvariant(), out AssistantProactivity level)
			&& Enum.IsDefined(level)
			? level
			: AssistantProactivity.standard;
	}
}
