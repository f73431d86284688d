/*
 * Builds the settings list as a table: it assembles sections of settings items, filters them by
 * search text, renders each row and turns row taps into SettingsController calls or a detail view.
 * One instance works in two modes chosen by usesDesktopSidebar, which changes table style, row
 * height, colors, headers, footers and selection handling. numberOfSections recomputes the cached
 * sections on each reload, and the other data-source and delegate methods index into that cache.
 * Notification status changes and subscription changes are observed so the toggle and the list
 * stay current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acheron;
using Windows.UI;
using Windows.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using IndexPath = Acheron.IndexPath;

namespace IxvoTia
{
    public class SettingsViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
    {
        public readonly SettingsController controller = new SettingsController();

        /// <summary>
        /// Must be set before tableView is first read, because the lazy table fixes its style when
        /// it is created; load, layout and cell styling also branch on it.
        /// </summary>
        public bool usesDesktopSidebar = false;
        /// <summary>
        /// Drives row highlighting only in sidebar mode; didSelectRow updates it.
        /// </summary>
        public SettingsItem selectedItem = SettingsItem.account;
        public Action<AEViewController> onShowDetail;
        public Action onNotificationsSelected;
        public Action onReselectDetail;

        public override bool showsFringeOnTabSwitch => !usesDesktopSidebar;

        /// <summary>
        /// Prefers the host's onShowDetail callback, otherwise pushes onto the navigation
        /// controller, and does nothing when neither exists.
        /// </summary>
        public void showDetail(AEViewController detail)
        {
            if (onShowDetail != null)
                onShowDetail(detail);
            else
                navigationController?.pushViewController(detail, true);
        }

        SettingsHeaderView _headerView;
        public SettingsHeaderView headerView => _headerView ?? (_headerView = new SettingsHeaderView(controller));
        public SettingsFooterView footerView;

        AETableView _tableView;
        /// <summary>
        /// Created on first access with a style chosen from usesDesktopSidebar; later changes to
        /// that flag do not restyle it.
        /// </summary>
        public AETableView tableView => _tableView ?? (_tableView = new AETableView(usesDesktopSidebar ? AETableView.Style.plain : AETableView.Style.insetGrouped));

        /// <summary>
        /// Snapshot taken in numberOfSections; rows, cells, footers, selection and the notification
        /// toggle all index into it, so it has to match what the table last loaded.
        /// </summary>
        List<List<SettingsItem>> sections = new List<List<SettingsItem>>();
        string _searchText = "";
        public string searchText
        {
            get => _searchText;
            // Every assignment reloads the table, which reruns numberOfSections and so applies the
            // new filter.
            set
            {
                _searchText = value;
                tableView.reloadData();
            }
        }

        bool isSubscribed => Observers.appStore.isPaidSubscriber;

        /// <summary>
        /// With non-empty search text, keeps rows whose display title (Item2) contains the text
        /// under the current locale's comparison, ignoring case and diacritics, then drops sections
        /// left empty. Dropping sections shifts indices, so the header moves to whichever section
        /// becomes index 0.
        /// </summary>
        List<List<SettingsItem>> filteredSections =>
            searchText.Length > 0 ?
                allSections
                    .Select(rows => rows
                        .Where(item => Localization.locale.CompareInfo.IndexOf(item.display.Item2, searchText, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
                        .ToList()).
                    Where(rows => rows.Count > 0).
                    ToList() :
            allSections;
        /// <summary>
        /// Built fresh on each read. Subscription appears only for non-subscribers and
        /// inviteFriends only outside sidebar mode, so a subscribed sidebar gets eight sections and
        /// an unsubscribed non-sidebar list gets ten.
        /// </summary>
        List<List<SettingsItem>> allSections
        {
            get
            {
                var sections = new List<List<SettingsItem>>();
                if (!isSubscribed)
                {
                    sections.Add(new List<SettingsItem> {
                        SettingsItem.subscription,
                    });
                }
                sections.Add(new List<SettingsItem> {
                    SettingsItem.downloadMobile,
                });
                sections.Add(new List<SettingsItem> {
                    SettingsItem.account,
                    SettingsItem.usageBilling,
                });
                if (!usesDesktopSidebar)
                {
                    sections.Add(new List<SettingsItem> {
                        SettingsItem.inviteFriends,
                    });
                }
                sections.Add(new List<SettingsItem> {
                    SettingsItem.memories,
                    SettingsItem.connectors,
                    SettingsItem.callSettings,
                });
                sections.Add(new List<SettingsItem> {
                    SettingsItem.vault,
                    SettingsItem.contacts,
                    SettingsItem.devices,
                });
                sections.Add(new List<SettingsItem> {
                    SettingsItem.notifications,
                    SettingsItem.appearance,
                    SettingsItem.dataControls,
                    SettingsItem.archive,
                });
                sections.Add(new List<SettingsItem> {
                    SettingsItem.getStarted,
                    SettingsItem.helpFAQ,
                });
                sections.Add(new List<SettingsItem> {
                    SettingsItem.x,
                    SettingsItem.instagram,
                    SettingsItem.community,
                });
                sections.Add(new List<SettingsItem> {
                    SettingsItem.termsOfUse,
                    SettingsItem.privacyPolicy,
                });
                return sections;
            }
        }

        void updateNotificationToggle(bool enabled)
        {
            // Stops at the first section holding the notifications row. If cellForRow does not
            // return a SettingsCell there, nothing is animated, and the next cell() call reads the
            // status instead.
            for (var section = 0; section < sections.Count; section++)
            {
                var row = sections[section].IndexOf(SettingsItem.notifications);
                if (row >= 0)
                {
                    if (tableView.cellForRow(new IndexPath(section, row)) is SettingsCell cell)
                        cell.toggle.setOn(enabled, true);
                    return;
                }
            }
        }

        public override void viewDidLoad()
        {
            base.viewDidLoad();
            title = StringAcheron.localized("Settings");
            if (navigationController != null)
                navigationController.navigationBar.titlePen = new Pen(FontDaltalia.book(17 * Units.S), Theme.textTitle, Alignment.center);

            // Set this here to handle iPad sidebar better
            controller.vc = this;

            view.backgroundColor = usesDesktopSidebar ? ColorAcheron.clear : Theme.backMain;

            footerView = new SettingsFooterView(controller);

            // dropFirst skips the first emitted value and removeDuplicates skips repeats, so the
            // toggle animates only on later status changes.
            Observers.notifications.statusFlow
                .dropFirst()
                .removeDuplicates()
                .sink(scope, status => updateNotificationToggle(status == NotificationsObserver.Status.enabled));

            // allSections depends on isSubscribed, so a subscription change reloads to add or
            // remove the subscription section.
            NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange)
                .sink(scope, _ => tableView.reloadData());

            tableView.@delegate = this;
            tableView.dataSource = this;

            tableView.Background = null;
            tableView.cardColor = Theme.backControl;
            tableView.separatorColor = usesDesktopSidebar ? ColorAcheron.clear : Theme.separator;
            tableView.selectionColor = ColorAcheron.alpha(ColorMitra.mitraAccent, 0.24);
            // The first read here creates the header; viewWillAppear loads it again on each
            // appearance.
            headerView.load();
            tableView.rowHeight = usesDesktopSidebar ? Units.s(34) : Units.s(44);
            if (usesDesktopSidebar)
                tableView.contentInsetBottom = Units.s(2);
            view.addSubview(tableView);

            // In sidebar mode the footer is a fixed view pinned in viewDidLayoutSubviews, and
            // viewForFooter never returns it in that mode.
            if (usesDesktopSidebar)
                view.addSubview(footerView);
            view.setNeedsLayout();
        }

        public override void viewDidLayoutSubviews()
        {
            base.viewDidLayoutSubviews();

            if (usesDesktopSidebar)
            {
                // The footer takes the bottom 36 scaled units. The table starts 8 in from the
                // left, is 16 narrower than contentWidth and is 24 shorter than the view.
                footerView.bottom(width: contentWidth(view), height: Units.s(36));
                tableView.topLeft(dx: Units.s(8), width: contentWidth(view) - Units.s(16), height: view.height - Units.s(24));
            }
            else
                tableView.top(width: contentWidth(view), height: view.height);
        }

        public override void viewWillAppear(bool animated)
        {
            base.viewWillAppear(animated);
            headerView.load();
            tableView.reloadData();
        }

        public override void viewWillDisappear(bool animated)
        {
            base.viewWillDisappear(animated);
            // Hides the top fringe only when the table's content offset is below the header
            // image's top edge minus 40 scaled units.
            if (tableView.contentOffset < headerView.imageView.topEdge - Units.s(40))
                topFringeView.alpha = 0;
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            // Sidebar cells take their text, icon and background colors from Theme inside cell(),
            // so a recolor needs a reload to repaint them.
            if (usesDesktopSidebar)
                tableView.reloadData();
        }

        // AETableViewDataSource
        public int numberOfSections(AETableView tableView)
        {
            // The only place the cache is refreshed; the table must ask for the section count
            // before it asks for rows or cells.
            sections = filteredSections;
            return sections.Count;
        }

        public int numberOfRows(AETableView tableView, int section)
        {
            return sections[section].Count;
        }

        // AETableViewDelegate
        public UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // Cells are reused, so sidebar styling and the accessibility status are reassigned on
            // every call; the empty status clears "Selected" from a reused cell.
            var cell = tableView.dequeue<SettingsCell>("cell", () => new SettingsCell());
            var item = sections[indexPath.section][indexPath.row];
            cell.load(item);

            // Notification toggle
            if (item == SettingsItem.notifications)
            {
                // The toggle state is read from the observer each time the cell is produced. This
                // covers rows whose cell was not on hand when updateNotificationToggle ran.
                cell.toggle.isOn = Observers.notifications.status == NotificationsObserver.Status.enabled;
                cell.onToggled = (on) => controller.onNotificationsToggled(on);
            }
            // Haptic toggle
            else if (item == SettingsItem.hapticFeedback)
            {
                cell.toggle.isOn = Observers.userDefaults.hapticFeedbackEnabled;
                cell.onToggled = (on) => Observers.userDefaults.hapticFeedbackEnabled = on;
            }

            if (usesDesktopSidebar)
            {
                var selected = item == selectedItem;
                var subscription = item == SettingsItem.subscription;
                // Colors check the selected state first, then the subscription row, then fall back
                // to the default, so a selected subscription row shows the selection colors.
                cell.textLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), selected ? Theme.textSelect : subscription ? Theme.textTitle : Theme.textBold, Alignment.left);
                cell.iconView.tintColor = selected ? Theme.textSelect : subscription ? Theme.textSubtle : Theme.textBold;
                cell.iconSize = Units.s(16);
                cell.iconPadding = Units.s(10);
                cell.contentInset = Units.s(12);
                cell.clearAccessory();
                cell.rowBackground.isHidden = false;
                cell.rowBackground.backgroundColor = selected ? Theme.backSelect : subscription ? Theme.backControl : ColorAcheron.clear;
                cell.rowBackground.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(subscription ? Theme.separator : ColorAcheron.clear);
                cell.rowBackground.BorderThickness = new Thickness(subscription ? Units.s(0.5) : 0);
                AutomationProperties.SetItemStatus(cell, selected ? StringAcheron.localized("Selected") : "");
            }

            return cell;
        }

        public UIElement viewForHeader(AETableView tableView, int section)
        {
            // Outside sidebar mode only section 0 gets the header, 88 scaled units tall per
            // heightForHeader.
            if (usesDesktopSidebar || section != 0)
                return null;
            return headerView;
        }

        public double heightForHeader(AETableView tableView, int section)
        {
            if (usesDesktopSidebar || section != 0)
                return 0;
            return Units.s(88);
        }

        /// <summary>
        /// In sidebar mode every section but the last gets a divider; with eight sections, sections
        /// 0 to 6 get one.
        /// </summary>
        bool hasGroupDivider(int section) => usesDesktopSidebar && section < sections.Count - 1;

        public UIElement viewForFooter(AETableView tableView, int section)
        {
            if (hasGroupDivider(section))
                return new DesktopSettingsGroupDivider();
            if (usesDesktopSidebar || section != sections.Count - 1)
                return null;
            return footerView;
        }

        public double heightForFooter(AETableView tableView, int section)
        {
            if (hasGroupDivider(section))
                return Units.s(12);
            // Remaining cases: in sidebar mode the last section gets height 0. Outside it, every
            // section but the last gets 12 units of empty spacing, and the last gets footerView at
            // 36.
            if (usesDesktopSidebar || section != sections.Count - 1)
                return usesDesktopSidebar ? 0 : Units.s(12);
            return Units.s(36);
        }

        public void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            var item = sections[indexPath.section][indexPath.row];
            // Tapping the already highlighted sidebar item only notifies the host; it skips
            // reselection and the controller call.
            if (usesDesktopSidebar && item == selectedItem)
            {
                onReselectDetail?.Invoke();
                return;
            }
            // Handled in both modes: highlights the row and shows the download screen through
            // showDetail, bypassing the switch.
            if (item == SettingsItem.downloadMobile)
            {
                var detail = new DesktopMobileDownloadViewController();
                selectedItem = item;
                tableView.reloadData();
                showDetail(detail);
                return;
            }
            // Items in this list still run their controller action but leave the sidebar highlight
            // on the previous selection.
            var detailItems = new[] { SettingsItem.getStarted, SettingsItem.helpFAQ, SettingsItem.x, SettingsItem.instagram, SettingsItem.community, SettingsItem.termsOfUse, SettingsItem.privacyPolicy };
            if (usesDesktopSidebar && !detailItems.Contains(item))
            {
                selectedItem = item;
                tableView.reloadData();
            }
            switch (item)
            {
                case SettingsItem.Notifications:
                    onNotificationsSelected?.Invoke();
                    break;
                case SettingsItem.Subscription:
                    controller.onSubscriptionTapped();
                    break;
                case SettingsItem.Account:
                    controller.onAccountTapped();
                    break;
                case SettingsItem.UsageBilling:
                    controller.onUsageBillingTapped();
                    break;
                case SettingsItem.Appearance:
                    controller.onAppearanceTapped();
                    break;
                case SettingsItem.DataControls:
                    controller.onDataControlsTapped();
                    break;
                case SettingsItem.Archive:
                    controller.onArchiveTapped();
                    break;
                case SettingsItem.Memories:
                    controller.onMemoriesTapped();
                    break;
                case SettingsItem.Vault:
                    controller.onVaultTapped();
                    break;
                case SettingsItem.CallSettings:
                    controller.onCallsTapped();
                    break;
                case SettingsItem.Connectors:
                    controller.onConnectorsTapped();
                    break;
                case SettingsItem.Devices:
                    controller.onDevicesTapped();
                    break;
                case SettingsItem.Contacts:
                    controller.onContactsTapped();
                    break;
                case SettingsItem.InviteFriends:
                    controller.onInviteFriendsTapped();
                    break;
                case SettingsItem.GetStarted:
                    controller.onGetStartedTapped();
                    break;
                case SettingsItem.HelpFAQ:
                    controller.onHelpFAQTapped();
                    break;
                case SettingsItem.X:
                    controller.onXTapped();
                    break;
                case SettingsItem.Instagram:
                    controller.onInstagramTapped();
                    break;
                case SettingsItem.Community:
                    controller.onCommunityTapped();
                    break;
                case SettingsItem.TermsOfUse:
                    controller.onTermsOfUseTapped();
                    break;
                case SettingsItem.PrivacyPolicy:
                    controller.onPrivacyPolicyTapped();
                    break;
                case SettingsItem.AssistantSettings assistant:
                    {
                        // Assistant entries carry an id; a null id leaves the tap without effect.
                        var id = assistant.id;
                        if (id != null)
                            controller.onAssistantTapped(id);
                        break;
                    }
            }
        }

        public static double contentWidth(UIElement view)
        {
            // Caps the width at 680 scaled units; at scale 1, a 900-wide view gives 680 and a
            // 500-wide view gives 500.
            return Math.Min(view.width, Units.s(680));
        }

        public static double actionWidth(UIElement view)
        {
            // 32 scaled units narrower than the view, capped at 240; at scale 1, a 200-wide view
            // gives 168 and a 400-wide view gives 240.
            return Math.Min(view.width - Units.s(32), Units.s(240));
        }
    }

    /// <summary>
    /// Sidebar section footer: a 0.5-unit separator line centered in its bounds and inset 12 units
    /// from each side.
    /// </summary>
    class DesktopSettingsGroupDivider : AEView
    {
        readonly ColorView line = new ColorView(Theme.separator);
        public DesktopSettingsGroupDivider()
        {
            addSubview(line);
        }

        public override void layoutSubviews()
        {
            line.center(height: Units.s(0.5), width: width - Units.s(24));
        }
    }
}
