using System;
using System.Globalization;
using Acheron;

namespace IxvoTia;

public static class DateDaltalia
{
	extension(Date date)
	{
		// a number useful for persisting info by Date across API implementations
		public long msSince1970 => (long)(date.timeIntervalSince1970 * 1000);
	}

	public static bool isSameDay(this Date date, Date other)
		=> date.instant.ToLocalTime().Date == other.instant.ToLocalTime().Date;

	public static string relativeDay(this Date date, bool fullMonth = false)
	{
		// Both sides are compared as local calendar days, not as 24-hour spans from now.
		DateTime localDate = date.instant.ToLocalTime().Date;
		DateTime localToday = DateTime.Today;

		if (localDate == localToday)
			return "Today".localized;
		if (localDate == localToday.AddDays(-1))
			return "Yesterday".localized;
		if (localDate == localToday.AddDays(1))
			return "Tomorrow".localized;
		// Anything else within a week either way shows the weekday name, e.g. "Monday".
		if (Math.Abs(new Date().timeIntervalSince(date) / 86400) < 7)
			return date.formatTemplate("EEEE").sentenceCased;
		// Older or farther dates add the year only when it differs from this year.
		bool sameYear = localDate.Year == localToday.Year;
		return date.formatTemplate(sameYear
			? (fullMonth ? "MMMMd" : "MMMd")
			: (fullMonth ? "MMMMdy" : "MMMdy")).sentenceCased;
	}

	extension(Date date)
	{
		// The hour style follows the device, while the pattern is localized to
		// Localization.locale.
		public string shortTime => date.formatTemplate(uses24HourTime ? "Hm" : "hm");

		// With seconds.
		public string transcriptTime => date.formatTemplate(uses24HourTime ? "Hms" : "hms");
	}

	/// <summary>
	/// bestPattern turns a skeleton such as "MMMd" into the locale's own field order and
	/// separators.
	/// </summary>
	static string formatTemplate(this Date date, string template) => date.format(DateTemplate.bestPattern(template, Localization.locale), Localization.locale);

	// The device locale's 12/24-hour preference, reflected by the time
	// pattern DateTime.Now itself formats with. Not Localization.locale, which is pinned
	// to the chat's language and says nothing about the user's hour convention.
	static bool uses24HourTime => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('H');
}
