/*
 * Shows four settings sections: the memories and contacts-autosave toggles, two archive-all
 * actions and account deletion. The sections array drives section and row counts, footers, cells
 * and taps, each indexed by section and then by row. Toggles call DataControlsController directly,
 * while the archive and delete rows first show a confirmation alert. Account deletion may pass
 * through a call-forwarding sheet, then shows a loading sheet and calls the controller, which
 * later closes that sheet through hideLoading.
 */
using Acheron;

namespace IxvoTia {

public class DataControlsViewController : SettingsTableViewController {
    public readonly DataControlsController controller;
    /// <summary>
    /// Holds the loading sheet currently presented, or null; showLoading and hideLoading use it so
    /// that at most one is shown.
    /// </summary>
    private AEViewController loadingModal;

    /// <summary>
    /// All headers are empty; a null footer means the section gets no footer view and zero footer
    /// height.
    /// </summary>
    private readonly (string header, SettingsItem[] items, string footer)[] sections;

    public override bool showsFringeOnTabSwitch => true;

    public DataControlsViewController() : base(true) {
        controller = new DataControlsController();
        sections = new (string, SettingsItem[], string)[] {
            (
                "",
                new[] {
                    SettingsItem.dcMemories,
                },
                StringAcheron.localized("Allow Daltalia to remember useful details. You can manage which memories Daltalia keeps or forgets under Memories in Profile.")
            ), (
                "",
                new[] {
                    SettingsItem.dcContacts,
                },
                StringAcheron.localized("Daltalia can automatically create and update contacts for you.")
            ), (
                "",
                new[] {
                    SettingsItem.dcArchiveChats,
                    SettingsItem.dcArchiveConversations,
                },
                null
            ), (
                "",
                new[] {
                    SettingsItem.dcDelete
                },
                null
            ),
        };
    }

    /// <summary>
    /// Confirmation for archiving assistants: Cancel does nothing, and only Archive All reaches the
    /// controller.
    /// </summary>
    private void showArchiveChatsConfirmation() {
        var alert = new Alert(
            StringAcheron.localized("Archive All") + " " + StringAcheron.localized("Assistants"),
            StringAcheron.localized("You can view archived items in Profile."),
            Alert.Style.actionSheet
        );

        alert.addAction(StringAcheron.localized("Cancel"), Alert.ActionStyle.cancel, null);

        alert.addAction(StringAcheron.localized("Archive All"), Alert.ActionStyle.destructive, () => {
            controller.onArchiveAllChats();
        });

        alert.present(this);
    }

    /// <summary>
    /// Same confirmation shape for calls, leading to onArchiveAllConversations.
    /// </summary>
    private void showArchiveConversationsConfirmation() {
        var alert = new Alert(
            StringAcheron.localized("Archive All") + " " + StringAcheron.localized("Calls"),
            StringAcheron.localized("You can view archived items in Profile."),
            Alert.Style.actionSheet
        );

        alert.addAction(StringAcheron.localized("Cancel"), Alert.ActionStyle.cancel, null);

        alert.addAction(StringAcheron.localized("Archive All"), Alert.ActionStyle.destructive, () => {
            controller.onArchiveAllConversations();
        });

        alert.present(this);
    }

    private void showDeleteAccountConfirmation() {
        // With call forwarding active, the DisableForwardingViewController sheet is shown first,
        // and the final confirmation comes from its onForwardingDisabled callback.
        if (!Observers.userDefaults.isCallForwardingActive) {
            presentFinalDeleteConfirmation();
            return;
        }

        var vc = new DisableForwardingViewController();
        vc.modalPresentationStyle = ModalPresentationStyle.overFullScreen;
        vc.isModalInPresentation = true;
        vc.onForwardingDisabled = presentFinalDeleteConfirmation;
        vc.sheetDetents = [SheetDetent.@fixed(DisableForwardingViewController.preferredHeight)];
        base.present(vc);
    }

    private void presentFinalDeleteConfirmation() {
        var alert = new Alert(
            StringAcheron.localized("Delete Account"),
            StringAcheron.localized("Are you sure you want to delete your account? This action cannot be undone."),
            Alert.Style.actionSheet
        );
        alert.addAction(StringAcheron.localized("Cancel"), Alert.ActionStyle.cancel, null);
        alert.addAction(StringAcheron.localized("Delete"), Alert.ActionStyle.destructive, () => {
            // The loading sheet goes up before the request is sent, so it covers the screen while
            // the server works.
            showLoading(StringAcheron.localized("Deleting account…"));
            controller.onDeleteAccount();
        });
        alert.present(this);
    }

    public void showLoading(string message) {
        // A second call while a sheet is up does nothing, so repeated requests never stack sheets.
        if (loadingModal != null) return;
        var vc = new LoadingSheetViewController(message);
        vc.modalPresentationStyle = ModalPresentationStyle.overFullScreen;
        vc.isModalInPresentation = true;
        vc.sheetDetents = [SheetDetent.@fixed(LoadingSheetViewController.preferredHeight)];
        loadingModal = vc;
        base.present(vc);
    }

    public void hideLoading(System.Action completion = null) {
        var modal = loadingModal;
        if (modal == null) {
            // With no sheet to dismiss, the completion still runs at once, so a failure alert
            // passed here is shown anyway.
            completion?.Invoke();
            return;
        }
        // Cleared before dismissing, so a later showLoading can present a new sheet even before
        // this dismissal finishes.
        loadingModal = null;
        modal.dismiss(true, completion);
    }

    public override void setupSubviews() {
        base.setupSubviews();

        // The back-reference lets the controller close the loading sheet and present its error
        // alert on this screen.
        controller.vc = this;
        title = StringAcheron.localized("Data Controls");

        tableView.separatorColor = Theme.separator;
        tableView.rowHeight = Units.s(56);
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath) => Units.s(42);

    public override Microsoft.UI.Xaml.UIElement viewForFooter(AETableView tableView, int section) {
        // A null footer yields no view, and heightForFooter returns 0 for the same section.
        var footer = sections[section].footer;
        if (footer == null) return null;
        return new SettingsSectionFooterView(footer, tableView);
    }

    public override double heightForFooter(AETableView tableView, int section) {
        var footer = sections[section].footer;
        return footer == null ? 0 : SettingsSectionFooterView.height(footer, tableView);
    }

    public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
        // The tapped item's label is logged for every row; toggle rows have no case and do nothing
        // further here.
        var item = sections[indexPath.section].items[indexPath.row];
        Log.print("Tapped: " + item.display.label);

        switch (item) {
        case SettingsItem.DcArchiveChats:
            showArchiveChatsConfirmation();
            break;
        case SettingsItem.DcArchiveConversations:
            showArchiveConversationsConfirmation();
            break;
        case SettingsItem.DcDelete:
            showDeleteAccountConfirmation();
            break;
        }
    }

    public override int numberOfSections(AETableView tableView) => sections.Length;
    public override int numberOfRows(AETableView tableView, int section) => sections[section].items.Length;

    public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath) {
        var cell = tableView.dequeue("cell", () => new SettingsCell());
        var item = sections[indexPath.section].items[indexPath.row];
        cell.load(item);

        // Cells are reused, so the toggle state is set from Observers.user each time the cell is
        // produced rather than kept.
        if (item == SettingsItem.dcMemories) {
            cell.toggle.isOn = Observers.user.personalization;
            // Flipping a toggle goes straight to the server through the controller, and its result
            // is only logged.
            cell.onToggled = on => controller.onPersonalizeWithMemoriesToggled(on);
        } else if (item == SettingsItem.dcContacts) {
            cell.toggle.isOn = Observers.user.contacts_autosave_enabled;
            cell.onToggled = on => controller.onContactsAutosaveToggled(on);
        }

        return cell;
    }
}

}
