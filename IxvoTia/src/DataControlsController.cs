/*
 * Sends data-control choices to the server through DaltaliaAPI and, on success, applies them to
 * the locally observed state. The view controller assigns vc, so that a failed account deletion
 * can close its loading sheet and show an error.
 */
using System.Linq;

namespace IxvoTia {

public class DataControlsController {
    public DataControlsViewController vc;

    public void onPersonalizeWithMemoriesToggled(bool on) {
        DaltaliaAPI.setPersonalizeWithMemories(on, () => {
            Log.print("success");
        }, () => {
            Log.print("failure");
        });
    }

    public void onContactsAutosaveToggled(bool on) {
        DaltaliaAPI.setContactsAutosave(on, () => {
            Log.print("success");
        }, () => {
            Log.print("failure");
        });
    }

    public void onArchiveAllChats() {
        DaltaliaAPI.archiveAllChats(() => {
            // Local assistants are marked archived only after the server succeeds, and
            // onIndexLoaded then republishes the index.
            foreach (var assistant in Observers.assistants.index.Values.Where(assistant => !assistant.deleted && !assistant.archived)) {
                assistant.raw.archived = true;
            }
            Observers.assistants.onIndexLoaded();
        }, () => {
            Log.print("failure");
        });
    }

    public void onArchiveAllConversations() {
        DaltaliaAPI.archiveAllConversations(() => {
            // Deleted, active and already-archived calls are skipped. Because flags?.archived ==
            // false is false when flags is null, calls without flags are skipped too.
            foreach (var call in Observers.calls.index.Values.Where(call => !call.raw.deleted && call.raw.body.flags?.archived == false && !call.isActive()).ToList()) {
                call.raw = call.raw.withArchived(true);
            }
            Observers.calls.onIndexLoaded();
        }, () => {
            Log.print("failure");
        });
    }

    public void onDeleteAccount() {
        DaltaliaAPI.deleteAccount(() => {
            UserDefaults.standard.removeAll();
            Daltalia.logout();
        }, () => {
            // The error alert is passed as the dismissal completion, so it appears after the
            // loading sheet is gone; with no vc, nothing is shown.
            vc?.hideLoading(showError);
        });
    }

    private void showError() {
        if (vc == null) return;

        var alert = new Alert(
            StringAcheron.localized("Error"),
            StringAcheron.localized("Failed to delete account. Please try again."),
            Alert.Style.actionSheet
        );
        alert.addAction(StringAcheron.localized("OK"), Alert.ActionStyle.@default, null);
        alert.present(vc);
    }
}

}
