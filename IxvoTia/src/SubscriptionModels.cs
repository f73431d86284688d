using System;
using System.Collections.Generic;
using System.Linq;
using Uno.UI.Dispatching;
using Acheron;

namespace IxvoTia;

public static class NotificationAppStoreObserver
{
  /// <summary>
  /// These are notification names, so posters and observers must use exactly these strings.
  /// </summary>
  public static string subscriptionStateDidChange => "subscriptionStateDidChange";
  public static string productsDidLoad            => "productsDidLoad";
}

public static class DecimalAppStoreObserver
{
  extension(decimal value)
  {
    // For example, 5.00m is whole and 4.99m is not. Truncate drops the fraction toward zero, so
    // negative values work the same way.
    public bool isWholeNumber => value == decimal.Truncate(value);
  }
}

public static class CallTime
{
  public static string @long(double credits)
  {
    // Credits are minutes. Negative input counts as zero, and rounding is to the nearest whole
    // second with halves going up, so 2.5 credits become 150 seconds.
    var seconds = (long)Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero);
    var hours   = seconds / 3600;
    var minutes = seconds % 3600 / 60;
    var leftOver = seconds % 60;
    // Only an exact whole number of hours gets the "hours" wording: 120 credits read as "2 hours",
    // but 150 credits fall through to "2h 30m".
    if (hours > 0 && minutes == 0 && leftOver == 0)
      return StringAcheron.format(StringAcheron.localized("%lld hours"), hours);
    if (hours == 0 && minutes > 0 && leftOver == 0)
      return StringAcheron.format(StringAcheron.localized("%lld minutes"), minutes);
    return unitString(hours, minutes, leftOver);
  }

  // allowance wording: whole hours of call time: "5000 call hours"
  public static string callHours(double credits)
  {
    var seconds = (long)Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero);
    // A whole-hour allowance reads as call hours, so 1500 credits become 90000 seconds and "25
    // call hours". Anything else uses the compact form, so 150 credits become "2h 30m".
    return seconds % 3600 != 0
           ? compact(credits)
           : StringAcheron.format(StringAcheron.localized("%lld call hours"), seconds / 3600);
  }

  // compact duration e.g. "2h 30m"
  public static string compact(double credits)
  {
    var seconds = (long)Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero);
    return unitString(seconds / 3600, seconds % 3600 / 60, seconds % 60);
  }

  private static string unitString(long hours, long minutes, long seconds)
  {
    var parts = new List<string>();
    if (hours   > 0) parts.Add(StringAcheron.format(StringAcheron.localized("%dh"), hours));
    if (minutes > 0) parts.Add(StringAcheron.format(StringAcheron.localized("%dm"), minutes));
    if (seconds > 0) parts.Add(StringAcheron.format(StringAcheron.localized("%ds"), seconds));
    // A zero duration still yields "0s" rather than an empty string.
    return parts.Count > 0 ? string.Join(" ", parts) : StringAcheron.format(StringAcheron.localized("%ds"), 0);
  }
}

// client subscription identity: five plans across three tiers. Each tier has a
// monthly and an annual plan, except Prime which is monthly only
public sealed class SubscriptionPlan
{
  public enum Tier { pro, premier, prime }
  public enum Period { monthly, annual }

  public const int trialParallelCallLimit = 3;

  public static readonly SubscriptionPlan proMonthly     = new("daltalia_pro_9016513652_1");
  public static readonly SubscriptionPlan proAnnual      = new("daltalia_pro_9016513652_yearly_1");
  public static readonly SubscriptionPlan premierMonthly = new("daltalia_monthly_business");
  public static readonly SubscriptionPlan premierAnnual  = new("daltalia_yearly_business");
  public static readonly SubscriptionPlan primeMonthly   = new("monthly_prime");

  /// <summary>
  /// from() searches this list in order and returns null for an identifier that is neither a plan
  /// nor a monthly referral.
  /// </summary>
  public static readonly IReadOnlyList<SubscriptionPlan> allCases = [proMonthly, proAnnual, premierMonthly, premierAnnual,
                                                                     primeMonthly];

  public readonly string rawValue;
  /// <summary>
  /// The constructor is private, so the five static instances are the only plans. The == checks in
  /// tier, period and stripeKey rely on that reference identity.
  /// </summary>
  private SubscriptionPlan(string rawValue) => this.rawValue = rawValue;

  public override string ToString() => rawValue;

  // A referral product renews at half the regular price, recognised by its
  // *_referral_50 identifier. A 50% discount is twice the offer at most the regular price
  public static bool isReferralPrice(decimal offer, decimal regular) => regular > 0 && offer > 0 && offer * 2 <= regular;

  // only the monthly plans have a referral identifier
  public string referralProductID => period != Period.monthly ? null : $"{rawValue}_referral_50";

  // the base plan either side of a referral transaction: a referral
  // identifier counts as the plan's paying entitlement, never a second one
  public static SubscriptionPlan from(string productID) => allCases.FirstOrDefault(
    plan => plan.rawValue == productID || plan.referralProductID == productID);

  // Stripe price key for the plan
  public string stripeKey => this switch
  {
    _ when this == proMonthly     => "proMonthly",
    _ when this == proAnnual      => "proAnnual",
    _ when this == premierMonthly => "premierMonthly",
    _ when this == premierAnnual  => "premierAnnual",
    _                             => "primeMonthly"
  };

  /// <summary>
  /// Any plan that is not Pro or Premier is treated as Prime.
  /// </summary>
  public Tier   tier   => this == proMonthly || this == proAnnual ? Tier.pro : this == premierMonthly || this == premierAnnual ? Tier.premier : Tier.prime;
  public Period period => this == proAnnual || this == premierAnnual ? Period.annual : Period.monthly;

  /// <summary>
  /// Prime has no annual plan, so (prime, annual) returns null and callers must handle it.
  /// </summary>
  public static SubscriptionPlan plan(Tier tier, Period period) => (tier, period) switch
  {
    (Tier.pro,     Period.monthly) => proMonthly,
    (Tier.pro,     Period.annual)  => proAnnual,
    (Tier.premier, Period.monthly) => premierMonthly,
    (Tier.premier, Period.annual)  => premierAnnual,
    (Tier.prime,   Period.monthly) => primeMonthly,
    _                             => null
  };
}

// A subscription tier's own labels and its minute allowance, shared by every
// place that maps to a tier
public static class SubscriptionPlanTier
{
  extension(SubscriptionPlan.Tier tier)
  {
    public string name => tier switch
    {
      SubscriptionPlan.Tier.pro     => StringAcheron.localized("Pro"),
      SubscriptionPlan.Tier.premier => StringAcheron.localized("Premier"),
      _                            => StringAcheron.localized("Prime")
    };

    // only pro and premier have an annual plan, prime is monthly only
    public bool hasAnnual => tier != SubscriptionPlan.Tier.prime;

    // the next tier up the ladder, prime is the ceiling
    public SubscriptionPlan.Tier next => (SubscriptionPlan.Tier)System.Math.Min((int)tier + 1, (int)SubscriptionPlan.Tier.prime);

    // monthly canonical allowance for the tier, server grants as the source of truth,
    // the fixed canonical only until usage arrives
    public int monthlyCredits
    {
      get
      {
        // If no usage summary or grant has arrived yet, the fixed allowances apply.
        var grants = UsageSummary.latest?.grants;
        return tier switch
        {
          SubscriptionPlan.Tier.pro     => (int?)grants?.pro ?? 150,
          SubscriptionPlan.Tier.premier => (int?)grants?.premier ?? 450,
          _                            => (int?)grants?.prime ?? 1500
        };
      }
    }
  }

  // the shared plan period wording: "Monthly Plan", "Annual Plan", "Billed monthly"...
  extension(SubscriptionPlan.Period period)
  {
    public string plan      => period == SubscriptionPlan.Period.annual ? StringAcheron.localized("Annual Plan")  : StringAcheron.localized("Monthly Plan");
    public string shortName => period == SubscriptionPlan.Period.annual ? StringAcheron.localized("Yearly")       : StringAcheron.localized("Monthly");
    public string billed    => period == SubscriptionPlan.Period.annual ? StringAcheron.localized("Billed yearly") : StringAcheron.localized("Billed monthly");
    public string per       => period == SubscriptionPlan.Period.annual ? StringAcheron.localized("/ yr")         : StringAcheron.localized("/ mo");
  }
}

// Display strings for a subscription plan, a referral price shows its first month
public sealed class SubscriptionPrice
{
  public readonly string regular, firstMonth;
  public SubscriptionPrice(string regular, string firstMonth) { this.regular = regular; this.firstMonth = firstMonth; }

  /// <summary>
  /// A referral first-month price takes precedence over the regular price.
  /// </summary>
  public string displayed => firstMonth ?? regular;
  /// <summary>
  /// Without a first-month price there is no renewal line. When there is one, the regular price is
  /// shown as the monthly renewal amount.
  /// </summary>
  public string renewal  => firstMonth is null ? null : StringAcheron.format(StringAcheron.localized("Then %@/month"), regular);
}
