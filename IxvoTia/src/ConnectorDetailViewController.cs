/*
 * Drives a settings table for one connector by deriving a list of section kinds from the current
 * item and its sibling accounts. Every table callback (row counts, heights, headers, footers,
 * cells, selection) looks up that list by index and branches on the kind. State lives in item and
 * accounts, which load, loadAccounts, replaceConnection and removeAccount update before reloading
 * the table and invoking onChanged. Derived properties such as sections, accountRows and
 * writePolicy are recomputed on each read, not cached. User actions go to the
 * ConnectorDetailController in controller, which is refreshed on appear, on a timer and on
 * notifications. An account-scoped instance shows one connection and is pushed from the account
 * list of a non-scoped one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    public class ConnectorDetailViewController : SettingsTableViewController
    {
        /// <summary>
        /// The connection being shown; load, loadAccounts and removeAccount replace it with a
        /// different item rather than mutating it.
        /// </summary>
        public ConnectorCatalogItem item;
        /// <summary>
        /// Sibling catalog items for the same provider, kept in sync with item by merging on
        /// connection id. On an account-scoped screen it starts as just item when item has a
        /// connection id, because the constructor merges item into an empty list.
        /// </summary>
        public List<ConnectorCatalogItem> accounts;
        public ConnectorSurface? surface;
        public Action onChanged;
        /// <summary>
        /// True on a screen pushed for one account: accountRows collapses to item, adding accounts
        /// is disabled, and loadAccounts pops the screen when the account disappears.
        /// </summary>
        public readonly bool accountScoped;
        /// <summary>
        /// Connection id that loadAccounts filters out of every fresh list; null hides nothing.
        /// </summary>
        public string provisionalAccountId;
        /// <summary>
        /// Set only through setBusy; while true, didSelectRow and disconnectTapped ignore taps and
        /// account cells get no disconnect action.
        /// </summary>
        private bool busy;

        public override bool showsFringeOnTabSwitch => true;

        /// <summary>
        /// Account-scoped screens use the cleaned account label when there is one; otherwise the
        /// surface's settings name wins over the catalog display name.
        /// </summary>
        public string titleName
        {
            get
            {
                string label = displayAccountLabel(item.connection?.accountLabel);
                if (accountScoped && label.Length > 0)
                {
                    return label;
                }
                return surface?.settingsName ?? item.displayName;
            }
        }

        public int accountCount => accounts.Count;

        /// <summary>
        /// Builds a new map on every read, keyed by connection id, from every account plus item.
        /// Item is appended last, so its setting overwrites an account entry with the same id;
        /// entries without a connection are skipped.
        /// </summary>
        public Dictionary<string, ConnectorUserSetting> userSettings
        {
            get
            {
                var settings = new Dictionary<string, ConnectorUserSetting>();
                foreach (ConnectorCatalogItem account in accounts.Append(item))
                {
                    ConnectorConnection connection = account.connection;
                    if (connection != null)
                    {
                        settings[connection.id] = new ConnectorUserSetting(connection);
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// Diffs a snapshot taken earlier from userSettings against the current state, visiting ids
        /// in ordinal order so the list comes out in the same order each time. Ids that appear only
        /// in the current state are not reported, because only the opened keys are iterated.
        /// </summary>
        public List<ConnectorSettingChange> userSettingChanges(Dictionary<string, ConnectorUserSetting> opened)
        {
            Dictionary<string, ConnectorUserSetting> current = userSettings;
            var changes = new List<ConnectorSettingChange>();
            foreach (var (id, was) in opened.OrderBy(pair => pair.Key, StringComparer.Ordinal))
            {
                // Records one change. accountLabel comes from the opened snapshot, so it still
                // names an account that has since gone.
                void change(string setting, string from, string to)
                {
                    changes.Add(new ConnectorSettingChange
                    {
                        connectorId = id,
                        accountLabel = was.accountLabel,
                        setting = setting,
                        from = from,
                        to = to,
                    });
                }

                // A connection that vanished counts as disconnected, and only a state change is
                // reported. For example, was.state "connected" with no current entry gives one
                // change, connected to disconnected, and reads and writes are not compared.
                if (!current.TryGetValue(id, out ConnectorUserSetting now) || now.state == "disconnected")
                {
                    if (was.state != "disconnected")
                    {
                        change("state", was.state, "disconnected");
                    }
                }
                else
                {
                    // Otherwise state, reads and writes are compared independently, so one id can
                    // produce up to three changes, in that order.
                    if (now.state != was.state)
                    {
                        change("state", was.state, now.state);
                    }
                    if (now.reads != was.reads)
                    {
                        change("reads", was.reads, now.reads);
                    }
                    if (now.writes != was.writes)
                    {
                        change("writes", was.writes, now.writes);
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Offered only on the non-scoped screen of a connected, non-custom provider that already
        /// has at least one account and is below the provider limit. With accountLimit 3, counts 1
        /// and 2 allow adding and a count of 3 does not.
        /// </summary>
        public bool canAddAccount =>
            !accountScoped
            && !item.isCustomMcp
            && item.isConnected
            && accountCount > 0
            && accountCount < item.provider.accountLimit;

        /// <summary>
        /// With two or more connected rows the account section becomes a navigable list, and
        /// sections stops after it.
        /// </summary>
        public bool isAccountList => !accountScoped && accountRows.Count > 1;

        public bool supportsWrite => supportsWriteFor(item);

        /// <summary>
        /// True only when the account has a connection, its capabilities allow writes, the
        /// connection is not read-only, and provider write access is neither notSupported nor
        /// unavailable. Both needsAuthorization and granted pass.
        /// </summary>
        private bool supportsWriteFor(ConnectorCatalogItem account)
        {
            ConnectorConnection connection = account.connection;
            if (connection == null)
            {
                return false;
            }
            return account.capabilities.canWrite
                && !connection.readOnly
                && connection.providerWriteAccess != ConnectorProviderWriteAccess.notSupported
                && connection.providerWriteAccess != ConnectorProviderWriteAccess.unavailable;
        }

        /// <summary>
        /// Narrower than supportsWriteFor: true only for supported writes whose provider access
        /// still needs authorization.
        /// </summary>
        private bool needsWriteAuthorization(ConnectorCatalogItem account)
        {
            return supportsWriteFor(account)
                && account.connection?.providerWriteAccess == ConnectorProviderWriteAccess.needsAuthorization;
        }

        /// <summary>
        /// The write level that gets the checkmark. It reads as never unless writes are supported
        /// and provider access is already granted, whatever toolWrites holds. didSelectRow compares
        /// taps against this value, so tapping never in that state does nothing.
        /// </summary>
        private ConnectorPermission writePolicy
        {
            get
            {
                ConnectorConnection connection = item.connection;
                if (connection == null || !supportsWrite)
                {
                    return ConnectorPermission.never;
                }
                if (connection.providerWriteAccess != ConnectorProviderWriteAccess.granted)
                {
                    return ConnectorPermission.never;
                }
                return connection.toolWrites;
            }
        }

        /// <summary>
        /// Tool level for custom servers; it reads toolWrites and falls back to ask when there is
        /// no connection.
        /// </summary>
        public ConnectorPermission toolsPolicy => item.connection?.toolWrites ?? ConnectorPermission.ask;

        public string toolsFooterNote =>
            "One setting covers every tool on this server, including tools that only read.".localized;

        public DesktopIssue? desktopIssue => item.liveDesktopIssue;

        /// <summary>
        /// Recognises the connecting state by matching the desktop status label against the
        /// localized "Connecting…" text, so both sides depend on the same localized string.
        /// </summary>
        public bool isDesktopConnecting
        {
            get
            {
                string id = item.connection?.id;
                return id != null && DesktopMessaging.shared.desktopStatusLabel(id) == "Connecting…".localized;
            }
        }

        /// <summary>
        /// Any of these conditions makes the connected layout show the fix section in place of the
        /// access-level sections.
        /// </summary>
        public bool hidesAccessLevels => desktopIssue.HasValue || isDesktopConnecting || item.isMacOffline;

        /// <summary>
        /// On-computer connections get an action row only for the two reconnect issues. Other
        /// connections show it while connecting or when the issue has an action. canSelectRow
        /// leaves out the connecting case, so that row shows but cannot be tapped.
        /// </summary>
        public bool showsFixAction
        {
            get
            {
                if (item.connection?.isOnComputer ?? false)
                {
                    return desktopIssue is DesktopIssue.whatsappReconnect or DesktopIssue.telegramReconnect;
                }
                return isDesktopConnecting || (desktopIssue?.hasAction ?? false);
            }
        }

        /// <summary>
        /// Recomputed on every access. Custom servers get no rows, a scoped screen gets only item
        /// if it has a connection, and a list screen gets the connected accounts sorted by
        /// ConnectorRow.sorted. Account-section row indexes point into this list.
        /// </summary>
        private List<ConnectorCatalogItem> accountRows
        {
            get
            {
                if (item.isCustomMcp)
                {
                    return new List<ConnectorCatalogItem>();
                }
                if (accountScoped)
                {
                    return item.connection != null ? [item] : new List<ConnectorCatalogItem>();
                }
                return ConnectorRow.sorted(accounts.Where(account => account.connection != null).ToList());
            }
        }

        /// <summary>
        /// The add row sits right after the last account row. It is null when adding is not
        /// offered, so comparing it with indexPath.row is then false.
        /// </summary>
        private int? addAccountRow => canAddAccount ? accountRows.Count : null;

        /// <summary>
        /// Falls back to titleName when the account has no usable label.
        /// </summary>
        private string accountTitle(ConnectorCatalogItem account)
        {
            string label = displayAccountLabel(account.connection?.accountLabel);
            return label.Length != 0 ? label : titleName;
        }

        /// <summary>
        /// Keeps the text after the first " · " separator and trims it, so "A · Work " gives
        /// "Work". Null or blank input gives an empty string.
        /// </summary>
        private static string displayAccountLabel(string raw)
        {
            string trimmed = raw?.Trim() ?? "";
            int separator = trimmed.IndexOf(" · ", StringComparison.Ordinal);
            if (separator >= 0)
            {
                return trimmed.Substring(separator + 3).Trim();
            }
            return trimmed;
        }

        /// <summary>
        /// head holds the account section when there are account rows or an add row. tail holds
        /// disconnect only when there are no account rows, because account rows carry their own
        /// disconnect action in cell.
        /// </summary>
        public List<Section> sections
        {
            get
            {
                List<Section> head = accountRows.Count <= 0 && !canAddAccount
                    ? new List<Section>()
                    : [Section.account];
                // A multi-account list shows only the account section; each account's settings
                // live on the pushed scoped screen.
                if (isAccountList)
                {
                    return head;
                }
                List<Section> tail = accountRows.Count != 0
                    ? new List<Section>()
                    : [Section.disconnect];

                // Custom servers get the tools section only while connected.
                if (item.isCustomMcp)
                {
                    if (item.connection?.status != ConnectorStatus.connected)
                    {
                        return [.. head, .. tail];
                    }
                    return [.. head, Section.tools, .. tail];
                }

                // A connected provider with one account, no desktop problem and write support
                // gives [account, reads, writes]. Unconnected states return connect without tail,
                // so they show no disconnect row.
                switch (item.connection?.status)
                {
                    case null:
                    case ConnectorStatus.pending:
                    case ConnectorStatus.disconnected:
                        return [.. head, Section.connect];
                    case ConnectorStatus.connected:
                        // Desktop problems replace the access levels with the fix section.
                        if (hidesAccessLevels)
                        {
                            return [.. head, Section.fix, .. tail];
                        }
                        if (supportsWrite)
                        {
                            return [.. head, Section.reads, Section.writes, .. tail];
                        }
                        return [.. head, Section.reads, .. tail];
                    case ConnectorStatus.disconnecting:
                        return [.. head, .. tail];
                    default:
                        // Any other status, such as error, offers connect plus tail.
                        return [.. head, Section.connect, .. tail];
                }
            }
        }

        /// <summary>
        /// Receives the actions from didSelectRow and disconnectTapped, and its refresh is called
        /// on appear, by the timer and on notifications.
        /// </summary>
        public readonly ConnectorDetailController controller = new ConnectorDetailController();
        /// <summary>
        /// Row order for the reads, writes and tools sections; a row index maps directly to a
        /// permission in this array.
        /// </summary>
        private readonly ConnectorPermission[] levels = ConnectorPermission.allCases;
        private readonly SpinnerView busySpinner = new SpinnerView(SpinnerView.Size.small);
        /// <summary>
        /// Configured in setupSubviews, started after a delay in viewWillAppear, and stopped in
        /// viewDidDisappear and teardown.
        /// </summary>
        private readonly AETimer refreshTimer = new AETimer();

        /// <summary>
        /// A scoped screen starts with no siblings. Otherwise it uses the caller's accounts, else
        /// the cached catalog filtered to connected items of the same provider (and the same
        /// provider id for custom servers), else an empty list. In each case item is then merged in
        /// by connection id.
        /// </summary>
        public ConnectorDetailViewController(
            ConnectorCatalogItem item,
            List<ConnectorCatalogItem> accounts = null,
            ConnectorSurface? surface = null,
            bool accountScoped = false) : base(true)
        {
            this.item = item;
            this.surface = surface;
            this.accountScoped = accountScoped;
            List<ConnectorCatalogItem> initial;
            if (accountScoped)
            {
                initial = new List<ConnectorCatalogItem>();
            }
            else
            {
                initial = accounts
                    ?? ConnectorAPI.cachedCatalog?
                        .Where(candidate => candidate.provider == item.provider
                            && candidate.connection != null
                            && (!item.isCustomMcp || candidate.providerId == item.providerId))
                        .ToList()
                    ?? new List<ConnectorCatalogItem>();
            }
            this.accounts = merging(item, initial);
        }

        /// <summary>
        /// Returns a copy in which item replaces the entry with the same connection id, or is
        /// appended when no entry matches. When item has no connection id, the input list itself is
        /// returned.
        /// </summary>
        private static List<ConnectorCatalogItem> merging(ConnectorCatalogItem item, List<ConnectorCatalogItem> accounts)
        {
            string id = item.connection?.id;
            if (id == null)
            {
                return accounts;
            }
            List<ConnectorCatalogItem> merged = accounts.ToList();
            int index = merged.FindIndex(account => account.connection?.id == id);
            if (index >= 0)
            {
                merged[index] = item;
            }
            else
            {
                merged.Add(item);
            }
            return merged;
        }

        /// <summary>
        /// Always adopts the new item and merges it into accounts, but retitles, reloads and
        /// notifies only when hasSamePresentation reports a visible difference.
        /// </summary>
        public void load(ConnectorCatalogItem item)
        {
            bool changed = !this.item.hasSamePresentation(item);
            this.item = item;
            accounts = merging(item, accounts);
            if (!changed)
            {
                return;
            }
            title = titleName;
            tableView.reloadData();
            onChanged?.Invoke();
        }

        public void loadAccounts(List<ConnectorCatalogItem> fresh)
        {
            // A scoped screen looks for its own connection id. If the id is gone it notifies and
            // pops itself; otherwise it updates through load.
            if (accountScoped)
            {
                ConnectorCatalogItem match = fresh.FirstOrDefault(account => account.connection?.id == item.connection?.id);
                if (match == null)
                {
                    onChanged?.Invoke();
                    navigationController?.popViewController(true);
                    return;
                }
                load(match);
                return;
            }

            // The provisional id is removed before anything else, so that account never shows as a
            // row or becomes item.
            string hidden = provisionalAccountId;
            List<ConnectorCatalogItem> visible = hidden != null
                ? fresh.Where(account => account.connection?.id != hidden).ToList()
                : fresh;
            List<ConnectorCatalogItem> previous = accounts;
            accounts = visible;

            // item follows its own connection id. If that id is gone it moves to the primary
            // account; with none left, a non-custom item becomes item.replacing(null).
            ConnectorCatalogItem current = visible.FirstOrDefault(account => account.connection?.id == item.connection?.id);
            if (current != null)
            {
                item = current;
            }
            else
            {
                ConnectorCatalogItem primary = ConnectorRow.primaryAccount(visible);
                if (primary != null)
                {
                    item = primary;
                }
                else if (!item.isCustomMcp)
                {
                    item = item.replacing(null);
                }
            }

            // Compares the old and new lists pairwise in order, so a change in count, order or
            // presentation reloads. A change to item alone, not reflected in the list, does not.
            bool unchanged = previous.Count == visible.Count
                && previous.Zip(visible).All(pair => pair.Item1.hasSamePresentation(pair.Item2));
            if (unchanged)
            {
                return;
            }
            title = titleName;
            tableView.reloadData();
            onChanged?.Invoke();
        }

        /// <summary>
        /// A scoped screen ignores other ids. A match on item, or an item with no connection yet,
        /// goes through load. A known sibling is updated in place with only a table reload. An
        /// unknown id is appended as a new account built from item, and listeners are notified.
        /// </summary>
        public void replaceConnection(ConnectorConnection connection)
        {
            if (accountScoped && connection.id != item.connection?.id)
            {
                return;
            }
            if (connection.id == item.connection?.id || item.connection == null)
            {
                load(item.replacing(connection));
                return;
            }
            int index = accounts.FindIndex(account => account.connection?.id == connection.id);
            if (index >= 0)
            {
                accounts[index] = accounts[index].replacing(connection);
                tableView.reloadData();
                return;
            }
            accounts.Add(item.replacing(connection));
            tableView.reloadData();
            onChanged?.Invoke();
        }

        /// <summary>
        /// When the removed id was item, a scoped screen clears item's connection, while a list
        /// screen switches to the primary remaining account and falls back to the cleared item.
        /// </summary>
        public void removeAccount(string id)
        {
            accounts.RemoveAll(account => account.connection?.id == id);
            if (item.connection?.id == id)
            {
                item = accountScoped
                    ? item.replacing(null)
                    : ConnectorRow.primaryAccount(accounts) ?? item.replacing(null);
            }
            title = titleName;
            tableView.reloadData();
            onChanged?.Invoke();
        }

        /// <summary>
        /// Pushes a scoped screen for the account on the same surface. Its changes refresh this
        /// screen's controller and are passed on to this screen's onChanged.
        /// </summary>
        private void openAccount(ConnectorCatalogItem account)
        {
            var detail = new ConnectorDetailViewController(account, null, surface, true);
            detail.onChanged = () =>
            {
                controller.refresh();
                onChanged?.Invoke();
            };
            navigationController?.pushViewController(detail, true);
        }

        /// <summary>
        /// Ignores taps while busy, and ignores row indexes captured by a cell that no longer fall
        /// within accountRows.
        /// </summary>
        private void disconnectTapped(int row)
        {
            if (busy || row >= accountRows.Count)
            {
                return;
            }
            controller.confirmDisconnect(accountRows[row]);
        }

        /// <summary>
        /// Blocks table interaction and shows the spinner while busy. The reload lets account cells
        /// rebuild with or without their disconnect action.
        /// </summary>
        public void setBusy(bool busy)
        {
            this.busy = busy;
            tableView.isUserInteractionEnabled = !busy;
            busySpinner.isHidden = !busy;
            if (busy)
            {
                busySpinner.startAnimating();
            }
            else
            {
                busySpinner.stopAnimating();
            }
            tableView.reloadData();
        }

        /// <summary>
        /// Shows a single-button alert whose body comes from ConnectorErrorCopy.message.
        /// </summary>
        public void showError(string message)
        {
            new Alert("Couldn’t update connector".localized, ConnectorErrorCopy.message(message), Alert.Style.alert)
                .addAction("OK".localized, Alert.ActionStyle.@default, null)
                .present(this);
        }

        /// <summary>
        /// Connected and connectionless accounts get no caption; other statuses show their title,
        /// and heightForRow uses a taller row when a caption exists.
        /// </summary>
        private string accountCaption(ConnectorCatalogItem account)
        {
            ConnectorStatus? status = account.connection?.status;
            if (!status.HasValue || status.Value == ConnectorStatus.connected)
            {
                return null;
            }
            return status.Value.title;
        }

        /// <summary>
        /// Uses the issue's list label first, then the offline text or the generic text.
        /// </summary>
        private string fixHeaderTitle
        {
            get
            {
                DesktopIssue? issue = desktopIssue;
                if (issue.HasValue)
                {
                    return issue.Value.listLabel;
                }
                return item.isMacOffline ? "Mac offline".localized : "Needs attention".localized;
            }
        }

        /// <summary>
        /// Tools get a fixed note. Fix sections get a note chosen by provider, then on-computer
        /// state, then connecting, then offline, then the issue's own explanation. Other sections
        /// get none. viewForFooter and heightForFooter both call this, so the view and its height
        /// come from the same text.
        /// </summary>
        private string footerNote(int section)
        {
            Section kind = sections[section];
            if (kind == Section.tools)
            {
                return toolsFooterNote;
            }
            if (kind != Section.fix)
            {
                return null;
            }
            // For this provider, the reconnect issue gets sign-in instructions and any other state
            // gets the self-recovery note.
            if (item.provider == ConnectorProvider.telegram)
            {
                if (desktopIssue != DesktopIssue.telegramReconnect)
                {
                    return "Mitra’s Telegram connection is down. It reconnects on its own within a few minutes.".localized;
                }
                return "Telegram signed Mitra out. Click Reconnect and sign in again with your number.".localized;
            }
            if (item.connection?.isOnComputer ?? false)
            {
                if (desktopIssue != DesktopIssue.whatsappReconnect)
                {
                    return "Mitra’s WhatsApp connection is down. It reconnects on its own within a few minutes.".localized;
                }
                return "WhatsApp unlinked Mitra. Tap Reconnect and enter a new code in WhatsApp on your phone.".localized;
            }
            if (isDesktopConnecting)
            {
                return "Scan the QR code to link WhatsApp. This uses an unofficial WhatsApp Web integration.".localized;
            }
            if (item.isMacOffline)
            {
                return "Connect in Mitra on your Mac first. Keep Mitra open and your Mac online to use messages on this device.".localized;
            }
            return desktopIssue?.explanation;
        }

        /// <summary>
        /// Sets up controller, table styling and the hidden spinner, then subscribes to refresh
        /// sources that are tied to scope.
        /// </summary>
        public override void setupSubviews()
        {
            base.setupSubviews();
            controller.vc = this;
            title = titleName;
            tableView.separatorColor = Theme.separator;
            tableView.rowHeight = Units.s(52d);
            busySpinner.isHidden = true;
            view.addSubview(busySpinner);

            NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange)
                .sink(scope, _ => controller.refresh());

            // The timer callback and the handlers below act only while the view is attached to a
            // XamlRoot.
            refreshTimer.configure(20d, () =>
            {
                if (view.XamlRoot == null)
                {
                    return;
                }
                controller.refresh();
            });

            // A desktop status change only redraws, because isDesktopConnecting and desktopIssue
            // are read live on each call.
            NotificationCenter.publisher(ConnectorNotifications.desktopMessagingStatusDidChange)
                .sink(scope, _ =>
                {
                    if (view.XamlRoot == null)
                    {
                        return;
                    }
                    tableView.reloadData();
                });

            NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive)
                .sink(scope, _ =>
                {
                    if (view.XamlRoot == null)
                    {
                        return;
                    }
                    controller.refresh();
                });
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            tableView.headerPen = new Pen(FontDaltalia.medium(13d * Units.S), Theme.textSubtle, Alignment.natural, null, 0d, 1d, false, false);
            busySpinner.color = Theme.textSubtle;
        }

        /// <summary>
        /// Places the spinner at the top right below the safe area and brings it in front after the
        /// base layout.
        /// </summary>
        public override void layoutSubviews()
        {
            base.layoutSubviews();
            busySpinner.topRight(-Units.s(20d), safeAreaInsets.top + Units.s(10d), Units.s(20d), Units.s(20d), false);
            view.bringSubviewToFront(busySpinner);
        }

        /// <summary>
        /// Refreshes at once, then starts the periodic timer after a delay, and only if scope is
        /// not cancelled and the view is still attached.
        /// </summary>
        public override void viewWillAppear(bool animated)
        {
            base.viewWillAppear(animated);
            controller.refresh();
            DispatchQueue.main.asyncAfter(20d, () =>
            {
                if (!scope.isCancelled && view.XamlRoot != null)
                {
                    refreshTimer.start();
                }
            });
        }

        /// <summary>
        /// Stopping here and in teardown leaves no timer running for a hidden or torn-down screen.
        /// </summary>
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
        /// Account rows with a caption get the taller height; the add row and all other rows use
        /// the standard one.
        /// </summary>
        public override double heightForRow(AETableView tableView, IndexPath indexPath)
        {
            if (sections[indexPath.section] == Section.account
                && indexPath.row < accountRows.Count
                && accountCaption(accountRows[indexPath.row]) != null)
            {
                return Units.s(60d);
            }
            return Units.s(52d);
        }

        public override UIElement viewForHeader(AETableView tableView, int section)
        {
            if (sections[section] != Section.fix)
            {
                return null;
            }
            return new NeedsAttentionHeaderView(fixHeaderTitle);
        }

        /// <summary>
        /// The fix section uses its header view's height; labelled sections get room for a title
        /// and the rest get a small gap.
        /// </summary>
        public override double heightForHeader(AETableView tableView, int section)
        {
            switch (sections[section])
            {
                case Section.fix:
                    return NeedsAttentionHeaderView.headerHeight;
                case Section.account:
                case Section.reads:
                case Section.writes:
                case Section.tools:
                    return Units.s(48d);
                default:
                    return Units.s(16d);
            }
        }

        public override UIElement viewForFooter(AETableView tableView, int section)
        {
            string note = footerNote(section);
            if (note == null)
            {
                return null;
            }
            return new SettingsSectionFooterView(note, tableView);
        }

        /// <summary>
        /// Sections without a note still keep a small gap below them.
        /// </summary>
        public override double heightForFooter(AETableView tableView, int section)
        {
            string note = footerNote(section);
            if (note == null)
            {
                return Units.s(12d);
            }
            return SettingsSectionFooterView.height(note, tableView);
        }

        public override string titleForHeader(AETableView tableView, int section)
        {
            switch (sections[section])
            {
                case Section.account:
                    return accountRows.Count > 1 ? "Accounts".localized : "Account".localized;
                case Section.reads:
                    return "Allow read access".localized;
                case Section.writes:
                    return "Allow write access".localized;
                case Section.tools:
                    return "Allow tool use".localized;
                default:
                    return null;
            }
        }

        /// <summary>
        /// In the account section only the add row, or any row of a multi-account list, is
        /// selectable; a single account acts through its own disconnect action.
        /// </summary>
        public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
        {
            switch (sections[indexPath.section])
            {
                case Section.account:
                    return indexPath.row == addAccountRow || isAccountList;
                case Section.fix:
                    if (item.connection?.isOnComputer ?? false)
                    {
                        return desktopIssue is DesktopIssue.whatsappReconnect or DesktopIssue.telegramReconnect;
                    }
                    return !isDesktopConnecting && (desktopIssue?.hasAction ?? false);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Permission rows skip the controller when the tapped level is already checked. Reads
        /// default to always when there is no connection, matching the checkmark logic in cell.
        /// </summary>
        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            if (busy)
            {
                return;
            }
            switch (sections[indexPath.section])
            {
                case Section.account:
                    if (indexPath.row == addAccountRow)
                    {
                        controller.addAccount();
                        return;
                    }
                    if (isAccountList && indexPath.row < accountRows.Count)
                    {
                        openAccount(accountRows[indexPath.row]);
                    }
                    break;
                case Section.connect:
                    controller.connect();
                    break;
                case Section.fix:
                    controller.fixDesktopIssue();
                    break;
                case Section.reads:
                {
                    ConnectorPermission level = levels[indexPath.row];
                    if (level == (item.connection?.toolReads ?? ConnectorPermission.always))
                    {
                        return;
                    }
                    controller.setReadToolCalls(level);
                    break;
                }
                case Section.writes:
                {
                    ConnectorPermission level = levels[indexPath.row];
                    if (level == writePolicy)
                    {
                        return;
                    }
                    controller.setWriteToolCalls(level);
                    break;
                }
                case Section.tools:
                {
                    ConnectorPermission level = levels[indexPath.row];
                    if (level == toolsPolicy)
                    {
                        return;
                    }
                    controller.setToolCalls(level);
                    break;
                }
                // The disconnect section always acts on item.
                case Section.disconnect:
                    controller.confirmDisconnect(item);
                    break;
            }
        }

        public override int numberOfSections(AETableView tableView)
        {
            return sections.Count;
        }

        /// <summary>
        /// The fix section can have zero rows when no action applies, which leaves only its header
        /// and footer.
        /// </summary>
        public override int numberOfRows(AETableView tableView, int section)
        {
            switch (sections[section])
            {
                case Section.reads:
                case Section.writes:
                case Section.tools:
                    return levels.Length;
                case Section.account:
                    return accountRows.Count + (canAddAccount ? 1 : 0);
                case Section.fix:
                    return showsFixAction ? 1 : 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// One reusable cell type serves every section, configured by the load call.
        /// </summary>
        public override UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            ConnectorDetailCell cell = tableView.dequeue<ConnectorDetailCell>("cell", () => new ConnectorDetailCell());
            Section section = sections[indexPath.section];

            switch (section)
            {
                case Section.account:
                {
                    // The row index is captured for the disconnect closure, which is attached only
                    // to an account row of a single-account view while not busy.
                    bool isAdd = indexPath.row == addAccountRow;
                    ConnectorCatalogItem account = isAdd ? null : accountRows[indexPath.row];
                    bool opensAccount = !isAdd && isAccountList;
                    int row = indexPath.row;
                    cell.load(
                        account != null ? accountTitle(account) : "Add Account".localized,
                        isAdd ? Theme.checkmarkTint : Theme.textBold,
                        account != null ? accountCaption(account) : null,
                        isAdd,
                        opensAccount ? AETableViewCell.Accessory.disclosureIndicator : AETableViewCell.Accessory.none,
                        isAdd || opensAccount || busy || account == null ? null : () => disconnectTapped(row),
                        account != null ? accountTitle(account) : null,
                        false);
                    break;
                }
                case Section.reads:
                case Section.writes:
                case Section.tools:
                {
                    ConnectorPermission level = levels[indexPath.row];
                    // The checkmark goes on the level that matches the section's current policy,
                    // using the same defaults as didSelectRow.
                    ConnectorPermission current = section switch
                    {
                        Section.writes => writePolicy,
                        Section.tools => toolsPolicy,
                        _ => item.connection?.toolReads ?? ConnectorPermission.always,
                    };
                    cell.load(
                        level.title,
                        Theme.textBold,
                        null,
                        false,
                        level == current ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none,
                        null,
                        null,
                        true);
                    break;
                }
                default:
                {
                    // The connect row reads Reconnect for the disconnecting, disconnected and
                    // error statuses.
                    bool isReconnect = item.connection?.status is ConnectorStatus.disconnecting
                        or ConnectorStatus.disconnected
                        or ConnectorStatus.error;

                    if (section == Section.fix && (item.connection?.isOnComputer ?? false))
                    {
                        cell.load("Reconnect".localized, Theme.checkmarkTint, null, false, AETableViewCell.Accessory.none, null, null, false);
                    }
                    else if (section == Section.fix)
                    {
                        string actionTitle = isDesktopConnecting
                            ? "Connecting…".localized
                            : desktopIssue?.actionTitle
                                ?? (item.isMacOffline ? "Mac offline".localized : "Needs attention".localized);
                        // The action text is tinted only when canSelectRow would allow the tap.
                        Windows.UI.Color color = !isDesktopConnecting && (desktopIssue?.hasAction ?? false)
                            ? Theme.checkmarkTint
                            : Theme.textBold;
                        cell.load(actionTitle, color, null, false, AETableViewCell.Accessory.none, null, null, false);
                    }
                    else
                    {
                        cell.load(
                            section == Section.connect ? (isReconnect ? "Reconnect" : "Connect").localized : "Disconnect".localized,
                            section == Section.connect ? Theme.checkmarkTint : ColorAcheron.rgb(0xFF3B30u),
                            null,
                            false,
                            AETableViewCell.Accessory.none,
                            null,
                            null,
                            false);
                    }
                    break;
                }
            }
            return cell;
        }

        /// <summary>
        /// The kinds of section that sections arranges; callbacks switch on these values, never on
        /// fixed section indexes.
        /// </summary>
        public enum Section
        {
            account = 0,
            connect = 1,
            fix = 2,
            reads = 3,
            writes = 4,
            tools = 5,
            disconnect = 6,
        }
    }
}
