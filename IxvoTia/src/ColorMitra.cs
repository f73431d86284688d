/*
 * Exposes named colors as static read-only properties, each built from a packed hex RGB value
 * through ColorAcheron.rgb. Because every property is expression-bodied, each access evaluates its
 * value again. mitraAccent and mitraAccentText return other colors rather than their own hex
 * values.
 */
using Windows.UI;

using Microsoft.UI.Xaml;

using Acheron;

namespace IxvoTia;


public static class ColorMitra
{
	// The primary palette of the Mitra application interface.
	public static Color mitraBeige => ColorAcheron.rgb(0xFFEADF);
	public static Color mitraBlack => ColorAcheron.rgb(0x19181A);
	public static Color mitraPeach => ColorAcheron.rgb(0xD17E74);
	public static Color mitraPear => ColorAcheron.rgb(0xDBD3B7);
	public static Color mitraPlum => ColorAcheron.rgb(0x5F4F6D);
	public static Color mitraLive => ColorAcheron.rgb(0x72A77A);
	public static Color mitraSwitch => ColorAcheron.rgb(0xA8808C);
	/// <summary>
	/// mitraAccent returns mitraPlum, so changing mitraPlum also changes Palette.backSelect and
	/// Palette.backActive, which read mitraAccent.
	/// </summary>
	public static Color mitraAccent => mitraPlum;
	/// <summary>
	/// mitraAccentText reads Theme.textMonochrome on each access, so it follows whatever Theme
	/// returns at that moment.
	/// </summary>
	public static Color mitraAccentText => Theme.textMonochrome;
	public static Color mitraGrey => ColorAcheron.rgb(0xA1948E);
	public static Color mitraWhite => ColorAcheron.rgb(0xF5D3CF);
	public static Color mitraLavender => ColorAcheron.rgb(0xB29D92);
	public static Color mitraPitch => ColorAcheron.rgb(0x0D0C0D);
	/// <summary>
	/// These names repeat their hex values, so editing a value alone leaves its name out of step.
	/// </summary>
	public static Color mitraB8A9A1 => ColorAcheron.rgb(0xB8A9A1);
	public static Color mitraE8D5CB => ColorAcheron.rgb(0xE8D5CB);
	public static Color mitra1C1A18 => ColorAcheron.rgb(0x1C1A18);
	public static Color mitra820000 => ColorAcheron.rgb(0x820000);
	public static Color mitraSwipeDelete => ColorAcheron.rgb(0xC37774);
	public static Color mitraSwipeArchive => ColorAcheron.rgb(0x5C4C7A);
	public static Color mitra1C1C1E => ColorAcheron.rgb(0x1C1C1E);
	public static Color mitraCream => ColorAcheron.rgb(0xF6EAE4);
	public static Color mitra1A0500 => ColorAcheron.rgb(0x1A0500);
	public static Color mitra4D382D => ColorAcheron.rgb(0x4D382D);
	public static Color mitraC0A091 => ColorAcheron.rgb(0xC0A091);
	/// <summary>
	/// Palette.textActive and textActiveSub read this value.
	/// </summary>
	public static Color mitra7F6A5F => ColorAcheron.rgb(0x7F6A5F);
	public static Color mitra29272A => ColorAcheron.rgb(0x29272A);
}
