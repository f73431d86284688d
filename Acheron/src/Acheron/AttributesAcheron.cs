namespace Acheron;

// The JSON parser produces plain dictionaries, lists, strings, numbers, and booleans. These accessors provide terse typed reads without requiring a DTO class for every small protocol record.
public static class AttributesAcheron {
    public static string? @string(this IReadOnlyDictionary<string, object?> atts, string key) => atts.GetValueOrDefault(key) as string;

    public static bool? @bool(this IReadOnlyDictionary<string, object?> atts, string key) => atts.GetValueOrDefault(key) as bool?;

    /// <summary>
    /// Narrows unchecked, so a long outside the int range wraps rather than failing.
    /// </summary>
    public static int? @int(this IReadOnlyDictionary<string, object?> atts, string key) => JSON.integer(atts.GetValueOrDefault(key)) is { } v ? (int)v : null;

    public static long? @long(this IReadOnlyDictionary<string, object?> atts, string key) => JSON.integer(atts.GetValueOrDefault(key));

    public static double? @double(this IReadOnlyDictionary<string, object?> atts, string key) => JSON.number(atts.GetValueOrDefault(key));

    /// <summary>
    /// Only string values are parsed; a missing key or a non-string gives null without calling the
    /// parser.
    /// </summary>
    public static Date? date(this IReadOnlyDictionary<string, object?> atts, string key) => atts.GetValueOrDefault(key) is string v ? Date.fromISOFormatted(v) : null;

    /// <summary>
    /// The type must be exactly Dictionary&lt;string, object?&gt; and List&lt;object?&gt;, as the
    /// parser produces; other collection types read as null.
    /// </summary>
    public static Dictionary<string, object?>? map(this IReadOnlyDictionary<string, object?> atts, string key) => atts.GetValueOrDefault(key) as Dictionary<string, object?>;

    public static List<object?>? list(this IReadOnlyDictionary<string, object?> atts, string key) => atts.GetValueOrDefault(key) as List<object?>;

    // Heterogeneous JSON lists keep only the elements of the expected shape rather than discarding the whole field.
    public static List<Dictionary<string, object?>>? maps(this IReadOnlyDictionary<string, object?> atts, string key) => atts.list(key)?.OfType<Dictionary<string, object?>>().ToList();

    public static List<string>? strings(this IReadOnlyDictionary<string, object?> atts, string key) => atts.list(key)?.OfType<string>().ToList();
}
