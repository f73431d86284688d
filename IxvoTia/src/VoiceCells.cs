/*
 * Provides table cells for voice settings. VoiceCell applies the shared row inset, and
 * NameValueCell shows a left-aligned name with a trailing value that flips alignment in
 * right-to-left layouts. load stores the content, emphasis and optional tap action and then asks
 * for layout. layoutSubviews sizes the value to its text and gives the remaining width to the
 * name.
 */
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class VoiceCell : AETableViewCell
{
    public VoiceCell() : base(AETableViewCell.Style.@default)
    {
        horizontalInset = ScreenSettings.rowInset;
    }
}

public class NameValueCell : VoiceCell
{
    /// <summary>
    /// The cell only stores this action; whether it is set decides the accessory in load.
    /// </summary>
    public Action? onTap { get; private set; }

    private readonly Label nameLabel = new Label(null);
    private readonly Label valueLabel = new Label(null);
    private bool swapEmphasis;

    public NameValueCell()
    {
        this.addSubview(nameLabel);
        this.addSubview(valueLabel);
    }

    public void load(string name, string value, bool swapEmphasis = false, Action? onTap = null)
    {
        this.onTap = onTap;
        this.swapEmphasis = swapEmphasis;
        // With an empty name, the value moves into the name label and the value label is cleared
        // and hidden, so load("", "42") shows "42" on the left.
        nameLabel.text = name.Length == 0 ? value : name;
        valueLabel.text = name.Length == 0 ? null : value;
        valueLabel.isHidden = name.Length == 0 || value.Length == 0;
        accessoryType = onTap is not null ? AETableViewCell.Accessory.externalLink : AETableViewCell.Accessory.none;
        accessoryTint = Theme.textBold;
        // The accessible name combines both parts as "name, value", or uses just the name when the
        // value is empty.
        AutomationProperties.SetName(this, value.Length == 0 ? name : $"{name}, {value}");
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        var emphasisPen = new Pen(FontDaltalia.medium(13.s()), Theme.textBold, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
        var subtlePen = new Pen(FontDaltalia.regular(12.s()), Theme.textSubtle, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
        nameLabel.pen = new Pen(FontDaltalia.regular(13.s()), Theme.textTitle, Alignment.left);
        // swapEmphasis gives the value the smaller subtle pen instead of the bold one.
        valueLabel.pen = swapEmphasis ? subtlePen : emphasisPen;

        // Space is reserved on the trailing side for the row inset, plus 24.s() when an accessory
        // is shown.
        double reservedBack = ScreenSettings.rowInset + (accessoryType == AETableViewCell.Accessory.none ? 0 : 24.s());

        // The value is as wide as its text plus 2.s(), capped at half the cell width, and zero
        // when hidden.
        double valueWidth = valueLabel.isHidden ? 0 : Math.Min(valueLabel.pen.size(valueLabel.text ?? "").Width + 2.s(), this.width / 2);
        valueLabel.right(-reservedBack, 0, valueWidth, 20.s());

        // The name takes whatever width is left, minus an 8.s() gap before the value.
        double nameWidth = this.width - ScreenSettings.rowInset - reservedBack - valueWidth - 8.s();
        nameLabel.left(ScreenSettings.rowInset, 0, nameWidth, 20.s());
    }
}
