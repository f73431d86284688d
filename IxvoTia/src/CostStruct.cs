/*
 * Converts a cost to and from loosely typed dictionaries keyed by property name. A cost is a kind,
 * a credit total and a list of per-category items. Each toJSON writes only non-null properties,
 * and CostStruct nests each item's own dictionary under "items". Each fromJSON reads fields
 * through the Structs helpers and builds the items one element at a time with
 * CostItemStruct.fromJSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Acheron;

namespace IxvoTia
{
    public sealed record CostItemStruct
    {
        public string category { get; set; }
        public double? credits { get; set; }

        /// <summary>
        /// A null category or credits leaves its key out, so an item with neither set serializes to
        /// an empty dictionary.
        /// </summary>
        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (category != null) obj["category"] = category;
            if (credits != null) obj["credits"] = credits;
            return obj;
        }

        public static CostItemStruct fromJSON(Dictionary<string, object> atts)
        {
            return new CostItemStruct
            {
                category = Structs.str(Structs.field(atts, "category")),
                credits = Structs.number(Structs.field(atts, "credits"))
            };
        }
    }

    public sealed record CostStruct
    {
        public string kind { get; set; }
        public double? credits { get; set; }
        public List<CostItemStruct> items { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (kind != null) obj["kind"] = kind;
            if (credits != null) obj["credits"] = credits;
            // Items become a List<object> of nested dictionaries, one per item, in the same order.
            if (items != null) obj["items"] = items.Select(value => value.toJSON()).ToList<object>();
            return obj;
        }

        public static CostStruct fromJSON(Dictionary<string, object> atts)
        {
            return new CostStruct
            {
                kind = Structs.str(Structs.field(atts, "kind")),
                credits = Structs.number(Structs.field(atts, "credits")),
                items = Structs.list(Structs.field(atts, "items"), value => Structs.body(value, CostItemStruct.fromJSON))
            };
        }
    }
}
