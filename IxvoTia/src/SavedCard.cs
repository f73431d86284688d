using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using static Acheron.AttributesAcheron;

namespace IxvoTia;

/// <summary>
/// The customer's saved card — brand and last four digits only — which is all the desktop (and the
/// web's Manage billing button) learns about a card, attested from a successful topup's PaymentMethod
/// (`Account.savedCard`).
/// </summary>
public record SavedCard(string brand, string last4)
{
    /// <summary>The card's display line, e.g. "Visa •••• 4242" — `••••` set off by the no-break spaces the web uses.</summary>
    public string text
    {
        get
        {
            // This guards the empty brand, where brand[0] would throw. Only the first letter is
            // upper-cased, e.g. "visa" gives "Visa"; a one-letter brand ends with an empty
            // brand[1..].
            string label = brand.Length > 0
                ? char.ToUpperInvariant(brand[0]) + brand[1..]
                : brand;
            // last4 can still be null when the map had a brand but no last4. The line is then just
            // the brand, without the dots.
            return last4 == null ? label : $"{label}\u00A0••••\u00A0{last4}";
        }
    }

    /// <summary>`nil` without a brand, which a saved-card map always carries — it's the identity of a <see cref="SavedCard"/>.</summary>
    public static SavedCard? from(Dictionary<string, object>? atts)
    {
        string? brand = atts != null ? AttributesAcheron.@string(atts, "brand") : null;
        // Only brand decides whether a card exists, so last4 may be null here.
        return brand == null ? null : new SavedCard(brand, AttributesAcheron.@string(atts!, "last4"));
    }
}

/// <summary>
/// The customer's auto-reload settings (`AutoReload`) — set on overview's Reload card (chat + call) and overflow → Settings
/// (chat only).
/// </summary>
public record AutoReload(
    bool chat,
    bool calls,
    int credits,
    int below,
    int hours,
    int callBelow,
    int? monthlyCents)
{
    /// <summary>Whether either kind of reload is on.</summary>
    public bool isOn => chat || calls;

    /// <summary>The `autoReload:` argument that keeps this configuration, in whole numbers.</summary>
    public string json
    {
        get
        {
            // Invariant culture keeps each number a plain ASCII integer with no group separators
            // whatever the app locale, e.g. 1500 is written "1500", so the JSON stays parseable.
            string number(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The fields are always written in this fixed order, and a null monthlyCents is
            // written as JSON null rather than left out.
            return "{\"chat\":" + (chat ? "true" : "false")
                + ",\"calls\":" + (calls ? "true" : "false")
                + ",\"credits\":" + number(credits)
                + ",\"below\":" + number(below)
                + ",\"hours\":" + number(hours)
                + ",\"callBelow\":" + number(callBelow)
                + ",\"monthlyCents\":" + (monthlyCents is { } cents ? number(cents) : "null")
                + "}";
        }
    }
}

/// <summary>A share of the weekly chat limit one model consumed — the chat model always, plus the auxiliary one when it helped.</summary>
public record UsageShare(string kind, int percent)
{
    /// <summary>The kinds of use the app has names for (<see cref="UsageBreakdownCell.title"/>, <see cref="CostText.rule"/>).</summary>
    public static readonly HashSet<string> named = ["messages", "calls", "computer", "connectors", "background", "scheduled", "agents", "context"];

    /// <summary>`nil` without a kind or percent — both are required.</summary>
    public static UsageShare? from(Dictionary<string, object> atts)
    {
        string? kind = AttributesAcheron.@string(atts, "kind");
        // Both fields are required. A share missing either becomes null, and the breakdown list
        // drops it.
        if (kind == null || AttributesAcheron.@int(atts, "percent") is not { } percent) return null;
        return new UsageShare(kind, percent);
    }
}
