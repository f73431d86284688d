/*
 * Wraps a rich text block in a view so styled text can be shown, measured and recoloured. Setting
 * attributedText rebuilds the block through AttributedRenderer and asks for layout, and each
 * layout pass reapplies the line limit and stretches the block over the whole view.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI.Text;

namespace Acheron;

/// <summary>AELabel for text that is more than one face and one colour.</summary>
public class AttributedLabel : AEView
{
    private readonly RichTextBlock block = new()
    {
        IsTextSelectionEnabled = false,
    };
    private AttributedString? text;
    private int lines;
    public Action<Uri?>? onLink;

    public AttributedLabel()
    {
        Background = null;
        Children.Add(block);
    }

    public AttributedString? attributedText
    {
        get => text;
        set
        {
            text = value;
            if (value is null)
            {
                // Null text clears both content and highlighters, so nothing from the previous
                // string stays on screen.
                block.Blocks.Clear();
                block.TextHighlighters.Clear();
            }
            else
            {
                // Runs that href a url cannot fire on their own — see onLink.
                AttributedRenderer.build(value, block, url => onLink?.Invoke(url));
            }
            setNeedsLayout();
        }
    }

    public override void recolor(Func<Windows.UI.Color, Windows.UI.Color> resolve)
    {
        // Assigning through the property rebuilds the block, which a change to the field alone
        // would not.
        if (attributedText is not null) attributedText = attributedText.recolored(resolve);
    }

    public int numberOfLines { get => lines; set { lines = value; AttributedRenderer.configure(block, value); setNeedsLayout(); } }

    /// <summary>
    /// With no text this measures as zero by zero.
    /// </summary>
    public Size sizeThatFits(double width) => attributedText?.size(width, numberOfLines) ?? new(0, 0);

    /// Where the text ends, not where it is.
    public Rect? lastCharacterRect
    {
        get
        {
            if (attributedText is null || attributedText.length == 0) return null;
            // Layout runs first so the rectangle reflects the current text.
            block.UpdateLayout();
            Rect rect = block.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            // The negated comparisons also turn NaN sizes into null.
            return !(rect.Width >= 0) || !(rect.Height > 0) ? null : rect;
        }
    }

    public override void layoutSubviews()
    {
        AttributedRenderer.configure(block, numberOfLines);
        ViewAcheron.topLeft(block, 0, 0, ViewAcheron.get_width(this), ViewAcheron.get_height(this));
    }
}
