/*
 * Shows one summary item as a rounded, tinted box around a wrapping text label. A selection flag
 * swaps the box color to an accent. The static rowHeight measures with the same pen and width rule
 * as layoutSubviews, so a list can size rows before any cell is laid out.
 */
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Acheron;

namespace IxvoTia;

public class SummaryCell : AEView {
    public SummaryItem item;
    public readonly AEView containerView;
    public readonly Label label;
    /// <summary>
    /// Kept so that load, which runs when the cell is given a new item, reapplies the highlight
    /// that setSelected last set.
    /// </summary>
    private bool selected;

    public SummaryCell() {
        containerView = new();
        label = new(null, null) { numberOfLines = 0 };
        this.addSubview(containerView);
        containerView.addSubview(label);
        containerView.backgroundColor = Theme.backControl;
    }

    public void load(SummaryItem item, bool isFirstRow) {
        this.item = item;
        label.text = item.text;
        containerView.backgroundColor = selected ? ColorMitra.mitraAccent : Theme.backControl;
        setNeedsLayout();
    }

    public void setSelected(bool selected) {
        this.selected = selected;
        containerView.backgroundColor = selected ? ColorMitra.mitraAccent : Theme.backControl;
    }

    public override void layoutSubviews() {
        label.pen = pen;
        // An empty string is measured in place of a null text, so layout still gets a size.
        Size labelSize = SummaryCell.labelSize(label.text ?? "", this.width);
        containerView.left(Units.s(8), 0, this.width - Units.s(16), labelSize.Height + Units.s(16), false);
        containerView.cornerRadius = Units.s(8);
        label.topLeft(Units.s(16), Units.s(8), labelSize.Width, labelSize.Height, false);
    }

    /// <summary>
    /// Built anew on each access; measuring and drawing share this font and color, so measured
    /// sizes match what the label renders.
    /// </summary>
    private static Pen pen => new(FontDaltalia.regular(14 * Units.S), Theme.textBold, Alignment.left);

    private static Size labelSize(string text, double width) {
        // Removes 48 scaled units: the box starts 8 in, the label 16 further, so 24 per side keeps
        // the text symmetric.
        return pen.size(text, width - Units.s(48));
    }

    public static double rowHeight(SummaryItem item, double width) {
        // Example: a measured label height of 40 gives a row of 40 plus 20 scaled units.
        return SummaryCell.labelSize(item.text, width).Height + Units.s(20);
    }
}
