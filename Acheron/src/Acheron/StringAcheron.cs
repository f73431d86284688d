using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


namespace Acheron;

public static class StringAcheron
{
	extension(string text)
	{
		public string localized => Localization.localized(text);
		// Only the first UTF-16 unit is upper-cased, invariantly; the rest is kept, and empty text
		// gives empty text.
		public string capitalize => (text.Length > 0) ? text[..1].ToUpperInvariant() + text[1..] : "";
	}

	/// <summary>The localized text of a key, for callers that name the class.</summary>
	public static string localized(string text) => Localization.localized(text);

	// Index of the first occurrence, or null when absent.
	public static int? loc(this string text, string of, int after = 0)
	{
		var index = text.IndexOf(of, after, StringComparison.Ordinal);
		return index >= 0 ? index : null;
	}

	// Index of the *last* occurrence.
	public static int? lastLoc(this string text, string of)
	{
		var index = text.LastIndexOf(of, StringComparison.Ordinal);
		return index >= 0 ? index : null;
	}

	// Decode to a keyed object, tolerating failure and mismatch.
	public static Dictionary<string, object?> toAttributes(this string text)
		=> JSON.parse(text) as Dictionary<string, object?> ?? new ();

	// Decode to a list of keyed objects, tolerating failure and mismatch.
	public static List<Dictionary<string, object?>> toArray(this string text)
		=> (JSON.parse(text) as List<object?>)?.OfType<Dictionary<string, object?>>().ToList() ?? new ();

	// Random identifier in the standard dashed lowercase form.
	public static string uuid() => System.Guid.NewGuid().ToString();

	// printf-style formatting; the first numeric argument picks the plural form of the format.
	public static string format(string format, params object?[] args)
	{
		// Arguments that do not read as numbers are skipped; with no numeric argument the format
		// is used unplural.
		var number = args.Select(JSON.number).FirstOrDefault(number => number is not null);
		if (number is not null) format = Localization.plural(format, number.Value);
		return printf(format, args);
	}

	public static string toJSON<T>(this IReadOnlyDictionary<string, T> map, bool pretty = false) => JSON.stringify(map, pretty);

	public static string toJSON<T>(this IReadOnlyList<T> list, bool pretty = false) => JSON.stringify(list, pretty);

	// `%[argument$][flags][width][.precision][length]specifier`.
	private static readonly Regex specifier = new(@"%(?:(\d+)\$)?([-+ 0#]*)(\d+)?(?:\.(\d+))?(hh|h|ll|l|q|z|t|j|L)?([@dDiuUxXoOfFeEgGcCsSaAp%])");

	// A token whose argument index is out of range is left in the output as it is.
	private static string printf(string format, object?[] args)
	{
		var next = 0;
		return specifier.Replace(format, match =>
		{
			var name = match.Groups[6].Value[0];
			// `%%` consumes no argument and does not advance the running index.
			if (name == '%') return "%";
			// Positional indexes are 1-based and leave the running index untouched, so `%2$s %s`
			// reads arguments 2 then 1; `%0$` maps to -1 and is left as written.
			var index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : next++;
			if (index < 0 || index >= args.Length) return match.Value;
			var argument = args[index];
			var flags = match.Groups[2].Value;
			var width = match.Groups[3].Success ? int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) : 0;
			var precision = match.Groups[4].Success ? int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) : 6;
			var length = match.Groups[5].Value;
			// An unsigned conversion is 64-bit when the length or the upper-case conversion says so,
			// and 32-bit when not.
			var wide = length is "l" or "ll" or "q" or "j" or "z" or "t" || name is 'D' or 'O' or 'U';
			// Both readings are taken up front; an argument that is not numeric formats as 0.
			var integer = JSON.integer(argument) ?? 0L;
			var number = JSON.number(argument) ?? 0d;
			var body = name switch
			{
				'd' or 'i' or 'D' => signed(integer.ToString(CultureInfo.InvariantCulture), flags),
				'u' or 'U' => wide ? ((ulong) integer).ToString(CultureInfo.InvariantCulture) : ((uint) integer).ToString(CultureInfo.InvariantCulture),
				'x' => hex(integer, wide),
				'X' => hex(integer, wide).ToUpperInvariant(),
				'o' or 'O' => Convert.ToString((long) (wide ? (ulong) integer : (uint) integer), 8),
				'f' or 'F' => signed(number.ToString("F" + precision, CultureInfo.InvariantCulture), flags),
				'e' or 'E' => signed(exponent(number, precision, name == 'E'), flags),
				'g' or 'G' => signed(general(number, precision, name == 'G', flags.Contains('#')), flags),
				'c' or 'C' => argument is string characters ? characters[..Math.Min(1, characters.Length)] : ((char) integer).ToString(),
				_ => description(argument),
			};
			// Only numeric conversions may be zero-padded; textual ones get spaces. The second pad
			// then does nothing, since the body already meets the width.
			var text = name is '@' or 'A' or 'C' or 'S' or 'a' or 'c' or 'p' or 's' ? body : pad(body, width, flags, numeric: true);
			return pad(text, width, flags, numeric: false);
		});
	}

	// The form depends on the conversion's width: a negative is rendered in 64 bits when wide,
	// in 32 bits otherwise.
	private static string hex(long value, bool wide) => wide ? ((ulong) value).ToString("x") : ((uint) value).ToString("x");

	private static string signed(string body, string flags) => body.StartsWith('-') ? body : flags.Contains('+') ? "+" + body : flags.Contains(' ') ? " " + body : body;

	// `-` left-justifies and ends the story on its own; otherwise `0` zero-pads numbers after
	// their sign, which is what C and Ruby do.
	private static string pad(string body, int width, string flags, bool numeric)
	{
		if (body.Length >= width) return body;
		if (flags.Contains('-')) return body.PadRight(width);
		if (!numeric || !flags.Contains('0')) return body.PadLeft(width);
		// The sign stays in front of the zeros: "-5" at width 5 with `0` gives "-0005".
		var sign = body.Length > 0 && body[0] is ' ' or '+' or '-' ? 1 : 0;
		return body[..sign] + new string('0', width - body.Length) + body[sign..];
	}

	private static string exponent(double value, int precision, bool upper)
	{
		// The exponent always has a sign and at least two digits: 1234.5 at precision 2 gives
		// "1.23e+03".
		var e = value.ToString((precision == 0 ? "0" : "0." + new string('0', precision)) + "e+00", CultureInfo.InvariantCulture);
		return upper ? e.ToUpperInvariant() : e;
	}

	// C's `%g`: the significand rules the notation. It is exponent form below `10^-4`, or at or
	// above `10^precision`, with trailing zeros and a bare point stripped — unless `#` holds them.
	private static string general(double value, int precision, bool upper, bool alternate)
	{
		// Precision 0 counts as one significant digit.
		var significant = precision == 0 ? 1 : precision;
		// Zero bypasses the exponent test and is returned as "0" without sign or `#` handling.
		if (value == 0d) return "0";
		var scientific = exponent(value, significant - 1, upper);
		// Reads the exponent after the `e`, e.g. "1.23e+05" gives 5, which picks the notation
		// below.
		var decimalExponent = int.Parse(scientific[(scientific.IndexOfAny(new [] { 'e', 'E' }) + 1)..], CultureInfo.InvariantCulture);
		var text = decimalExponent < -4 || decimalExponent >= significant
			? scientific
			: value.ToString("F" + (significant - 1 - decimalExponent), CultureInfo.InvariantCulture);
		if (alternate || !text.Contains('.')) return text;
		var marker = text.IndexOfAny(new [] { 'e', 'E' });
		var mantissa = marker < 0 ? text : text[..marker];
		// Zeros are trimmed only from the mantissa, so an exponent like "e+00" survives.
		return mantissa.TrimEnd('0').TrimEnd('.') + (marker < 0 ? "" : text[marker..]);
	}

	// Renders an argument for `%@`, `%s` and the other textual conversions.
	internal static string description(object? value)
	{
		switch (value)
		{
		case null: return "null";
		case bool flag: return flag ? "true" : "false";
		// Checked before IFormattable so doubles and floats get the decimal form rather than the
		// plain one.
		case double or float: return decimalText(Convert.ToDouble(value, CultureInfo.InvariantCulture));
		case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
		default:
			return value.ToString() ?? "";
		}
	}

	// A finite whole number keeps a trailing `.0`, so it reads back as a decimal; `R` keeps the
	// round-trip shortest, and an exponent form is left as it is.
	private static string decimalText(double number)
	{
		var text = number.ToString("R", CultureInfo.InvariantCulture);
		// 3 gives "3.0"; NaN and infinities, and exponent forms such as "1E+20", are returned as
		// produced.
		return double.IsFinite(number) && !text.Contains('.') && !text.Contains('E') ? text + ".0" : text;
	}
}

/// <summary>String members called on the text itself.</summary>
public static class StringAcheronFormat
{
	extension(string text)
	{
		/// <summary>printf-style formatting of this text, as StringAcheron.format.</summary>
		public string format(params object?[] args) => StringAcheron.format(text, args);
	}
}
