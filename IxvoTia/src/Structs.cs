using System; using System.Collections.Generic; using System.Linq; using System.Threading.Tasks;
namespace IxvoTia {
/// Decoder helpers for JSON shapes: lenient conversions with both snake- and camelCase keys.
public static class Structs {
    public static object field(Dictionary<string, object> atts, string key, string other = null) {
        // The second key is tried when the first is absent or holds null, so a null camelCase
        // value does not hide a snake_case one.
        if ((!atts.TryGetValue(key, out var v) || v == null) && other != null) atts.TryGetValue(other, out v);
        return v;
    }
    public static string str(object value) => value as string;
    /// <summary>
    /// A double is cast, truncating toward zero, so 2.9 becomes 2; any other type gives null.
    /// </summary>
    public static int? integer(object value) => value switch { long l => (int)l, int i => i, double d => (int)d, _ => (int?)null };
    public static double? number(object value) => value switch { double d => d, long l => l, int i => i, _ => (double?)null };
    public static bool? boolean(object value) => value as bool?;
    public static Acheron.Date? date(object value) => value is string s ? Acheron.Date.fromISOFormatted(s) : null;
    /// One nested object; nil for anything but an object (including nil).
    public static T body<T>(object value, Func<Dictionary<string, object>, T> read) where T : class => value is Dictionary<string, object> d ? read(d) : null;
    /// A nested list; nil when not an array. Entries that don't decode are dropped.
    public static List<T> list<T>(object value, Func<object, T> read) where T : class => (value as List<object>)?.Select(read).OfType<T>().ToList();
    /// <summary>
    /// Entries the reader maps to null are dropped, so the result can be shorter than the source
    /// array.
    /// </summary>
    public static List<T> values<T>(object value, Func<object, T?> read) where T : struct => (value as List<object>)?.Select(read).Where(it => it != null).Select(it => it.Value).ToList();
    /// A nested map keyed by identifier; nil when not an object.
    public static Dictionary<string, T> map<T>(object value, Func<object, T> read) where T : class => value is Dictionary<string, object> map ? map.Select(entry => (entry.Key, read(entry.Value))).Where(entry => entry.Item2 != null).ToDictionary(entry => entry.Key, entry => entry.Item2) : null;
    /// <summary>
    /// Keys whose value reads as null are left out instead of being stored as defaults.
    /// </summary>
    public static Dictionary<string, T> valueMap<T>(object value, Func<object, T?> read) where T : struct => value is Dictionary<string, object> map ? map.Select(entry => (entry.Key, read(entry.Value))).Where(entry => entry.Item2 != null).ToDictionary(entry => entry.Key, entry => entry.Item2.Value) : null;
    /// Decodes query rows, dropping any row that doesn't decode or isn't a JSON object;
    /// the drops are logged so a broken item is visible instead of silently going missing.
    public static List<T> decodeRows<T>(object rows, string label, Func<Dictionary<string, object>, T> decode) where T : class {
        // Anything that isn't a list, including null, yields an empty list rather than null, so
        // callers can iterate without a check.
        if (!(rows is List<object> list)) return new List<T>();
        // Non-object entries are filtered before decoding, and a null from decode is dropped too;
        // both count toward the logged drop total.
        var decoded = list.OfType<Dictionary<string, object>>().Select(decode).OfType<T>().ToList();
        // Logs the difference only, e.g. 10 rows with 3 dropped prints "3 of 10".
        if (decoded.Count < list.Count) Acheron.Log.print($"⚠️ decodeRows dropped {list.Count - decoded.Count} of {list.Count} {label} row(s)");
        return decoded;
    }
}
}
