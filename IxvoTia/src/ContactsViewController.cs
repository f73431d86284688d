/*
 * Shows the contact groups as an alphabetical, sectioned list with search, sync and delete.
 * rebuildSections computes the sections into cachedSections, from the full observer list or from
 * filteredContactGroups while a search is active. The table, the header views and the row lookups
 * all read that cache. After setupSubviews subscribes them, observer flows feed group changes,
 * thumbnail changes and sync state back into the list and the sync button. Sync and delete actions
 * pass through alerts here and are carried out by ContactsController.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acheron;
using SkiaSharp;

namespace IxvoTia {

public class ContactsViewController : ListViewController {
    public readonly ContactsController controller;
    /// <summary>
    /// Null means no search filter is active; otherwise it holds the groups whose names match the
    /// search text.
    /// </summary>
    private List<ContactGroup> filteredContactGroups;

    /// <summary>
    /// Holds each section title with its ordered rows and is rebuilt whenever the source list or
    /// the filter changes; every row object is a ContactGroup.
    /// </summary>
    private List<(string, IReadOnlyList<object>)> cachedSections;

    private readonly BarButtonItem syncItem;

    public override bool showsFringeOnTabSwitch => false;

    public override bool keepsDesktopSearchInSettings => true;
    public override double desktopSearchWidth => Math.Max(0, tableView.width - 2 * tableView.cardInset);

    public ContactsViewController() : base(StringAcheron.localized("Contacts"), "contacts", true) {
        controller = new ContactsController();
        syncItem = new BarButtonItem(null, Image.named("Sync"), null, BarButtonItem.Style.plain, onSyncTapped) {
            accessibilityLabel = StringAcheron.localized("Sync")
        };
    }

    /// <summary>
    /// The argument is not read. While a search is active the filter is re-run against
    /// Observers.contacts.contactGroups; otherwise the sections are rebuilt from that same list.
    /// </summary>
    public void updateContactGroups(List<ContactGroup> contactGroups) {
        if (filteredContactGroups != null && searchBar.text.Length > 0)
            filterContacts(searchBar.text);
        else {
            filteredContactGroups = null;
            rebuildSections();
        }

        dataUpdated();
        tableView.reloadData();
    }

    private void rebuildSections() {
        var source = filteredContactGroups ?? Observers.contacts.contactGroups;
        cachedSections = groupContactsAlphabetically(source);
    }

    private static List<(string, IReadOnlyList<object>)> groupContactsAlphabetically(List<ContactGroup> contactGroups) {
        var grouped = new Dictionary<string, List<ContactGroup>>();

        foreach (var c in contactGroups) {
            // The first text element is taken, not just the first char, so a combined character or
            // surrogate pair stays whole, and it is upper-cased for the current locale; an empty
            // name goes straight to "#".
            string key = c.displayName.Length > 0 ? new StringInfo(c.displayName).SubstringByTextElements(0, 1).ToUpper(Localization.locale) : "#";
            // Anything that does not start with a letter, such as "9 Lives", is grouped under "#".
            string firstChar = char.IsLetter(key, 0) ? key : "#";

            if (!grouped.TryGetValue(firstChar, out var list))
                grouped[firstChar] = list = new List<ContactGroup>();
            list.Add(c);
        }

        var sortedKeys = grouped.Keys.ToList();
        // Keys are in ordinal order with "#" forced last, so keys {"#", "B", "A"} come out as A,
        // B, #.
        sortedKeys.Sort((key1, key2) => key1 == key2 ? 0 : key1 == "#" ? 1 : key2 == "#" ? -1 : string.CompareOrdinal(key1, key2));

        // Within a section, groups are ordered by lower-cased name using ordinal comparison.
        return sortedKeys.Select(key => (key, (IReadOnlyList<object>)grouped[key].OrderBy(group => group.displayName.ToLowerInvariant(), StringComparer.Ordinal).Cast<object>().ToList())).ToList();
    }

    private void filterContacts(string searchText) {
        // Matching is a case-insensitive substring test over the full list, so "ann" matches
        // "Joanna"; a new filter never narrows an earlier filtered result.
        filteredContactGroups = Observers.contacts.contactGroups.Where(contactGroup => contactGroup.displayName.ToLower().Contains(searchText.ToLower())).ToList();
        rebuildSections();
    }

    private void updateSearchResults(string searchText) {
        if (searchText.Length > 0)
            filterContacts(searchText);
        else {
            filteredContactGroups = null;
            rebuildSections();
        }

        tableView.reloadData();
        dataUpdated();
    }

    /// <summary>
    /// Relies on cachedSections matching what the table last loaded, since the section and row
    /// indices address it directly.
    /// </summary>
    private ContactGroup contactGroup(IndexPath indexPath) => (ContactGroup)cachedSections[indexPath.section].Item2[indexPath.row];

    private void onSyncTapped() {
        // A tap during a sync does nothing.
        if (Observers.contacts.isSyncing) return;

        // Without contacts permission, an alert explains syncing from another device instead of
        // starting a sync.
        if (!Observers.contacts.hasContactsPermission()) {
            var alert = new Alert(
                StringAcheron.localized("Sync Contacts"),
                syncElsewhereText,
                Alert.Style.actionSheet
            );
            alert.addAction(StringAcheron.localized("OK"), Alert.ActionStyle.@default, null);
            alert.present(this);
            return;
        }

        controller.onSyncedTapped();
    }

    private void updateSyncButton(bool isSyncing) => syncItem.isEnabled = !isSyncing;

    public override ListCell makeCell() => new ContactCell { controller = controller };

    public override IReadOnlyList<(string, IReadOnlyList<object>)> sectionedRows => cachedSections;

    public override string nothingText {
        get {
            // If groups exist, an empty list means the search filtered them all out, so that
            // message takes priority over the permission explanation.
            if (Observers.contacts.contactGroups.Count > 0)
                return StringAcheron.localized("No contacts found.");
            if (!Observers.contacts.hasContactsPermission())
                return syncElsewhereText;
            return base.nothingText;
        }
    }

    private static string syncElsewhereText => StringAcheron.localized("Linux can't read your contacts. Sync them from the Ixvotia on your phone or Mac and they'll appear here.");

    public override string emptyText {
        get {
            if (Observers.contacts.contactGroups.Count > 0)
                return StringAcheron.localized("Search came up empty.");
            if (!Observers.contacts.hasContactsPermission())
                return syncElsewhereText;
            return base.emptyText;
        }
    }

    public override void setupSubviews() {
        base.setupSubviews();

        title = StringAcheron.localized("Contacts");

        controller.vc = this;

        searchBar.onTextChange = updateSearchResults;
        searchBar.onSearch = () => searchBar.resignFirstResponder();
        navigationItem.rightBarButtonItem = syncItem;
        updateSyncButton(Observers.contacts.isSyncing);

        tableView.Background = null;
        tableView.rowHeight = Units.s(48);

        // Built before the flows are subscribed, so sectionedRows has content before any flow
        // update arrives.
        rebuildSections();

        Observers.contacts.contactGroupsFlow.sink(scope, updateContactGroups);
        // A thumbnail change only reloads the rows; the sections are not rebuilt.
        Observers.contacts.thumbnailsVersionFlow.sink(scope, _ => tableView.reloadData());
        Observers.contacts.isSyncingFlow.sink(scope, updateSyncButton);
    }

    public override Microsoft.UI.Xaml.UIElement viewForHeader(AETableView tableView, int section) => new ContactsSectionHeaderView(cachedSections[section].Item1);

    public override double heightForHeader(AETableView tableView, int section) => Units.s(32);

    public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
        var vc = new ContactDetailViewController(contactGroup(indexPath), true);
        navigationController?.pushViewController(vc);
    }

    public override bool longPressRow(AETableView tableView, IndexPath indexPath, Microsoft.UI.Xaml.UIElement cell) {
        var group = contactGroup(indexPath);

        // A group containing the user's own contact returns false and shows no delete menu.
        if (group.contacts.Any(contact => Contact.isTheUser(contact.phoneKey)))
            return false;

        new Menu().add(StringAcheron.localized("Delete"), () => showDeleteConfirmation(group), glyph: "\ue74d", destructive: true).present(cell);
        return true;
    }

    private void showDeleteConfirmation(ContactGroup contactGroup) {
        // The same check is repeated here, so the user's own group cannot reach the delete alert
        // by this path.
        if (contactGroup.contacts.Any(contact => Contact.isTheUser(contact.phoneKey)))
            return;

        var alert = new Alert(
            StringAcheron.localized("Delete Contact"),
            StringAcheron.format(StringAcheron.localized("Are you sure you want to delete \"%@\"? This cannot be undone."), contactGroup.displayName),
            Alert.Style.actionSheet
        );

        alert.addAction(StringAcheron.localized("Cancel"), Alert.ActionStyle.cancel, null);

        alert.addAction(StringAcheron.localized("Delete"), Alert.ActionStyle.destructive, () => {
            // Only the Delete action removes the group, through ContactsController.
            controller.onDeleteContactGroup(contactGroup);
        });

        alert.present(this);
    }
}

class ContactsSectionHeaderView : AEView {
    private readonly Label label;

    public ContactsSectionHeaderView(string title) {
        label = new Label();

        backgroundColor = Theme.backMain;

        label.text = title;

        addSubview(label);
    }

    public override void layoutSubviews() {
        // The font is rebuilt from Units.S on each layout, so it follows the current scale factor.
        label.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textBold);
        label.topLeft(ScreenSettings.rowInset, Units.s(6), Units.s(200), Units.s(20));
    }
}

} // namespace IxvoTia
