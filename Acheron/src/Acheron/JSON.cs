/*
 * Converts between JSON text and plain .NET values. parse reads text with System.Text.Json and
 * Unwrap turns each element into dictionaries, lists, strings, longs or doubles, booleans or null,
 * which are the shapes the attribute accessors read. stringify walks such values back through
 * Write, which picks a case by runtime type and recurses into dictionaries and sequences, with
 * Quote escaping every string. number and integer widen any boxed numeric type, so values built in
 * code read the same way as values parsed from text.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Acheron;

public static class JSON {
    /// <summary>
    /// Blank input and malformed text both return null, and a failure logs at most the first 200
    /// characters of the text. A JSON null literal therefore looks the same to callers as a failed
    /// parse.
    /// </summary>
    public static object? parse(string text) {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        try {
            // Unwrap must finish building plain values before the document is disposed at the end
            // of this block.
            using var document = JsonDocument.Parse(text);
            return Unwrap(document.RootElement);
        } catch (JsonException e) {
            Log.print($"Error Attempting to Parse [{text[..Math.Min(200, text.Length)]}]\n{e.Message}");
            return null;
        }
    }

    /// <summary>
    /// A repeated property name overwrites the earlier one. A number becomes a long when
    /// TryGetInt64 accepts it and a double otherwise, so 3 gives long 3, while 3.5 and 1e20 give
    /// doubles.
    /// </summary>
    static object? Unwrap(JsonElement element) => element.ValueKind switch {
        JsonValueKind.Object => element.EnumerateObject().Aggregate(new Dictionary<string, object?>(), (map, property) => { map[property.Name] = Unwrap(property.Value); return map; }),
        JsonValueKind.Array  => element.EnumerateArray().Select(Unwrap).ToList(),
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Number =>
            element.TryGetInt64(out long integer) ? (object)integer : element.GetDouble(),
        JsonValueKind.True  => true,
        JsonValueKind.False => false,
        _                   => null // JSON's null and anything unexpected are treated the same as "absent".
    };

    /// <summary>
    /// With pretty output, each nesting level is indented by two more spaces. Otherwise indent -1
    /// selects compact output with no whitespace at all.
    /// </summary>
    public static string stringify(object? value, bool pretty = false) {
        var sb = new StringBuilder();
        Write(value, sb, pretty ? 0 : -1);
        return sb.ToString();
    }

    static void Write(object? value, StringBuilder sb, int indent) {
        // newline starts each member one level deeper than indent, and closing puts the bracket
        // back at indent's own depth. At indent 0, members follow "\n  " and the closing bracket
        // follows "\n". In compact mode both strings are empty.
        string newline   = indent >= 0 ? "\n" + new string(' ', 2 * (indent + 1)) : "";
        string closing   = indent >= 0 ? "\n" + new string(' ', 2 * indent) : "";
        int childIndent  = indent >= 0 ? indent + 1 : -1;
        switch (value) {
        case null:
            sb.Append("null");
            break;
        case string s:
            Quote(s, sb);
            break;
        case bool b:
            sb.Append(b ? "true" : "false");
            break;
        case double d:
            // Non-finite doubles have no JSON form, so they become null. Whole values below 1e15
            // in magnitude print without a decimal point, so 2.0 gives "2". Everything else uses
            // round-trip "R" format, which parses back to the same double.
            if (!double.IsFinite(d)) sb.Append("null");
            else if (d == Math.Floor(d) && Math.Abs(d) < 1e15) sb.Append(((long)d).ToString(CultureInfo.InvariantCulture));
            else sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
            break;
        case float f:
            Write((double)f, sb, indent);
            break;
        // The invariant culture keeps a dot as the decimal separator whatever the current locale.
        case sbyte or byte or short or ushort or int or uint or long or ulong or decimal:
            sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            break;
        case Date date:
            Quote(date.toISOFormattedString(), sb); // Dates are written in their ISO form.
            break;
        // Dictionaries are matched before the IEnumerable case because they enumerate too. Keys go
        // through ToString, so non-string keys are written as strings. An empty map writes "{}"
        // with no line break.
        case System.Collections.IDictionary dictionary: {
            sb.Append('{');
            bool first = true;
            foreach (System.Collections.DictionaryEntry entry in dictionary) {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(newline);
                Quote(entry.Key.ToString() ?? "", sb);
                sb.Append(indent >= 0 ? ": " : ":");
                Write(entry.Value, sb, childIndent);
            }
            if (dictionary.Count > 0) sb.Append(closing);
            sb.Append('}');
            break;
        }
        // Strings were matched earlier, so they never reach this case as character sequences. An
        // empty sequence yields "[]".
        case System.Collections.IEnumerable enumerable: {
            sb.Append('[');
            bool first = true;
            foreach (var item in enumerable) {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(newline);
                Write(item, sb, childIndent);
            }
            if (!first) sb.Append(closing);
            sb.Append(']');
            break;
        }
        // Any other object is written as its ToString text in quotes.
        default:
            Quote(value.ToString() ?? "", sb);
            break;
        }
    }

    static void Quote(string text, StringBuilder sb) {
        sb.Append('"');
        foreach (char c in text) {
            switch (c) {
            case '"':  sb.Append("\\\""); break;
            case '\\': sb.Append("\\\\"); break;
            case '\n': sb.Append("\\n"); break;
            case '\r': sb.Append("\\r"); break;
            case '\t': sb.Append("\\t"); break;
            case '\b': sb.Append("\\b"); break;
            case '\f': sb.Append("\\f"); break;
            default:
                if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                else sb.Append(c);
                break;
            }
        }
        sb.Append('"');
    }

    /// <summary>
    /// Numeric strings and other non-numbers give null rather than being parsed.
    /// </summary>
    internal static double? number(object? value) => value switch {
        double v => v,
        float v => v,
        decimal v => (double)v,
        long v => v,
        int v => v,
        short v => v,
        sbyte v => v,
        byte v => v,
        ushort v => v,
        uint v => v,
        ulong v => v,
        _ => null
    };

    internal static long? integer(object? value) => value switch {
        long v => v,
        int v => v,
        short v => v,
        sbyte v => v,
        byte v => v,
        ushort v => v,
        uint v => v,
        ulong v => (long)v,
        double v => (long)v,
        float v => (long)v,
        decimal v => (long)v,
        _ => null
    };
}
