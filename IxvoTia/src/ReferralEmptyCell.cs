/*
 * Shows one subtle grey placeholder line: load sets the text and asks for layout, and
 * layoutSubviews restyles the label and spans it between the row insets.
 */
using Acheron;
using Windows.UI;
using DMColor = Acheron.ColorAcheron;

namespace IxvoTia;

/// <summary>A plain subtle-title row for friends-list placeholders.</summary>
internal class ReferralEmptyCell : DMTableViewCell {
    private readonly Label titleLabel = new();

    public ReferralEmptyCell() : base(AETableViewCell.Style.@default) {
        this.addSubview(titleLabel);
    }

    public void load(string title) {
        titleLabel.text = title;
        setNeedsLayout();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        // The pen is rebuilt on every layout pass, so the current Theme colour is read each time
        // the row lays out.
        titleLabel.pen = new Pen(
            FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
        titleLabel.left(ScreenSettings.rowInset, 0, this.width -
            2 * ScreenSettings.rowInset, Units.s(20));
    }
}
