/*
 * Records that turn attribute dictionaries into a credit balance, plan grants and per-kind
 * spending, each through a static from that returns null when a required value is absent.
 * CreditBalance.from builds its spent list by passing each nested map to CreditSpend.from, which
 * does the same for its items; OfType then drops the entries that came back null. Derived
 * properties filter spending to named kinds, parse the date strings and prefer the latest call
 * context's tier rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Windows.Foundation.Metadata;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace IxvoTia;

/// <summary>Your credit balance in CREDITS (the chip shows at most two
/// decimals). </summary>
public record CreditBalance(double monthly,
                            double used,
                            double left,
                            double bought,
                            string periodStart,
                            string renewsAt,
                            double? leftAtRenewal,
                            string runsOutAt,
                            double creditsPerMinute,
                            List<CreditSpend> spent)
{
    /// <summary>
    /// A null spent becomes an empty list, so lines is never null; only kinds listed in
    /// UsageShare.named are kept, and a new list is built on every read.
    /// </summary>
    public List<CreditSpend> lines => (spent ?? new List<CreditSpend>()).Where(line => UsageShare.named.Contains(line.kind)).ToList();
    /// <summary>
    /// A null string yields null without parsing; the string is parsed again on each access.
    /// </summary>
    public Date? renews => renewsAt is { } ? Date.fromISOFormatted(renewsAt) : null;
    public Date? runsOut => runsOutAt is { } ? Date.fromISOFormatted(runsOutAt) : null;
    /// <summary>
    /// A rate from the latest call summary wins; the record's own rate applies only when no summary
    /// or tier rate exists.
    /// </summary>
    public double creditsPerMinuteNow =>
        CallContextSummary.latest?.tierCreditsPerMinute ?? creditsPerMinute;

    // the credit amount as displayed
    public static string text(double credits) => credits.ToString("#,##0.##", Daltalia.appLocale);

    public static CreditBalance from(Dictionary<string, object> atts)
    {
        // Each lookup must yield a value; the first null one short-circuits and no balance is
        // built at all.
        if (atts is null ||
            atts.@double("monthly") is not { } monthly ||
            atts.@double("used") is not { } used ||
            atts.@double("left") is not { } left ||
            atts.@double("bought") is not { } bought ||
            atts.@double("creditsPerMinute") is not { } rate)
        {
            return null;
        }
        // The strings and leftAtRenewal are optional and may stay null; spent stays null when
        // "spent" is absent, which lines tolerates.
        return new CreditBalance(monthly,
                                 used,
                                 left,
                                 bought,
                                 atts.@string("periodStart"),
                                 atts.@string("renewsAt"),
                                 atts.@double("leftAtRenewal"),
                                 atts.@string("runsOutAt"),
                                 rate,
                                 atts.maps("spent")?.Select(CreditSpend.from).OfType<CreditSpend>().ToList());
    }
}

/// <summary>The plan grants - null when a required amount is absent. </summary>
public record PlanGrants(double pro,
                         double premier,
                         double prime,
                         double packOf5Hours,
                         double? boughtPer100)
{
    public static PlanGrants from(Dictionary<string, object> atts)
    {
        // The four grant amounts are required, while boughtPer100 may be null.
        if (atts is null ||
            atts.@double("pro") is not { } pro ||
            atts.@double("premier") is not { } premier ||
            atts.@double("prime") is not { } prime ||
            atts.@double("packOf5Hours") is not { } pack)
        {
            return null;
        }
        return new PlanGrants(pro, premier, prime, pack, atts.@double("boughtPer100"));
    }
}

/// <summary>What a kind of use cost this period, with its items. Credits again. </summary>
public record CreditSpend(string kind, double credits, List<CreditSpend.Item> items)
{
    public record Item(string id, double credits, string name)
    {
        /// <summary>
        /// An item without id or credits becomes null and is discarded by the caller's OfType; name
        /// may be null.
        /// </summary>
        public static Item from(Dictionary<string, object> atts) =>
            atts.@string("id") is { } id && atts.@double("credits") is { } credits
                ? new Item(id, credits, atts.@string("name"))
                : null;
    }

    /// <summary>
    /// Items stays null when "items" is absent, rather than becoming an empty list.
    /// </summary>
    public static CreditSpend from(Dictionary<string, object> atts) =>
        atts.@string("kind") is { } kind && atts.@double("credits") is { } credits
            ? new CreditSpend(kind, credits,
                              atts.maps("items")?.Select(Item.from).OfType<Item>().ToList())
            : null;
}
