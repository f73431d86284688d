/*
 * Parses one page of billing records along with its continuation cursor and unitemized total,
 * keeping only the entries UsageItem.from accepts.
 */
using Acheron;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia
{
    /// <summary>
    /// 一页账单：明细 + 游标 + 未逐笔的整合数。
    /// </summary>
    public record UsageItemsPage
    (
        List<UsageItem> items,
        string next,
        double? unitemized
    )
    {
        public static UsageItemsPage from(Dictionary<string, object> atts)
        {
            // A missing items list yields an empty page.
            var items = atts.maps("items")?.Select(UsageItem.from).OfType<UsageItem>().ToList();
            return new UsageItemsPage(items ?? new List<UsageItem>(), atts.@string("next"), atts.@double("unitemized"));
        }
    }
}
