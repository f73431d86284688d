/*
 * Turns attribute dictionaries into billing price and subscription status objects, and formats
 * money for display. BillingPrice.from gives null when a required attribute is missing, while
 * BillingStatus.from always builds an object and leaves absent fields null. A price is held as an
 * integer count of hundredths and shown in the locale's currency format, with the symbol found
 * from the ISO currency code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

public class BillingPrice {
	public required string id { get; init; }
	public required int amount { get; init; }
	public required string currency { get; init; }

	/// <summary>
	/// Divides in decimal so the result is exact, e.g. amount 1999 gives 19.99m.
	/// </summary>
	public decimal price => (decimal)amount / 100m;
	/// <summary>
	/// The code is upper-cased first because symbol matches ISO codes by exact, case-sensitive
	/// comparison.
	/// </summary>
	public string displayPrice => formatted(price, currency.ToUpperInvariant());

	/// <summary>
	/// Stops at the first of id, amount or currency that can't be read as the needed type and
	/// returns null.
	/// </summary>
	public static BillingPrice? from(Dictionary<string, object> atts) {
		if (AttributesAcheron.@string(atts, "id") is not string id) return null;
		if (AttributesAcheron.@int(atts, "amount") is not int amount) return null;
		if (AttributesAcheron.@string(atts, "currency") is not string currency) return null;
		return new BillingPrice { id = id, amount = amount, currency = currency };
	}

	public static string formatted(decimal amount, string currencyCode, int? fractionLength = null) {
		// Works on a clone so setting the symbol and digits doesn't alter the shared locale
		// format, which can be read-only.
		var info = (System.Globalization.NumberFormatInfo)Localization.locale.NumberFormat.Clone();
		info.CurrencySymbol = symbol(currencyCode);
		// A null fractionLength keeps the locale's own digit count; passing 0 shows whole units
		// only.
		info.CurrencyDecimalDigits = fractionLength ?? info.CurrencyDecimalDigits;
		return amount.ToString("C", info);
	}

	/// <summary>
	/// Walks every specific culture's region and takes the first whose ISO currency code matches. A
	/// code no region uses, such as "XYZ", comes back unchanged as its own symbol.
	/// </summary>
	public static string symbol(string currencyCode) {
		var region = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)
			.Select(culture => new System.Globalization.RegionInfo(culture.Name))
			.FirstOrDefault(region => region.ISOCurrencySymbol == currencyCode);
		return region?.CurrencySymbol ?? currencyCode;
	}
}

public class BillingStatus {
	public string? provider { get; init; }
	public string? tier { get; init; }
	public string? plan { get; init; }
	public double? periodEnd { get; init; }
	public bool? referralDiscountEligible { get; init; }
	public string? freeTrial { get; init; }
	public SavedCard? card { get; init; }

	/// <summary>
	/// A trial counts as available when no trial state was reported or the state is "active"; any
	/// other value makes it unavailable.
	/// </summary>
	public bool freeTrialAvailable => freeTrial == null || freeTrial == "active";

	public static BillingStatus from(Dictionary<string, object> atts) {
		// A missing card, or one that isn't a dictionary, gives null here, and that null is handed
		// on to SavedCard.from.
		var cardDict = atts.GetValueOrDefault("card") as Dictionary<string, object>;
		return new BillingStatus {
			provider = AttributesAcheron.@string(atts, "provider"),
			tier = AttributesAcheron.@string(atts, "tier"),
			plan = AttributesAcheron.@string(atts, "plan"),
			periodEnd = AttributesAcheron.@double(atts, "periodEnd"),
			referralDiscountEligible = AttributesAcheron.@bool(atts, "referralDiscountEligible"),
			freeTrial = AttributesAcheron.@string(atts, "freeTrial"),
			card = SavedCard.from(cardDict),
		};
	}
}
