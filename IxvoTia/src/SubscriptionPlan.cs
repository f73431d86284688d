/*
 * Models the fixed set of subscription plans, each tied to a store product id, and derives from
 * each its tier, billing period, Stripe key and, for monthly plans, a referral product id. Lookups
 * run both ways: from(productID) scans allCases for a matching id or referral id, and plan(tier,
 * period) picks the matching static instance, or null where no such combination exists. Extensions
 * on Tier and Period supply display names, credit budgets and per-period labels. paywallComparison
 * combines these into title/current/target rows for a comparison table, with dashes in the current
 * column when there is no current tier.
 */
using Acheron;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

    /// <summary>
    /// Mapping from the user's plan to its store product ids.
    /// </summary>
    public sealed class SubscriptionPlan
    {
        public readonly string rawValue;

        /// <summary>
        /// Private so the five static fields are the only instances; stripeKey, tier and period
        /// compare with ==, which here is reference equality, and rely on that.
        /// </summary>
        private SubscriptionPlan(string rawValue)
        {
            this.rawValue = rawValue;
        }

        public override string ToString() => rawValue;

        public static readonly SubscriptionPlan proMonthly = new("daltalia_pro_9016513652_1");
        public static readonly SubscriptionPlan proAnnual = new("daltalia_pro_9016513652_yearly_1");
        public static readonly SubscriptionPlan premierMonthly = new("daltalia_monthly_business");
        public static readonly SubscriptionPlan premierAnnual = new("daltalia_yearly_business");
        public static readonly SubscriptionPlan primeMonthly = new("monthly_prime");
        /// <summary>
        /// from scans this list in order and returns the first plan whose id or referral id
        /// matches.
        /// </summary>
        public static readonly IReadOnlyList<SubscriptionPlan> allCases = new[] { proMonthly, proAnnual, premierMonthly, premierAnnual, primeMonthly };

        public const int trialParallelCallLimit = 3;

        /// <summary>
        /// True only for a positive offer at most half the regular price: 4.99 against 9.99 passes
        /// (9.98 ≤ 9.99), 5.00 against 9.99 fails, and a zero or negative price on either side
        /// fails.
        /// </summary>
        public static bool isReferralPrice(decimal offer, decimal regular) =>
            regular > 0 && offer > 0 && offer * 2 <= regular;

        /// <summary>
        /// Only monthly plans get a referral id, formed by appending a suffix to the base id;
        /// annual plans yield null.
        /// </summary>
        public string referralProductID =>
            this.period == Period.monthly ? rawValue + "_referral_50" : null;

        /// <summary>
        /// Accepts either a base or a referral product id, so a referral purchase maps back to its
        /// plan; an unknown id gives null.
        /// </summary>
        public static SubscriptionPlan from(string productID) =>
            allCases.FirstOrDefault(plan => plan.rawValue == productID || plan.referralProductID == productID);

        /// <summary>
        /// Any instance not matched by the first four checks falls through to primeMonthly, the
        /// fifth and last instance.
        /// </summary>
        public string stripeKey =>
            this == proMonthly ? "proMonthly"
            : this == proAnnual ? "proAnnual"
            : this == premierMonthly ? "premierMonthly"
            : this == premierAnnual ? "premierAnnual"
            : "primeMonthly";

        public Tier tier =>
            this == proMonthly || this == proAnnual ? Tier.pro
            : this == premierMonthly || this == premierAnnual ? Tier.premier
            : Tier.prime;

        /// <summary>
        /// Only the two annual instances report annual; the other three, including primeMonthly,
        /// report monthly.
        /// </summary>
        public Period period =>
            this == proAnnual || this == premierAnnual ? Period.annual : Period.monthly;

        public enum Tier
        {
            pro,
            premier,
            prime
        }

        public enum Period
        {
            monthly,
            annual
        }

        /// <summary>
        /// Inverse of tier and period: prime has no annual plan, so Tier.prime with Period.annual
        /// returns null, as do unlisted enum values.
        /// </summary>
        public static SubscriptionPlan? plan(Tier tier, Period period) => tier switch
        {
            Tier.pro => period switch
            {
                Period.monthly => proMonthly,
                Period.annual => proAnnual,
                _ => null,
            },
            Tier.premier => period switch
            {
                Period.monthly => premierMonthly,
                Period.annual => premierAnnual,
                _ => null,
            },
            Tier.prime => period == Period.monthly ? primeMonthly : null,
            _ => null,
        };

        /// <summary>
        /// One cell of the paywall comparison: a dash, a check or a text value.
        /// </summary>
        public abstract record PaywallMark
        {
            public sealed record Dash() : PaywallMark();
            public sealed record Check() : PaywallMark();
            public sealed record Text(string value) : PaywallMark();

            /// <summary>
            /// Shared instances for the parameterless marks; because these are records, a freshly
            /// created Dash or Check also compares equal to them.
            /// </summary>
            public static readonly PaywallMark dash = new Dash();
            public static readonly PaywallMark check = new Check();

            public static PaywallMark text(string text) => new Text(text);
        }
    }

    public static class SubscriptionPlanTier
    {
        extension(SubscriptionPlan.Tier tier)
        {
            public string name => tier switch
            {
                SubscriptionPlan.Tier.pro => "Pro".localized,
                SubscriptionPlan.Tier.premier => "Premier".localized,
                _ => "Prime".localized,
            };

            // Agrees with plan(tier, period), where only prime lacks an annual instance.
            public bool hasAnnual => tier != SubscriptionPlan.Tier.prime;

            // Steps one tier up; prime is the top tier and returns itself.
            public SubscriptionPlan.Tier next => tier == SubscriptionPlan.Tier.pro
                ? SubscriptionPlan.Tier.premier
                : SubscriptionPlan.Tier.prime;

            // At one credit per minute, pro's 300 is 5 hours, premier's 1200 is 20 hours and
            // prime's 4800 is 80 hours; the paywall shows these through CallTime.compact as "5h",
            // "20h" and "80h".
            public int monthlyCredits => tier switch
            {
                SubscriptionPlan.Tier.pro => 300,
                SubscriptionPlan.Tier.premier => 1200,
                _ => 4800,
            };

            // chatUsage divides these by pro's 30 using integer division, so premier shows 3x
            // (100/30 truncated) and prime shows 10x, while pro itself shows Standard.
            public int weeklyUsageCredits => tier switch
            {
                SubscriptionPlan.Tier.pro => 30,
                SubscriptionPlan.Tier.premier => 100,
                _ => 300,
            };

            /// <summary>
            /// Chat usage relative to Pro — the lived form of the weekly budget.
            /// </summary>
            public string chatUsage =>
                tier == SubscriptionPlan.Tier.pro
                    ? "Standard".localized
                    : StringAcheron.format("%lldx".localized, tier.weeklyUsageCredits / SubscriptionPlan.Tier.pro.weeklyUsageCredits);
        }

        /// <summary>
        /// Each row pairs its presence on this plan with its presence on the current one,
        /// so the difference is unmistakable; a dash where there was nothing.
        /// </summary>
        public static List<(string title, SubscriptionPlan.PaywallMark current, SubscriptionPlan.PaywallMark target)> paywallComparison(this SubscriptionPlan.Tier tier, SubscriptionPlan.Tier? against) => new()
        {
            ("Call hours".localized, against is null ? SubscriptionPlan.PaywallMark.dash : SubscriptionPlan.PaywallMark.text(CallTime.compact(against.Value.monthlyCredits)), SubscriptionPlan.PaywallMark.text(CallTime.compact(tier.monthlyCredits))),
            ("Unlimited parallel calls".localized, against is null ? SubscriptionPlan.PaywallMark.dash : SubscriptionPlan.PaywallMark.check, SubscriptionPlan.PaywallMark.check),
            ("Chat usage".localized, against is null ? SubscriptionPlan.PaywallMark.dash : SubscriptionPlan.PaywallMark.text(against.Value.chatUsage), SubscriptionPlan.PaywallMark.text(tier.chatUsage)),
        };

        /// <summary>
        /// Each label uses the annual wording only for Period.annual; any other value gets the
        /// monthly wording.
        /// </summary>
        extension(SubscriptionPlan.Period period)
        {
            public string plan => period == SubscriptionPlan.Period.annual
                ? "Annual Plan".localized
                : "Monthly Plan".localized;

            public string shortName => period == SubscriptionPlan.Period.annual
                ? "Yearly".localized
                : "Monthly".localized;

            public string billed => period == SubscriptionPlan.Period.annual
                ? "Billed yearly".localized
                : "Billed monthly".localized;

            public string per => period == SubscriptionPlan.Period.annual
                ? "/ yr".localized
                : "/ mo".localized;
        }
    }
