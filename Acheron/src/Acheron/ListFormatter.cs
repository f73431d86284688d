/*
 * Joins strings into a locale-aware list through ICU's list formatter, caching one native handle
 * per culture name under a lock. When ICU fails, the result is a plain join with ", ".
 */
using System.Globalization;

namespace Acheron;

public static class ListFormatter {
    public static string format(IReadOnlyList<string> items, CultureInfo? locale = null) {
        string language = (locale ?? Localization.locale).Name;
        string joined   = string.Join(", ", items);
        lock (formatters) {
            if (!formatters.TryGetValue(language, out nint formatter)) {
                int status = 0;
                // ICU expects underscores, so "pt-BR" is opened as "pt_BR", while the cache keeps
                // the .NET name as its key. A failed open is not cached, so the next call tries
                // again.
                formatter = ICULinux.ulistfmt_open(language.Replace('-', '_'), ref status);
                if (status > 0)
                    return joined; // U_FAILURE is positive.
                formatters[language] = formatter;
            }
            string[] strings      = items.ToArray();
            int[]    lengths      = strings.Select(item => item.Length).ToArray();
            // The first attempt guesses twice the joined length, with a minimum of 64. On overflow
            // ICU returns the length it needs, and the retry allocates exactly that plus one.
            char[]   destination  = new char[Math.Max(64, joined.Length * 2)];
            int      conversion   = 0;
            int      length       = ICULinux.ulistfmt_format(formatter, strings, lengths, strings.Length, destination, destination.Length, ref conversion);
            const int bufferOverflow = 15;
            if (conversion == bufferOverflow) {
                destination = new char[length + 1];
                conversion  = 0;
                length      = ICULinux.ulistfmt_format(formatter, strings, lengths, strings.Length, destination, destination.Length, ref conversion);
            }
            // A positive status means ICU failed.
            return conversion > 0 ? joined : new string(destination, 0, length);
        }
    }

    static readonly Dictionary<string, nint> formatters = new();
}
