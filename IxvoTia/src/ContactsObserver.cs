using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

#nullable enable

namespace IxvoTia;

public class ContactsObserver: Observer<Contact> {
    public readonly Published<List<Contact>> contactsFlow = new([]);
    public readonly Published<List<ContactGroup>> contactGroupsFlow = new([]);
    public readonly Published<bool> isSyncingFlow = new(false);

    public List<Contact> contacts {
        get => contactsFlow.value;
        private set => contactsFlow.value = value;
    }
    public List<ContactGroup> contactGroups {
        get => contactGroupsFlow.value;
        private set => contactGroupsFlow.value = value;
    }
    public bool isSyncing {
        get => isSyncingFlow.value;
        private set => isSyncingFlow.value = value;
    }

    // Keyed by Contact.phoneKey so lookups are O(1). Rebuilt in onIndexLoaded.
    Dictionary<string, Contact> phoneKeyIndex = new();

    // Derivation scratch state. The sort and grouping in onIndexLoaded run on this serial queue. The published
    // display state is never mutated off-main; it is assigned from one main.async hop, and deriveGeneration lets
    // a derive that was superseded by a newer one discard its result.
    readonly DispatchQueue deriveQueue = DispatchQueue.serial("ContactsObserver.derive");
    int deriveGeneration;

    // Device metadata (avatar path, lookup key) applied to a contact when it is loaded, keyed by phone key.
    public static Dictionary<string, ContactDeviceMetadata> deviceMetadataIndex = new();

    // Contact thumbnails keyed by ContactDeviceMetadata.lookup.
    public static Dictionary<string, Image> thumbnailsIndex = new();

    public readonly Published<int> thumbnailsVersionFlow = new(0);

    public int thumbnailsVersion {
        get => thumbnailsVersionFlow.value;
        private set => thumbnailsVersionFlow.value = value;
    }

    public Contact? contact(string phoneKey) {
        return phoneKeyIndex.GetValueOrDefault(phoneKey);
    }

    public ContactGroup? group(Contact contact) {
        return contactGroupIndex.GetValueOrDefault(contact.groupingKey);
    }

    // Keyed by ContactGroup.id, which matches its members' Contact.groupingKey. Rebuilt in onIndexLoaded.
    Dictionary<string, ContactGroup> contactGroupIndex = new();

    public void removeContactGroup(ContactGroup contactGroup) {
        foreach (var contact in contactGroup.contacts) {
            index.Remove(contact.contactKey);
        }
        // The group remains in contactGroupIndex and the published lists until the queued derive
        // publishes.
        onIndexLoaded();
    }

    public override void initialLoad(Action<List<Contact>> complete) {
        DaltaliaAPI.fetchContacts(raws => {
            var contacts = raws.Select(raw => new Contact(raw)).ToList();
            DispatchQueue.main.async(() => {
                complete(contacts);
            });
        });
    }

    public override void onIndexLoaded() {
        var loadedContacts = index.Values.ToList();
        // Device metadata is applied on the calling thread before the derive is queued, so the
        // background work sees already loaded contacts.
        foreach (var contact in loadedContacts) {
            contact.load(contact.phoneKey is {} phoneKey ? deviceMetadataIndex.GetValueOrDefault(phoneKey) : null);
        }

        // A newer onIndexLoaded supersedes an unfinished one: the newest hop assigns from a complete pair,
        // and an older hop (still queued, not cancellable) sees a stale generation and discards.
        deriveGeneration += 1;
        int generation = deriveGeneration;
        deriveQueue.async(() => {
            // Ordinal descending by name; contacts sharing a phone key keep the one that comes
            // last in this order in newIndex.
            var sortedContacts = loadedContacts.OrderByDescending(contact => contact.name, StringComparer.Ordinal).ToList();

            var newIndex = new Dictionary<string, Contact>();
            foreach (var contact in sortedContacts) {
                if (contact.phoneKey is {} phoneKey) {
                    newIndex[phoneKey] = contact;
                }
            }

            var groups = sortedContacts
                .GroupBy(contact => contact.groupingKey)
                .Select(members => {
                    var group = new ContactGroup(members.ToList());
                    return (group, group.displayName);
                })
                .OrderByDescending(entry => entry.displayName, StringComparer.Ordinal)
                .Select(entry => entry.group)
                .ToList();

            DispatchQueue.main.async(() => {
                // Checked on the main thread, where deriveGeneration is incremented, so the
                // comparison never races the increment.
                if (deriveGeneration != generation) {
                    return;
                }
                // All four published values are assigned together in one hop, so readers never see
                // an index from one derive and lists from another.
                phoneKeyIndex = newIndex;
                contactGroupIndex = groups.ToDictionary(group => group.id);
                contacts = sortedContacts;
                contactGroups = groups;
            });
        });
    }

    public bool hasContactsPermission() {
        return false;
    }

    public void syncContacts() {
        if (isSyncing) return;
    }

    public List<Contact> fiveFilteredContacts(string searchText) {
        var groups = searchText.Length == 0
            ? contactGroups
            : contactGroups.Where(group => group.displayName.ToLowerInvariant().Contains(searchText.ToLowerInvariant()))
            .ToList();

        return groups.Take(5).Select(group => group.primaryContact).ToList();
    }

    public static void loadContactThumbnailsFromDevice(Action? completion = null) {
        completion?.Invoke();
    }
}

#nullable restore
