/*
 * A non-hit-testable view that shows one string in one pen style through an inner TextBlock.
 * Setting pen or text pushes it into the block and requests layout; numberOfLines takes effect
 * only in layoutSubviews, which sets wrapping and trimming, then sizes and vertically places the
 * block.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace Acheron;

public class Label : AEView
{
    readonly TextBlock block = new() { IsTextSelectionEnabled = false };

    Pen _pen = new(null!);
    public Pen pen
    {
        get => _pen;
        set { _pen = value; _pen.apply(block); setNeedsLayout(); }
    }

    string _text;
    public string text
    {
        get => _text;
        set { _text = value; block.Text = value ?? ""; setNeedsLayout(); }
    }

    int _numberOfLines = 1;
    public int numberOfLines
    {
        get => _numberOfLines;
        set { _numberOfLines = value; setNeedsLayout(); }
    }

    public enum VerticalPlacement { top, center, bottom }

    public VerticalPlacement verticalAlignment { get; set; } = VerticalPlacement.center;

    public double textHeight(double width) => pen.size(text ?? "", width, numberOfLines).Height;

    public Label(Pen pen = null, string text = null)
    {
        Background = null!;
        IsHitTestVisible = false;
        Children.Add(block);
        if (pen is not null) this.pen = pen;
        this.text = text;
    }

    public override void recolor(System.Func<Windows.UI.Color, Windows.UI.Color> resolve)
    {
        // The mapped color goes through the pen setter, which reapplies the pen to the block.
        pen = pen.clone(color: resolve(pen.color));
    }

    public override void layoutSubviews()
    {
        block.TextWrapping = numberOfLines == 1 ? TextWrapping.NoWrap : TextWrapping.WrapWholeWords;
        block.MaxLines = numberOfLines;
        block.TextTrimming = numberOfLines == 0 ? TextTrimming.None : TextTrimming.CharacterEllipsis;

        // The block is as tall as the text needs at this width, capped by the view height raised
        // to one "Ag" line; a zero-height view gives a zero-height block. A 40 tall view with 20
        // tall text gives 20, placed at top 10 when centered.
        var height = System.Math.Min(this.height > 0
            ? System.Math.Max(this.height, pen.size("Ag").Height)
            : 0, textHeight(this.width));
        var top = verticalAlignment switch
        {
            VerticalPlacement.top => 0,
            VerticalPlacement.bottom => this.height - height,
            _ => (this.height - height) / 2
        };
        ViewAcheron.topLeft(block, 0, top, this.width, height);
    }
}
