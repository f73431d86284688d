/*
 * Turns an attributed string into the paragraphs and inlines of a WinUI RichTextBlock. build
 * splits the text at each newline, styles each Paragraph from the attributes at its first
 * character, clips the runs to that paragraph and passes each piece to make, which returns a Run,
 * a Run inside a Hyperlink, or an image in an InlineUIContainer. Background colors go through
 * highlight as TextHighlighter ranges, indexed by insertedLength, a running count of characters
 * placed as Run text. naturalLineHeight measures each font once and keeps the result in a static
 * cache shared by all calls.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using TextDecorations = Windows.UI.Text.TextDecorations;

namespace Acheron;

internal static class AttributedRenderer
{
	/// <summary>
	/// One line turns wrapping off and zero lines turns ellipsis trimming off; any other count both
	/// wraps and trims.
	/// </summary>
	public static void configure(RichTextBlock block, int maxLines)
    {
        block.MaxLines = maxLines;
        block.TextWrapping = maxLines == 1 ? TextWrapping.NoWrap : TextWrapping.Wrap;
        block.TextTrimming = maxLines == 0 ? TextTrimming.None : TextTrimming.CharacterEllipsis;
    }

    /// Builds `block` from `text`: one Paragraph per line, with Run, Hyperlink and InlineUIContainer inlines,
    /// TextHighlighter ranges for background colors, and a spacer for the first tab of a paragraph with a tab stop.
    public static void build(AttributedString text, RichTextBlock block, System.Action<System.Uri>? onLink = null)
    {
        block.TextReadingOrder = TextReadingOrder.DetectFromContent;
        // Clearing both makes build a full rebuild; leftover highlighters would point at character
        // offsets of the previous content.
        block.Blocks.Clear();
        block.TextHighlighters.Clear();

        var runs = text.runs();
        // The default foreground is the last run's color, or black when there are no runs or it
        // has none.
        block.Foreground = new SolidColorBrush(runs.Count > 0 ? runs[runs.Count - 1].Item3.color ?? ColorAcheron.black : ColorAcheron.black);

        var inlinedText = text.@string;
        int insertedLength = 0;
        int paragraphStart = 0;
        // The <= bound lets an empty string still produce one empty paragraph.
        while (paragraphStart <= inlinedText.Length)
        {
            int newlineIndex = inlinedText.IndexOf('\n', paragraphStart);
            int paragraphEnd = newlineIndex < 0 ? inlinedText.Length : newlineIndex;
            // A trailing newline adds no empty paragraph: for "a\n" paragraphStart reaches 2, the
            // length, and the loop stops here.
            if (newlineIndex < 0 && paragraphStart == inlinedText.Length && paragraphStart > 0) break;

            // Clamping keeps the sampled index inside the string when paragraphStart sits at its
            // end.
            var paragraphAttributes = text.attributes(System.Math.Min(paragraphStart, System.Math.Max(0, inlinedText.Length - 1)));
            var style = paragraphAttributes.paragraph ?? new ParagraphStyle();
            // TextIndent is relative to headIndent: headIndent 20 with firstLineHeadIndent 0 gives
            // -20, a hanging first line.
            var paragraph = new Paragraph
            {
                Margin = new Thickness(style.headIndent, style.paragraphSpacingBefore, 0, style.paragraphSpacing),
                TextIndent = style.firstLineHeadIndent - style.headIndent,
                TextAlignment = Pen.xamlAlignment(style.alignment)
            };
            // A natural height of 21 with lineSpacing 4 fixes every line of the paragraph at 25.
            if (style.lineSpacing > 0)
            {
                paragraph.LineHeight = naturalLineHeight(paragraphAttributes.font ?? defaultFont) + style.lineSpacing;
                paragraph.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            }
            // Runs are cut to [paragraphStart, paragraphEnd): a run (3, 10) in a paragraph
            // spanning 5 to 9 becomes (5, 4), and runs outside it are dropped.
            var overlappingRuns = runs
                .Where(run => run.Item1 < paragraphEnd && run.Item1 + run.Item2 > paragraphStart)
                .Select(run => (System.Math.Max(run.Item1, paragraphStart), System.Math.Min(run.Item1 + run.Item2, paragraphEnd) - System.Math.Max(run.Item1, paragraphStart), run.Item3))
                .ToList();
            // Only the first tab is split out, and only when the style has a tab stop; later tabs
            // stay in the run text.
            var tabIndex = style.tabStop.HasValue ? inlinedText.IndexOf('\t', paragraphStart, paragraphEnd - paragraphStart) : -1;
            var segmentX = 0d;
            foreach (var (index, length, attributes) in overlappingRuns)
            {
                // For run (0, 10) with the tab at 4, characters 0 to 3 are flushed here, the
                // spacer follows, then characters 5 to 9 are added; the tab itself is never
                // inserted.
                var flushEndExclusive = tabIndex >= 0 && index <= tabIndex
                    ? System.Math.Min(index + length, tabIndex)
                    : index + length;
                if (index < flushEndExclusive)
                {
                    var flushed = inlinedText.Substring(index, flushEndExclusive - index);
                    var inline = make(flushed, attributes, onLink);
                    paragraph.Inlines.Add(inline);
                    if (tabIndex >= 0 && index < tabIndex)
                        segmentX += attributes.attachment?.size.Width ?? measure(flushed, attributes);
                    // Image containers are neither highlighted nor counted, so highlight offsets
                    // track only Run text.
                    if (attributes.background.HasValue && inline is not InlineUIContainer)
                        highlight(block, attributes, insertedLength, flushed.Length);
                    if (inline is not InlineUIContainer)
                        insertedLength += flushed.Length;
                }

                // Only the run containing the tab goes on: the flush stopped exactly at the tab
                // and the run reaches past it.
                if (tabIndex < 0 || flushEndExclusive != tabIndex || index + length <= tabIndex) continue;

                // tabStop 100, firstLineHeadIndent 10 and 60 wide text before the tab give a 30
                // wide spacer; wider text gives 0.
                var advance = System.Math.Max(0d, style.tabStop!.Value - style.firstLineHeadIndent - segmentX);
                paragraph.Inlines.Add(new InlineUIContainer { Child = new Border { Width = advance, Height = 1 } });

                var afterTabStart = tabIndex + 1;
                if (index + length > afterTabStart)
                {
                    var afterTab = inlinedText.Substring(afterTabStart, index + length - afterTabStart);
                    var run = make(afterTab, attributes, onLink);
                    paragraph.Inlines.Add(run);
                    if (attributes.background.HasValue && run is not InlineUIContainer) highlight(block, attributes, insertedLength, afterTab.Length);
                    if (run is not InlineUIContainer) insertedLength += afterTab.Length;
                }

                tabIndex = -1;
            }
            // An empty string gets no placeholder, leaving its single paragraph without inlines.
            if (paragraph.Inlines.Count == 0 && inlinedText.Length > 0)
            {
                // A zero-width space keeps an empty line at its font's height.
                paragraph.Inlines.Add(new Run { Text = "\u200b", FontSize = System.Math.Max(1, (paragraphAttributes.font ?? defaultFont).size) });
                // The zero-width space is Run text, so it counts toward highlight offsets.
                insertedLength += 1;
            }

            block.Blocks.Add(paragraph);
            if (newlineIndex < 0) break;
            paragraphStart = newlineIndex + 1;
        }
    }

    /// <summary>
    /// An attachment ignores the text and is drawn at exactly its size, raised by baselineOffset.
    /// </summary>
    static Inline make(string text, TextAttributes attributes, System.Action<System.Uri>? onLink)
    {
        if (attributes.attachment is { } attachment)
        {
            var image = new Microsoft.UI.Xaml.Controls.Image
            {
                Source = attachment.image.source(tint: attachment.tint),
                Width = attachment.size.Width,
                Height = attachment.size.Height,
                Stretch = Stretch.Fill,
                RenderTransform = new TranslateTransform { Y = -attachment.baselineOffset }
            };
            return new InlineUIContainer { Child = image };
        }

        var font = attributes.font ?? defaultFont;
        var run = new Run
        {
            Text = text,
            FontFamily = font.family,
            FontSize = System.Math.Max(1, font.size),
            FontWeight = attributes.thickened ? Microsoft.UI.Text.FontWeights.Bold : font.weight,
            FontStyle = font.style,
            Foreground = new SolidColorBrush(attributes.color ?? ColorAcheron.black)
        };
        // Links leave the underline to the Hyperlink's UnderlineStyle, so a linked run is not
        // underlined twice.
        var decorations = (attributes.underline && attributes.link == null ? TextDecorations.Underline : TextDecorations.None)
            | (attributes.strikethrough ? TextDecorations.Strikethrough : TextDecorations.None);
        if (decorations != TextDecorations.None) run.TextDecorations = decorations;

        if (attributes.link is not { } link)
            return run;

        var hyperlink = new Hyperlink
        {
            UnderlineStyle = attributes.underline ? UnderlineStyle.Single : UnderlineStyle.None,
            Foreground = new SolidColorBrush(attributes.color ?? ColorAcheron.black)
        };
        hyperlink.Inlines.Add(run);
        hyperlink.Click += (_, _) => onLink?.Invoke(link);
        return hyperlink;
    }

    /// <summary>
    /// Each call adds one highlighter for one range; its foreground keeps the run's text color.
    /// </summary>
    static void highlight(RichTextBlock block, TextAttributes attributes, int start, int length)
    {
        var highlighter = new TextHighlighter
        {
            Background = new SolidColorBrush(attributes.background!.Value),
            Foreground = new SolidColorBrush(attributes.color ?? ColorAcheron.black)
        };
        highlighter.Ranges.Add(new TextRange { StartIndex = start, Length = length });
        block.TextHighlighters.Add(highlighter);
    }

    static double measure(string text, TextAttributes attributes)
    {
        return new Pen(font: attributes.font ?? defaultFont).size(text).Width;
    }

    /// <summary>
    /// Keyed by family source, size and weight; entries are never removed.
    /// </summary>
    static readonly Dictionary<(string family, double size, ushort weight), double> lineHeights = new();

    /// <summary>
    /// Measures "Ag" with no size limit to get a single line's height.
    /// </summary>
    static double naturalLineHeight(Font font)
    {
        var key = (font.family.Source, font.size, font.weight.Weight);
        if (lineHeights.TryGetValue(key, out var height)) return height;
        var probe = new TextBlock
        {
            FontFamily = font.family,
            FontSize = System.Math.Max(1, font.size),
            FontWeight = font.weight,
            Text = "Ag"
        };
        probe.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        lineHeights[key] = probe.DesiredSize.Height;
        return probe.DesiredSize.Height;
    }

    static Font defaultFont => Font.system(16 * Units.S);
}
