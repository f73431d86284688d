namespace Acheron;

using System.Globalization;

/// Date templates in the CLDR skeleton language, resolved to the locale's own pattern string.
public static class DateTemplate {
	/// <summary>
	/// Falls back to the app's current locale when none is given.
	/// </summary>
	public static string bestPattern(string template, CultureInfo? locale = null)
		=> ICUPatterns.bestPattern(template, (locale ?? Localization.locale).Name);
}
