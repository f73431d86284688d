/*
 * Shows a searchable list of calls, grouped into sections and filtered by status, whose content
 * lives in an ActivityController. The status picker and the search bar write their values into
 * that controller. Changes to calls and schedules make the controller refilter. Thumbnail changes
 * call reloadTableIfSafe, which compares the new section titles and row identities with the ones
 * recorded on its previous pass, then rebinds the visible cells, runs an animated reload, or does
 * a plain reload. A section with a title shows a header row at index 0, so table index paths are
 * shifted by titleRowCount before they reach controller rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.ViewManagement;

namespace IxvoTia;

public class ActivityViewController : DMViewController, AETableViewDataSource, AETableViewDelegate {
    public readonly ActivityController controller = new ActivityController();
    public readonly SimpleRadioControl statusPicker = new SimpleRadioControl(StatusFilter.allCases.Select(filter => filter.title).ToList());
    public readonly SearchBar searchBar = new SearchBar();
    public readonly AETableView tableView = new AETableView(AETableView.Style.plain);
    public readonly AEView emptyContainer = new AEView();
    public readonly Label nothingLabel = new Label();
    public readonly Label emptyLabel = new Label();
    /// <summary>
    /// Stays false until the first reloadTableIfSafe pass, so that pass always takes the plain
    /// reload path.
    /// </summary>
    private bool hasLoaded;
    /// <summary>
    /// True while an animated reload is in flight; rebinding during that time is skipped because
    /// the pending reloadData will redraw every cell anyway.
    /// </summary>
    private bool reloadPending;
    /// <summary>
    /// Snapshot of the previous reloadTableIfSafe pass; each pass overwrites all of these fields
    /// before it decides what to do.
    /// </summary>
    private List<string> lastSectionTitles = [];
    private List<List<string>> lastRowIdentities = [];
    private StatusFilter? lastStatusFilter;
    private string lastSearchText = "";
    private int lastTotalCount;

    public void navigateTo(CallDelegate call) {
        var detailVC = new CallViewController { call = call };
        pushDetail(detailVC);
    }

    private void pushDetail(AEViewController detail) {
        var navigation = navigationController;
        if (navigation == null) return;

        // The push is animated only when the system animation setting is on.
        var animated = new UISettings().AnimationsEnabled;
        navigation.pushViewController(detail, animated);

        // Re-push after a short delay, unless the push actually landed or the user navigated away.
        if (navigation.topViewController == detail) return;

        DispatchQueue.main.asyncAfter(0.35, () => {
            // This compares against this controller, not detail, so the retry is skipped if detail
            // arrived late or any other screen is now on top.
            if (navigation.topViewController != this) return;
            navigation.pushViewController(detail, animated);
        });
    }

    public void updateEmptyState() {
        var empty = controller.isEmpty;
        emptyContainer.isHidden = !empty;
        tableView.isHidden = empty;
    }

    /// <summary>
    /// Decides how to refresh the table by comparing the current sections with the previous
    /// snapshot. If the row ids and section titles are identical, visible cells are rebound in
    /// place, which keeps the scroll position. If only the titles changed, it cross-fades the
    /// reload over 0.22 s, for example when a new date section appears with the same filter, the
    /// same search and no drop in total count. Every other case does an immediate reloadData.
    /// </summary>
    public void reloadTableIfSafe() {
        var sectionTitles = controller.sections.Select(section => section.title).ToList();
        var rowIdentities = controller.sections.Select(section => section.rows.Select(rowIdentity).ToList()).ToList();
        var sectionsChanged = !sectionTitles.SequenceEqual(lastSectionTitles);
        var firstLoad = !hasLoaded;
        var filterChanged = lastStatusFilter != controller.statusFilter;
        var searchChanged = lastSearchText != controller.searchText;
        var rowsRemoved = controller.totalCount < lastTotalCount;
        // Always false on the first load; otherwise each section's id list must match the previous
        // one in count and order.
        var rowsSameOrder = !firstLoad && rowIdentities.Count == lastRowIdentities.Count && rowIdentities.Zip(lastRowIdentities).All(pair => pair.First.SequenceEqual(pair.Second));
        // The snapshot is stored before branching, so the next call compares against this pass
        // even when the reload is deferred by the animation.
        hasLoaded = true;
        lastSectionTitles = sectionTitles;
        lastRowIdentities = rowIdentities;
        lastStatusFilter = controller.statusFilter;
        lastSearchText = controller.searchText;
        lastTotalCount = controller.totalCount;

        if (rowsSameOrder && !sectionsChanged) {
            if (!reloadPending) rebindVisibleRows();
            return;
        }

        // The animation also needs the table to be in the visual tree (XamlRoot set); a filter or
        // search change, or removed rows, reload at once.
        if (sectionsChanged && !firstLoad && !filterChanged && !searchChanged && !rowsRemoved && tableView.XamlRoot != null) {
            reloadPending = true;
            ViewAnimation.transition(tableView, 0.22, () => { reloadPending = false; tableView.reloadData(); });
        } else {
            tableView.reloadData();
        }
    }

    /// <summary>
    /// Call rows are identified as "c:" plus call_id; every other row, and any call row without a
    /// call, maps to the empty string, so such rows all compare equal.
    /// </summary>
    private static string rowIdentity(ActivityRow row) => (row as ActivityRow.Call)?.call is { } rowCall ? "c:" + rowCall.call_id : "";

    /// <summary>
    /// Reloads data into the existing cells at visible paths without recreating them: row 0 of a
    /// titled section is a header, and other rows are loaded only when they resolve to a call.
    /// </summary>
    private void rebindVisibleRows() {
        foreach (var indexPath in tableView.visibleIndexPaths) {
            var cell = tableView.cellForRow(indexPath);
            var title = controller.sections[indexPath.section].title;
            if (title != null && indexPath.row == 0) {
                (cell as ActivitySectionHeader)?.load(title);
            } else if (this.row(indexPath) is ActivityRow.Call { call: { } rowCall }) {
                (cell as ActivityCell)?.load(rowCall, controller);
            }
        }
    }

    /// <summary>
    /// Adds one table row for a section's header when the section has a title.
    /// </summary>
    private int titleRowCount(int section) => controller.sections[section].title != null ? 1 : 0;

    /// <summary>
    /// Converts a table path to a controller row path, or null for a header or out-of-range row.
    /// Example: in a titled section, table row 3 becomes controller row 2, and table row 0 gives -1
    /// and so null.
    /// </summary>
    private IndexPath? rowIndexPath(IndexPath indexPath) {
        var row = indexPath.row - titleRowCount(indexPath.section);
        if (row < 0 || row >= controller.sections[indexPath.section].rows.Count) return null;
        return new IndexPath(indexPath.section, row);
    }

    private ActivityRow? row(IndexPath indexPath) => rowIndexPath(indexPath) is { } rowPath ? controller.row(rowPath) : null;

    private CallDelegate? call(IndexPath indexPath) => row(indexPath) is ActivityRow.Call { call: { } rowCall } ? rowCall : null;

    /// <summary>
    /// Active calls get no menu, scheduled calls get only Delete, and every other call gets Archive
    /// and Delete; each action first asks for confirmation in an alert.
    /// </summary>
    private Menu? contextMenu(CallDelegate call) {
        if (Call.isActive(call)) return null;

        var menu = new Menu();
        if (call.call_status != "scheduled") {
            menu.add("Archive".localized, () => {
                new Alert(null, StringAcheron.format("Are you sure you want to archive this call \"%@\"?".localized, call.resolvedTitle)).addAction("Cancel".localized, Alert.ActionStyle.cancel).addAction("Archive".localized, Alert.ActionStyle.@default, () => {
                    controller.onArchiveCallTapped(call);
                }).present(this);
            }, "\uE7B8", false);
        }
        menu.add("Delete".localized, () => {
            new Alert(null, StringAcheron.format("Are you sure you want to delete this call \"%@\"? This cannot be undone.".localized, call.resolvedTitle)).addAction("Cancel".localized, Alert.ActionStyle.cancel).addAction("Delete".localized, Alert.ActionStyle.destructive, () => {
                controller.onDeleteCallTapped(call);
            }).present(this);
        }, "\uE74D", destructive: true);
        return menu;
    }

    /// <summary>
    /// After a color change, restyles the search field, forces layout so the labels get new pens,
    /// and reloads so the cells pick up the new colors.
    /// </summary>
    public override void colorSubviews() {
        base.colorSubviews();
        SearchBarMitra.applyCapsuleField(searchBar);
        view.setNeedsLayout();
        tableView.reloadData();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();

        nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.center);
        emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);

        var navBarHeight = this.navBarHeight;
        // Picker width is its preferred width, capped at the view width minus a 12-unit margin on
        // each side.
        statusPicker.topLeft(Units.s(12), navBarHeight + Units.s(6), Math.Min(statusPicker.preferredDesktopWidth, view.width - Units.s(24)), Units.s(30));
        searchBar.top(0, statusPicker.bottomEdge + Units.s(4), view.width - Units.s(16), Units.s(44));

        // The table and the empty container share the same frame below the search bar;
        // updateEmptyState shows exactly one of them.
        var tableTop = searchBar.bottomEdge + Units.s(8);
        tableView.topLeft(0, tableTop, view.width, view.height - tableTop);
        tableView.contentInsetBottom = Units.s(8);

        emptyContainer.topLeft(0, tableTop, view.width, view.height - tableTop);
        // The two labels sit 14 units above and 14 units below the container's center.
        nothingLabel.center(0, -Units.s(14), view.width - Units.s(40), Units.s(20));
        emptyLabel.center(0, Units.s(14), view.width - Units.s(40), Units.s(20));
    }

    public override void viewDidLoad() {
        base.viewDidLoad();
        // The back reference is set before the subscriptions below can fire into the controller.
        controller.vc = this;
        Observers.calls.callsFlow.sink(scope, _ => { controller.filterCalls(); });
        Observers.schedules.schedulesFlow.sink(scope, _ => { controller.filterCalls(); });
        // Thumbnail changes leave the data unchanged, so they only refresh cells, usually through
        // the in-place rebind path.
        Observers.contacts.thumbnailsVersionFlow.sink(scope, _ => reloadTableIfSafe());

        nothingLabel.text = "Nothing here yet.".localized;
        emptyContainer.addSubview(nothingLabel);
        emptyContainer.addSubview(emptyLabel);
        emptyContainer.isHidden = true;
        view.addSubview(emptyContainer);

        tableView.Background = null;
        tableView.@delegate = this;
        tableView.dataSource = this;
        tableView.separatorColor = ColorAcheron.clear;
        view.addSubview(tableView);

        searchBar.placeholder = StringAcheron.format("Search %@".localized, "Calls".localized.ToLower(Localization.locale));
        searchBar.onTextChange = searchText => { controller.searchText = searchText; };
        searchBar.onSearch = searchBar.resignFirstResponder;
        view.addSubview(searchBar);

        statusPicker.onSelectionChanged = selected => {
            // Maps the selected title back to its filter; a title that matches no filter falls
            // back to StatusFilter.all.
            controller.statusFilter = StatusFilter.allCases.FirstOrDefault(filter => filter.title == selected, StatusFilter.all);
        };
        view.addSubview(statusPicker);
    }

    public override void viewWillAppear(bool animated) {
        base.viewWillAppear(animated);
        tableView.reloadData();
    }

    public int numberOfSections(AETableView tableView) => controller.sections.Count;

    /// <summary>
    /// The row count includes the header row when the section has a title.
    /// </summary>
    public int numberOfRows(AETableView tableView, int section) => titleRowCount(section) + controller.sections[section].rows.Count;

    public Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath) {
        var title = controller.sections[indexPath.section].title;
        if (title != null && indexPath.row == 0) {
            var titleCell = tableView.dequeue("titleCell", () => new ActivitySectionHeader());
            titleCell.load(title);
            return titleCell;
        }

        var lastSectionIndex = controller.sections.Count - 1;
        // Paging trigger: building any cell among the last 100 rows of the last section calls
        // fetchMore, once for each such cell built.
        if (indexPath.section == lastSectionIndex && rowIndexPath(indexPath) is { } rowPath && rowPath.row >= controller.sections[lastSectionIndex].rows.Count - 100) {
            Observers.calls.fetchMore();
        }

        var cell = tableView.dequeue("cell", () => new ActivityCell());
        if (call(indexPath) is { } rowCall) cell.load(rowCall, controller);
        return cell;
    }

    public double heightForRow(AETableView tableView, IndexPath indexPath) {
        // Call rows are 60 units tall, and header rows (paths that don't map to a controller row)
        // are 28.
        return rowIndexPath(indexPath) != null ? Units.s(60) : Units.s(28);
    }

    public bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;

    public bool longPressRow(AETableView tableView, IndexPath indexPath, Microsoft.UI.Xaml.UIElement cell) {
        // Returns false for headers and for active calls, so the long press is treated as not
        // handled.
        if (call(indexPath) is not { } rowCall || contextMenu(rowCall) is not { } menu) return false;
        menu.present(cell);
        return true;
    }
}
