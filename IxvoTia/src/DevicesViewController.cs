/*
 * Builds the account's device list from the observed user and backs a settings table with it.
 * `currentSections` derives the sections fresh on each read. `numberOfSections` stores that result
 * in `sections`, and the other data-source and footer methods index into the stored copy.
 * Selecting a row opens an action sheet through `choose`. Its actions run `update`, which awaits
 * the server call and then triggers a delta poll. The table reloads whenever
 * `Observers.user.userFlow` emits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    /// <summary>
    /// Lists the account's synced devices — primary first, then the rest most-recently-used — and
    /// lets any device be made primary or removed. The table reloads whenever the user changes.
    /// </summary>
    public class DevicesViewController : SettingsTableViewController
    {
        public override bool showsFringeOnTabSwitch => true;

        /// <summary>
        /// Device rows grouped by section, re-derived each time the table reloads: the primary
        /// device leads, then the others, most recently used first.
        /// </summary>
        List<(List<SettingsItem> items, string footnote)> sections = [];
        /// <summary>
        /// Recomputed on every read and read only by `numberOfSections`, so each reload sees the
        /// current user's devices.
        /// </summary>
        List<(List<SettingsItem> items, string footnote)> currentSections
        {
            get
            {
                var user = Observers.user.user?.raw;
                // With no user, the list is empty and no sections result. A device without
                // `lastSeen` counts as `distantPast`, so it sorts after every dated device.
                var devices = (user?.devices ?? [])
                    .OrderByDescending(device => device.lastSeen ?? Date.distantPast).ToList();
                // `Where` keeps the sorted order in both partitions. For example, with A primary
                // and seen yesterday, B seen today and C never seen, the result is `[[A], [B,
                // C]]`.
                var primary = devices.Where(device => device.id == user?.primaryDeviceId).Select(device => SettingsItem.device(device.id)).ToList();
                var others = devices.Where(device => device.id != user?.primaryDeviceId).Select(device => SettingsItem.device(device.id)).ToList();
                var sections = new List<(List<SettingsItem> items, string footnote)>();
                // An empty group adds no section, so section indices shift. With no primary
                // device, section 0 holds the others with their footnote.
                if (primary.Count > 0)
                {
                    sections.Add((primary, "Daltalia uses your primary device for your calendar, reminders, location and Health.".localized));
                }
                if (others.Count > 0)
                {
                    sections.Add((others, "Choose a device to make it primary or remove it. Devices you haven't used in 6 months are removed automatically.".localized));
                }
                return sections;
            }
        }

        public DevicesViewController() : base(true)
        {
        }

        /// <summary>Display name — the user's name for it, else a generic model.</summary>
        public static string name(AccountDevice device)
        {
            // An empty user-given name falls back to the platform. Any platform not listed is
            // named by kind, tablet or not.
            if (device.name.Length > 0) { return device.name; }
            return device.platform switch
            {
                "macos" => "Mac",
                "windows" => "Windows",
                "linux" => "Linux",
                "android" => "Android",
                _ => device.kind == AccountDevice.Kind.tablet ? "iPad" : "iPhone"
            };
        }

        /// <summary>
        /// Any kind other than tablet or computer gets the phone icon.
        /// </summary>
        public static string icon(AccountDevice device) => device.kind switch
        {
            AccountDevice.Kind.tablet => "Tablet",
            AccountDevice.Kind.computer => "Mac",
            _ => "iPhone"
        };

        /// <summary>Relative label for when the device was last used.</summary>
        public static string lastUsed(Date date) =>
            DateRelative.relativeDayFormatted(
                -Math.Max((DateTime.Today - date.instant.LocalDateTime.Date).Days, 0),
                Daltalia.appLocale);

        /// <summary>
        /// Offers only the actions that apply. The primary device has no "Make Primary", and this
        /// install's own device has no "Remove", so a device that is both shows only Cancel.
        /// </summary>
        void choose(AccountDevice device, UIElement cell)
        {
            var isPrimary = device.id == Observers.user.user?.raw.primaryDeviceId;
            var isCurrent = device.id == DaltaliaAPI.deviceId;

            // `sourceView` anchors the action sheet to the tapped cell.
            var alert = new Alert(name(device), style: Alert.Style.actionSheet) { sourceView = cell };
            if (!isPrimary)
            {
                alert.addAction("Make Primary".localized, Alert.ActionStyle.@default,
                    () => update(() => DaltaliaAPI.setPrimaryDevice(device.id)));
            }
            if (!isCurrent)
            {
                alert.addAction("Remove".localized, Alert.ActionStyle.destructive,
                    () => update(() => DaltaliaAPI.forgetDevice(device.id)));
            }
            alert.addAction("Cancel".localized, Alert.ActionStyle.cancel, null);
            alert.present(this);
        }

        /// <summary>
        /// Runs a server request that changes the user's devices, then polls for the change; a
        /// failure is reported in an alert.
        /// </summary>
        async void update(Func<System.Threading.Tasks.Task> change)
        {
            try
            {
                // An exception from the request or from the poll is caught below. This method is
                // `async void` and cannot be awaited, so nothing would surface it to the caller
                // otherwise.
                await change();
                // Runs only after the change succeeds. The table is not reloaded here; it reloads
                // through the `userFlow` subscription.
                Daltalia.deltaPoller.poll();
            }
            catch (Exception)
            {
                new Alert("Error".localized, "Couldn't update your devices. Please try again.".localized, Alert.Style.alert)
                    .addAction("OK".localized, Alert.ActionStyle.@default, null)
                    .present(this);
            }
        }

        public override void setupSubviews()
        {
            base.setupSubviews();
            title = "Devices".localized;

            tableView.rowHeight = Units.s(42);
            // The subscription is tied to `scope`, and every emission reloads the whole table.
            Observers.user.userFlow.sink(scope, _ => tableView.reloadData());
        }

        public override UIElement? viewForFooter(AETableView tableView, int section)
            => new SettingsSectionFooterView(sections[section].footnote, tableView);

        public override double heightForFooter(AETableView tableView, int section)
            => SettingsSectionFooterView.height(sections[section].footnote, tableView);

        public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
            => sections[indexPath.section].items[indexPath.row].display.Item4 == SettingsItem.Accessory.chevron;

        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            // Items that are not devices, or that have no id, do nothing.
            if (sections[indexPath.section].items[indexPath.row] is not SettingsItem.Device { id: not null } item) { return; }
            // Looks the device up again in the current user, because it may have gone since the
            // last reload. If it is missing, the tap is ignored.
            if (Observers.user.user?.raw.devices.FirstOrDefault(candidate => candidate.id == item.id) is not { } device) { return; }
            choose(device, tableView.cellForRow(indexPath)!);
        }

        public override int numberOfSections(AETableView tableView)
        {
            // Refreshes the stored snapshot. This must run before the row, cell and footer calls
            // of a reload, because they index into `sections`.
            sections = currentSections;
            return sections.Count;
        }

        public override int numberOfRows(AETableView tableView, int section) => sections[section].items.Count;

        public override UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // Reuses cells under the `"cell"` identifier and creates one only when none is free.
            var cell = tableView.dequeue<SettingsCell>("cell", () => new SettingsCell());
            cell.load(sections[indexPath.section].items[indexPath.row]);
            return cell;
        }
    }
}
