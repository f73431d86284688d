using Acheron;
using System;
using System.Collections.Generic;

namespace IxvoTia;

public static class CallTime
{
        // One credit is one minute; times are rounded to whole seconds.

        /// <summary>
        /// Breakdown format for the usage runway — "5 hours", "2h 15m", "32m 40s",
        /// "3h 4m 5s"; zero parts are omitted.
        /// </summary>
        public static string @long(double credits)
        {
            // Negative credits clamp to zero; credits × 60 gives seconds, rounded half away from
            // zero. 2.5 credits is 150 s, shown as "2m 30s".
            long wholeHours = (long)(Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero) / 3600);
            long wholeMinutes = (long)(Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero) % 3600 / 60);
            long wholeSeconds = (long)(Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero) % 60);

            // An exact hour count reads as words, e.g. 300 credits is 18000 s, shown as "5 hours".
            if (wholeHours > 0 && wholeMinutes == 0 && wholeSeconds == 0)
                return StringAcheron.format("%lld hours".localized, wholeHours);

            // An exact minute count reads as words, e.g. 30 credits becomes "30 minutes".
            if (wholeHours == 0 && wholeMinutes > 0 && wholeSeconds == 0)
                return StringAcheron.format("%lld minutes".localized, wholeMinutes);

            return unitString(wholeHours, wholeMinutes, wholeSeconds);
        }

        /// <summary>
        /// "215 call hours" for pack titles, subscription points.
        /// </summary>
        public static string callHours(double credits) =>
            StringAcheron.format("%lld call hours".localized, (long)Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero) / 3600);

        /// <summary>
        /// Compact unit format used in the plan table — "1h", "30m", "5h 5m",
        /// "32m 40s".
        /// </summary>
        public static string compact(double credits)
        {
            // Same rounding as the long format, so both show the same seconds for the same
            // credits: 305 credits is 18300 s, shown as "5h 5m".
            long whole = (long)(Math.Round(Math.Max(0, credits) * 60, MidpointRounding.AwayFromZero));
            long hours = whole / 3600;
            long minutes = whole % 3600 / 60;
            long seconds = whole % 60;
            return unitString(hours, minutes, seconds);
        }

        private static string unitString(long hours, long minutes, long seconds)
        {
            List<string> parts = new();

            // Zero units are skipped; 3725 s gives "1h 2m 5s".
            if (hours > 0) parts.Add(StringAcheron.format("%dh".localized, hours));
            if (minutes > 0) parts.Add(StringAcheron.format("%dm".localized, minutes));
            if (seconds > 0) parts.Add(StringAcheron.format("%ds".localized, seconds));

            // One unit space-separated, so "5h5m" and "5h 5m" cannot both exist.
            return parts.Count == 0 ? StringAcheron.format("%ds".localized, 0) : string.Join(" ", parts);
        }

        /// <summary>
        /// Whether the live plan is annual.
        /// </summary>
        public static bool isAnnualPlan
        {
            // No live subscription, or an id that no plan knows, counts as monthly.
            get
            {
                string? productID = Observers.appStore.currentSubscriptionProductID;
                if (productID == null)
                    return false;

                SubscriptionPlan? plan = SubscriptionPlan.from(productID);

                return plan != null && plan.period == SubscriptionPlan.Period.annual;
            }
        }

        /// <summary>
        /// Copy for the validity period, which depends on the plan's term.
        /// </summary>
        public static string topUpValidityText => isAnnualPlan
            ? "Extra hours are valid for 1 year.".localized
            : "Extra hours are valid for 30 days.".localized;
}
