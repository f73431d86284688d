using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public static class CreditPackAppStoreObserver
{
    extension(CreditPack pack)
    {
        // Product ids are matched exactly by from(), so changing one would leave existing
        // purchases unmatched.
        public string rawValue => pack switch
        {
            // The first three packs keep their older product ids;
            // the rest follow the family convention.
            CreditPack.usage30 => "daltalia_hours_3",
            CreditPack.usage60 => "daltalia_hours_5",
            CreditPack.usage90 => "daltalia_hours_10",

            _ => pack.ToString().Substring("usage".Length) + "_daltalia_usage",
        };

        /// <summary>
        /// One-based position of the pack in the catalog; scales its credits, hours and price.
        /// </summary>
        public int multiplier => Array.IndexOf(Enum.GetValues<CreditPack>(), pack) + 1;

        /// <summary>
        /// Pack size in plan credits. Internal bookkeeping only — the backend needs the
        /// product/credit pair; UI shows <see cref="creditsTitle"/> and the hour title.
        /// </summary>
        public int creditsAmount => pack.multiplier * 300;

        public string creditsTitle => CallTime.callHours(pack.creditsAmount);

        public string creditsValueTitle => CallTime.@long(pack.creditsAmount);

        /// <summary>
        /// Hours this pack buys.
        /// </summary>
        public int hours => pack.multiplier * 5;

        /// <summary>
        /// The per-pack Stripe price catalog key.
        /// </summary>
        public string stripeCatalogKey => $"topUp{pack.hours}Hours";

        public string displayPrice
        {
            get
            {
                // A pack-specific catalog price wins over the scaled unit price.
                var byPack = Observers.appStore.billingPrices.GetValueOrDefault(pack.stripeCatalogKey);
                if (byPack != null)
                    return BillingPrice.formatted(byPack.price, byPack.currency.ToUpperInvariant());
                var unit = Observers.appStore.billingPrices.GetValueOrDefault("topUp");
                // Otherwise the unit "topUp" price is multiplied by the pack's multiplier; with
                // neither price loaded, null.
                return unit == null ? null : BillingPrice.formatted(unit.price * (decimal)pack.multiplier, unit.currency.ToUpperInvariant());
            }
        }

        public string title => pack.creditsTitle;
    }

    /// <summary>
    /// Unknown product ids give null.
    /// </summary>
    public static CreditPack? from(string rawValue) => Enum.GetValues<CreditPack>().Cast<CreditPack?>().FirstOrDefault(pack => pack.Value.rawValue == rawValue);

    public static IReadOnlyList<CreditPack> allCases => Enum.GetValues<CreditPack>();

    /// <summary>
    /// The base pack — a top-up of this is the bottom buy-credits tier.
    /// </summary>
    public static CreditPack @base => CreditPack.usage30;

    /// <summary>
    /// The biggest pack's multiplier — the top of the buy-credits stepper.
    /// </summary>
    public static int maxMultiplier => Enum.GetValues<CreditPack>().Length;

    /// <summary>
    /// The pack whose multiplier is <paramref name="forMultiplier"/>, or null past the biggest.
    /// </summary>
    public static CreditPack? pack(int forMultiplier) => Enum.GetValues<CreditPack>().Cast<CreditPack?>().FirstOrDefault(pack => pack.Value.multiplier == forMultiplier);
}
