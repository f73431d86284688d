using Acheron;

namespace IxvoTia;

/// <summary>A plain settings cell: a title on the left and a value on the right, followed by a chevron.
/// <c>dot</c> puts a color dot before the title. <c>tinted</c> shows the title in the accent color, and
/// <c>subtle</c> shows it in grey without a chevron. When <c>opens</c> is false the chevron and its right inset
/// go too.</summary>
internal sealed class DisclosureCell : DMTableViewCell
{
    private readonly Acheron.Label titleLabel = new();
    private readonly Acheron.Label valueLabel = new();
    private readonly Acheron.ColorView dotView = new(Theme.separator);
    private bool tinted;
    private bool subtle;

    public DisclosureCell() : base(Acheron.AETableViewCell.Style.@default)
    {
        addSubview(dotView);
        addSubview(titleLabel);
        addSubview(valueLabel);
    }

    public void load(string title, string value, bool tinted, bool subtle, bool opens = true, Windows.UI.Color? dot = null)
    {
        titleLabel.text = title;
        valueLabel.text = value;
        // A null or empty value is hidden and takes no width.
        valueLabel.isHidden = string.IsNullOrEmpty(value);
        dotView.isHidden = dot == null;
        // While hidden, the dot still gets a colour, the separator's.
        dotView.backgroundColor = dot ?? Theme.separator;
        this.tinted = tinted;
        this.subtle = subtle;
        // Without a chevron, layout also drops its 24 of trailing space.
        accessoryType = subtle || !opens ? Acheron.AETableViewCell.Accessory.none : Acheron.AETableViewCell.Accessory.disclosureIndicator;
        // The screen reader hears the title and value together, such as "Title, Value", or just
        // the title when there is no value.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, string.IsNullOrEmpty(value) ? title : title + ", " + value);
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        titleLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), tinted ? ColorMitra.mitraAccentText : subtle ? Theme.textSubtle : Theme.textTitle);
        valueLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle,
            Screen.layoutIsRTL ? Alignment.left : Alignment.right);
        var trailing = ScreenSettings.rowInset + (accessoryType == Acheron.AETableViewCell.Accessory.none ? 0 : Units.s(24));
        // The value width is its measured text plus 2, capped at half the cell: at width 360 a
        // 200-wide value gets 180.
        var valueWidth = valueLabel.isHidden ? 0 : System.Math.Min(System.Math.Ceiling(valueLabel.pen.size(valueLabel.text ?? "").Width) + Units.s(2), width / 2);
        var dotWidth = dotView.isHidden ? 0 : Units.s(18);                                   // the dot and its gap
        valueLabel.right(-trailing, 0, valueWidth, Units.s(20));
        dotView.left(ScreenSettings.rowInset, 0, Units.s(10), Units.s(10));
        dotView.cornerRadius = Units.s(5);
        // The title takes what is left after the dot, value, trailing space and an 8 gap.
        titleLabel.left(ScreenSettings.rowInset + dotWidth, 0, width - ScreenSettings.rowInset - dotWidth - trailing - valueWidth - Units.s(8), Units.s(20));
    }
}
