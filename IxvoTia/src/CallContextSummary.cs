namespace IxvoTia;

using System.Collections.Generic;
using System.Linq;
using static Acheron.AttributesAcheron;

/// <summary>
/// The billing snapshot a service session used.
///
/// Null from <see cref="from"/> means unrecognized: a record with
/// missing or ill-shaped top-level fields. Reads as "no ledger line" —
/// the wrong number is worse than none.
/// </summary>
public record CallContextSummary(
    bool pricing,
    double contextTokens,
    Dictionary<string, double> contextParts,
    double tierCreditsPerMinute,
    List<CallContextSummary.Tier> tiers,
    CallContextSummary.Compaction compaction)
{
    /// <summary>
    /// A pricing tier. upTo is optional.
    /// </summary>
    public record Tier(double? upTo, double creditsPerMinute)
    {
        /// <summary> Decode one wire dictionary; null if unrecognized. </summary>
        public static Tier from(Dictionary<string, object> atts)
        {
            // Only the rate is required; a tier without upTo still decodes.
            if (AttributesAcheron.@double(atts, "creditsPerMinute") is not { } cpm) { return null; }
            return new(AttributesAcheron.@double(atts, "upTo"), cpm);
        }
    }

    /// <summary>
    /// Compaction state of the call: on, target and fullTokens are
    /// required; compactedTokens and compactedAt are optional.
    /// </summary>
    public record Compaction(bool on, double target, double fullTokens, double? compactedTokens, string compactedAt)
    {
        /// <summary> Decode one wire dictionary; null if unrecognized or absent. </summary>
        public static Compaction from(Dictionary<string, object> atts)
        {
            // The null check matters because the caller passes the "compaction" lookup straight
            // in, which is null when that key is absent.
            if (atts is not { } a
                || AttributesAcheron.@bool(a, "on") is not { } on
                || AttributesAcheron.@double(a, "target") is not { } target
                || AttributesAcheron.@double(a, "fullTokens") is not { } full)
            {
                return null;
            }
            return new(on, target, full, AttributesAcheron.@double(a, "compactedTokens"), AttributesAcheron.@string(a, "compactedAt"));
        }
    }

    /// <summary>
    /// The most recent summary this client has seen, or null before any.
    /// </summary>
    public static CallContextSummary latest;

    /// <summary>
    /// From a decoded reply. Null — no log line — unless the top level
    /// is whole (pricing, contextTokens, contextParts,
    /// tierCreditsPerMinute, tiers present and well-shaped).
    /// Unknown keys at either level are ignored (forward-compat);
    /// compaction is optional and null when absent or unrecognized.
    /// </summary>
    public static CallContextSummary from(Dictionary<string, object> atts)
    {
        if (atts is not { } a
            || AttributesAcheron.@bool(a, "pricing") is not { } pricing
            || AttributesAcheron.@double(a, "contextTokens") is not { } tokens
            || AttributesAcheron.map(a, "contextParts") is not { } parts
            || AttributesAcheron.@double(a, "tierCreditsPerMinute") is not { } cpm
            || AttributesAcheron.maps(a, "tiers") is not { } rawTiers)
        {
            return null;
        }
        var contextParts = new Dictionary<string, double>();
        foreach (var key in parts.Keys)
        {
            // Parts whose value isn't numeric are skipped silently, unlike the required top-level
            // fields.
            if (AttributesAcheron.@double(parts, key) is { } v) { contextParts[key] = v; }
        }
        return new(
            pricing, tokens, contextParts, cpm,
            rawTiers.Select(Tier.from).OfType<Tier>().ToList(),
            Compaction.from(AttributesAcheron.map(a, "compaction")));
    }
}
