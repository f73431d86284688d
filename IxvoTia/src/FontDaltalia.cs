/*
 * Supplies Font values in three weights of one bundled typeface at a requested size. Each weight's
 * family is loaded from its own font file only on first use, through Lazy, and the same family
 * object is reused by every later call.
 */
using System;
using Acheron;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

public static class FontDaltalia
{
    static readonly Lazy<FontFamily> bookFamily = new(() => Font.file("Fonts/PPNeueMontreal-Book.ttf", "PP Neue Montreal"));
    static readonly Lazy<FontFamily> mediumFamily = new(() => Font.file("Fonts/PPNeueMontreal-Medium.ttf", "PP Neue Montreal"));
    static readonly Lazy<FontFamily> regularFamily = new(() => Font.file("Fonts/PPNeueMontreal-Regular.ttf", "PP Neue Montreal"));

	public static Font book(double size) => new Font(bookFamily.Value, size, FontWeights.SemiLight, default);
	public static Font medium(double size) => new Font(mediumFamily.Value, size, FontWeights.Medium, default);
	public static Font regular(double size) => new Font(regularFamily.Value, size, FontWeights.Normal, default);
	/// <summary>
	/// Italic reuses the book file and weight, changing only the style.
	/// </summary>
	public static Font bookItalic(double size) => new Font(bookFamily.Value, size, FontWeights.SemiLight, Windows.UI.Text.FontStyle.Italic);
}
