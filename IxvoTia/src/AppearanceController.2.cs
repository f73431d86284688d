using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SkiaSharp;
using SkiaSharp.Views.Windows;
using Uno.WinUI.Graphics2DSK;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

/// <summary>
/// One row of buttons, one per theme option, with the current theme highlighted on each layout
/// pass.
/// </summary>
public class AppearanceThemeCell : DMTableViewCell
{
    public AppearanceController? controller;
    private readonly List<AEButton> optionButtons;
    /// <summary>
    /// Button order follows the enum's declaration order, so optionButtons[i] always belongs to
    /// options[i].
    /// </summary>
    private readonly Theme.Option[] options = Enum.GetValues<Theme.Option>();

    public AppearanceThemeCell()
        : base(AETableViewCell.Style.@default)
    {
        // Exactly one button per option, so the loops below can index both lists with the same i.
        optionButtons = options.Select(_ => AEButtonMitra.mitraSystem()).ToList();

        for (int i = 0; i < options.Length; i++)
        {
            // Copied into a local so each button's closure captures its own option rather than the
            // loop variable.
            var option = options[i];
            var button = optionButtons[i];

            button.title = option.displayName;
            button.addAction(() =>
            {
                // Assumes load() has set controller before any tap; a tap before that throws.
                controller!.onThemeSelected(option);
                // Selection styling is only applied in layoutSubviews, so a relayout is what moves
                // the highlight.
                setNeedsLayout();
            });

            this.addSubview(button);
        }
    }

    public void load(AppearanceController controller)
    {
        this.controller = controller;
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        var rowInset = Screen.rowInset;
        for (int i = 0; i < optionButtons.Count; i++)
        {
            var button = optionButtons[i];
            // Compares against the global Theme.option, so the highlight follows the current theme
            // whatever changed it.
            var selected = Theme.option == options[i];
            button.pen = FontDaltalia.medium(13 * Units.S).pen(
                selected ? Theme.textSelect : Theme.textTitle,
                Alignment.center);
            // Buttons sit 116 units apart and are 108 wide, leaving an 8-unit gap; e.g. the third
            // button starts at rowInset + 232.
            button.topLeft(rowInset + i * Units.s(116), Units.s(10), Units.s(108), Units.s(34));
            button.fillColor = selected ? Theme.backSelect : Theme.backControl;
            button.radius = Units.s(8);
            // Lets screen readers announce which option is current; unselected buttons get an
            // empty status.
            AutomationProperties.SetItemStatus(button, selected ? "Selected".localized : "");
        }
    }
}

public class AppearanceViewController : SettingsTableViewController
{
    public override bool showsFringeOnTabSwitch => true;

    /// <summary>
    /// Rebuilt on every access, so titles re-localize; the apSample height branch never applies
    /// because no section lists it.
    /// </summary>
    private List<(string title, List<SettingsItem> items)> sections => [
        ("Theme".localized, [SettingsItem.apLightDark]),
        ("Dock Icon".localized, [SettingsItem.apIcon])
    ];

    public readonly AppearanceController controller = new();
    public readonly AppearanceSampleCell sampleCell = new();
    public readonly AppearanceThemeCell themeCell = new();
    public readonly AppearanceIconCell iconCell = new();

    public AppearanceViewController()
        : base(true)
    {
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        // Gives the shared controller a back reference before any cell is loaded with it.
        controller.vc = this;

        title = "Theme".localized;

        // Rows are separated by section headers only, so the separator line is hidden.
        tableView.separatorColor = Color.clear;
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        // Cells pick up theme colours only in their own layout, so a colour change reloads every
        // row.
        tableView.reloadData();
    }

    public override double heightForHeader(AETableView tableView, int section) => Units.s(36);

    public override UIElement? viewForHeader(AETableView tableView, int section)
    {
        return new DesktopSettingsSectionHeader
        {
            label =
            {
                text = sections[section].title
            }
        };
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath)
    {
        return sections[indexPath.section].items[indexPath.row] == SettingsItem.apSample
            ? Units.s(118)
            : Units.s(64);
    }

    public override bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;
    public override int numberOfSections(AETableView tableView) => sections.Count;
    public override int numberOfRows(AETableView tableView, int section) => sections[section].items.Count;

    public override UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        var item = sections[indexPath.section].items[indexPath.row];
        switch (item)
        {
            case SettingsItem.ApSample:
                sampleCell.load(controller);
                return sampleCell;
                
            case SettingsItem.ApLightDark:
                themeCell.load(controller);
                return themeCell;

            // Any item not listed falls through to the icon cell rather than returning nothing.
            default:
            case SettingsItem.ApIcon:
                iconCell.load(controller);
                return iconCell;
        }
    }
}
