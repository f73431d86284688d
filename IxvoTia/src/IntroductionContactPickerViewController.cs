/*
 * Shows a searchable list of contact groups and reports the tapped group through a callback once
 * the picker has closed. rebuildGroups takes the observed contact groups, drops excluded groups
 * and any group holding the user's own number, and sorts the rest by name. reload then narrows
 * that list by the search query and refreshes the table and the empty label. A contact-group
 * change or a search edit reruns these steps, and every row reads from the narrowed list.
 */
namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

public class IntroductionContactPickerViewController : SettingsTableViewController {
    readonly Action<ContactGroup> onSelected;
    /// <summary>
    /// Group ids to leave out; a null argument becomes an empty set, so lookups never need a null
    /// check.
    /// </summary>
    readonly HashSet<string> excluding;
    readonly Func<ContactGroup, string>? status;
    readonly SearchBar searchBar = new();
    readonly Acheron.Label emptyLabel = new() { numberOfLines = 0 };
    string query = "";
    List<ContactGroup> allGroups = [];
    List<ContactGroup> contactGroups = [];

    public IntroductionContactPickerViewController(Action<ContactGroup> onSelected, HashSet<string>? excluding = null, Func<ContactGroup, string?>? status = null) : base(true) {
        this.onSelected = onSelected;
        this.excluding = excluding ?? [];
        this.status = status;
    }

    void rebuildGroups() {
        // A group holding the user's own number is hidden; the phoneKey null check means a contact
        // without a key never matches, even when the user's key is null too.
        var userPhoneKey = StringDaltalia.toE164(Observers.user.phoneNumber);
        allGroups = [.. Observers.contacts.contactGroups
            .Where(group => !group.contacts.Any(contact =>
                contact.phoneKey != null && contact.phoneKey == userPhoneKey) && !excluding.Contains(group.id))
            .OrderBy(group => group.displayName, StringComparer.Create(Acheron.Localization.locale, ignoreCase: true))];
        reload();
    }

    void reload() {
        // An empty query shows allGroups itself. Otherwise a group stays if its name or any
        // contact's phone number contains the trimmed query, ignoring case; for example, "555"
        // keeps every group with a number containing 555.
        contactGroups = query.Length == 0
            ? allGroups
            : [.. allGroups.Where(group =>
                group.displayName.Contains(query, StringComparison.CurrentCultureIgnoreCase)
                || group.contacts.Any(contact => contact.phoneNumber.Contains(query, StringComparison.CurrentCultureIgnoreCase)))];
        tableView.reloadData();
        updateEmptyState();
    }

    void updateEmptyState() {
        emptyLabel.isHidden = contactGroups.Count > 0;
        // The text tells an empty source list apart from a search that found nothing.
        emptyLabel.text = query.Length == 0
            ? "No contacts are available.".localized
            : "No contacts found.".localized;
    }

    void onCancelTapped() {
        ViewControllerDaltalia.dismissPageSearch(this, searchBar);
        dismiss();
    }

    void updateSearchResults(string text) {
        query = text.Trim();
        reload();
    }

    public override void setupSubviews() {
        base.setupSubviews();
        title = "Choose a Contact".localized;
        navigationItem.leftBarButtonItem = new BarButtonItem("Cancel".localized, style: BarButtonItem.Style.plain, action: onCancelTapped);
        searchBar.placeholder = "Search Contacts".localized;
        searchBar.applyCapsuleField();
        searchBar.onTextChange = updateSearchResults;
        this.configureSearchPlacement(searchBar);
        tableView.separatorColor = Theme.textSubtle.alpha(0.16);
        emptyLabel.isHidden = true;
        view.addSubview(emptyLabel);
        // Rebuilds on every contact-group change; the direct call after it fills the list for
        // first display.
        Observers.contacts.contactGroupsFlow.sink(scope, _ => rebuildGroups());
        rebuildGroups();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        emptyLabel.pen = new Pen(FontDaltalia.regular(16 * Units.S), Theme.textSubtle, Alignment.center);
        emptyLabel.center(0, 0, tableView.width - Units.s(64), Units.s(140));
    }

    public override int numberOfRows(AETableView tableView, int section) => contactGroups.Count;

    public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath) {
        var group = contactGroups[indexPath.row];
        // An injected status wins; with no status function, or when it returns null, the label
        // falls back to the group's introduction mode, and a group lacking one shows Off.
        var status = this.status?.Invoke(group) ?? (group.introduction?.introductionMode ?? IntroductionMode.off) switch {
            IntroductionMode.inherit => "Uses Default".localized,
            IntroductionMode.custom => "Custom".localized,
            _ => "Off".localized,
        };
        var cell = tableView.dequeue("contact", () => new IntroductionContactCell());
        cell.load(group, status);
        return cell;
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath) => Units.s(68);
    public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
        var group = contactGroups[indexPath.row];
        ViewControllerDaltalia.dismissPageSearch(this, searchBar);
        // The group is read before dismissing, and onSelected runs only in the dismissal
        // completion, so the caller acts after the picker is gone.
        dismiss(completion: () => onSelected(group));
    }
}
