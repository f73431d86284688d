/*
 * Draws a friend row with an icon at the leading row inset and two stacked labels beside it. load
 * swaps the icon image, both texts and the tint, then requests layout. layoutSubviews applies the
 * pens and positions all three views from the icon's trailing edge.
 */
using Acheron;
using Windows.UI;
using DMColor = Acheron.ColorAcheron;

namespace IxvoTia;

/// <summary>
/// One friend row: a check icon, a name, and a small subtitle.
/// </summary>
internal class ReferralFriendCell : DMTableViewCell {
    private readonly ImageView iconView = new(ImageDaltalia.daltalia("checkmark.circle.fill")) {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };
    private readonly Label nameLabel = new();
    private readonly Label statusLabel = new();

    public ReferralFriendCell() : base(AETableViewCell.Style.@default) {
        this.addSubview(iconView);
        this.addSubview(nameLabel);
        this.addSubview(statusLabel);
    }

    /// <summary>
    /// icon is an ImageDaltalia symbol name; the default is the same check the field initialiser
    /// shows.
    /// </summary>
    public void load(string name, string status, string icon = "checkmark.circle.fill") {
        iconView.image = ImageDaltalia.daltalia(icon);
        nameLabel.text = name;
        statusLabel.text = status;
        iconView.tintColor = Theme.checkmarkTint;
        setNeedsLayout();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        nameLabel.pen = new(FontSettings.rowTitle, Theme.textBold);
        statusLabel.pen = new(
            FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
        iconView.left(ScreenSettings.rowInset, 0,
            Units.s(22), Units.s(22));
        // The name takes a vertical offset of minus 10 scaled points and the status plus 10,
        // stacking them around the icon's offset 0. Both start 12 points past the icon's trailing
        // edge and stop at the trailing row inset.
        nameLabel.left(iconView.trailingEdge + Units.s(12),
            -Units.s(10),
            this.width - iconView.trailingEdge - Units.s(12) -
            ScreenSettings.rowInset, Units.s(20));
        statusLabel.left(iconView.trailingEdge + Units.s(12),
            Units.s(10),
            this.width - iconView.trailingEdge - Units.s(12) -
            ScreenSettings.rowInset, Units.s(18));
    }
}
