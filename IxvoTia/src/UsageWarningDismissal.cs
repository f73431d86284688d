/*
 * Converts a dismissal record, holding a level, period start, reset count, minutes and dismissal
 * time, to and from a string-keyed dictionary. toJSON adds only properties that are set, under
 * camelCase keys, and fromJSON reads them back through Structs helpers, giving periodStart and
 * dismissedAt a snake_case alternative key as well.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Windows.Security.Cryptography;
using System.Numerics;
using System.Collections.Concurrent;
using Windows.UI;
namespace IxvoTia
{
    /// <summary>
    /// All properties are strings or nullable value types, so the generated record equality treats
    /// two dismissals with the same values as equal.
    /// </summary>
    public sealed record UsageWarningDismissal
    {
        public string level { get; set; }

        public string periodStart { get; set; }

        public int? resets { get; set; }

        public double? minutes { get; set; }

        public string dismissedAt { get; set; }

        public Dictionary<string, object> toJSON()
        {
            // A dismissal with every property unset yields an empty dictionary.
            var atts = new Dictionary<string, object>();
            if (this.level != null)
            {
                atts["level"] = this.level;
            }
            if (this.periodStart != null)
            {
                atts["periodStart"] = this.periodStart;
            }
            if (this.resets.HasValue)
            {
                atts["resets"] = this.resets;
            }
            if (this.minutes.HasValue)
            {
                atts["minutes"] = this.minutes;
            }
            if (this.dismissedAt != null)
            {
                atts["dismissedAt"] = this.dismissedAt;
            }
            return atts;
        }

        public static UsageWarningDismissal fromJSON(Dictionary<string, object> atts)
        {
            return new UsageWarningDismissal()
            {
                level = Structs.str(Structs.field(atts, "level", null)),
                periodStart = Structs.str(Structs.field(atts, "periodStart", "period_start")),
                resets = Structs.integer(Structs.field(atts, "resets", null)),
                minutes = Structs.number(Structs.field(atts, "minutes", null)),
                dismissedAt = Structs.str(Structs.field(atts, "dismissedAt", "dismissed_at")),
            };
        }
    }
}
