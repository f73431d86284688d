/*
 * Removes a contact group locally, then deletes its contacts on the server, first deleting any
 * intro recording stored for the group's primary contact.
 */
namespace IxvoTia {
public class ContactsController {
    public ContactsViewController vc;

    public void onSyncedTapped() {
        Log.print("onSyncedTapped");
        Observers.contacts.syncContacts();
    }

    public void onDeleteContactGroup(ContactGroup contactGroup) {
        Observers.contacts.removeContactGroup(contactGroup);

        var rec = contactGroup.introduction?.recordingValue;
        if (rec == null) {
            deleteContacts();
            return;
        }

        // Best-effort server intro cleanup before deleting the contact
        DaltaliaAPI.deleteIntroRecording(IntroductionScope.contact(contactGroup.primaryContact.raw.id), deleteContacts, _ => deleteContacts());

        void deleteContacts() {
            // Each contact is deleted with its own request, and the outcomes are only logged.
            foreach (var contact in contactGroup.contacts) {
                DaltaliaAPI.delete(contact, () => {
                    Log.print("delete succeeded");
                }, () => {
                    Log.print("Failed to delete contact");
                });
            }
        }
    }
}

} // namespace IxvoTia
