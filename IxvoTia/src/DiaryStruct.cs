/*
 * Converts a diary to and from nested dictionaries. A diary is a version string plus a list of
 * days, and each day holds a date string and text entries. DiaryStruct.toJSON hands each day to
 * DiaryDayStruct.toJSON. fromJSON mirrors this by passing each element of "days" to
 * DiaryDayStruct.fromJSON. Null properties are left out when writing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace IxvoTia
{
    public sealed record DiaryDayStruct
    {
        /// <summary>
        /// The date is kept as a string and is never parsed here, unlike createdAt in
        /// DeletedStruct.
        /// </summary>
        public string date { get; set; }
        public List<string> entries { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (date != null) obj["date"] = date;
            if (entries != null) obj["entries"] = entries;
            return obj;
        }

        public static DiaryDayStruct fromJSON(Dictionary<string, object> atts)
        {
            return new DiaryDayStruct
            {
                date = Structs.str(Structs.field(atts, "date")),
                entries = Structs.list(Structs.field(atts, "entries"), Structs.str)
            };
        }
    }

    public sealed record DiaryStruct
    {
        public string version { get; set; }
        public List<DiaryDayStruct> days { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (version != null) obj["version"] = version;
            if (days != null) obj["days"] = days.Select(value => value.toJSON()).ToList<object>();
            return obj;
        }

        public static DiaryStruct fromJSON(Dictionary<string, object> atts)
        {
            return new DiaryStruct
            {
                version = Structs.str(Structs.field(atts, "version")),
                days = Structs.list(Structs.field(atts, "days"), value => Structs.body(value, DiaryDayStruct.fromJSON))
            };
        }
    }
}
