using Acheron;
using Windows.UI;
using DMColor = Acheron.ColorAcheron;

namespace IxvoTia;

/// <summary>
/// The subdued line under the hero strip on the Invite Friends screen,
/// pointing to Settings ▸ Connectors, where Mitra Link is turned on.
/// </summary>
internal class ReferralFooterView : AEView {
    private static string text => (
        "Turn on Mitra Link in Settings ▸ Connectors so your friends' " +
        "Mitras can reach yours.").localized;
    /// <summary>
    /// Rebuilt on every read so the subtle colour follows the current theme.
    /// </summary>
    private static Pen pen => new(
        FontDaltalia.regular(13 * Units.S), Theme.textSubtle);

    private readonly Label label = new() { numberOfLines = 0 };

    public ReferralFooterView() {
        label.text = text;
        this.addSubview(label);
    }

    /// <summary>
    /// The 40pt taken from the width is the 20pt inset on each side used in `layoutSubviews`; the
    /// 16pt top and 24pt bottom padding must stay in step with the label's placement.
    /// </summary>
    public double height(double width) =>
        Units.s(16) + Math.Ceiling(pen.size(text, width - Units.s(40)).Height) +
        Units.s(24);

    public override void layoutSubviews() {
        label.pen = pen;
        label.topLeft(Units.s(20), Units.s(16), this.width - Units.s(40),
            Math.Ceiling(label.textHeight(this.width - Units.s(40))));
    }
}
