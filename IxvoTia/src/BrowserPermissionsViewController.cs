/*
 * Builds the Browser settings screen as a grouped table: section 0 holds one switch for browsing
 * from this computer, and each later section lists every permission mode for one browsing step,
 * with a check mark on that step's effective mode. The step(section) mapping ties table sections
 * to steps, and the table callbacks use it to tell the switch section from step sections. Tapping
 * a mode sets it on the step at once, reloads the table, and sends the choice to the service,
 * which can put the old mode back. The switch writes the user default and then refreshes the
 * desktop relay.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia
{
    public class BrowserPermissionsViewController : SettingsTableViewController
    {
        private readonly IReadOnlyList<BrowserPermissionStep> steps = BrowserPermissionStep.allCases;
        private readonly IReadOnlyList<BrowserPermissionMode> modes = BrowserPermissionMode.allCases;

        /// <summary>
        /// Count of sections placed before the step sections; step(section), numberOfSections and
        /// heightForFooter all add or subtract it, so changing it shifts every step section.
        /// </summary>
        const int macSections = 1;

        /// <summary>
        /// Maps a table section to its step, or null for the switch section: with macSections 1,
        /// section 0 gives null and section 2 gives steps[1].
        /// </summary>
        BrowserPermissionStep? step(int section) => section >= macSections ? steps[section - macSections] : null;

        public BrowserPermissionsViewController() : base(true)
        {
        }

        string macNote => (
            "While Mitra is open on this computer, the websites it visits for you see your " +
            "own internet connection, just as they would if you opened them yourself. This " +
            "makes browsing more reliable, since sites work the way they do for you. When " +
            "this computer is off or Mitra is closed, Mitra browses from its secure cloud " +
            "computer instead.").localized;

        static string browseFromHere => "Browse from this computer".localized;

        /// <summary>
        /// Stores the switch value first and then asks the relay to refresh, so the refresh runs
        /// after the new value is stored.
        /// </summary>
        void setBrowseFromThisMac(bool on)
        {
            Observers.userDefaults.browseFromThisMacEnabled = on;
            DesktopBrowsingRelay.shared.refresh();
        }

        void select(BrowserPermissionMode mode, BrowserPermissionStep step)
        {
            var previous = step.mode;
            // Returns only when the tapped mode is already the one shown and was set explicitly; a
            // step with no mode of its own (previous null) still stores and syncs the tapped mode,
            // even when it equals the effective mode.
            if (mode == step.effectiveMode && previous != null) return;  // Already chosen.
            // The choice is applied and drawn before the service answers; previous is kept so the
            // callback below can restore it.
            step.mode = mode;
            tableView.reloadData();

            // Tell the service too. If it refuses, the old choice is put back.
            DaltaliaAPI.syncPermissions(new Dictionary<string, string> { [step.rawValue] = mode.rawValue },
                reason =>
                {
                    // Restores the exact earlier value, so a step that had no explicit mode goes
                    // back to having none.
                    step.mode = previous;
                    tableView.reloadData();

                    var alert = new Alert("Browser".localized, reason, Alert.Style.alert);
                    alert.addAction("OK".localized, Alert.ActionStyle.@default, null);
                    alert.present(this);
                });
        }

        /// <summary>
        /// The explanation for a step.
        /// </summary>
        static string note(BrowserPermissionStep step) => step switch
        {
            BrowserPermissionStep.browsing =>
                "Mitra opens websites in a private cloud browser to look things up, fill forms, and run errands you ask for. With Ask each time, Mitra asks you before starting a browser task.".localized,
            BrowserPermissionStep.signIn =>
                "On sites saved in your Credentials Vault, the browser signs in with your saved login. Mitra never sees the password. With Ask each time, Mitra asks you before signing in.".localized,
            _ =>
                "At checkout the browser pays with the card saved in your Credentials Vault. Mitra never sees the number. With Ask each time, Mitra asks you before anything is paid.".localized,
        };

        /// <summary>
        /// Step sections get that step's explanation; the switch section gets the note about
        /// browsing from this computer.
        /// </summary>
        string footerNote(int section) => this.step(section) is BrowserPermissionStep step
            ? note(step)
            : macNote;

        #region AETableView
        
        public override void setupSubviews()
        {
            base.setupSubviews();
            title = "Browser".localized;
            tableView.separatorColor = Theme.separator;
            tableView.rowHeight = Units.s(42);
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            tableView.headerPen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle);
        }

        public override void viewWillAppear(bool animated)
        {
            base.viewWillAppear(animated);
            // Rebuilds the rows each time the screen shows, so the check marks and the switch
            // reflect the current step modes and the stored switch value.
            tableView.reloadData();
        }

        /// <summary>
        /// Step sections get a header such as "Allow" followed by the step title, lowercased in the
        /// current locale; the switch section has no header text and only a 12-unit gap, as set in
        /// heightForHeader.
        /// </summary>
        public override string titleForHeader(AETableView tableView, int section) =>
        this.step(section) is BrowserPermissionStep step
           ? StringAcheron.format("Allow %@".localized, step.title.ToLower(Localization.locale))
           : null;

        public override double heightForHeader(AETableView tableView, int section) =>
        step(section) != null ? ScreenSettings.desktopHeaderHeight : Units.s(12);

        public override Microsoft.UI.Xaml.UIElement viewForFooter(AETableView tableView, int section) =>
        new SettingsSectionFooterView(footerNote(section), tableView);

        /// <summary>
        /// Adds 20 units under every footer but the last: with three steps there are sections 0 to
        /// 3, so sections 0, 1 and 2 get the gap and section 3 does not.
        /// </summary>
        public override double heightForFooter(AETableView tableView, int section) =>
        SettingsSectionFooterView.height(footerNote(section), tableView) + (section < steps.Count + macSections - 1 ? Units.s(20) : 0);

        /// <summary>
        /// Only mode rows can be selected; the switch row reacts through its own switch instead.
        /// </summary>
        public override bool canSelectRow(AETableView tableView, IndexPath indexPath) => step(indexPath.section) != null;

        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            if (this.step(indexPath.section) is BrowserPermissionStep step)
                select(modes[indexPath.row], step);
        }

        /// <summary>
        /// One section per step plus the switch section in front.
        /// </summary>
        public override int numberOfSections(AETableView tableView) => steps.Count + macSections;

        public override int numberOfRows(AETableView tableView, int section)
        {
            return step(section) != null ? modes.Count : 1;  // The switch, for this computer
        }

        public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            if (this.step(indexPath.section) is not BrowserPermissionStep step)
            {
                // The one setting that is not a step of browsing: where the browsing is done.
                var toggle = tableView.dequeue("toggle", () => new BrowseFromThisMacCell());
                toggle.load(browseFromHere, Observers.userDefaults.browseFromThisMacEnabled);
                // Assigning replaces any handler left from an earlier use of this reused cell, so
                // one toggle calls setBrowseFromThisMac once.
                toggle.onToggled = setBrowseFromThisMac;
                return toggle;
            }

            var cell = tableView.dequeue("cell", () => new DMTableViewCell(AETableViewCell.Style.@default));
            var mode = modes[indexPath.row];
            cell.textLabel.text = mode.title;
            cell.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textBold);
            cell.accessoryTint = Theme.checkmarkTint;
            // The check mark follows effectiveMode, not mode, so a step with no explicit choice
            // still shows one checked row.
            cell.accessoryType = mode == step.effectiveMode ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none;
            return cell;
        }

        #endregion
    }

    /// <summary>
    /// A labeled switch.
    /// </summary>
    class BrowseFromThisMacCell : DMTableViewCell
    {
        readonly Label titleLabel = new Label();
        readonly DaltaliaSwitch toggle = new DaltaliaSwitch();

        public BrowseFromThisMacCell() : base(AETableViewCell.Style.@default)
        {
            addSubview(titleLabel);

            toggle.onTintColor = ColorMitra.mitraSwitch;
            toggle.thumbTintColor = ColorAcheron.white;
            // Forwards each change of the switch to whatever onToggled holds at that moment;
            // nothing is called while it is null.
            toggle.onValueChanged = on => onToggled?.Invoke(on);
            addSubview(toggle);
        }

        public Action<bool> onToggled;

        public void load(string title, bool isOn)
        {
            titleLabel.text = title;
            // Gives the switch the row title as its accessible name, since the label beside it is
            // a separate element.
            AutomationProperties.SetName(toggle, title);
            toggle.setOn(isOn, false);
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();

            titleLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textBold);
            toggle.right(-ScreenSettings.rowInset, 0, DaltaliaSwitch.size.Width, DaltaliaSwitch.size.Height);
            // The title runs from the left inset to 16 units before the switch's leading edge, so
            // its width follows where the switch sits.
            titleLabel.left(ScreenSettings.rowInset, 0, toggle.leadingEdge - ScreenSettings.rowInset - Units.s(16), Units.s(22));
        }
    }
}
