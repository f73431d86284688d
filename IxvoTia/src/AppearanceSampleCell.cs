/*
 * Draws a theme preview from three rounded color bars: a short bar in the bold text color, with
 * two full-width bars in the button color stacked beneath it.
 */
namespace IxvoTia;

using Acheron;

#nullable enable

public
class AppearanceSampleCell : DMTableViewCell
{
    public AppearanceController? controller;

    private readonly ColorView boldView = new ColorView(Theme.textBold);
    private readonly ColorView foreView = new ColorView(Theme.textButton);
    private readonly ColorView bigView = new ColorView(Theme.textButton);

    public
    AppearanceSampleCell()
    {
        addSubview(boldView);
        addSubview(foreView);
        addSubview(bigView);
    }

    public
    void load(AppearanceController controller)
    {
        this.controller = controller;
        // Colors are reassigned on every load, so reloading the table after a theme change
        // repaints the bars with the current Theme values.
        boldView.backgroundColor = Theme.textBold;
        foreView.backgroundColor = Theme.textButton;
        bigView.backgroundColor  = Theme.textButton;
    }

    public override
    void layoutSubviews()
    {
        base.layoutSubviews();
        boldView.topLeft(Units.s(16), Units.s(16), Units.s(40), Units.s(8));
        boldView.cornerRadius = Units.s(4);
        foreView.topLeft(Units.s(16), boldView.bottomEdge + Units.s(12), width - 2 * Units.s(16), Units.s(8));
        foreView.cornerRadius = Units.s(4);
        // Both lower bars are placed from the bar above, so the order of these calls matters.
        // bigView takes whatever height is left after foreView, the 12 gap and a 16 bottom margin.
        bigView.topLeft(
            Units.s(16),
            foreView.bottomEdge + Units.s(12),
            width - 2 * Units.s(16),
            height - foreView.bottomEdge - Units.s(12) - Units.s(16)
        );
        bigView.cornerRadius = Units.s(8);
    }
}
