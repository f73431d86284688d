/*
 * Represents an instant as a double count of seconds since the Unix epoch, and derives every other
 * view from that one field: whole milliseconds, a clamped DateTimeOffset, an ISO string ending in
 * "Z", and ICU-formatted text. Equality, hashing, ordering and the comparison operators all
 * compare that double directly. Parsing goes the other way: it normalizes the offset in the text,
 * reads it as a DateTimeOffset, and converts that back to seconds.
 */
using static Acheron.ICU;

namespace Acheron;


public readonly struct Date: IComparable<Date>, IEquatable<Date>
{
	public static readonly Date distantPast = new Date(-6.21357696E+10);
	public static readonly Date distantFuture = new Date(6.40922112E+10);
	public readonly double timeIntervalSince1970;

	/// <summary>
	/// All formats end in K. FFFFFFF accepts up to seven fractional digits and lets trailing zeros
	/// be left off.
	/// </summary>
	static readonly string[] isoFormats = ["yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mm:ssK", "yyyy-MM-dd HH:mm:ssK"];
	/// <summary>
	/// Matches an offset written without a colon at the end of the text, such as "+0530", so it can
	/// be rewritten as "+05:30".
	/// </summary>
	static readonly System.Text.RegularExpressions.Regex compactOffset = new(@"([+-]\d\d)(\d\d)$");

	public Date(double timeIntervalSince1970)
	{
		this.timeIntervalSince1970 = timeIntervalSince1970;
	}

	/// <summary>
	/// Ticks are 100 ns, so dividing by 1E+07 gives seconds with a fraction; 15,000,000 ticks after
	/// the epoch gives 1.5.
	/// </summary>
	public Date() : this((DateTimeOffset.UtcNow.UtcTicks - DateTimeOffset.UnixEpoch.UtcTicks) / 1E+07)
	{
	}

	/// <summary>
	/// The cast truncates toward zero: 1.2345 s becomes 1234 and -0.0015 s becomes -1.
	/// </summary>
	public long millis => (long)(timeIntervalSince1970 * 1000);
	/// <summary>
	/// Clamping keeps FromUnixTimeMilliseconds from throwing for instants outside the range
	/// DateTimeOffset can hold. The result has a zero offset.
	/// </summary>
	public DateTimeOffset instant => DateTimeOffset.FromUnixTimeMilliseconds(Math.Clamp(millis, DateTimeOffset.MinValue.ToUnixTimeMilliseconds(), DateTimeOffset.MaxValue.ToUnixTimeMilliseconds()));
	public double timeIntervalSinceNow => timeIntervalSince1970 - new Date().timeIntervalSince1970;

	public double timeIntervalSince(Date date) => timeIntervalSince1970 - date.timeIntervalSince1970;

	public Date addingTimeInterval(double interval) => new Date(timeIntervalSince1970 + interval);

	public static Date operator +(Date date, double interval) => date.addingTimeInterval(interval);

	public static Date operator -(Date date, double interval) => date.addingTimeInterval(-interval);

	public string toISOFormattedString()
	{
		DateTimeOffset instant = this.instant;
		// Omits the fraction when it is zero and trims trailing zeros otherwise, so 120 ms gives
		// ".12" and 5 ms gives ".005".
		string milliseconds = instant.Millisecond == 0 ? "" : "." + instant.Millisecond.ToString("000", System.Globalization.CultureInfo.InvariantCulture).TrimEnd('0');
		// The instant has a zero offset, so the formatted fields are UTC, which makes the literal
		// "Z" correct.
		return instant.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + milliseconds + "Z";
	}

	public string format(string template, System.Globalization.CultureInfo? locale = null)
	{
		// ICU takes milliseconds. When no culture is given, Localization.locale supplies the
		// locale name.
		return ICU.format(timeIntervalSince1970 * 1000, template, (locale ?? Localization.locale).Name);
	}

	public int CompareTo(Date other)
	{
		return timeIntervalSince1970.CompareTo(other.timeIntervalSince1970);
	}

	public bool Equals(Date other)
	{
		// This is exact double equality, so a NaN value is never equal to itself here, even though
		// CompareTo returns 0 for it.
		return timeIntervalSince1970 == other.timeIntervalSince1970;
	}

	public override bool Equals(object? other)
	{
		return other is Date date && Equals(date);
	}

	public override int GetHashCode()
	{
		return timeIntervalSince1970.GetHashCode();
	}

	public override string ToString()
	{
		return toISOFormattedString();
	}

	public static bool operator ==(Date a, Date b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(Date a, Date b)
	{
		return !a.Equals(b);
	}

	public static bool operator <(Date a, Date b)
	{
		return a.timeIntervalSince1970 < b.timeIntervalSince1970;
	}

	public static bool operator >(Date a, Date b)
	{
		return a.timeIntervalSince1970 > b.timeIntervalSince1970;
	}

	public static bool operator <=(Date a, Date b)
	{
		return a.timeIntervalSince1970 <= b.timeIntervalSince1970;
	}

	public static bool operator >=(Date a, Date b)
	{
		return a.timeIntervalSince1970 >= b.timeIntervalSince1970;
	}

	public static Date now
	{
		get => new Date();
	}

	public static Date fromMillis(long millis)
	{
		// Dividing by 1000.0 keeps the fraction, so 1500 becomes 1.5 s.
		return new Date(millis / 1000.0);
	}

	public static Date fromInstant(DateTimeOffset instant)
	{
		return new Date((instant.UtcTicks - DateTimeOffset.UnixEpoch.UtcTicks) / 1E+07);
	}

	public static Date? fromISOFormatted(string text)
	{
		// Returns null when no format matches. AssumeUniversal reads text that gives no zone as
		// UTC, and "…10:00:00+0200" is first rewritten to "+02:00" so that K accepts it.
		if (!DateTimeOffset.TryParseExact(compactOffset.Replace(text.Trim(), "$1:$2"), isoFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset instant)) return null;
		return fromInstant(instant);
	}
}
