namespace IxvoTia;

using System.Collections.Generic;
using Acheron;
using Image = Acheron.Image;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

#nullable enable

public
record AppIcon(string name, string preview);

public
class AppearanceIconCell : DMTableViewCell
{
    public AppearanceController? controller;

    /// <summary>
    /// Names must be keys in the controller's asset table or picking them applies and saves
    /// nothing. List order is button order, left to right.
    /// </summary>
    public readonly IReadOnlyList<AppIcon> appIcons = new List<AppIcon>(new AppIcon[]
    {
        new("AppIcon", "Icon-Black"),
        new("AppIcon-White", "Icon-White"),
        new("AppIcon-Cream", "Icon-Cream"),
        new("AppIcon-Gradient", "Icon-Gradient")
    });

    /// <summary>
    /// The buttons and selected flags line up by index with appIcons. The loops hardcode 4, so
    /// adding an icon means changing all of these.
    /// </summary>
    private readonly AEButton[] iconButtons = new AEButton[4]
    {
        AEButtonMitra.mitraCustom(),
        AEButtonMitra.mitraCustom(),
        AEButtonMitra.mitraCustom(),
        AEButtonMitra.mitraCustom()
    };

    private readonly bool[] selected = new bool[4];

    public
    AppearanceIconCell()
    {
        for (var index = 0; index < 4; index++) {
            // A per-iteration copy, so each button's action keeps its own icon and not the final
            // loop value.
            var iconIndex = index;
            iconButtons[index].image = Image.named(appIcons[index].preview);
            AutomationProperties.SetName(iconButtons[index], StringAcheron.localized("App Icon") + " " + (index + 1));
            addSubview(iconButtons[index]);
            iconButtons[index].addAction(() => {
                controller!.onAppIconChanged(appIcons[iconIndex].name);
                updateCheckmarks();
            });
        }
        updateCheckmarks();
    }

    public
    void load(AppearanceController controller)
    {
        this.controller = controller;
        updateCheckmarks();
    }

    private
    void updateCheckmarks()
    {
        var savedIcon = UserDefaults.standard.@string("desktopDockIcon");
        for (var index = 0; index < 4; index++) {
            // With no saved icon, the "AppIcon" entry counts as selected.
            selected[index] = (savedIcon == null && appIcons[index].name == "AppIcon")
                || savedIcon == appIcons[index].name;
            // Every border gets the same color. Only the border thickness set in layout shows
            // which icon is selected.
            iconButtons[index].BorderBrush = new SolidColorBrush(ColorMitra.mitraAccent);
            AutomationProperties.SetItemStatus(iconButtons[index], selected[index] ? StringAcheron.localized("Selected") : "");
        }
        // Relayout is needed because the selection border is drawn from selected[] in
        // layoutSubviews.
        setNeedsLayout();
    }

    public override
    void layoutSubviews()
    {
        base.layoutSubviews();
        for (var index = 0; index < iconButtons.Length; index++) {
            var button = iconButtons[index];
            // Buttons are 48 wide at 64-unit steps, leaving a 16 gap. The third starts at rowInset
            // + 128.
            button.left(ScreenSettings.rowInset + index * Units.s(64), 0, Units.s(48), Units.s(48));
            button.imageSize = Units.s(48);
            button.radius = Units.s(12);
            button.CornerRadius = new CornerRadius(Units.s(12));
            button.BorderThickness = new Thickness(Units.s(selected[index] ? 2 : 0));
        }
    }
}
