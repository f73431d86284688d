/*
 * Font holds a typeface, weight, style and size, and Pen bundles a font with colour, alignment,
 * kerning, line spacing and decorations. A Pen can copy its settings onto a WinUI TextBlock or
 * measure text. Measuring reuses one hidden TextBlock per thread: size applies the pen to it, sets
 * wrapping, line count and text, measures, rounds up and adds one device pixel. apply also reads
 * naturalLineHeight, which reconfigures that same block, so size must set its own properties after
 * apply.
 */
using System;
using System.Runtime.CompilerServices;
using static Acheron.Units;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using UnoSize = Windows.Foundation.Size;

namespace Acheron {

public class Font {
    public readonly FontFamily family;
    public readonly Windows.UI.Text.FontWeight weight;
    public readonly Windows.UI.Text.FontStyle style;
    public readonly double size;

    public Font(FontFamily family, double size, Windows.UI.Text.FontWeight? weight = null, Windows.UI.Text.FontStyle style = Windows.UI.Text.FontStyle.Normal) {
        this.family = family;
        this.size = size;
        this.weight = weight ?? Microsoft.UI.Text.FontWeights.Normal;
        this.style = style;
    }

    /// <summary>
    /// Keeps family, weight and style and changes only the size.
    /// </summary>
    public Font withSize(double size) {
        return new Font(this.family, size, this.weight, this.style);
    }

    private static readonly FontFamily segoe = new FontFamily("Segoe UI Variable Text");
    public static Font system(double size) {
        return new Font(segoe, size);
    }
    public static Font boldSystem(double size) {
        return new Font(segoe, size, weight: Microsoft.UI.Text.FontWeights.SemiBold);
    }
    public static FontFamily file(string path, string family) {
        return new FontFamily("ms-appx:///" + path + "#" + family);
    }
}

public class Pen {
    public readonly Font font;
    public readonly Windows.UI.Color color;
    public readonly Alignment alignment;
    public readonly double? kern;
    public readonly double lineSpacing;
    public readonly double lineHeightMultiple;
    public readonly bool strikethrough;
    public readonly bool underline;

    public Pen(
        Font font = null, Windows.UI.Color? color = null,
        Alignment alignment = Alignment.natural, double? kern = null,
        double lineSpacing = 0, double lineHeightMultiple = 1,
        bool strikethrough = false, bool underline = false
    ) {
        // With no font given, the pen uses the system font at 16 times Units.S.
        this.font = font ?? Font.system(16 * Units.S);
        this.color = color ?? Microsoft.UI.Colors.Black;
        this.alignment = alignment;
        this.kern = kern;
        this.lineSpacing = lineSpacing;
        this.lineHeightMultiple = lineHeightMultiple;
        this.strikethrough = strikethrough;
        this.underline = underline;
    }

    /// <summary>
    /// Each argument left null keeps this pen's value, so a null kern keeps the current kern rather
    /// than clearing it.
    /// </summary>
    public Pen clone(
        Font font = null, Windows.UI.Color? color = null,
        Alignment? alignment = null, double? kern = null,
        double? lineSpacing = null, double? lineHeightMultiple = null,
        bool? strikethrough = null, bool? underline = null
    ) {
        var f = font ?? this.font;
        var c = color ?? this.color;
        var a = alignment ?? this.alignment;
        var k = kern ?? this.kern;
        var s = lineSpacing ?? this.lineSpacing;
        var h = lineHeightMultiple ?? this.lineHeightMultiple;
        var st = strikethrough ?? this.strikethrough;
        var u = underline ?? this.underline;
        return new Pen(f, c, a, k, s, h, st, u);
    }

    /// The reading direction is detected from the text, so Arabic and Hebrew
    /// read right to left on their own.
    internal const TextReadingOrder readingOrder = TextReadingOrder.DetectFromContent;

    public TextAlignment textAlignment {
        get { return xamlAlignment(alignment); }
    }

    internal static TextAlignment xamlAlignment(Acheron.Alignment alignment) {
        switch (alignment) {
        case Alignment.center: return TextAlignment.Center;
        case Alignment.justified: return TextAlignment.Justify;
        case Alignment.left: return TextAlignment.Left;
        case Alignment.right: return TextAlignment.Right;
        default:
            // The natural edge follows the layout direction.
            return Screen.layoutIsRTL ? TextAlignment.Right : TextAlignment.Left;
        }
    }

    public void apply(TextBlock block) {
        block.FontFamily = font.family;
        // Font size is clamped to at least 1.
        block.FontSize = Math.Max(1, font.size);
        block.FontWeight = font.weight;
        block.FontStyle = font.style;
        block.Foreground = new SolidColorBrush(color);
        block.TextReadingOrder = readingOrder;
        block.TextAlignment = textAlignment;
        // CharacterSpacing is in thousandths of an em, so a kern of 0.8 at size 16 becomes
        // round(0.8 / 16 * 1000) = 50; no kern means 0.
        block.CharacterSpacing = kern is double k ? (int)Math.Round(k / font.size * 1000) : 0;
        // Both flags are OR'd together, and default adds nothing, so neither flag gives no
        // decoration.
        block.TextDecorations =
            (strikethrough ? Windows.UI.Text.TextDecorations.Strikethrough : default)
            | (underline ? Windows.UI.Text.TextDecorations.Underline : default);
        // For example, a natural height of 21 with multiple 1.5 and spacing 2 gives a fixed line
        // height of 33.5.
        if (lineSpacing != 0 || lineHeightMultiple != 1) {
            // Every line gets the natural line height times the multiple, plus
            // the line spacing.
            block.LineHeight = naturalLineHeight * lineHeightMultiple + lineSpacing;
            block.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        } else {
            // Resets to the default stacking so a reused block drops any fixed line height set by
            // an earlier apply.
            block.LineHeight = 0;
            block.LineStackingStrategy = LineStackingStrategy.MaxHeight;
        }
    }

    /// WinUI does not expose its font metrics, so the natural line height a
    /// multiple scales is measured from a one line block of the same font.
    private double naturalLineHeight {
        get {
            var measure = measurer;
            measure.FontFamily = font.family;
            measure.FontSize = Math.Max(1, font.size);
            measure.FontWeight = font.weight;
            measure.FontStyle = font.style;
            measure.LineHeight = 0;
            measure.LineStackingStrategy = LineStackingStrategy.MaxHeight;
            measure.TextWrapping = TextWrapping.NoWrap;
            measure.MaxLines = 1;
            // Uses one line with both ascender and descender so the measured height covers the
            // full line.
            measure.Text = "Ag";
            measure.Measure(new UnoSize(double.PositiveInfinity, double.PositiveInfinity));
            return measure.DesiredSize.Height;
        }
    }

    /// Size of the text when wrapped to width, one line when maxLines is 1.
    /// Measured by a real wrap so it matches what draws later.
    public UnoSize size(string text, double width, int maxLines = 0) {
        var measure = measurer;
        apply(measure);
        // maxLines 1 measures a single unwrapped line, 0 wraps with no line limit or trimming, and
        // any other count wraps and ends with an ellipsis.
        measure.TextWrapping = maxLines == 1 ? TextWrapping.NoWrap : TextWrapping.WrapWholeWords;
        measure.MaxLines = maxLines;
        measure.TextTrimming = maxLines == 0 ? TextTrimming.None : TextTrimming.CharacterEllipsis;
        measure.Text = text;
        // Width is held to at least 1.
        measure.Measure(new UnoSize(Math.Max(1, width), double.PositiveInfinity));
        // Both dimensions are rounded up before the slack is added, so 120.3 wide at a raster
        // scale of 1.5 becomes 121 + 0.667 = 121.667.
        return snapSlack(new UnoSize(Math.Ceiling(measure.DesiredSize.Width), Math.Ceiling(measure.DesiredSize.Height)));
    }

    public UnoSize size(string text) {
        // Measures a single line with unbounded width.
        return size(text, double.PositiveInfinity, 1);
    }

    /// Adds one device pixel to a measured size that is not empty, so text laid
    /// out again at that size does not wrap earlier than it was measured.
    internal static UnoSize snapSlack(UnoSize measured) {
        // A zero width is returned as is, so empty text stays zero-sized in both dimensions.
        return measured.Width == 0 ? measured : new UnoSize(measured.Width + 1 / Screen.rasterScale, measured.Height + 1 / Screen.rasterScale);
    }

    /// <summary>
    /// Each thread gets its own block, created on first use, so measurements on different threads
    /// do not share state.
    /// </summary>
    [ThreadStatic]
    private static TextBlock measureBlock;

    private static TextBlock measurer {
        get { return measureBlock ??= new TextBlock(); }
    }
}

public static class StringPen {
    /// <summary>
    /// Single-line size of the string at unbounded width.
    /// </summary>
    public static UnoSize size(this string text, Pen pen) {
        return pen.size(text);
    }
    public static UnoSize size(this string text, Pen pen, double width) {
        // Wraps to the width with no line limit.
        return pen.size(text, width, 0);
    }
}

}
