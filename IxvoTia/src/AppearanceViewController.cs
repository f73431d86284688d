/*
 * Builds the appearance settings screen as a table whose headers, row counts and cells all come
 * from the sections list. Each row maps to one of three cell instances that live for the whole
 * controller. Those cells are loaded with the shared AppearanceController each time they are
 * requested, not dequeued. Setup gives that controller a back reference to this screen, and
 * recoloring reloads the table so the cells pick up the current theme colors.
 */
namespace IxvoTia;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Acheron;
using Microsoft.UI.Xaml;

#nullable enable

public
class AppearanceViewController : SettingsTableViewController
{
    public readonly AppearanceController controller = new AppearanceController();
    public readonly AppearanceSampleCell sampleCell = new AppearanceSampleCell();
    public readonly AppearanceThemeCell themeCell = new AppearanceThemeCell();
    public readonly AppearanceIconCell iconCell = new AppearanceIconCell();

    public override bool showsFringeOnTabSwitch => true;

    /// <summary>
    /// Expression-bodied, so a new list with freshly localized titles is built on every access, and
    /// each table callback indexes into that fresh copy by section and row.
    /// </summary>
    private List<(string, List<SettingsItem>)> sections =>
    [
        (StringAcheron.localized("Theme"), [SettingsItem.apLightDark]),
        (StringAcheron.localized("Dock Icon"), [SettingsItem.apIcon])
    ];

    public
    AppearanceViewController()
    : base(true)
    {
    }

    public override
    void setupSubviews()
    {
        base.setupSubviews();
        controller.vc = this;
        title = StringAcheron.localized("Theme");
        tableView.separatorColor = ColorAcheron.clear;
    }

    public override
    void colorSubviews()
    {
        base.colorSubviews();
        tableView.reloadData();
    }

    public override
    UIElement? viewForHeader(AETableView tableView, int section)
    {
        // A new header view is created on every call rather than reused.
        return new DesktopSettingsSectionHeader { label = { text = sections[section].Item1 } };
    }

    public override
    double heightForHeader(AETableView tableView, int section)
    {
        return Units.s(36);
    }

    /// <summary>
    /// Only the sample row gets the taller 118 height; every other item falls to 64.
    /// </summary>
    public override
    double heightForRow(AETableView tableView, IndexPath indexPath) => sections[indexPath.section].Item2[indexPath.row] switch
    {
        SettingsItem.ApSample => Units.s(118.0),
        _ => Units.s(64)
    };

    public override
    bool canSelectRow(AETableView tableView, IndexPath indexPath)
    {
        return false;
    }

    public override
    int numberOfSections(AETableView tableView)
    {
        return sections.Count;
    }

    public override
    int numberOfRows(AETableView tableView, int section)
    {
        return sections[section].Item2.Count;
    }

    public override
    UIElement? cell(AETableView tableView, IndexPath indexPath)
    {
        var item = sections[indexPath.section].Item2[indexPath.row];
        switch (item) {
            case SettingsItem.ApSample: {
                // Returning the same instance each time means a table can show at most one row of
                // each cell kind correctly.
                sampleCell.load(controller);
                return sampleCell;
            }
            case SettingsItem.ApLightDark: {
                themeCell.load(controller);
                return themeCell;
            }
            // Any item not matched by the cases above falls through to the icon cell.
            default: {
                iconCell.load(controller);
                return iconCell;
            }
        }
    }
}
