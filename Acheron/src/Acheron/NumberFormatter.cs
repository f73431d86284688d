/*
 * Formats numbers as ordinals and as short compact text through ICU's C number API. A first use
 * for a culture opens a formatter and keeps it in one of two lock-guarded caches. Each call
 * formats into a char buffer and falls back to .NET formatting when ICU reports failure.
 */
using System.Globalization;

namespace Acheron;

public static class NumberFormatter {
    const int ordinalStyle = 6;

    public static string ordinal(long number, CultureInfo? locale = null) {
        string language = (locale ?? Localization.locale).Name;
        lock (formats) {
            if (!formats.TryGetValue(language, out nint format)) {
                int status = 0;
                // ICU expects underscores in the locale name. A failed open is not cached, so the
                // next call tries again.
                format = ICULinux.unum_open(ordinalStyle, null, 0, language.Replace('-', '_'), IntPtr.Zero, ref status);
                if (status > 0)
                    return number.ToString(CultureInfo.InvariantCulture); // U_FAILURE values are positive.
                formats[language] = format;
            }
            // On overflow, length holds the size ICU needs.
            var    destination = new char[32];
            int    conversion  = 0;
            int    length      = ICULinux.unum_formatInt64(format, number, destination, destination.Length, IntPtr.Zero, ref conversion);
            const int bufferOverflow = 15;
            if (conversion == bufferOverflow) { // Retry with the exact size ICU reported.
                destination = new char[length + 1];
                conversion  = 0;
                length      = ICULinux.unum_formatInt64(format, number, destination, destination.Length, IntPtr.Zero, ref conversion);
            }
            // A positive status after the last call gives invariant digits, so 21 becomes "21".
            return conversion > 0 ? number.ToString(CultureInfo.InvariantCulture) : new string(destination, 0, length);
        }
    }

    const int compactStyle = 14; // UNUM_DECIMAL_COMPACT_SHORT

    /// <summary>
    /// Short compact notation in the locale's own form, rounded to a whole number first: 12,345
    /// is "12K" in English.
    /// </summary>
    public static string compact(double number, CultureInfo? locale = null) {
        string language = (locale ?? Localization.locale).Name;
        // Math.Round rounds halves to even, so 12,345.6 gives 12346 and 2.5 gives 2.
        long value = (long)Math.Round(number);
        lock (compactFormats) {
            if (!compactFormats.TryGetValue(language, out nint format)) {
                int status = 0;
                format = ICULinux.unum_open(compactStyle, null, 0, language.Replace('-', '_'), IntPtr.Zero, ref status);
                if (status > 0)
                    return value.ToString("N0", locale ?? Localization.locale);
                compactFormats[language] = format;
            }
            var destination = new char[32];
            int conversion  = 0;
            int length      = ICULinux.unum_formatInt64(format, value, destination, destination.Length, IntPtr.Zero, ref conversion);
            // Any positive status, overflow included, takes the "N0" fallback.
            return conversion > 0 ? value.ToString("N0", locale ?? Localization.locale) : new string(destination, 0, length);
        }
    }

    static readonly Dictionary<string, nint> formats = new();
    static readonly Dictionary<string, nint> compactFormats = new();
}
