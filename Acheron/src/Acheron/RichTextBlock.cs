/*
 * Changes to Blocks or to the highlighters mark the control dirty and re-measure the inner Stack
 * panel, and that panel's measure pass is where the rows are rebuilt. A rebuild turns each
 * Paragraph into a body TextBlock, plus an optional marker TextBlock and icon element, and copies
 * the paragraph's inlines into them. It records each piece's offset in one running character
 * count, so document-wide highlight ranges can be cut into per-TextBlock highlighters. Measure
 * stacks the rows top to bottom, spends the line budget across them, and counts lines through
 * reflection into TextBlock's non-public parsed text. Arrange places the frames that measure
 * computed, and CharacterEnd reads those positions to find where the text ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI.Text;

namespace Acheron;

/// <summary>
/// Rich text block built from plain text blocks. Each paragraph's list marker and icon are laid
/// out beside its body text, and the line limit spans all paragraphs.
/// </summary>
public class RichTextBlock : ContentPresenter
{
    /// <summary>
    /// Ranges in these highlighters use the running offsets built in rebuild, which count marker
    /// text and body text of every paragraph in order, with nothing added between paragraphs.
    /// </summary>
    public IList<TextHighlighter> TextHighlighters => highlighters;
    public bool IsTextSelectionEnabled { get; set; }
    public TextReadingOrder TextReadingOrder { get; set; }
    /// <summary>
    /// Zero or less means no line limit, because Stack treats only a positive value as a budget.
    /// </summary>
    private int _maxLines;
    /// <summary>
    /// Applied to body TextBlocks only; marker TextBlocks are always created with NoWrap and no
    /// trimming.
    /// </summary>
    private TextWrapping _textWrapping = TextWrapping.Wrap;
    private TextTrimming _textTrimming;
    private readonly Stack stack;
    /// <summary>
    /// Set by Invalidate and cleared at the start of rebuild; while true, rows no longer match
    /// Blocks and highlighters.
    /// </summary>
    private bool dirty;
    private readonly System.Collections.ObjectModel.ObservableCollection<TextHighlighter> highlighters = new();
    /// <summary>
    /// One entry per Paragraph in Blocks, in order; the list is rebuilt from scratch rather than
    /// updated.
    /// </summary>
    private readonly List<Row> rows = new();

    public int MaxLines
    {
        get => _maxLines;
        set
        {
            if (_maxLines == value) return;
            _maxLines = value;
            // The line budget is applied in Stack's measure pass, so a new limit needs a
            // re-measure but not a rebuild.
            stack.InvalidateMeasure();
        }
    }

    public TextWrapping TextWrapping
    {
        get => _textWrapping;
        // Existing rows are updated in place; rows built later read the field through textBlock.
        set { _textWrapping = value; foreach (var row in rows) row.body.TextWrapping = value; }
    }

    public TextTrimming TextTrimming
    {
        get => _textTrimming;
        set { _textTrimming = value; foreach (var row in rows) row.body.TextTrimming = value; }
    }

    /// <summary>
    /// A new CharacterEnd is created on each read; it holds no state of its own.
    /// </summary>
    public CharacterEnd ContentEnd => new(this);

    /// <summary>
    /// Only Paragraph blocks are rendered. The handler is on the collection itself, so adding,
    /// removing or replacing blocks marks the layout dirty.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Microsoft.UI.Xaml.Documents.Block> Blocks { get; } = new();

    public RichTextBlock()
    {
        stack = new Stack(this);
        Content = stack;
        Blocks.CollectionChanged += (_, _) => Invalidate();
        highlighters.CollectionChanged += (_, _) => Invalidate();
        // Foreground is pushed to bodies and markers only; icons keep their own colours.
        RegisterPropertyChangedCallback(ContentPresenter.ForegroundProperty, (_, _) =>
        {
            foreach (var row in rows)
            {
                row.body.Foreground = Foreground;
                if (row.marker is not null) row.marker.Foreground = Foreground;
            }
        });
    }

    /// <summary>
    /// The rebuild is deferred to the next Stack measure, so several changes in a row cost a single
    /// rebuild.
    /// </summary>
    private void Invalidate()
    {
        dirty = true;
        stack.InvalidateMeasure();
    }

    protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
    {
        stack.Measure(availableSize);
        return stack.DesiredSize;
    }

    protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
    {
        stack.Arrange(new Windows.Foundation.Rect(0, 0, finalSize.Width, finalSize.Height));
        return finalSize;
    }

    /// <summary>
    /// Offsets example: a paragraph with marker text "1." and body "Hello" gets markerStart 0,
    /// markerLength 2, bodyStart 2, bodyLength 5, and the next paragraph starts at 7.
    /// </summary>
    private void rebuild()
    {
        dirty = false;
        // The old TextBlocks are emptied before being dropped, which releases the copied inlines
        // they hold.
        foreach (var row in rows)
        {
            row.body.Inlines.Clear();
            row.marker?.Inlines.Clear();
        }
        rows.Clear();
        stack.Children.Clear();
        int offset = 0;
        foreach (var paragraph in Blocks.OfType<Microsoft.UI.Xaml.Documents.Paragraph>())
        {
            var inlines = paragraph.Inlines.ToList();
            // The split point is the first InlineUIContainer whose Child is not an Image, a null
            // Child included. Inlines before it form the marker, inlines after it form the body,
            // and the container itself is dropped.
            int icon = inlines.FindIndex(inline => inline is InlineUIContainer { Child: not Microsoft.UI.Xaml.Controls.Image });
            var row = new Row(paragraph, textBlock(paragraph, TextWrapping, TextTrimming));
            IEnumerable<Microsoft.UI.Xaml.Documents.Inline> body = inlines;
            if (icon >= 0)
            {
                row.markerStart = offset;
                foreach (var inline in inlines.Take(icon))
                {
                    // Containers before the split can only hold Images here, so each one becomes
                    // the icon; when there are several, the last one wins.
                    if (inline is InlineUIContainer { Child: Microsoft.UI.Xaml.FrameworkElement element })
                        row.icon = element;
                    else
                    {
                        // Created only when marker text exists, and never wraps, so a list marker
                        // stays on one line.
                        row.marker ??= textBlock(paragraph, TextWrapping.NoWrap, TextTrimming.None);
                        row.marker.Inlines.Add(copy(inline));
                        row.markerLength += length(inline);
                    }
                }
                offset += row.markerLength;
                body = inlines.Skip(icon + 1);
            }
            row.bodyStart = offset;
            // Top-level containers in the body are skipped and add no length. Containers nested
            // inside spans are still copied, as plain spans.
            foreach (var inline in body)
                if (inline is not InlineUIContainer)
                {
                    row.body.Inlines.Add(copy(inline));
                    row.bodyLength += length(inline);
                }
            offset += row.bodyLength;
            rows.Add(row);
            stack.Children.Add(row.body);
            if (row.marker is not null) stack.Children.Add(row.marker);
            if (row.icon is not null)
            {
                // A UIElement can have only one parent, so the icon is detached from any panel
                // that holds it before it is added here.
                if (row.icon.Parent is Microsoft.UI.Xaml.Controls.Panel p) p.Children.Remove(row.icon);
                stack.Children.Add(row.icon);
            }
        }
        // Each range is clipped separately against every row's marker span and body span.
        foreach (var highlighter in highlighters)
            foreach (var range in highlighter.Ranges)
                foreach (var row in rows)
                {
                    if (row.marker is not null) highlight(row.marker, highlighter, range, row.markerStart, row.markerLength);
                    highlight(row.body, highlighter, range, row.bodyStart, row.bodyLength);
                }
    }

    /// <summary>
    /// Selection is always off, whatever IsTextSelectionEnabled holds.
    /// </summary>
    private TextBlock textBlock(Microsoft.UI.Xaml.Documents.Paragraph paragraph, TextWrapping wrapping, TextTrimming trimming) => new()
    {
        TextAlignment = paragraph.TextAlignment,
        LineHeight = paragraph.LineHeight,
        LineStackingStrategy = paragraph.LineStackingStrategy,
        TextWrapping = wrapping,
        TextTrimming = trimming,
        Foreground = Foreground,
        IsTextSelectionEnabled = false
    };

    /// <summary>
    /// Intersects the document-wide range with one block's span and shifts the result to local
    /// indices. For example, a range from 4 with length 6 against a body starting at 2 with length
    /// 5 gives from 4 and to 7, which becomes local start 2 with length 3.
    /// </summary>
    private static void highlight(TextBlock block, TextHighlighter source, Microsoft.UI.Xaml.Documents.TextRange range, int start, int length)
    {
        int from = Math.Max(range.StartIndex, start), to = Math.Min(range.StartIndex + range.Length, start + length);
        if (to <= from) return;
        var highlighter = new TextHighlighter { Background = source.Background, Foreground = source.Foreground };
        highlighter.Ranges.Add(new Microsoft.UI.Xaml.Documents.TextRange { StartIndex = from - start, Length = to - from });
        block.TextHighlighters.Add(highlighter);
    }

    /// <summary>
    /// Must stay in step with copy, since these lengths place every later row's offsets: a Run
    /// counts its text, a span counts its children, a LineBreak counts 1, and anything else counts
    /// 0.
    /// </summary>
    private static int length(Microsoft.UI.Xaml.Documents.Inline inline) => inline switch
    {
        Microsoft.UI.Xaml.Documents.Run run => run.Text?.Length ?? 0,
        Microsoft.UI.Xaml.Documents.Span span => span.Inlines.Sum(length),
        Microsoft.UI.Xaml.Documents.LineBreak => 1,
        _ => 0
    };

    /// <summary>
    /// Builds new inline objects so the source Paragraph keeps its own inlines. Hyperlink is
    /// matched before Span because it derives from Span, and InlineUIContainer falls into the Span
    /// case. Unknown inline types become an empty Run.
    /// </summary>
    private static Microsoft.UI.Xaml.Documents.Inline copy(Microsoft.UI.Xaml.Documents.Inline inline)
    {
        switch (inline)
        {
            case Microsoft.UI.Xaml.Documents.Run run:
                var copied = new Microsoft.UI.Xaml.Documents.Run
                {
                    Text = run.Text,
                    FontFamily = run.FontFamily,
                    FontSize = run.FontSize,
                    FontWeight = run.FontWeight,
                    FontStyle = run.FontStyle,
                    Foreground = run.Foreground
                };
                // Copied only when set locally, so an unset value keeps being inherited instead of
                // being fixed to the current one.
                if (run.ReadLocalValue(Microsoft.UI.Xaml.Documents.TextElement.TextDecorationsProperty) != Microsoft.UI.Xaml.DependencyProperty.UnsetValue)
                    copied.TextDecorations = run.TextDecorations;
                return copied;
            case Microsoft.UI.Xaml.Documents.Hyperlink link:
                var clone = new Microsoft.UI.Xaml.Documents.Hyperlink { UnderlineStyle = link.UnderlineStyle, Foreground = link.Foreground };
                foreach (var child in link.Inlines)
                    clone.Inlines.Add(copy(child));
                // Raises the source Hyperlink's non-public OnClick, so handlers attached to the
                // original still fire when the copy is clicked.
                clone.Click += (_, _) => hyperlinkClick?.Invoke(link, null);
                return clone;
            case Microsoft.UI.Xaml.Documents.LineBreak:
                return new Microsoft.UI.Xaml.Documents.LineBreak();
            case Microsoft.UI.Xaml.Documents.Span span:
                var spanClone = new Microsoft.UI.Xaml.Documents.Span { FontWeight = span.FontWeight, FontStyle = span.FontStyle, Foreground = span.Foreground };
                foreach (var child in span.Inlines) spanClone.Inlines.Add(copy(child));
                return spanClone;
        }
        return new Microsoft.UI.Xaml.Documents.Run();
    }

    /// <summary>
    /// These lookups reach non-public members; where a member is absent, the field is null and the
    /// helpers below fall back.
    /// </summary>
    private static readonly System.Reflection.MethodInfo hyperlinkClick = typeof(Microsoft.UI.Xaml.Documents.Hyperlink).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
    private static readonly System.Reflection.PropertyInfo parsedText = typeof(TextBlock).GetProperty("ParsedText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
    private static readonly Type? parsedTextType = typeof(TextBlock).Assembly.GetType("Microsoft.UI.Xaml.Documents.IParsedText");
    private static readonly System.Reflection.MethodInfo? rectForIndex = parsedTextType?.GetMethod("GetRectForIndex", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    private static readonly System.Reflection.MethodInfo? lineAt = parsedTextType?.GetMethod("GetLineAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    /// <summary>
    /// Returns the bounds of a character index in the block's own coordinates, or null when the
    /// parsed text cannot be reached.
    /// </summary>
    private static Windows.Foundation.Rect? rect(TextBlock block, int index)
    {
        var parsed = parsedText?.GetValue(block);
        return parsed is null || rectForIndex is null ? null : rectForIndex.Invoke(parsed, new object[] { index }) as Windows.Foundation.Rect?;
    }

    /// <summary>
    /// An empty body counts as one line. Otherwise the fifth element of the tuple for the last
    /// character is taken as its zero-based line, plus one. The fallback divides the body height by
    /// one character's height, so 60 over 20 gives 3.
    /// </summary>
    private static int lineCount(Row row)
    {
        if (row.bodyLength == 0) return 1;
        var parsed = parsedText?.GetValue(row.body);
        if (parsed is not null && lineAt?.Invoke(parsed, new object[] { row.bodyLength - 1 }) is ITuple line &&
            line[4] is int last)
            return last + 1;
        double height = rect(row.body, Math.Min(1, row.bodyLength))?.Height ?? 0;
        return height > 0 ? Math.Max(1, (int)Math.Round(row.body.DesiredSize.Height / height)) : 1;
    }

    /// <summary>
    /// Gives the distance from the body's top to its first baseline, by centring ascent plus
    /// descent in the line height. With height 20, ascent 11 and descent 3, the result is (20 - 14)
    /// / 2 + 11 = 14.
    /// </summary>
    private static double baseline(Row row)
    {
        var run = firstRun(row.body.Inlines);
        double size = run?.FontSize ?? 14;
        double height = rect(row.body, Math.Min(1, row.bodyLength))?.Height ?? size * 1.3;
        // Uses the first Run's font family and size (14 when there is no Run). If no typeface can
        // be had at all, it falls back to the middle of the line.
        using var typeface = SkiaSharp.SKTypeface.FromFamilyName(run?.FontFamily?.Source) ?? SkiaSharp.SKTypeface.Default;
        if (typeface is null) return height / 2;
        using var font = new SkiaSharp.SKFont(typeface, (float)size, 1, 0);
        double ascent = -font.Metrics.Ascent, descent = font.Metrics.Descent;
        return (height - (ascent + descent)) / 2 + ascent;
    }

    /// <summary>
    /// Depth-first search that enters nested spans, so a Run inside a Span counts.
    /// </summary>
    private static Microsoft.UI.Xaml.Documents.Run? firstRun(Microsoft.UI.Xaml.Documents.InlineCollection inlines)
    {
        foreach (var inline in inlines)
        {
            if (inline is Microsoft.UI.Xaml.Documents.Run run) return run;
            if (inline is Microsoft.UI.Xaml.Documents.Span span && firstRun(span.Inlines) is { } nested) return nested;
        }
        return null;
    }

    /// <summary>
    /// The offsets are set by rebuild. The positions, frames and hidden flag are written by Stack's
    /// measure and read by arrange and CharacterEnd.
    /// </summary>
    private sealed class Row(Microsoft.UI.Xaml.Documents.Paragraph paragraph, TextBlock body)
    {
        public readonly Microsoft.UI.Xaml.Documents.Paragraph paragraph = paragraph;
        public readonly TextBlock body = body;
        public TextBlock? marker;
        public Microsoft.UI.Xaml.FrameworkElement? icon;
        public int markerStart, markerLength, bodyStart, bodyLength;
        public double x, y, height;
        public Windows.Foundation.Rect markerFrame;
        public Windows.Foundation.Rect iconFrame;
        public bool hidden;
    }

    private sealed class Stack(RichTextBlock owner) : Microsoft.UI.Xaml.Controls.Panel
    {
        private readonly RichTextBlock owner = owner;
        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
        {
            // Rebuilding here means every layout pass, including the one CharacterEnd forces,
            // works on current rows.
            if (owner.dirty) owner.rebuild();
            int remaining = owner.MaxLines;
            bool limited = remaining > 0;
            double y = 0, width = 0;
            foreach (var row in owner.rows)
            {
                // Once the budget is spent, later rows are collapsed but stay children, so arrange
                // still visits them.
                row.hidden = limited && remaining <= 0;
                var visibility = row.hidden ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
                row.body.Visibility = visibility;
                if (row.marker is not null) row.marker.Visibility = visibility;
                if (row.icon is not null) row.icon.Visibility = visibility;
                if (row.hidden) continue;
                var margin = row.paragraph.Margin;
                // Paragraph margins add up between rows; adjacent margins are not collapsed.
                y += margin.Top;
                row.x = margin.Left;
                row.y = y;
                // When limited, remaining is always positive at this point, so a visible row never
                // gets 0, which is kept for the unlimited case.
                row.body.MaxLines = limited ? remaining : 0;
                // The body's width is the available width minus the left margin; the right margin
                // is not subtracted.
                row.body.Measure(new Windows.Foundation.Size(Math.Max(0, availableSize.Width - row.x), double.PositiveInfinity));
                row.height = row.body.DesiredSize.Height;
                // The marker and the icon share this x, while the body starts at the left margin.
                // With margin 24 and TextIndent -20, for example, they sit at 4, in front of the
                // body.
                double markerX = margin.Left + row.paragraph.TextIndent;
                if (row.marker is not null)
                {
                    row.marker.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                    row.markerFrame = new Windows.Foundation.Rect(markerX, y, row.marker.DesiredSize.Width, row.marker.DesiredSize.Height);
                    // The row is as tall as the taller of body and marker; the icon's height is
                    // not counted.
                    row.height = Math.Max(row.height, row.marker.DesiredSize.Height);
                }
                if (row.icon is not null)
                {
                    row.icon.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                    // The icon's explicit Width and Height are used when set; an unset value (NaN)
                    // falls back to its desired size.
                    double iconWidth = double.IsNaN(row.icon.Width) ? row.icon.DesiredSize.Width : row.icon.Width;
                    double iconHeight = double.IsNaN(row.icon.Height) ? row.icon.DesiredSize.Height : row.icon.Height;
                    // The frame's bottom edge sits on the body's first baseline, so the icon rests
                    // on the text line.
                    row.iconFrame = new Windows.Foundation.Rect(markerX, y + baseline(row) - iconHeight, iconWidth, iconHeight);
                }
                // Only the body widens the panel; marker and icon extents are ignored.
                width = Math.Max(width, row.x + row.body.DesiredSize.Width);
                y += row.height + margin.Bottom;
                // With MaxLines 3 and a first row of 2 lines, 1 line remains, so the next body is
                // capped at one line and every row after it is hidden.
                if (limited) remaining -= lineCount(row);
            }
            return new Windows.Foundation.Size(width, y);
        }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
        {
            foreach (var row in owner.rows)
            {
                if (row.hidden)
                {
                    // Hidden rows get an empty rect so nothing stale is drawn.
                    row.body.Arrange(new Windows.Foundation.Rect(0, 0, 0, 0));
                    row.marker?.Arrange(new Windows.Foundation.Rect(0, 0, 0, 0));
                    row.icon?.Arrange(new Windows.Foundation.Rect(0, 0, 0, 0));
                    continue;
                }
                // The body gets at least the width to the right of its x, so TextAlignment works
                // across the panel rather than only within the text's own width.
                row.body.Arrange(new Windows.Foundation.Rect(row.x, row.y, Math.Max(row.body.DesiredSize.Width, finalSize.Width - row.x), row.body.DesiredSize.Height));
                row.marker?.Arrange(row.markerFrame);
                row.icon?.Arrange(row.iconFrame);
            }
            return finalSize;
        }
    }

    /// <summary>
    /// Reports where the text ends, in the panel's coordinates.
    /// </summary>
    public sealed class CharacterEnd(RichTextBlock owner)
    {
        private readonly RichTextBlock owner = owner;

        public Windows.Foundation.Rect GetCharacterRect(Microsoft.UI.Xaml.Documents.LogicalDirection direction)
        {
            // A pending rebuild is done first, by measuring at the current width, so rows and
            // positions are current.
            if (owner.dirty) owner.stack.Measure(new Windows.Foundation.Size(owner.ActualWidth, double.PositiveInfinity));
            // Marker text is ignored; the result comes from the last visible row that has body
            // text, or an empty rect when there is none.
            var row = owner.rows.LastOrDefault(candidate => !candidate.hidden && candidate.bodyLength > 0);
            if (row is null) return new Windows.Foundation.Rect(0, 0, 0, 0);
            int offset = row.bodyLength;
            // Takes the rect of the last character, which is index 0 when the body is one
            // character long.
            var rect = offset > 1 ? RichTextBlock.rect(row.body, offset - 1) : RichTextBlock.rect(row.body, 0);
            if (rect is null) return new Windows.Foundation.Rect(0, 0, 0, 0);
            var value = rect.Value;
            // For a one-character body, the next index supplies the vertical position and height,
            // and the width runs from this character's x to that next x.
            if (offset == 1 && RichTextBlock.rect(row.body, 1) is { } next)
            {
                value = new Windows.Foundation.Rect(value.X, next.Y, Math.Max(0, next.X - value.X), next.Height);
            }
            // The row's position moves the block-local rect into the panel's space.
            return new Windows.Foundation.Rect(row.x + value.X, row.y + value.Y, value.Width, value.Height);
        }
    }
}
