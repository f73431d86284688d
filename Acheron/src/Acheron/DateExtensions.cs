namespace Acheron;

using System.Runtime.InteropServices;

public static class DateRelative {
	/// Formatted like "a year ago", "2 hours ago", "in 5 minutes" — via ICU's ureldatefmt.
	public static string relativeFormatted(this Date date, Date? relativeTo = null) => ICURelative.format(date, relativeTo ?? Date.now, Localization.locale.Name);

	/// Day difference formatted by ICU — "yesterday", "in 3 days".
	public static string relativeDayFormatted(int days, System.Globalization.CultureInfo? locale = null) => ICURelative.format(days, (locale ?? Localization.locale).Name);
}

/// ICU's relative-date formatter.
static class ICURelative {
	const string library = "icu.dll";
	const int styleLong = 0;
	const int capitalizationNone = 1 << 8, capitalizationBeginningOfSentence = (1 << 8) | 2;
	// U_BUFFER_OVERFLOW_ERROR, returned by the ureldatefmt_* formatters when the buffer is too small.
	const int bufferOverflow = 15;

	// The URelativeDateTimeUnit values in use.
	enum Unit { year = 0, month = 2, week = 3, day = 4, hour = 5, minute = 6, second = 7 }

	// The largest unit in which the difference is at least 1, signed: the past is negative.
	static (Unit unit, double offset) components(Date date, Date reference) {
		// Compared in local time, so month and day boundaries follow the user's calendar.
		var from = reference.instant.LocalDateTime;
		var to = date.instant.LocalDateTime;
		var sign = to < from ? -1 : 1;
		var (earlier, later) = sign >= 0 ? (from, to) : (to, from);
		// Whole calendar months, minus one when the day of month has not yet been reached; January
		// 31 to February 28 counts as 0 months and 28 days.
		var months = (later.Year - earlier.Year) * 12 + later.Month - earlier.Month;
		if (earlier.AddMonths(months) > later)
			months--;
		var rest = later - earlier.AddMonths(months);
		if (months >= 12)
			return (Unit.year, sign * (months / 12));
		if (months > 0)
			return (Unit.month, sign * months);
		if (rest.Days >= 7)
			return (Unit.week, sign * (rest.Days / 7));
		if (rest.Days > 0)
			return (Unit.day, sign * rest.Days);
		if (rest.Hours > 0)
			return (Unit.hour, sign * rest.Hours);
		if (rest.Minutes > 0)
			return (Unit.minute, sign * rest.Minutes);
		return (Unit.second, sign * rest.Seconds);
	}

	// Keyed by locale and capitalization.
	static readonly Dictionary<(string locale, int capitalization), nint> formatters = [];

	public static string format(Date date, Date reference, string locale) {
		var (unit, value) = components(date, reference);
		// When ICU cannot open a formatter, the date is shown as a plain localized date instead.
		return format(locale, capitalizationNone, value, unit, false) ?? date.format(DateTemplate.bestPattern("yMMMd"));
	}

	public static string format(int days, string locale) =>
		format(locale, capitalizationBeginningOfSentence, days, Unit.day, true) ?? "";

	static string? format(string locale, int capitalization, double value, Unit unit, bool named) {
		FormatRequest request;
		request.named = named;
		request.value = value;
		request.unit = unit;
		FormatState state = default;
		// One lock guards both the shared cache and the use of a formatter, so a handle is never
		// used from two threads at once.
		lock (formatters) {
			if (!formatters.TryGetValue((locale, capitalization), out state.formatter)) {
				var openStatus = 0;
				// Latin digits whatever the locale's own numbering system.
				try { state.formatter = ICULinux.ureldatefmt_open(locale.Replace('-', '_') + "@numbers=latn", 0, styleLong, capitalization, ref openStatus); }
				// A missing entry point counts as a failure.
				catch (EntryPointNotFoundException) { openStatus = 1; }
				// ICU statuses above zero are errors; negative values are warnings and are
				// accepted.
				if (openStatus > 0)
					return null;
				formatters[(locale, capitalization)] = state.formatter;
			}
			var buffer = new char[64];
			var status = 0;
			var size = format(buffer, ref status, ref request, ref state);
			// U_BUFFER_OVERFLOW_ERROR: retry with the size reported.
			if (status == bufferOverflow) {
				buffer = new char[size + 1];
				status = 0;
				size = format(buffer, ref status, ref request, ref state);
			}
			return status <= 0 ? new string(buffer, 0, size) : null;
		}
	}

	[StructLayout(LayoutKind.Auto)] struct FormatRequest { public bool named; public double value; public Unit unit; }
	[StructLayout(LayoutKind.Auto)] struct FormatState { public nint formatter; }

	static int format(char[] buffer, ref int status, ref FormatRequest request, ref FormatState state) => request.named
		? ICULinux.ureldatefmt_format(state.formatter, request.value, (int)request.unit, buffer, buffer.Length, ref status)
		: ICULinux.ureldatefmt_formatNumeric(state.formatter, request.value, (int)request.unit, buffer, buffer.Length, ref status);
}
