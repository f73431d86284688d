/*
 * Describes one call audio clip by mode, path, name and length, and converts it to and from a
 * dictionary; toJSON skips unset fields and writes camelCase keys, and fromJSON reads them back,
 * with duration_seconds as the second spelling for the length.
 */
using System.Collections.Generic;

namespace IxvoTia;

public sealed record CallAudioStruct
{
    public string? mode { get; set; }

    public string? path { get; set; }

    public string? name { get; set; }

    /// <summary>
    /// The length is a double, so a fraction such as 12.5 seconds fits.
    /// </summary>
    public double? durationSeconds { get; set; }

    public Dictionary<string, object?> toJSON()
    {
        var result = new Dictionary<string, object?>();
        if (mode is not null)
        {
            result["mode"] = mode;
        }

        if (path is not null)
        {
            result["path"] = path;
        }

        if (name is not null)
        {
            result["name"] = name;
        }

        if (durationSeconds.HasValue)
        {
            result["durationSeconds"] = durationSeconds;
        }

        return result;
    }

    public static CallAudioStruct fromJSON(Dictionary<string, object?> atts)
    {
        return new CallAudioStruct
        {
            mode = Structs.str(Structs.field(atts, "mode", null)),
            path = Structs.str(Structs.field(atts, "path", null)),
            name = Structs.str(Structs.field(atts, "name", null)),
            durationSeconds = Structs.number(Structs.field(atts, "durationSeconds", "duration_seconds")),
        };
    }
}
