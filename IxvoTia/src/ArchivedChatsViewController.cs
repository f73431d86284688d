/*
 * Lists archived assistants, filters them by name search and sorts them by most recent activity.
 * The controller fetches data into Observers.assistants, whose change flows trigger recompute.
 * recompute rebuilds the rows snapshot, reloads the table and picks an empty-state message. Every
 * data-source and delegate method indexes into rows. A long press offers unarchive behind a
 * confirmation sheet, and a tap pushes a read-only chat view.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace IxvoTia;

using System.Collections.Generic;
using Acheron;

public class ArchivedChatsViewController :
    DMViewController,
    AETableViewDataSource,
    AETableViewDelegate
{
    public override bool showsFringeOnTabSwitch => true;

    public readonly ArchivedChatsController controller = new();

    private readonly AETableView tableView = new(AETableView.Style.plain);
    private readonly SearchBar searchBar = new();
    private readonly Label nothingLabel = new(null);
    private readonly Label emptyLabel = new(null);
    /// <summary>
    /// Holds the trimmed query; an empty string means no filtering.
    /// </summary>
    private string searchQuery = "";
    /// <summary>
    /// This is the snapshot the table reads. It must change only together with reloadData so that
    /// index paths stay valid.
    /// </summary>
    private List<Assistant> rows = [];
    private List<Assistant> filtered
    {
        get
        {
            var assistants = Observers.assistants.archivedAssistants;
            // With no query this returns the store's list directly. Otherwise matching is
            // case-insensitive in the current culture, so "rob" matches "Robin".
            if (searchQuery.Length == 0) return assistants;
            return assistants.Where(assistant =>
                assistant.name.Contains(searchQuery, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }
    }

    private void recompute()
    {
        // Newest activity comes first.
        rows = filtered.OrderByDescending(assistant => Observers.assistants.lastActivityDate(assistant)).ToList();
        tableView.reloadData();
        
        bool isSearching = searchQuery.Length > 0;
        bool hasArchived = Observers.assistants.archivedAssistants.Count > 0;
        
        // Example: with 3 archived assistants and query "zz" matching none, this shows "No results
        // found.". With 0 archived it shows "Nothing here yet." whatever the query. With archived
        // assistants and no query, rows cannot be empty, so both labels are hidden.
        if (rows.Count == 0 && isSearching && hasArchived)
        {
            nothingLabel.text = "No results found.".localized;
            emptyLabel.text = "Search came up empty.".localized;
            nothingLabel.isHidden = false;
            emptyLabel.isHidden = false;
        }
        else if (!hasArchived)
        {
            nothingLabel.text = "Nothing here yet.".localized;
            emptyLabel.text = "Your archived assistants will appear here.".localized;
            nothingLabel.isHidden = false;
            emptyLabel.isHidden = false;
        }
        else
        {
            nothingLabel.isHidden = true;
            emptyLabel.isHidden = true;
        }
    }

    private void confirmUnarchive(Assistant assistant)
    {
        // An empty name falls back to the localized default in the prompt.
        string name = assistant.name.Length == 0 ? "Daltalia".localized : assistant.name;
        new Alert(null, StringAcheron.format(@"Are you sure you want to unarchive %@?".localized, name), Alert.Style.actionSheet)
            .addAction("Cancel".localized, Alert.ActionStyle.cancel)
            .addAction("Unarchive".localized, Alert.ActionStyle.@default, () =>
            {
                // The list is not changed here; it refreshes once the store reports the unarchive.
                controller.onUnarchiveThreadTapped(assistant);
            })
            .present(this);
    }

    public override void setupSubviews()
    {
        base.setupSubviews();

        title = "Assistants".localized;

        controller.vc = this;
        searchBar.placeholder = StringAcheron.format(@"Search %@".localized, "Assistants".localized.ToLower());
        searchBar.applyCapsuleField();
        searchBar.onTextChange = text =>
        {
            updateSearchResults(text);
        };
        this.configureSearchPlacement(searchBar);

        tableView.Background = null;
        tableView.dataSource = this;
        tableView.@delegate = this;
        tableView.separatorColor = Color.clear;
        tableView.rowHeight = AssistantCell.rowHeight;
        view.addSubview(tableView);

        nothingLabel.isHidden = true;
        view.addSubview(nothingLabel);

        emptyLabel.isHidden = true;
        view.addSubview(emptyLabel);

        // Either a store change or a thread-stats change rebuilds the rows, their order and the
        // empty state.
        Observers.assistants.archivedAssistantsFlow.sink(scope, _ => recompute());
        Observers.messages.threadStatsChanged.sink(scope, _ => recompute());

        // The fetch starts after both subscriptions exist, so its results reach recompute.
        controller.fetchArchivedChats();
    }

    public override void colorSubviews()
    {
        base.colorSubviews();

        tableView.selectionColor = ColorMitra.mitraAccent.alpha(0.24);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        // The pens are rebuilt on each layout pass, so they use the current Units.S scale and
        // Theme colors.
        nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.center);
        emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);

        tableView.top(0, 0, TabletLayout.contentWidth(view.width), view.height);
        tableView.contentInsetTop = safeAreaInsets.top;
        // The bottom inset adds Units.s(64) beyond the safe area so the last row can scroll clear.
        tableView.contentInsetBottom = Screen.safeBottom + Units.s(64);
        nothingLabel.top(0, Units.s(420), Units.s(250), Units.s(20));
        emptyLabel.top(0, Units.s(448.5), Units.s(314), Units.s(20));
    }
    
    private void updateSearchResults(string text)
    {
        // Trimming makes a whitespace-only query count as no search.
        searchQuery = text.Trim();
        recompute();
    }

    public int numberOfSections(AETableView tableView) => 1;
    public int numberOfRows(AETableView tableView, int section) => rows.Count;

    public UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        var threadCell = tableView.dequeue<AssistantCell>("thread", () => new());
        // The second argument is false only for the last row.
        threadCell.load(rows[indexPath.row], indexPath.row < rows.Count - 1);
        return threadCell;
    }

    public bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
    {
        var assistant = rows[indexPath.row];
        new Menu().add("Unarchive".localized, () => confirmUnarchive(assistant), "\ue7b8")
            .present(cell, null, null);
        return true;
    }

    public void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        var chatViewController = new ArchivedChatViewController();
        // The assistant is assigned before the push because ArchivedChatViewController reads it
        // during setup.
        chatViewController.assistant = rows[indexPath.row];
        navigationController?.pushViewController(chatViewController, true);
    }
}
