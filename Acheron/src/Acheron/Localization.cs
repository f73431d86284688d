/*
 * Chooses the interface language, loads its strings from assets/l10n/<language>.json and answers
 * lookups. The static constructor lists the available language files and then calls load. load
 * takes the stored override, or else the first system preference that has a file, sets language,
 * locale and isRTL, and swaps in new string and plural maps. Calling load again after setting
 * override switches the language.
 */
using System.Globalization;
using Windows.System.UserProfile;

namespace Acheron;

// A user may want Acheron in another language than the operating system's; the override lives in this application's preference store.
public static class Localization {
    const  string  overrideKey = "acheron.language";
    public static readonly List<string> available;

    public static bool isRTL { get; private set; }

    public static string language { get; private set; } = "en";

    public static CultureInfo locale { get; private set; } = CultureInfo.GetCultureInfo("en-US");

    static string folder => Path.Combine(AppContext.BaseDirectory, "assets", "l10n");

    /// <summary>
    /// Maps each key to its text; for a plural entry, the text is the chosen source form.
    /// </summary>
    static Dictionary<string, string> table = [];

    static Dictionary<string, Dictionary<string, string>> plurals = []; // Plural forms, keyed by the string the table holds for their key.

    static readonly Lazy<UserDefaults> preferences = new(() => new UserDefaults("acheron"));

    public static string? @override {
        get => preferences.Value.@string(overrideKey);
        set => preferences.Value.set(value, overrideKey);
    }

    static Localization() {
        // Entries are file names without extension, sorted, such as "de" or "pt-BR". A missing
        // folder gives an empty list, so Resolve returns "en".
        available = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Select(file => Path.GetFileNameWithoutExtension(file)).Order().ToList() : [];
        load();
    }

    public static void load() {
        language = @override ?? Resolve();
        locale   = CultureInfo.GetCultureInfo(language);
        isRTL    = locale.TextInfo.IsRightToLeft;
        Dictionary<string, object?> atts;
        try {
            atts = File.ReadAllText(Path.Combine(folder, $"{language}.json")).toAttributes();
        } catch (IOException) {
            atts = [];
        }
        var table = new Dictionary<string, string>();
        var plurals = new Dictionary<string, Dictionary<string, string>>();
        // A string value goes straight into the table. An object value holds plural forms keyed by
        // category: the table gets its "other" form, or its first form if there is none. That same
        // text keys the forms in plurals, so plural can recognise text that came from localized.
        // Non-string forms are dropped, and values of other types are ignored.
        foreach ((string key, object? value) in atts) {
            if (value is string text) {
                table[key] = text;
            } else if (value is Dictionary<string, object?> variants) {
                var forms = variants.Where(variant => variant.Value is string).ToDictionary(variant => variant.Key, variant => (string)variant.Value!);
                string source = forms.GetValueOrDefault("other") ?? forms.Values.First();
                table[key] = source;
                plurals[source] = forms;
            }
        }
        // Each map is replaced whole, so a reader sees either the old map or the new one, never a
        // partly filled one.
        Localization.table = table;
        Localization.plurals = plurals;
    }

    /// <summary>
    /// Takes {"one": "%d file", "other": "%d files"}: the table holds "%d files", and plural("%d
    /// files", 1) picks the form for ICU's category in the current language. The fallbacks are
    /// "other" and then the format unchanged.
    /// </summary>
    public static string plural(string format, double count) => plurals.TryGetValue(format, out var forms) ? forms.GetValueOrDefault(ICU.pluralCategory(language, count)) ?? forms.GetValueOrDefault("other") ?? format : format;

    static IReadOnlyList<string> preferredLanguages => GlobalizationPreferences.Languages;

    static string Resolve() {
        // The first preferred tag with any available candidate wins, and its candidates are tried
        // most specific first.
        foreach (string tag in preferredLanguages) {
            if (candidates(tag).FirstOrDefault(available.Contains) is { } match)
                return match;
        }
        return "en";
    }

    /// <summary>
    /// "zh-TW" yields zh-Hant, zh-TW, zh; "pt-PT" yields pt-PT, pt-BR, pt. The legacy codes iw, in,
    /// no and nn are mapped to their current forms.
    /// </summary>
    internal static List<string> candidates(string tag) {
        string[] parts    = tag.Split('-', '_');
        string   language = parts[0].ToLowerInvariant() switch {
            "iw" => "he", "in" => "id", "no" or "nn" => "nb", var other => other
        };
        // A region is two letters or three digits, such as "419", in upper case. A script is four
        // letters in title case; without one, Chinese infers Hant for TW, HK and MO, and Hans
        // otherwise.
        string region     = parts.Skip(1).FirstOrDefault(part => part.Length == 2 || (part.Length == 3 && part.All(char.IsAsciiDigit)))?.ToUpperInvariant() ?? "";
        string script     = parts.Skip(1).FirstOrDefault(part => part.Length == 4) is { } written ? char.ToUpperInvariant(written[0]) + written[1..].ToLowerInvariant() : language == "zh" ? (region is "TW" or "HK" or "MO" ? "Hant" : "Hans") : "";
        var result        = new List<string>();
        if (script.Length > 0)
            result.Add($"{language}-{script}");
        if (region.Length > 0)
            result.Add($"{language}-{region}");
        if (language == "pt")
            result.Add("pt-BR"); // Brazilian Portuguese is preferred over the bare language.
        result.Add(language);
        return result;
    }

    public static string localized(string key) => table.TryGetValue(key, out var text) ? text : key;
}
