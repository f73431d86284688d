namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

#nullable enable

public
class AppearanceThemeCell : DMTableViewCell
{
    public AppearanceController? controller;

    private readonly List<AEButton> optionButtons;
    /// <summary>
    /// One button per enum value, in declaration order. A new Theme.Option adds a button with no
    /// other change.
    /// </summary>
    private readonly Theme.Option[] options = Enum.GetValues<Theme.Option>();

    public
    AppearanceThemeCell()
    {
        optionButtons = options.Select(_ => AEButtonMitra.mitraSystem()).ToList();
        for (var index = 0; index < options.Length; index++) {
            // Per-iteration copies, so each action captures its own option and button.
            var option = options[index];
            var button = optionButtons[index];
            button.title = option.displayName;
            button.addAction(() => {
                controller!.onThemeSelected(option);
                // The selected look is worked out in layoutSubviews from Theme.option, so relayout
                // shows the new choice.
                setNeedsLayout();
            });
            addSubview(button);
        }
    }

    public
    void load(AppearanceController controller)
    {
        this.controller = controller;
        setNeedsLayout();
    }

    public override
    void layoutSubviews()
    {
        base.layoutSubviews();
        for (var index = 0; index < optionButtons.Count; index++) {
            var button = optionButtons[index];
            var selected = Theme.option == options[index];
            button.pen = new Pen(FontDaltalia.medium(13 * Units.S), selected ? Theme.textSelect : Theme.textTitle, Alignment.center);
            // Buttons are 108 wide at 116-unit steps, leaving an 8 gap. The third starts at
            // rowInset + 232.
            button.topLeft(ScreenSettings.rowInset + index * Units.s(116), Units.s(10), Units.s(108), Units.s(34));
            button.fillColor = selected ? Theme.backSelect : Theme.backControl;
            button.radius = Units.s(8);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetItemStatus(button, selected ? StringAcheron.localized("Selected") : "");
        }
    }
}
