using System;
using System.Globalization;
using System.Linq;
using Acheron;
using PhoneNumbers;

namespace IxvoTia;

public static class StringDaltalia
{
	extension(string text)
	{
		public string nameCased
		{
			get
			{
				string letters = new string(text.Where(char.IsLetter).ToArray());
				// Text without letters, or already in mixed case, is kept as written.
				if (letters.Length == 0 || (letters != letters.ToUpperInvariant() && letters != letters.ToLowerInvariant()))
					return text;
				TextInfo info = Localization.locale.TextInfo;
				// Only the input's case changes; its whitespace choices survive verbatim.
				return info.ToTitleCase(info.ToLower(text));
			}
		}

		public string sentenceCased
		{
			get
			{
				if (text.Length == 0) return text;
				// This takes the first text element, not the first char, so a surrogate pair or a
				// combining sequence is uppercased whole.
				int first = StringInfo.GetNextTextElementLength(text);
				return text.Substring(0, first).ToUpper(Localization.locale) + text.Substring(first);
			}
		}
	}

	public static string toE164(this string text)
	{
		// A cheap pre-check runs before parsing; the result is null for non-numbers, unparseable
		// input and invalid numbers alike.
		if (!PhoneNumberUtil.IsViablePhoneNumber(text)) return null;  // null == not a phone number
		try
		{
			var kit = Daltalia.phoneNumberKit;
			// RegionInfo, not Localization.locale — the device's actual region, whatever the app language.
			PhoneNumber phone = kit.Parse(text, RegionInfo.CurrentRegion.TwoLetterISORegionName);
			// A number can parse and still be invalid for its region; those also yield null.
			if (!kit.IsValidNumber(phone)) return null;
			return kit.Format(phone, PhoneNumberFormat.E164);
		}
		catch (NumberParseException)
		{
			return null;
		}
	}

	// E.164 for a phone number parsed against a given region and an expected
	// country calling code. `mobileOnly` (default true) requires the parsed number
	// to carry that calling code and to be of type MOBILE or FIXED_LINE_OR_MOBILE.
	// `mobileOnly = false` accepts any valid parse, and otherwise prepends the
	// expected calling code to the number's digits.
	public static string toE164(this string text, string defaultRegion, int expectedCountryCode, bool mobileOnly = true)
	{
		if (!mobileOnly)
		{
			// Try the number as-is first — it may already carry its own "+CC" prefix.
			// Falling straight through to the manual prepend below would otherwise
			// double the country code. A valid parse overrides `expectedCountryCode`.
			try
			{
				PhoneNumber phone = Daltalia.phoneNumberKit.Parse(text, defaultRegion);
				if (Daltalia.phoneNumberKit.IsValidNumber(phone)) return Daltalia.phoneNumberKit.Format(phone, PhoneNumberFormat.E164);
			}
			catch (NumberParseException) { }
			// The fallback keeps digits only, so "(020) 123" becomes "020123" before the trunk
			// prefix is stripped.
			string digits = new string(text.Where(char.IsDigit).ToArray());
			// Strip the region's national trunk prefix before prepending the
			// expected country code.
			string nddPrefix = Daltalia.phoneNumberKit.GetNddPrefixForRegion(defaultRegion, true) ?? "";
			if (nddPrefix.Length > 0 && digits.StartsWith(nddPrefix, StringComparison.Ordinal)) digits = digits.Substring(nddPrefix.Length);
			string countryCode = expectedCountryCode.ToString(CultureInfo.InvariantCulture);
			// Fewer than 3 digits is rejected, and so is anything longer than E.164's 15-digit
			// limit with the country code included.
			if (digits.Length < 3 || countryCode.Length + digits.Length > 15) return null;
			return "+" + countryCode + digits;
		}
		try
		{
			PhoneNumber phone = Daltalia.phoneNumberKit.Parse(text, defaultRegion);
			PhoneNumberType type = Daltalia.phoneNumberKit.GetNumberType(phone);
			// The calling-code check runs before the type check; a number from another country is
			// null even if it is mobile.
			if (phone.CountryCode != expectedCountryCode) return null;
			if (type != PhoneNumberType.MOBILE && type != PhoneNumberType.FIXED_LINE_OR_MOBILE) return null;
			return Daltalia.phoneNumberKit.Format(phone, PhoneNumberFormat.E164);
		}
		catch (NumberParseException)
		{
			return null;
		}
	}

	// Caps typed digits at the longest national number length the calling code
	// reports as possible (for mobile numbers when `mobileOnly` is on), falling back
	// to the 15-digit E.164 budget minus the calling code.
	public static string cappedNationalPhoneDigits(this string text, string defaultRegion, int countryCode, bool mobileOnly = true)
	{
		// Probes national lengths 1 to 17 with all-5 numbers and keeps each length libphonenumber
		// calls possible.
		var lengths = Enumerable.Range(1, 17).Where(length =>
		{
			var phoneNumber = new PhoneNumber.Builder()
				.SetCountryCode(countryCode)
				.SetNationalNumber(ulong.Parse(new string('5', length), CultureInfo.InvariantCulture))
				.Build();
			PhoneNumberUtil.ValidationResult reason = mobileOnly
				? Daltalia.phoneNumberKit.IsPossibleNumberForTypeWithReason(phoneNumber, PhoneNumberType.MOBILE)
				: Daltalia.phoneNumberKit.IsPossibleNumberWithReason(phoneNumber);
			return reason is PhoneNumberUtil.ValidationResult.IS_POSSIBLE
				or PhoneNumberUtil.ValidationResult.IS_POSSIBLE_LOCAL_ONLY;
		}).ToList();

		// For example, calling code 44 leaves a 13-digit fallback, never less than 1.
		int fallbackCeiling = Math.Max(1, 15 - countryCode.ToString(CultureInfo.InvariantCulture).Length);
		int ceiling = lengths.Count > 0 ? lengths.Max() : fallbackCeiling;

		string digits = new string(text.Where(char.IsDigit).ToArray());
		// Digits past the cap that lead with the calling code drop it before the
		// cap is applied.
		string countryCodeString = countryCode.ToString(CultureInfo.InvariantCulture);
		// The leading calling code is stripped only when there are more digits than the cap, so
		// short input that starts with it is kept.
		if (digits.Length > ceiling && digits.StartsWith(countryCodeString, StringComparison.Ordinal))
			digits = digits.Substring(countryCodeString.Length);
		// Without mobileOnly, the cap is always the E.164 fallback, not the probed length.
		return digits.Substring(0, Math.Min(mobileOnly ? ceiling : fallbackCeiling, digits.Length));
	}
}
