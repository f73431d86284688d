/*
 * Shows a short, non-interactive glass notice with an icon and up to two lines of text near the
 * bottom of a host view. `show` picks the navigation controller's view when there is one, and
 * otherwise the controller's own view. It removes earlier notices from that host, then fades the
 * new one in while sliding it up. After 1.8 seconds it fades the notice out, slides it back down
 * and removes it.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// A transient notice shown at the bottom of the view.
internal class MemoryTransferNoticeView : GlassView
{
    private readonly ImageView iconView = new(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
    private readonly Label label = new(null, null) { numberOfLines = 2 };

    private MemoryTransferNoticeView(string message, string iconName)
    {
        applyGlass(Theme.glassStyle);
        this.applyFixedCorners(Units.s(14));
        this.isUserInteractionEnabled = false;
        // Gives the view the message as its automation name, so assistive tools read the same
        // text.
        AutomationProperties.SetName(this, message);
        iconView.image = ImageDaltalia.daltalia(iconName);
        iconView.tintColor = ColorMitra.mitraAccentText;
        this.addSubview(iconView);
        label.text = message;
        this.addSubview(label);
    }

    public override void layoutSubviews()
    {
        label.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.left);
        iconView.left(Units.s(14), 0, Units.s(18), Units.s(18));
        label.left(Units.s(42), 0, this.width - Units.s(56), this.height - Units.s(8));
    }

    public static void show(string message, AEViewController from, string iconName = "checkmark.circle.fill")
    {
        var host = from.navigationController?.view ?? from.view;
        // Clears any notice still showing on this host, so new notices replace old ones instead of
        // stacking.
        foreach (var previous in host.Children.OfType<MemoryTransferNoticeView>().ToList()) previous.removeFromSuperview();
        var notice = new MemoryTransferNoticeView(message, iconName);
        notice.alpha = 0;
        host.addSubview(notice);
        // Positions the notice `drop` below its resting spot. Its width is capped: on a 300-wide
        // host with `s(x)=x`, the width is min(268, 420) = 268 and the height is 52.
        void place(double drop) =>
            notice.bottom(0, -Units.s(18) + drop, Math.Min(host.width - Units.s(32), Units.s(420)), Units.s(52));
        // Starts 6 units low and transparent, so the 0.20 s animation slides it up into place as
        // it fades in.
        place(Units.s(6));
        ViewAnimation.animate(0.20, () => { notice.alpha = 1; place(0); });
        DispatchQueue.main.asyncAfter(1.8, () => ViewAnimation.animate(0.22,
            () => { notice.alpha = 0; place(Units.s(6)); },
            () => notice.removeFromSuperview()));
    }
}
