/*
 * Shows a settings table with one row per section: phone, browser and link rows, one row per
 * permission type, then catalog connectors, each optionally followed by its desktop-calls row.
 * rebuildRows derives the row list from the catalog, the category filter and the trimmed search
 * query. reloadList reruns it and repaints the table, the filter menu and the empty-result labels.
 * Taps go to ConnectorsController, which gets this instance as its vc during setup. Catalogs
 * arrive through load and failures through showError, while a timer, notifications and permission
 * flows trigger refreshes or reloads.
 */
using Acheron;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public class ConnectorsViewController : SettingsTableViewController
{
	public readonly ConnectorsController controller = new ConnectorsController();

	readonly SearchBar searchBar = new SearchBar();
	readonly Label nothingLabel = new Label();
	readonly Label emptyLabel = new Label();
	/// <summary>
	/// Starts from the cached API catalog, falling back to defaults, so rows exist before the first
	/// refresh.
	/// </summary>
	List<ConnectorCatalogItem> catalog = ConnectorAPI.cachedCatalog ?? ConnectorCatalogItem.defaults;
	/// <summary>
	/// Null means no filter, shown as "All"; rebuildRows clears it when its category no longer has
	/// rows.
	/// </summary>
	ConnectorCategory? categoryFilter;
	string searchQuery = "";
	readonly AETimer refreshTimer = new AETimer();
	const string sharingInfoSeenKey = "hasSeenConnectorInfoCards";
	readonly IReadOnlyList<PermissionType> permissionTypes = PermissionTypeDaltalia.allCases;
	/// <summary>
	/// Indexed by section; every section holds exactly one row.
	/// </summary>
	List<ConnectorListRow> rows = new List<ConnectorListRow>();
	readonly BarButtonItem filterButton = new BarButtonItem(null, null, null, default(BarButtonItem.Style), null);
	/// <summary>
	/// Categories with at least one row, in allCases order; these feed the filter menu.
	/// </summary>
	List<ConnectorCategory> filterableCategories = new List<ConnectorCategory>();

	public ConnectorsViewController(bool showCloseButton = false) : base(true)
	{
	}

	public override bool showsFringeOnTabSwitch => true;
	public override bool keepsDesktopSearchInSettings => true;
	public override double desktopSearchWidth => tableView.width - 2 * tableView.cardInset;

	void rebuildRows()
	{
		// The final order is phone, browser, link, devices, then connectors; section indexes
		// follow it.
		var devices = permissionTypes.Select(ConnectorListRow.device).ToList();
		// Connectors whose auth flow is daltalia are only listed when they link anywhere; providers
		// unavailable to the user are dropped.
		var connectors = ConnectorRow.rows(catalog, ConnectorSurface.allCases.ToList()).Where(row => row.item.provider.isAvailableToUser && (row.item.authFlow != ConnectorAuthFlow.desktop || row.item.linksAnywhere)).SelectMany(row =>
		{
			// The cast to nullable lets FirstOrDefault return null when no app's carrier is this
			// surface; otherwise the desktop-calls row is placed directly after its connector.
			if (DesktopCallApp.allCases.Cast<DesktopCallApp?>().FirstOrDefault(app => app.Value.carrier == row.surface) is { } app)
				return new[] { ConnectorListRow.connector(row), ConnectorListRow.desktopCalls(app, row) };
			return new[] { ConnectorListRow.connector(row) };
		}).ToList();
		var all = new List<ConnectorListRow> { ConnectorListRow.phone, ConnectorListRow.browser, ConnectorListRow.mitraLink };
		all.AddRange(devices);
		all.AddRange(connectors);
		// A category with no rows is left out of the menu, and an active filter on it is reset
		// below.
		filterableCategories = ConnectorCategory.allCases.Where(category => all.Any(row => row.category == category)).ToList();
		if (categoryFilter is { } active && !filterableCategories.Contains(active))
			categoryFilter = null;
		// A row must match the active category, if any, and then the query, if non-empty; with
		// filter "X" and query "ab", only X rows matching "ab" survive.
		rows = all.Where(row =>
			categoryFilter is { } category && row.category != category ? false : searchQuery.Length > 0 ? row.matches(searchQuery) : true
		).ToList();
	}

	void addTapped() => controller.onAddTapped();

	/// <summary>
	/// Local rows repaint first, then the controller fetches fresh state.
	/// </summary>
	void subscriptionChanged()
	{
		reloadList();
		controller.refresh();
	}

	/// Rebuilds the row model and repaints the table and filter menu together.
	void reloadList()
	{
		rebuildRows();
		tableView.reloadData();
		refreshFilterButton();
		// The fixed phone, browser and link rows always exist, and every filterable category has
		// rows, so an empty list can only come from a search.
		var empty = rows.Count == 0 && searchQuery.Length > 0;
		nothingLabel.isHidden = !empty;
		emptyLabel.isHidden = !empty;
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		// Set before any refresh so the controller can call back into this view.
		controller.vc = this;
		title = "Connectors".localized;
		filterButton.accessibilityLabel = "More".localized;
		searchBar.placeholder = StringAcheron.format("Search %@".localized, "Connectors".localized.ToLower(Localization.locale));
		SearchBarMitra.applyCapsuleField(searchBar);
		searchBar.onTextChange = updateSearchResults;
		ViewControllerDaltalia.configureSearchPlacement(this, searchBar);
		// Rows must exist before the table first asks for its section count.
		rebuildRows();
		refreshFilterButton();
		tableView.separatorColor = Theme.separator;
		tableView.rowHeight = Units.s(46);
		tableView.contentInsetTop = Units.s(24);
		nothingLabel.text = "No results found.".localized;
		nothingLabel.isHidden = true;
		view.addSubview(nothingLabel);
		emptyLabel.text = "Search came up empty.".localized;
		emptyLabel.isHidden = true;
		view.addSubview(emptyLabel);
		NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ => subscriptionChanged());
		// The timer and app activation refresh only while the view is attached to a XamlRoot.
		refreshTimer.configure(20, () => { if (view.XamlRoot is not null) controller.refresh(); });
		NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ => { if (view.XamlRoot is not null) controller.refresh(); });
		NotificationCenter.publisher(ConnectorNotifications.desktopMessagingStatusDidChange).sink(scope, _ => reloadList());
		NotificationCenter.publisher(ConnectorNotifications.desktopMessagingDidConnect).sink(scope, _ => controller.refresh());
		// Locked rows coming back to life as permissions are granted, without a refresh.
		Observers.location.locationStatusFlow.dropFirst().sink(scope, _ => reloadList());
		// dropFirst ignores each flow's first emitted value; later changes reload the list.
		Observers.permissions.healthPermittedFlow.dropFirst().sink(scope, _ => reloadList());
		Observers.permissions.calendarStatusFlow.dropFirst().sink(scope, _ => reloadList());
		Observers.permissions.remindersStatusFlow.dropFirst().sink(scope, _ => reloadList());
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();
		// Pens are rebuilt on every layout, scaled by Units.S.
		nothingLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, alignment: Alignment.center);
		emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, alignment: Alignment.center);
		nothingLabel.top(0, Units.s(420), Units.s(250), Units.s(20), false);
		emptyLabel.top(0, Units.s(448.5), Units.s(314), Units.s(20), false);
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		// Each appearance reloads, refreshes and starts the timer; viewDidDisappear and teardown
		// stop it.
		reloadList();
		controller.refresh();
		refreshTimer.start();
	}

	public override void viewDidAppear(bool animated)
	{
		base.viewDidAppear(animated);
		// Once the key is true, the info cards are never shown automatically again.
		if (UserDefaults.standard.@bool(sharingInfoSeenKey)) return;
		// Recorded on presentation, not dismissal: the explainer appears once, not on every visit.
		UserDefaults.standard.set(true, sharingInfoSeenKey);
		showSharingInfo();
	}

	void showSharingInfo() => present(new InfoCardsViewController(ConnectorInfoCards.cards), true, null);

	public override void viewDidDisappear(bool animated)
	{
		base.viewDidDisappear(animated);
		refreshTimer.stop();
	}

	public override void teardown()
	{
		base.teardown();
		refreshTimer.stop();
	}

	/// <summary>
	/// Matches tableView.rowHeight set in setupSubviews.
	/// </summary>
	public override double heightForRow(AETableView tableView, IndexPath indexPath) => Units.s(46);

	/// <summary>
	/// Each footer shows the subtitle of its section's row; a qualifying last section gets the MCP
	/// card with a copy callback instead.
	/// </summary>
	public override UIElement viewForFooter(AETableView tableView, int section) =>
		carriesMCPCard(section)
			? new MCPCardView(rows[section].subtitle, tableView, showLinkCopied)
			: new SettingsSectionFooterView(rows[section].subtitle, tableView);

	public override double heightForFooter(AETableView tableView, int section) =>
		carriesMCPCard(section) ? new MCPCardView(rows[section].subtitle, tableView, null).footerHeight : SettingsSectionFooterView.height(rows[section].subtitle, tableView);

	static void showLinkCopied()
	{
		// No banner appears when there is no current window.
		if (AEWindow.current is { } window)
			BannerPresenter.show("Link copied".localized, 9995, window, 3, BannerPresenter.PresentationStyle.topBanner);
	}

	/// MCP supports several agents and so earns its own footer, but only while the row is visible.
	bool carriesMCPCard(int section)
	{
		// Only the last section qualifies, and never while a category filter is active.
		if (section != rows.Count - 1 || categoryFilter is not null) return false;
		var query = searchQuery.ToLower(Localization.locale);
		// The query must be a prefix of a keyword: "cl" matches "claude", but "claude code"
		// matches nothing.
		return query.Length == 0 || new[] { "mcp", "claude", "chatgpt" }.Any(word => word.StartsWith(query));
	}

	// MARK: - Actions

	public override void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		// Connector rows without a row, and any other kind, are ignored.
		switch (rows[indexPath.section])
		{
		case ConnectorListRow.Phone: controller.onPhoneTapped(); break;
		case ConnectorListRow.Browser: controller.onBrowserTapped(); break;
		case ConnectorListRow.MitraLink: controller.onDaltaliaLinkTapped(); break;
		case ConnectorListRow.Device d: controller.onPermissionTapped(d.type); break;
		case ConnectorListRow.Connector c when c.row is { } row: controller.onConnectorTapped(row); break;
		case ConnectorListRow.DesktopCalls d: controller.onDesktopCallsTapped(d.app); break;
		}
	}

	// MARK: - Data source

	public override int numberOfSections(AETableView tableView) => rows.Count;

	public override int numberOfRows(AETableView tableView, int section) => 1;

	public override UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		var rowData = rows[indexPath.section];
		// Only connector rows carrying a row use ConnectorCell, always unlocked; every other row
		// uses a PermissionCell.
		if (rowData is ConnectorListRow.Connector { row: { } row })
		{
			var connectorCell = tableView.dequeue<ConnectorCell>("connectorCell", () => new ConnectorCell());
			connectorCell.load(row, locked: false);
			return connectorCell;
		}
		var cell = tableView.dequeue<PermissionCell>("permissionCell", () => new PermissionCell());
		switch (rowData)
		{
		case ConnectorListRow.Phone: cell.configurePhone(); break;
		case ConnectorListRow.Browser: cell.configureBrowser(); break;
		case ConnectorListRow.MitraLink: cell.configureDaltaliaLink(); break;
		case ConnectorListRow.Device d: cell.configure(d.type); break;
		case ConnectorListRow.DesktopCalls { app: var app, carrier: { } carrier }:
			var setting = carrier.item.connection;
			// With no connection, hasMac defaults to true, so the carrier's connected flag alone
			// decides.
			var relayConnected = carrier.isConnected && (setting?.hasMac ?? true);
			// Off the computer, the carrier's permission label is shown only when it is connected
			// and needs attention. On the computer, "Unavailable" is shown only when the relay is
			// connected and whatsappCallsOnline is explicitly false; otherwise there is no state
			// text.
			var relayState = setting?.isOnComputer != true
				? (carrier.isConnected && carrier.needsAttention ? carrier.permissionLabel : null)
				: relayConnected && setting.whatsappCallsOnline is false ? "Unavailable".localized : null;
			cell.configureDesktopCalls(app, relayConnected, relayState);
			break;
		}
		return cell;
	}

	// MARK: - Sheets

	void updateSearchResults(string text)
	{
		// Trimming makes whitespace-only text count as no search.
		searchQuery = text.Trim();
		reloadList();
	}

	void refreshFilterButton()
	{
		filterButton.glyph = "\uE712";
		// A tint marks the button while a category filter is active.
		filterButton.tintColor = categoryFilter == null ? null : Theme.checkmarkTint;
		// The menu is built at tap time from the current categories; the leading null entry is
		// "All", and the current choice gets a checkmark glyph.
		filterButton.action = () =>
		{
			var menu = new Menu();
			foreach (ConnectorCategory? category in new ConnectorCategory?[] { null }.Concat(filterableCategories.Cast<ConnectorCategory?>()))
				menu.add(category?.title ?? "All".localized, () =>
				{
					categoryFilter = category;
					// Reloading also rebuilds this button, so its tint and action follow the new
					// filter.
					reloadList();
				}, categoryFilter == category ? "\uE73E" : null);
			BarButtonItemMenu.presentMenu(filterButton,
				new Menu().add("Add Connector".localized, addTapped, "\uE710")
					.add("Filter".localized, menu, "\uE71C")
					.add("How Daltalia Uses Connectors".localized, showSharingInfo, "\uE946"));
		};
		// Replaces the right bar items with this single button on every call.
		navigationItem.rightBarButtonItems = [filterButton];
	}

	public void load(List<ConnectorCatalogItem> items)
	{
		// A full repaint only when a row couldn't survive in place; otherwise only the visible cells are reloaded.
		var structural = catalog.Count != items.Count || catalog.Zip(items).Any(pair => !pair.First.hasSamePresentation(pair.Second));
		catalog = items;
		if (structural)
		{
			reloadList();
			return;
		}
		// This path skips refreshFilterButton and the empty-label update, leaving them as they
		// were.
		rebuildRows();
		// The bound check keeps visible index paths from reaching past a shortened row list.
		foreach (var index in tableView.visibleIndexPaths.Where(index => index.section < rows.Count))
			if (rows[index.section] is ConnectorListRow.Connector { row: { } row } && tableView.cellForRow(index) is ConnectorCell cell)
				cell.load(row, locked: false);
	}

	public void showError(string message)
	{
		// The raw message is passed through ConnectorErrorCopy.message before display.
		new Alert("Couldn’t update connector".localized, ConnectorErrorCopy.message(message), default)
			.addAction("OK".localized, default, null)
			.present(this);
	}
}
