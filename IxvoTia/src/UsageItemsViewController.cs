using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// One folder's usage rows, paginated here.
/// `group` is the key the folder was opened with; each page after the first
/// is requested as the list nears its end.
public sealed class UsageItemsViewController : SettingsTableViewController
{
    private readonly string group;
    private readonly string pageTitle;
    /// <summary>
    /// Each loaded page is appended; rows are never removed.
    /// </summary>
    private List<UsageItem> items = new();
    /// <summary>
    /// Null before the first load, which requests the first page, and null again once the server
    /// returns no further cursor.
    /// </summary>
    private string? nextPage;
    private bool loading;
    private bool failed;

    public UsageItemsViewController(string group, string title) : base()
    {
        this.group = group;
        this.pageTitle = title;
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        title = pageTitle;
        tableView.separatorColor = Theme.separator;
        loadPage();
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        tableView.separatorColor = Theme.separator;
        tableView.reloadData();
    }

    private async void loadPage()
    {
        // cell() can call this once for each of the last five rows, so overlapping requests are
        // dropped here.
        if (loading) return;
        loading = true;
        // The cursor is read before the await, so the request uses the value current at that
        // moment.
        var page = nextPage;
        try
        {
            var result = await StripeBilling.usageItems(group, page);
            items = items.Concat(result.items).ToList();
            nextPage = result.next;
            failed = false;
        }
        catch (System.Exception)
        {
            // A failed later page keeps the loaded rows without the note; nextPage is unchanged,
            // so scrolling back to the last rows retries it. The table is not reloaded then: no
            // row changed, and the reload would re-render the last rows, which ask again at once.
            failed = items.Count == 0;
            if (!failed) { loading = false; return; }
        }
        loading = false;
        tableView.reloadData();
    }

    private string? noteText
    {
        get
        {
            if (failed) return StringAcheron.get_localized("Couldn’t load these right now.");
            // During the first load this stays null and the table shows zero rows.
            if (items.Count == 0 && !loading) return StringAcheron.get_localized("Nothing here yet this period.");
            return null;
        }
    }

    public override int numberOfSections(AETableView tableView) => 1;

    public override int numberOfRows(AETableView tableView, int section)
        => noteText is not null ? 1 : items.Count;

    public override UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        if (noteText is { } note)
        {
            var noteCell = tableView.dequeue("note", () => new DisclosureCell());
            noteCell.load(note, null, false, true, true);
            return noteCell;
        }
        // Prefetches within the last five rows: with 20 items, rows 15 to 19 trigger it.
        if (nextPage is not null && indexPath.row >= items.Count - 5)
            loadPage();

        var itemCell = tableView.dequeue("item", () => new UsageItemCell());
        itemCell.load(items[indexPath.row]);
        return itemCell;
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath)
        => noteText is not null ? Units.s(52) : UsageItemCell.height;

    public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
        => noteText is null;

    public override void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        if (noteText is not null) return;
        navigationController?.pushViewController(new UsageItemViewController(items[indexPath.row], group));
    }
}

/// Kind + description on the left, amount on the right; the row itself
/// pushes UsageItemViewController like the rest of Settings.
internal sealed class UsageItemCell : DMTableViewCell
{
    private readonly Label titleLabel = new() { numberOfLines = 2 };
    private readonly Label detailLabel = new();
    private readonly Label creditsLabel = new();

    public UsageItemCell() : base(AETableViewCell.Style.@default)
    {
        accessoryType = AETableViewCell.Accessory.disclosureIndicator;
        this.addSubview(titleLabel);
        this.addSubview(detailLabel);
        this.addSubview(creditsLabel);
    }

    public void load(UsageItem item)
    {
        titleLabel.text = UsageItemText.title(item);
        detailLabel.text = UsageItemText.detail(item);
        creditsLabel.text = CostText.number(item.credits);
        // One screen-reader stop per row: the description, its detail line,
        // then the credits phrase.
        AutomationProperties.SetName(this, string.Join(", ", new[]
        {
            titleLabel.text,
            detailLabel.text,
            CostText.credits(item.credits),
        }.Where(text => !string.IsNullOrEmpty(text))));
        setNeedsLayout();
    }

    public static double height => Units.s(74);

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        titleLabel.pen = new Acheron.Pen(FontDaltalia.regular(15 * Units.S), Theme.textTitle);
        detailLabel.pen = new Acheron.Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
        creditsLabel.pen = new Acheron.Pen(FontDaltalia.medium(15 * Units.S), Theme.textBold,
            Screen.layoutIsRTL ? Alignment.left : Alignment.right);
        // 64 wide, 24 in from the inset; the labels' extra 76 is these 64 plus a 12 gap.
        creditsLabel.right(-ScreenSettings.rowInset - Units.s(24), 0, Units.s(64), Units.s(20));
        titleLabel.topLeft(ScreenSettings.rowInset, Units.s(10),
            this.width - 2 * ScreenSettings.rowInset - Units.s(24) - Units.s(76), Units.s(38));
        detailLabel.topLeft(ScreenSettings.rowInset, Units.s(50),
            this.width - 2 * ScreenSettings.rowInset - Units.s(24) - Units.s(76), Units.s(16));
    }
}

/// Presentation-only mapping for a ledger row's human-readable identity.
/// `text`/`title` are already authored by the server; connector and
/// assistant are the folder's own grouping key and the local bot list.
internal static class UsageItemText
{
    public static string title(UsageItem item)
    {
        // Trimmed text comes first, then the authored title, then the kind with an optional
        // connector.
        if (item.text?.Trim() is { Length: > 0 } signalText) return signalText;
        if (item.title is { Length: > 0 } authoredTitle) return authoredTitle;
        return item.connector is { } connector ? $"{CostText.kind(item.kind)} · {connector}" : CostText.kind(item.kind);
    }

    public static string detail(UsageItem item)
    {
        var botName = item.assistantId is { } id ? Observers.assistants.assistant(id)?.name : null;
        var time = item.date is { } date ? $"{date.relativeDay(false)}, {date.shortTime}" : null;
        // Missing parts are dropped, so a row with only a time shows no separator.
        return string.Join(" · ", new[] { botName, time }.OfType<string>());
    }
}
