/*
 * Shows the cost breakdown of one UsageItem as a two-section table. Section 0 is a single header
 * cell with the total credits, a wrapping title and a detail line. Section 1 lists each charge,
 * with a footer giving the group's pricing rule. The lines and footerText properties are
 * recomputed on every access, so the row count, the cell text and the footer view and height all
 * derive from the same item data.
 */
namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

#nullable enable

public sealed
class UsageItemViewController : SettingsTableViewController
{
    private readonly UsageItem item;
    private readonly string group;

    private List<(string, double)> lines
    {
        get {
            // A call-time line comes first only when minutesCredits has a value, and a null minute
            // count shows as 0. For example, minutesCredits 3 plus two category items gives three
            // rows, with call time first.
            List<(string, double)> minuteLines = item.minutesCredits is double minutesCredits
                ? [(StringAcheron.format(StringAcheron.localized("Call time, %@ minutes"), new object[] { CostText.number(item.minutes.GetValueOrDefault()) }), minutesCredits)]
                : [];
            return
            [
                .. minuteLines,
                .. item.items.Select(line => (CostText.category(line.category ?? ""), line.credits.GetValueOrDefault()))
            ];
        }
    }

    private string footerText
    {
        get {
            // Without a per-minute rate the footer is just the group's rule text. Otherwise the
            // rate sentence is appended after a space.
            if (item.creditsPerMinute is not double perMinute) {
                return CostText.rule(group);
            }
            return CostText.rule(group) + " "
                + StringAcheron.format(StringAcheron.localized("This call cost %@ a minute."), new object[] { CostText.credits(perMinute) });
        }
    }

    public
    UsageItemViewController(UsageItem item, string group)
    : base(true)
    {
        this.item = item;
        this.group = group;
    }

    public override
    void setupSubviews()
    {
        base.setupSubviews();
        title = CostText.kind(item.kind);
        tableView.separatorColor = Theme.separator;
    }

    public override
    void colorSubviews()
    {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        tableView.separatorColor = Theme.separator;
        tableView.reloadData();
    }

    public override
    int numberOfSections(AETableView tableView)
    {
        return 2;
    }

    public override
    int numberOfRows(AETableView tableView, int section)
    {
        return section == 0 ? 1 : lines.Count;
    }

    public override
    UIElement? cell(AETableView tableView, IndexPath indexPath)
    {
        if (indexPath.section == 0) {
            // Cells are reused by identifier, and the factory builds one when none is available.
            var header = tableView.dequeue("header", () => new UsageItemHeaderCell());
            header.load(item);
            return header;
        }
        var lineCell = tableView.dequeue("line", () => new DisclosureCell());
        lineCell.load(lines[indexPath.row].Item1, CostText.credits(lines[indexPath.row].Item2), tinted: false, subtle: false, opens: false);
        return lineCell;
    }

    public override
    UIElement? viewForHeader(AETableView tableView, int section)
    {
        if (section != 1) {
            return null;
        }
        return new DesktopSettingsSectionHeader { label = { text = StringAcheron.localized("What It Went To") } };
    }

    public override
    double heightForHeader(AETableView tableView, int section)
    {
        return section == 1 ? Units.s(30) : Units.s(12);
    }

    public override
    UIElement? viewForFooter(AETableView tableView, int section)
    {
        if (section != 1) {
            return null;
        }
        return new SettingsSectionFooterView(footerText, tableView);
    }

    public override
    double heightForFooter(AETableView tableView, int section)
    {
        // Measures the same footerText that viewForFooter displays, so the footer fits its text.
        return section == 1 ? SettingsSectionFooterView.height(footerText, tableView) : Units.s(12);
    }

    public override
    double heightForRow(AETableView tableView, IndexPath indexPath)
    {
        // The header row's height depends on the item and the current table width, because its
        // title wraps.
        return indexPath.section == 0 ? UsageItemHeaderCell.height(item, tableView.width) : Units.s(48);
    }

    public override
    bool canSelectRow(AETableView tableView, IndexPath indexPath)
    {
        return false;
    }
}

internal sealed
class UsageItemHeaderCell : DMTableViewCell
{
    private readonly Label creditsLabel = new Label();
    private readonly Label titleLabel = new Label { numberOfLines = 0 };
    private readonly Label detailLabel = new Label();

    public
    UsageItemHeaderCell()
    {
        addSubview(creditsLabel);
        addSubview(titleLabel);
        addSubview(detailLabel);
    }

    public
    void load(UsageItem item)
    {
        creditsLabel.text = CostText.credits(item.credits);
        titleLabel.text = UsageItemText.title(item);
        detailLabel.text = UsageItemText.detail(item);
        // New text can change the wrapped height of the title, so layout is requested again.
        setNeedsLayout();
    }

    private static
    Pen titlePen()
    {
        // Shared by height and layoutSubviews so that the measured title height and the laid-out
        // title height agree.
        return new Pen(FontDaltalia.regular(15 * Units.S), Theme.textTitle, Alignment.left);
    }

    private static
    double textWidth(double width)
    {
        return width - 2 * ScreenSettings.rowInset;
    }

    public static
    double height(UsageItem item, double width)
    {
        return Units.s(64)
            + Math.Ceiling(titlePen().size(UsageItemText.title(item), textWidth(width), 0).Height)
            + Units.s(32);
    }

    public override
    void layoutSubviews()
    {
        base.layoutSubviews();
        // Pens are rebuilt on every layout so theme colors are read fresh.
        creditsLabel.pen = new Pen(FontDaltalia.book(28 * Units.S), Theme.textBold, Alignment.left);
        titleLabel.pen = titlePen();
        detailLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left);
        creditsLabel.topLeft(ScreenSettings.rowInset, Units.s(16), textWidth(width), Units.s(36));
        titleLabel.topLeft(
            ScreenSettings.rowInset,
            Units.s(60),
            textWidth(width),
            Math.Ceiling(titleLabel.pen.size(titleLabel.text ?? "", textWidth(width), 0).Height)
        );
        // Placed from titleLabel's bottom edge, so the title must be laid out first.
        detailLabel.topLeft(ScreenSettings.rowInset, titleLabel.bottomEdge + Units.s(6), textWidth(width), Units.s(16));
    }
}
