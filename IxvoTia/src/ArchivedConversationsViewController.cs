/*
 * Displays archived calls in a searchable list. Each cell shows an avatar, a name, an optional
 * title line and a time or day label. The view controller reads its rows from the controller's
 * filteredCalls, forwards search bar text to the controller, and refilters whenever the observed
 * archived-calls flow emits. A long press offers unarchive or delete, each behind a confirmation
 * alert, and a tap opens the call read-only.
 */
using Acheron;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public class ArchivedConversationCell : ListCell
{
    public readonly CombinedAvatarView avatarView = new(Units.s(36));
    public readonly Label nameLabel = new();
    public readonly Label dayLabel = new();

    public ArchivedConversationCell() : base(false)
    {
        chevronView.isHidden = true;
        label.numberOfLines = 1;
        addSubview(avatarView);
        addSubview(nameLabel);
        addSubview(dayLabel);
    }

    public override void load(object data)
    {
        // If the data is anything other than a ConversationStruct, the cell keeps its previous
        // content.
        if (data is not ConversationStruct callStruct) return;
        var call = new Call(callStruct);
        avatarView.load(call);
        nameLabel.text = call.resolvedName;
        string title = call.title?.Trim() ?? "";
        label.text = title;
        // An empty title hides the second line, and layoutSubviews then centers the name by
        // itself.
        label.isHidden = title.Length == 0;
        dayLabel.text = call.start_timestamp.HasValue ? formatWhen(call.start_timestamp.Value) : "";
        setNeedsLayout();
    }

    /// <summary>
    /// Divides the timestamp by 1000 before building the Date. A call on today's local date shows a
    /// short time; any other call shows a relative day.
    /// </summary>
    static string formatWhen(long timestamp)
    {
        var d = new Date(timestamp / 1000);
        return d.instant.ToLocalTime().Date == System.DateTime.Today ? d.shortTime : d.relativeDay(false);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        nameLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle, Alignment.natural);
        label.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.natural);
        dayLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), Theme.textBold, Screen.layoutIsRTL ? Alignment.left : Alignment.right);

        avatarView.left(Units.s(20), 0, Units.s(36), Units.s(36));
        // The day column is at least 56 wide, or wider if its text needs more room. The name's
        // width leaves out this column plus an 8 gap so the two never overlap.
        double dayWidth = Math.Max(Units.s(56), dayLabel.pen.size(dayLabel.text ?? "").Width);
        double minX = avatarView.trailingEdge + Units.s(12);
        // Line heights are measured on the sample "Ag", so they include ascenders and descenders
        // and do not depend on the actual text.
        double nameHeight = Math.Ceiling(nameLabel.pen.size("Ag").Height);
        double subHeight = Math.Ceiling(label.pen.size("Ag").Height);
        double totalHeight = nameHeight + (label.isHidden ? 0 : Units.s(2) + subHeight);
        // Centers the text block vertically. For example, in a 60-high row with a 16 name line and
        // a visible 14 title line, the total is 16 + 2 + 14 = 32, so the top is (60 - 32) / 2 =
        // 14.
        double topY = (height - totalHeight) / 2;
        nameLabel.topLeft(minX, topY, width - minX - Units.s(20) - dayWidth - Units.s(8), nameHeight);
        label.topLeft(minX, topY + nameHeight + Units.s(2), width - minX - Units.s(20), subHeight);
        // The day label lines up with the name line and sits 20 in from the trailing edge.
        dayLabel.topRight(-Units.s(20), topY, dayWidth, nameHeight);
    }
}

public class ArchivedConversationsViewController : ListViewController
{
    public readonly ArchivedConversationsController controller = new();
    public override bool showsFringeOnTabSwitch => true;

    public ArchivedConversationsViewController()
        : base("Calls".localized, "Calls".localized.ToLower(Localization.locale), false) { }

    public void reloadTable()
    {
        dataUpdated();
        tableView.reloadData();
    }

    /// <summary>
    /// A new list is built on every access from the controller's current filteredCalls.
    /// </summary>
    public override IReadOnlyList<object> rows => controller.filteredCalls.Cast<object>().ToList();

    public override ListCell makeCell() => new ArchivedConversationCell();

    public override string nothingText
    {
        get
        {
            // Shows the "No results" text only when archived calls exist and a query is typed;
            // otherwise it falls back to the base text.
            if (Observers.calls.archivedCalls.Count > 0 && controller.searchText.Length > 0)
                return "No results found.".localized;
            return base.nothingText;
        }
    }

    public override string emptyText
    {
        get
        {
            if (Observers.calls.archivedCalls.Count > 0 && controller.searchText.Length > 0)
                return "Search came up empty.".localized;
            return "Your archived calls will appear here.".localized;
        }
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        controller.vc = this;
        tableView.rowHeight = Units.s(60);

        searchBar.onTextChange = text => { controller.searchText = text; };
        searchBar.onSearch = () => { searchBar.resignFirstResponder(); };

        // Each emission of the archived-calls flow rebuilds filteredCalls through filterCalls; the
        // fetch then loads archived calls into the shared call store.
        Observers.calls.archivedCallsFlow.sink(scope, _ => controller.filterCalls());
        controller.fetchArchivedCalls();
    }

    public override bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
    {
        // The row's struct is captured when the press happens, so the alert actions act on that
        // call even if the list changes before they run.
        var call = controller.filteredCalls[indexPath.row];
        var menu = new Menu();
        menu.add("Unarchive".localized,
            () => new Alert("Unarchive".localized, new Call(call).resolvedName)
                .addAction("Cancel".localized, Alert.ActionStyle.cancel)
                .addAction("Unarchive".localized, Alert.ActionStyle.@default, () => controller.onUnarchiveCallTapped(call))
                .present(this),
            "\uE7B8");
        menu.add("Delete".localized,
            () => new Alert(null, message: StringAcheron.format("Are you sure you want to delete this call \"%@\"? This cannot be undone.".localized, new Call(call).resolvedTitle))
                .addAction("Cancel".localized, Alert.ActionStyle.cancel)
                .addAction("Delete".localized, Alert.ActionStyle.destructive, () => controller.onDeleteCallTapped(call))
                .present(this),
            "\uE74D", destructive: true);
        menu.present(cell);
        return true;
    }

    public override void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        // Ignores taps on rows past the end, which can happen after filteredCalls has been
        // replaced.
        if (indexPath.row >= controller.filteredCalls.Count) return;
        navigationController?.pushViewController(
            new CallViewController { call = new Call(controller.filteredCalls[indexPath.row]), isArchiveReadOnly = true }, true);
    }
}
