/*
 * Builds one billing record from a decoded attribute map. The record is rejected unless id, kind,
 * at, credits and items are all present, and the remaining fields stay null when absent. The at
 * string is also exposed as a date, computed on demand.
 */
using Acheron;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia
{
    public record UsageItem
    (
        string id,
        string kind,
        string? assistantId,
        string at,
        double credits,
        List<CostItemStruct> items,
        string? text = null,
        string? connector = null,
        string? title = null,
        double? minutes = null,
        double? creditsPerMinute = null,
        double? minutesCredits = null
    )
    {
        /// <summary>
        /// Recomputed from at on every access; the result is nullable, so callers must handle a
        /// null date.
        /// </summary>
        public Date? date => Date.fromISOFormatted(at);

        /// <summary>
        /// Returns null instead of throwing when a required field is missing, which lets page
        /// parsing drop such entries with OfType.
        /// </summary>
        public static UsageItem? from(Dictionary<string, object> atts)
        {
            var id = atts.@string("id");
            if (id != null)
            {
                var kind = atts.@string("kind");
                if (kind != null)
                {
                    var at = atts.@string("at");
                    if (at != null)
                    {
                        var credits = atts.@double("credits");
                        if (credits != null)
                        {
                            var items = atts.maps("items");
                            if (items != null)
                            {
                                // The check on credits above lets its Value be read directly, and
                                // each items entry is converted with CostItemStruct.fromJSON.
                                return new UsageItem
                                (
                                    id,
                                    kind,
                                    atts.@string("assistantId"),
                                    at,
                                    credits!.Value,
                                    items.Select(CostItemStruct.fromJSON).ToList(),
                                    atts.@string("text"),
                                    atts.@string("connector"),
                                    atts.@string("title"),
                                    atts.@double("minutes"),
                                    atts.@double("creditsPerMinute"),
                                    atts.@double("minutesCredits")
                                );
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
