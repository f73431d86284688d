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
        string? brand = atts != null ? @string(atts, "brand") : null;
        // Only brand decides whether a card exists, so last4 may be null here.
        return brand == null ? null : new SavedCard(brand, @string(atts!, "last4"));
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
    /// <summary>`nil` without a kind or percent — both are required.</summary>
    public static UsageShare? from(Dictionary<string, object> atts)
    {
        string? kind = @string(atts, "kind");
        // Both fields are required. A share missing either becomes null, and the breakdown list
        // drops it.
        if (kind == null || @int(atts, "percent") is not { } percent) return null;
        return new UsageShare(kind, percent);
    }
}

/// <summary>
/// The customer's Daltalia Credits balance and plan allowances — this week's and today's included minutes.
/// The allowances soft-limit (no hard cutoff), so there's no in-app blocking.
/// </summary>
public class UsageSummary
{
    /// <summary>The web's default auto-reload amount and thresholds — a fresh configuration starts here.</summary>
    /// <remarks>The OSS plan's auto-reload block (see `ossPlan` in the web's `ai.ts`) — laid out in "Reload with additional credit" on Account, the thresholds
    /// as the "Reload when below" lines and the balance as the weekly-limit footnote.</remarks>
    public static readonly AutoReload defaultAutoReload =
        new(true, true, 500, 50, 5, 30, null);

    /// <summary>The customer's auto-reload settings, in the shape <see cref="Account.of"/> hands a non-billing service.</summary>
    public AutoReload autoReloadSettings
    {
        get
        {
            // Read once so both flags below test the same value.
            bool on = autoReloadOn;
            // When neither toggle is on, both come back true, so a payload built from these
            // settings turns chat and call reload on together. The stored amounts and thresholds
            // are kept either way.
            return new AutoReload(on ? autoReload : true, on ? callReload : true, autoReloadCredits,
                reloadBelow, callReloadHours, callReloadBelow, reloadMonthlyCents);
        }
    }

    /// <summary>Whether either auto-reload toggle is on — the toggles act on chat and call together.</summary>
    public bool autoReloadOn => autoReload || callReload;

    /// <summary>The percentage of the week's chat allowance that is left.</summary>
    public double percentLeft { get; init; }

    /// <summary>Whether the customer isn't locked out by black/whitelist or minimum role.</summary>
    public bool allowed { get; init; }

    /// <summary>The balance added on each reset.</summary>
    public int credits { get; init; }

    /// <summary>How many times the balance reset this month, for the "X more credit reloads this month" footnote.</summary>
    public int resets { get; init; }

    /// <summary>Whether the balance resets to <c>credits</c> each month (an unlimited amount).</summary>
    public bool autoReset { get; init; }

    /// <summary>Whether auto-reload recharges the balance on the schedule above (the chat toggle; still shown when
    /// <c>autoReset</c> — that amount differs and the account divider explains it).</summary>
    public bool autoReload { get; init; }

    /// <summary>The balance recharged on auto-reload — task model chat + transcription, in call time. Defaults to 500.</summary>
    public int autoReloadCredits { get; init; } = 500;

    /// <summary>The reason an auto-reload last failed (`"paymentFailed"`, `"authRequired"` or `"limitReached"`), or `nil` (it recovered or never failed).</summary>
    public string? reloadFailure { get; init; }

    /// <summary>The balance below which the balance recharges, in credits — `nil` where the server didn't send one, which <see cref="reloadBelow"/> stands in for.</summary>
    public int? reloadBelowStored { get; init; }

    /// <summary>The balance below which an auto-reload recharges — the "Reload when credits below" threshold, by default a tenth of
    /// <see cref="autoReloadCredits"/>, rounded up.</summary>
    public int reloadBelow => reloadBelowStored ?? (int)Math.Ceiling(autoReloadCredits / 10.0);

    /// <summary>The monthly funding cap in cents (`nil` = no plafond).</summary>
    public int? reloadMonthlyCents { get; init; }

    /// <summary>Whether the balance recharges when the call time left falls to its threshold (the call toggle; implies <c>autoReload</c>).</summary>
    public bool callReload { get; init; }

    /// <summary>The call time a call reload recharges, in hours.</summary>
    public int callReloadHours { get; init; } = 5;

    /// <summary>What the call balance below which a call reload recharges, in minutes — call presets' minutes; also the wire threshold.</summary>
    public int callReloadBelow { get; init; } = 30;

    /// <summary>Whether the customer is on a trial grant — a free weekly allowance on top of credits (the web's `Account.trial`). An expired or exhausted trial
    /// currently also appears as a plain credit customer until the server sheds the flag.</summary>
    public bool trial { get; init; }

    /// <summary>When the week's allowance resets or the trial ends, as an `RFC3339Micros` string — `nil` in plain-credit mode, where there's no cycle.</summary>
    public string? resetsAt { get; init; }

    /// <summary>The date the week's chat usage resets, for the System's Usage page's reset note and email drafts.</summary>
    public Date? resetDate => resetsAt == null ? (Date?)null : Date.fromISOFormatted(resetsAt);

    /// <summary>The week's chat percentage by model — the chat model always, the auxiliary one when it helped. Absent on a build that predates it.</summary>
    public List<UsageShare>? breakdown { get; init; }

    /// <summary>
    /// Missing keys fall back to the same amounts as defaultAutoReload: 500 credits, 5 hours, 30
    /// minutes. Doubles are truncated toward zero by the casts, e.g. 49.9 becomes 49.
    /// reloadBelowStored stays null when absent, so reloadBelow derives it: 500 credits gives a
    /// threshold of 50, and 55 gives 6.
    /// </summary>
    public static UsageSummary from(Dictionary<string, object> atts) => new()
    {
        percentLeft = @double(atts, "percentLeft") ?? 0,
        allowed = @bool(atts, "allowed") ?? false,
        credits = (int)(@double(atts, "credits") ?? 0),
        resets = (int)(@double(atts, "resets") ?? 0),
        autoReset = @bool(atts, "autoReset") ?? false,
        autoReload = @bool(atts, "autoReload") ?? false,
        autoReloadCredits = (int)(@double(atts, "autoReloadCredits") ?? 500),
        reloadFailure = @string(atts, "reloadFailure"),
        reloadBelowStored = @double(atts, "reloadBelow") is { } below ? (int)below : null,
        reloadMonthlyCents = @double(atts, "reloadMonthlyCents") is { } cents ? (int)cents : null,
        callReload = @bool(atts, "callReload") ?? false,
        callReloadHours = (int)(@double(atts, "callReloadHours") ?? 5),
        callReloadBelow = (int)(@double(atts, "callReloadBelow") ?? 30),
        trial = @bool(atts, "trial") ?? false,
        resetsAt = @string(atts, "resetsAt"),
        breakdown = @maps(atts, "breakdown") is { } shares
            ? shares.Select(UsageShare.from).OfType<UsageShare>().ToList()
            : null,
    };
}

/// <summary>
/// An allowance-usage warning over its level of play — "10% of your limit left" heads-up (`low`) or "out of your limit" pause
/// (`out`) — the value and level are final. `kind` says which allowance it's about: the week's chat percentage (the originally-specced one, and what every build so far
/// recognizes), or the week's call minutes — the call allowance being its own, so chat and calls warn separately. The web's `UsageWarning`.
/// </summary>
public record UsageWarning(
    string kind,
    string level,
    double? percentLeft,
    string? resetsAt,
    int? resets,
    int? minutesLeft)
{
    /// <summary>Which allowance the warning is about: chat percent left (`"chat"`) or call minutes left (`"calls"`).</summary>
    public bool isChat => kind == "chat";

    /// <summary>Whether the warning is the pause (out of credits) rather than the heads-up (low).</summary>
    public bool isOut => level == "out";

    /// <summary>When the chat week resets, as a date — `nil` for call warnings (calls have no reset date) or a bad arg.</summary>
    public Date? resetDate => resetsAt == null ? (Date?)null : Date.fromISOFormatted(resetsAt);

    /// <summary>The warning line — the same wording the web's `chatWarning` (for budget warnings, "Daltalia's Credits") gives, in the customer's language.</summary>
    public string text
    {
        get
        {
            // Any kind other than "chat" falls through to the call wording below, not only
            // "calls".
            if (isChat)
            {
                // The reset time is formatted in the app locale's best pattern for weekday, hour
                // and minute. An unparseable resetsAt gives null, so the message simply omits the
                // date.
                string? resetsOn = resetDate is { } date
                    ? date.format(DateTemplate.bestPattern("EEEjmm", Daltalia.appLocale), Daltalia.appLocale)
                    : null;
                // An exhausted chat allowance mentions when it resumes only if a reset date
                // parsed.
                if (isOut)
                    return resetsOn == null
                        ? "You’re out of chat usage.".localized
                        : StringAcheron.format("You’re out of chat usage until %@.".localized, resetsOn);
                // The percentage is rounded to a whole number, and a missing value shows as 0.
                // Math.Round rounds halves to even, so 9.5 shows 10 and 2.5 shows 2.
                string percent = StringAcheron.format(
                    "%lld%% of this week’s chat usage left.".localized,
                    (int)Math.Round(percentLeft ?? 0));
                // The reset note is appended after a space only when a date is available.
                return resetsOn == null ? percent : percent + " " + StringAcheron.format("Resets %@.".localized, resetsOn);
            }
            else if (isOut)
                return "You’re out of call time.".localized;
            else
                return StringAcheron.format("%lld min of calls left.".localized, minutesLeft ?? 0);
        }
    }

    /// <summary>`nil` without a kind — it's required for a well-formed push that applies. A warning map may
    /// also carry the chat week's usage details, now used to compose the low-usage email client-side; older builds ignore them.</summary>
    public static UsageWarning? from(Dictionary<string, object>? atts)
    {
        // A null map and a map without kind are both treated as no warning.
        string? kind = atts != null ? @string(atts, "kind") : null;
        // kind is the only required field. Everything else is optional and defaults below.
        if (kind == null) return null;
        // A missing level becomes "low", so an unlabelled warning shows the heads-up, never the
        // pause. Counts arrive as doubles and are truncated to ints.
        return new UsageWarning(
            kind: kind,
            level: @string(atts!, "level") ?? "low",
            percentLeft: @double(atts!, "percentLeft"),
            resetsAt: @string(atts!, "resetsAt"),
            resets: @double(atts!, "resets") is { } resets ? (int)resets : null,
            minutesLeft: @double(atts!, "minutesLeft") is { } left ? (int)left : null);
    }
}
