/*
 * Caches ICU plural-rule and date-format handles, keyed by locale or by pattern and locale, and
 * reuses them. A lock on each dictionary makes every handle used by one thread at a time. Locale
 * names are converted from hyphens to ICU's underscores. A positive ICU error code counts as
 * failure.
 */
using System.Runtime.InteropServices;
using static Acheron.ICULinux;

namespace Acheron;


static class ICU
{
	const string library = "icu.dll";
	const int patternStyle = -2; // UDAT_PATTERN
	const int bufferOverflow = 15;

	static readonly Dictionary<string, nint> rules = [];
	static readonly Dictionary<(string pattern, string locale), nint> formats = [];

	public static string pluralCategory(string locale, double number)
	{
		lock (rules)
		{
			if (!rules.TryGetValue(locale, out nint rule))
			{
				int error = 0;
				rule = uplrules_open(locale.Replace('-', '_'), ref error);
				// A failed open is not cached, so the next call tries again, and the category
				// falls back to "other".
				if (error > 0) return "other";
				rules[locale] = rule;
			}
			char[] buffer = new char[32];
			int selectError = 0;
			int length = uplrules_select(rule, number, buffer, buffer.Length, ref selectError);
			return selectError > 0 ? "other" : new string(buffer, 0, length);
		}
	}

	public static string format(double millis, string pattern, string locale)
	{
		lock (formats)
		{
			if (!formats.TryGetValue((pattern, locale), out nint format))
			{
				int error = 0;
				// Both styles are set to the pattern style, so the pattern string alone decides
				// the output. The keywords fix the calendar to Gregorian and the digits to Latin.
				format = udat_open(patternStyle, patternStyle, locale.Replace('-', '_') + "@calendar=gregorian;numbers=latn",
								   nint.Zero, -1, pattern, pattern.Length, ref error);
				// A failed open throws and is not cached.
				if (error > 0) throw new ArgumentException($"ICU can't format \"{pattern}\" for {locale} (error {error})");
				formats[(pattern, locale)] = format;
			}
			char[] buffer = new char[128];
			int formatError = 0;
			int length = udat_format(format, millis, buffer, buffer.Length, nint.Zero, ref formatError);
			if (formatError == bufferOverflow) // ICU reports the needed size, so retry once with a big enough buffer
			{
				// Uses the size ICU reported, plus one more character.
				buffer = new char[length + 1];
				formatError = 0;
				length = udat_format(format, millis, buffer, buffer.Length, nint.Zero, ref formatError);
			}
			return new string(buffer, 0, length);
		}
	}
}
