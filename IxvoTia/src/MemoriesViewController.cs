/*
 * Shows the user's saved memories, loose memory strings and knowledge sources as a folder
 * hierarchy built from slash-separated titles, or as a graph map on the root screen. The root
 * instance creates the MemoryStore and MemoriesController; opening a folder pushes a new instance
 * that shares both and is scoped by currentPath, so selection and edits carry across the stack.
 * Data flows from parseMemories (user context into the store) to updateFilteredGroups (folder and
 * search filter), then buildDisplayData (display tuples, sorting) and computeSectionedRows
 * (sections of row objects). The table callbacks all read those rows through row(). Deletes and
 * transfers edit the store locally first, rebuild through updateFilteredGroups, and then notify
 * the controller or the API.
 */
using Acheron;
using Microsoft.UI.Xaml;
using System.Web;

namespace IxvoTia;

public class MemoriesViewController : ListViewController
{
    /// <summary>
    /// Key under which the title sort order is stored as the enum member's name;
    /// loadSavedTitleSortOrder compares the stored string with that name.
    /// </summary>
    private const string titleSortOrderDefaultsKey = "MemoriesViewController.titleSortOrder";

    /// <summary>
    /// Direction applied by compareTitles; descending simply negates the culture-aware comparison
    /// result.
    /// </summary>
    public enum TitleSortOrder
    {
        ascending,
        descending
    }

    /// <summary>
    /// Key for the persisted view mode. Only the root screen reads it, so folder screens keep the
    /// field's default, directory.
    /// </summary>
    private const string viewModeDefaultsKey = "MemoriesViewController.viewMode";

    /// <summary>
    /// Map mode only takes effect on the root screen; the graph is hidden whenever currentPath is
    /// non-empty.
    /// </summary>
    public enum ViewMode
    {
        directory,
        map
    }

    private KeyboardDanceController _dance = null;
    /// <summary>
    /// Keyboard-following composer, created on first access from this controller and its table
    /// view; the factory supplies the composer accessory views whose onSend is wired in
    /// setupSubviews.
    /// </summary>
    private KeyboardDanceController dance => _dance ??= new(this, tableView, () => new ComposerAccessoryView("Tell Daltalia what to remember".localized));

    /// Filtered by title/content search; used as the entry list for `List`.
    public List<MemoryGroup> filteredGroups = [];

    /// Filtered copy of `store.knowledgeSources`; used as the entry list for `List`.
    public List<KnowledgeSource> filteredKnowledgeSources = [];

    // Folder view mode.
    public ViewMode viewMode;
    /// <summary>
    /// Backing field read directly by teardown, so stopping the simulation never creates a graph
    /// view that was never shown.
    /// </summary>
    private MemoryGraphView? _graphView;
    private MemoryGraphView graphView => _graphView ??= new();

    /// <summary>
    /// Subfolder rows produced by the latest computeSectionedRows pass; updateFilteredGroups also
    /// checks it to decide whether an emptied folder screen should pop.
    /// </summary>
    private List<FolderItem> cachedFolders = [];
    /// <summary>
    /// display is the leaf title when not searching and the full title joined with " &gt; " when
    /// searching; full is the real title that fullTitle maps section headers back to.
    /// </summary>
    private List<(string display, string full, string folderPath, MemoryGroup group)> cachedDisplayGroups = [];
    private List<(string display, string full, KnowledgeSource source)> cachedDisplaySources = [];
    /// <summary>
    /// Context string last handed to store.load; parseMemories skips reloading while the user
    /// context still equals it.
    /// </summary>
    private string lastParsedContext = "";
    /// <summary>
    /// Shared by every folder screen pushed from the root, so changes made on one screen are
    /// visible on the others.
    /// </summary>
    public readonly MemoryStore store;
    public readonly MemoriesController controller;
    public readonly AEButton deleteSelectedButton = AEButtonMitra.mitraSystem();
    public readonly string currentPath;   // "" = root, otherwise folder path like "Preferences/food"
    public TitleSortOrder titleSortOrder;

    /// <summary>
    /// Proxies the store's list, so assignments and in-place edits here change the shared store.
    /// </summary>
    public List<MemoryGroup> memoryGroups
    {
        get => store.groups;
        set => store.groups = value;
    }

    /// <summary>
    /// Kept in the store, so the selection flag is shared across the stack of folder screens.
    /// </summary>
    public bool isSelecting
    {
        get => store.isSelecting;
        set => store.isSelecting = value;
    }

    public override bool showsFringeOnTabSwitch => true;

    public override bool keepsDesktopSearchInSettings => true;

    /// <summary>
    /// True while a transfer request or its follow-up refresh is running. It blocks new transfers,
    /// deletions from the button, entering selection, composer sends, long-press menus and
    /// user-flow reparsing, and it hides the composer.
    /// </summary>
    private bool isTransferringMemory;

    /// <summary>
    /// Root screen: creates the store and the controller that every pushed folder screen reuses.
    /// </summary>
    public MemoriesViewController() : base("Saved Memories".localized, "memories", true)
    {
        currentPath = "";
        store = new();
        controller = new() { store = store };
    }

    /// <summary>
    /// Folder screen: the title is the last path component, so "Preferences/food" is titled "food".
    /// It seeds lastParsedContext from the store's serialized context so a later parseMemories
    /// reloads only if the user context differs from the loaded state.
    /// </summary>
    public MemoriesViewController(string path, MemoryStore store, MemoriesController controller) : base(path.Split('/').Last(), "memories", true)
    {
        currentPath = path;
        this.store = store;
        this.controller = controller;
        lastParsedContext = store.serializedContext() ?? "";
    }

    /// <summary>
    /// Trimmed, so a query of only spaces counts as no search everywhere the code tests
    /// searchText.Length.
    /// </summary>
    private string searchText => searchBar.text.Trim();

    public override double desktopSearchWidth => tableView.width - 2 * tableView.cardInset;

    private void onDoneTapped()
    {
        exitSelectionMode();
    }

    private void onDeleteSelectedTapped()
    {
        // No deletion is offered while a transfer is running, because the transfer's own refresh
        // would rewrite the same data.
        if (isTransferringMemory)
        {
            return;
        }

        // With nothing selected the button reads "Delete All" (see updateDeleteButtonTitle), so
        // tapping it asks to clear everything rather than delete a selection.
        if (store.selectedMemories.Count == 0
            && store.selectedSourceTitles.Count == 0)
        {
            showClearAllConfirmation();
        }
        else
        {
            showDeleteSelectedConfirmation();
        }
    }

    public void enterSelectionMode()
    {
        if (isTransferringMemory)
        {
            return;
        }

        // Each entry into selection starts from an empty selection, so picks from an earlier
        // session never carry over.
        isSelecting = true;
        store.selectedMemories = [];
        store.selectedSourceTitles = [];
        syncSelectionUI();
        setSelectionMode(true);
    }

    public void exitSelectionMode()
    {
        // Also the Done button's action; it always empties both selection sets before updating the
        // UI.
        isSelecting = false;
        store.selectedMemories = [];
        store.selectedSourceTitles = [];
        syncSelectionUI();
        setSelectionMode(false);
    }

    private void setSelectionMode(bool selecting)
    {
        // Only visible cells are switched here; cells that scroll in later read isSelecting when
        // cell() configures them.
        foreach (var indexPath in tableView.visibleIndexPaths)
        {
            switch (tableView.cellForRow(indexPath))
            {
                case MemoryCell cell:
                    cell.isInSelectionMode = selecting;
                    if (!selecting) cell.isMemorySelected = false;
                    break;

                case MemoryDocumentCell documentCell:
                    documentCell.isInSelectionMode = selecting;
                    if (!selecting) documentCell.isMemorySelected = false;
                    break;

                case KnowledgeSourceCell sourceCell:
                    sourceCell.isInSelectionMode = selecting;
                    if (!selecting) sourceCell.isMemorySelected = false;
                    break;
            }
        }
    }

    public void syncSelectionUI()
    {
        // Selection mode shows Done plus the transfer button and the delete button; normal mode
        // restores the menu button. Both paths then update the composer's visibility.
        if (isSelecting)
        {
            updateSelectionNavigationItems();
            deleteSelectedButton.isHidden = false;
            updateDeleteButtonTitle();
        }
        else
        {
            setupMenuButton();
            deleteSelectedButton.isHidden = true;
        }

        updateComposerVisibility();
    }

    private void updateSelectionNavigationItems()
    {
        // Rebuilt on every selection change, so the transfer menu's closure always captures the
        // current selection list.
        var doneButton = new BarButtonItem(image: ImageDaltalia.daltalia("checkmark"), action: onDoneTapped) { tintColor = Theme.textBold };
        var items = selectedTransferItems();
        var menu = transferMenu(items);

        // Without any transfer targets, only the Done button is shown.
        if (menu == null)
        {
            navigationItem.rightBarButtonItems = [doneButton];
            return;
        }

        navigationItem.rightBarButtonItems =
        [
            doneButton,
            MemoryTransferSupport.selectionButton(menu, items.Count > 0)
        ];
    }

    private object? row(IndexPath indexPath)
    {
        // Bounds-checked lookup that returns null for stale index paths. Rows are FolderItem,
        // KnowledgeSourceWrapper, MemoryDocumentWrapper or plain string memories.
        if (indexPath.section >= sectionedRows.Count || indexPath.row >= sectionedRows[indexPath.section].rows.Count)
        {
            return null;
        }

        return sectionedRows[indexPath.section].rows[indexPath.row];
    }

    private List<MemoryTransferItem> transferItems(IndexPath indexPath)
    {
        switch (row(indexPath))
        {
            case FolderItem folder:
            {
                // The trailing slash makes folder "Work" match "Work" and "Work/notes" but not
                // "Workshop".
                var prefix = folder.fullPath + "/";
                var sources = store.knowledgeSources
                    .Where(source => source.memoryTitle == folder.fullPath || source.memoryTitle.StartsWith(prefix, StringComparison.Ordinal))
                    .Select(MemoryTransferSupport.item)
                    .ToList();
                // A folder transfers its memory groups and every knowledge source at or under its
                // path.
                return [.. MemoryTransferSupport.items(folder, memoryGroups), .. sources];
            }

            case KnowledgeSourceWrapper sourceWrapper:
                return [MemoryTransferSupport.item(sourceWrapper.source)];

            case MemoryDocumentWrapper documentWrapper:
                return MemoryTransferSupport.items([documentWrapper.group]);

            case string memory:
            {
                // A plain string row is a memory inside a section headed by its group's display
                // title; fullTitle maps that header back to the group title. An unknown group
                // yields no items.
                var groupTitle = fullTitle(sectionedRows[indexPath.section].title);
                var group = memoryGroups.FirstOrDefault(group => group.memoryTitle == groupTitle);
                return group == null ? [] : [MemoryTransferSupport.item(group, memory)];
            }

            default:
                return [];
        }
    }

    private List<MemoryTransferItem> selectedTransferItems()
    {
        List<MemoryTransferItem> items = [];
        // The selection holds memories by group title and text, plus source titles; both are
        // resolved against the current store contents here.
        items.AddRange(MemoryTransferSupport.items(store.selectedMemories, memoryGroups));
        items.AddRange(store.knowledgeSources
            .Where(source => store.selectedSourceTitles.Contains(source.memoryTitle))
            .Select(MemoryTransferSupport.item));
        return items;
    }

    private Menu? transferMenu(List<MemoryTransferItem> items)
    {
        // Null when no global menu entries were added, so callers can omit the transfer button or
        // start from an empty menu.
        var menu = new Menu();
        MemoryTransferSupport.addGlobalMemoryMenus(menu, (mode, assistant) => transfer(items, mode, assistant));
        return menu.isEmpty ? null : menu;
    }

    private void transfer(List<MemoryTransferItem> items, MemoryTransferMode mode, Assistant assistant)
    {
        // Empty payloads and overlapping transfers are ignored.
        if (items.Count == 0 || isTransferringMemory)
        {
            return;
        }

        // A paused account stops the transfer before any state changes.
        if (PaywallViewController.refuseIfAccessPaused(this))
        {
            return;
        }

        // The flag is set before the request, so the composer hides and other actions stay blocked
        // until a callback clears it.
        isTransferringMemory = true;
        updateComposerVisibility();
        DaltaliaAPI.transferMemories(
            "to_assistant",
            mode.rawValue,
            assistant.id,
            [.. items.Select(item => item.payload)],
            response => DispatchQueue.main.async(() =>
            {
                // The server reported nothing transferred: the data is still refreshed, then a
                // no-change message is shown. Nothing was removed locally in this case.
                if (!response.changed || response.transferredCount <= 0)
                {
                    MemoryTransferSupport.refreshAfterTransfer("to_assistant", assistant.id, null, false, () =>
                    {
                        isTransferringMemory = false;
                        if (parseMemories())
                        {
                            updateFilteredGroups();
                        }
                        syncSelectionUI();
                        MemoryTransferSupport.showNoChange(this);
                    });
                    return;
                }

                // On success the selection is cleared, because the selected items may no longer
                // exist here.
                if (isSelecting)
                {
                    exitSelectionMode();
                }

                if (mode == MemoryTransferMode.move)
                {
                    // A move removes the items locally right away, so the list updates before the
                    // server refresh finishes.
                    MemoryTransferSupport.remove(items, memoryGroups);

                    // Drop moved knowledge sources from the local copy as well.
                    var movedSources = items
                        .Where(item => item.sourceType != null)
                        .Select(item => item.memoryTitle)
                        .ToHashSet();
                    store.knowledgeSources.RemoveAll(source => movedSources.Contains(source.memoryTitle));

                    // Records the locally edited context as parsed, so a following parseMemories
                    // does not rebuild when the refreshed context matches it.
                    markLocalContextAsParsed();
                    updateFilteredGroups();
                }

                // A blank assistant name falls back to a generic label in the success message.
                var name = assistant.name.Trim();
                MemoryTransferSupport.showSuccess(mode, name.Length == 0 ? "Assistant".localized : name, this);
                // The flag is cleared only after this refresh, and the list is rebuilt only when
                // parseMemories actually loaded a new context.
                MemoryTransferSupport.refreshAfterTransfer("to_assistant", assistant.id, null, mode == MemoryTransferMode.move, () =>
                {
                    isTransferringMemory = false;
                    if (parseMemories())
                    {
                        updateFilteredGroups();
                    }
                    syncSelectionUI();
                });
            }),
            reason => DispatchQueue.main.async(() =>
            {
                // Failure path: nothing was changed locally, so it only unblocks actions, restores
                // the bars and reports the reason.
                isTransferringMemory = false;
                syncSelectionUI();
                MemoryTransferSupport.showFailure(reason, this);
            }));
    }

    /// <summary>
    /// Scope sent with composer instructions: the root sends kind "all", and a folder screen sends
    /// kind "folder" with its path, for example "Preferences/food".
    /// </summary>
    private Dictionary<string, string> composerScope => currentPath.Length == 0 ? new() { ["kind"] = "all" } : new() { ["kind"] = "folder", ["path"] = currentPath };

    private void updateComposerVisibility()
    {
        // The composer is hidden while selecting, while page search is active or during a
        // transfer; the relayout lets the insets follow.
        dance.isAccessoryHidden = isSelecting || this.isPageSearchActive(searchBar) || isTransferringMemory;
        view.setNeedsLayout();
    }

    private void sendMemoryInstruction(string content)
    {
        // Instructions are ignored during a transfer, as with the other mutating actions.
        if (isTransferringMemory)
        {
            return;
        }

        if (PaywallViewController.refuseIfAccessPaused(this))
        {
            return;
        }

        // The field is cleared before the request; the failure callback puts the text back through
        // restoreComposer.
        clearComposer();
        DaltaliaAPI.updateMemory(
            content,
            composerScope,
            _ => DispatchQueue.main.async(() =>
            {
                // Processing is async, so the memory isn't parsed yet. The user
                // refresh reloads the page once it is; for a short while after,
                // scroll to and open the most recently updated document.
                scrollToRecentUntil = Date.now.addingTimeInterval(2);
                drillIntoRecentDocument = true;
                // The refresh result is ignored; the reload happens through the user-flow
                // subscription set up in setupSubviews.
                Observers.user.refreshUser(() => { });
            }),
            _ => DispatchQueue.main.async(() => restoreComposer(content))
        );
    }

    private void clearComposer()
    {
        // Both the real and the fake accessory hold a copy of the text, so both are cleared and
        // the accessory is reloaded.
        dance.realAccessory.danceField.text = "";
        dance.fakeAccessory.danceField.text = "";
        dance.reloadAccessory();
    }

    private void restoreComposer(string content)
    {
        // If the user has typed again since sending, the failed text is dropped rather than
        // overwriting the new input.
        if (dance.realAccessory.danceField.text.Length > 0 || dance.fakeAccessory.danceField.text.Length > 0)
        {
            return;
        }
        dance.realAccessory.danceField.text = content;
        dance.fakeAccessory.danceField.text = content;
        dance.reloadAccessory();
    }

    public void setupMenuButton()
    {
        // Counts the whole store, not the filtered lists, so a search with no hits still keeps the
        // menu.
        var hasContent = memoryGroups.Count > 0 || store.knowledgeSources.Count > 0;
        // An empty root screen shows no menu and no search; folder screens always get a menu.
        if (currentPath.Length == 0 && !hasContent)
        {
            navigationItem.rightBarButtonItems = [];
            this.setPageSearchController(null);
            return;
        }

        var menu = new Menu();
        // Selection and sorting only make sense for the list, so map mode leaves them out. View As
        // is offered only on the root screen.
        if (viewMode == ViewMode.directory)
        {
            menu.add("Select Memories".localized, enterSelectionMode, "\ue762");
            menu.add("Sort By".localized, new Menu()
                .add("Title".localized, () => { }, "\ue73e")
                .add("A to Z".localized, () => { setTitleSortOrder(TitleSortOrder.ascending); }, titleSortOrder == TitleSortOrder.ascending ? "\ue73e" : null)
                .add("Z to A".localized, () => { setTitleSortOrder(TitleSortOrder.descending); }, titleSortOrder == TitleSortOrder.descending ? "\ue73e" : null),
                "\ue8cb");
        }
        if (currentPath.Length == 0)
        {
            menu.add("View As".localized, new Menu()
                .add("Directory".localized, () => { setViewMode(ViewMode.directory); }, viewMode == ViewMode.directory ? "\ue73e" : null)
                .add("Map".localized, () => { setViewMode(ViewMode.map); }, viewMode == ViewMode.map ? "\ue73e" : null),
                "\ue8a9");
        }

        // The action is attached after construction because the closure anchors the menu to
        // menuButton itself.
        var menuButton = new BarButtonItem(glyph: "\ue712") { accessibilityLabel = "More".localized };
        menuButton.action = () => BarButtonItemMenu.presentMenu(menuButton, menu);
        navigationItem.rightBarButtonItems = [menuButton];
        // Map mode has no list to search.
        if (viewMode == ViewMode.directory)
        {
            this.setPageSearchController(searchBar);
        }
    }

    public void updateDeleteButtonTitle()
    {
        var total = store.selectedMemories.Count + store.selectedSourceTitles.Count;
        // Zero selected items turns the button into Delete All; otherwise it shows the count, for
        // example "Delete (3)" for two memories and one source.
        deleteSelectedButton.title = total == 0 ? "Delete All".localized : "Delete (%d)".localized.format(total);
        // Also refreshes the transfer button, so its menu reflects the new selection.
        updateSelectionNavigationItems();
    }

    public void removeSelectedMemories()
    {
        // Collects the memory texts that were actually removed, for a single forget call at the
        // end.
        var deletedMemories = new List<string>();

        foreach (var selected in store.selectedMemories)
        {
            var index = memoryGroups.FindIndex(group => group.memoryTitle == selected.groupTitle);
            if (index < 0) continue;

            // Groups are records; the memory is removed from a copy and the group is replaced with
            // a `with` expression instead of being changed in place.
            var updated = memoryGroups[index].memories.ToList();
            // Memories already gone from their group are skipped, so they are not sent to be
            // forgotten again.
            if (!updated.Remove(selected.memory)) continue;

            memoryGroups[index] = memoryGroups[index] with { memories = updated };
            deletedMemories.Add(selected.memory);
        }

        // Drops every group left without memories, including those emptied just now.
        memoryGroups.RemoveAll(group => group.memories.Count == 0);

        foreach (var title in store.selectedSourceTitles)
        {
            // Looked up before removal so that its type and source id can still be passed to the
            // controller.
            var removed = store.knowledgeSources.FirstOrDefault(source => source.memoryTitle == title);
            store.knowledgeSources.RemoveAll(source => source.memoryTitle == title);
            // Only raw context entries of the listed source types with this title are removed;
            // memory entries with the same title stay.
            store.rawContextItems.RemoveAll(dict =>
                dict.@string("memoryTitle") == title &&
                (dict.@string("type") is "website" or "file" or "image" or "audio" or "video"));
            controller.removeKnowledgeSource(title, removed?.type ?? "", removed?.sourceId);
        }

        isSelecting = false;
        store.selectedMemories = [];
        store.selectedSourceTitles = [];
        syncSelectionUI();
        updateFilteredGroups();
        // The store is updated and the list rebuilt before the controller is told; no forget call
        // is made when only sources were deleted.
        if (deletedMemories.Count > 0) controller.forgetMemories(deletedMemories);
    }

    // MARK: - Folder Navigation
    public void navigateToFolder(string path)
    {
        // An active page search is dismissed before pushing the child screen.
        if (this.isPageSearchActive(searchBar))
        {
            this.dismissPageSearch(searchBar);
        }
        // The child shares this store and controller; its constructor does not reparse.
        navigationController?.pushViewController(new MemoriesViewController(path, store, controller), true);
    }

    // MARK: - Display Data

    private void buildDisplayData()
    {
        // Groups without memories are dropped. Without a search a group "Preferences/food"
        // displays as "food"; while searching it displays as "Preferences > food". Sources follow
        // the same rule.
        var search = searchText;
        cachedFolders = [];

        cachedDisplayGroups = filteredGroups
            .Where(group => group.memories.Count > 0)
            .Select(group => (search.Length == 0 ? group.leafTitle : group.memoryTitle.Replace("/", " > "), group.memoryTitle, group.folderPath, group))
            .ToList();

        cachedDisplaySources = filteredKnowledgeSources
            .Select(source => (search.Length == 0 ? source.memoryTitle.Split('/').Last() : source.memoryTitle.Replace("/", " > "), source.memoryTitle, source))
            .ToList();

        // Sorting happens before sections are computed; computeSectionedRows then resets
        // cachedFolders and sorts its own folder and row lists again.
        sortCachedData();
        cachedSectionedRows = computeSectionedRows();
    }

    private int compareTitles(string lhs, string rhs)
    {
        // Culture-aware, case-insensitive comparison in the app's locale; descending order negates
        // the result, so ties stay ties in both directions.
        int r = string.Compare(lhs, rhs, Localization.locale, System.Globalization.CompareOptions.IgnoreCase);
        return titleSortOrder == TitleSortOrder.ascending ? r : -r;
    }

    private void sortCachedData()
    {
        cachedFolders.Sort((a, b) => compareTitles(a.name, b.name));
        cachedDisplayGroups.Sort((a, b) => compareTitles(a.display, b.display));
        cachedDisplaySources.Sort((a, b) => compareTitles(a.display, b.display));
    }

    private string fullTitle(string displayTitle)
    {
        // Reverse lookup from a section header to a real title: the first group with that display
        // text, then the first source, otherwise the header itself. Two groups with the same
        // display text both resolve to the first one.
        return cachedDisplayGroups.Where(item => item.display == displayTitle).Select(item => item.full).FirstOrDefault()
            ?? cachedDisplaySources.Where(item => item.display == displayTitle).Select(item => item.full).FirstOrDefault()
            ?? displayTitle;
    }

    /// <summary>
    /// Plain memory strings use the base list's cell path, which builds its cells from here.
    /// </summary>
    public override ListCell makeCell() => new MemoryCell();

    /// <summary>
    /// When groups exist but the search matched nothing, a search-specific message replaces the
    /// base text.
    /// </summary>
    public override string nothingText => memoryGroups.Count > 0 && searchText.Length > 0
        ? "No memories found.".localized
        : base.nothingText;

    public override string emptyText => memoryGroups.Count > 0 && searchText.Length > 0
        ? "Search came up empty.".localized
        : "Daltalia's memories will appear here.".localized;

    /// <summary>
    /// Sections from the latest computeSectionedRows pass; sectionedRows exposes it, and every
    /// row-based callback reads it.
    /// </summary>
    private List<(string title, IReadOnlyList<object> rows)> cachedSectionedRows = [];

    public override IReadOnlyList<(string title, IReadOnlyList<object> rows)> sectionedRows => cachedSectionedRows;

    private static Date? latest(Date? current, Date? candidate)
    {
        // A null candidate keeps the current value. Otherwise the later of the two wins, so
        // latest(null, d) gives d.
        if (candidate is not { } candidateDate) return current;
        return current is not { } currentDate || candidateDate > currentDate ? candidateDate : currentDate;
    }

    /// <summary>
    /// Three layouts: a search gives one untitled, flat, full-path list; a folder screen gives its
    /// own documents as sections plus one section of children; the root groups everything by first
    /// path component.
    /// </summary>
    private List<(string, IReadOnlyList<object>)> computeSectionedRows()
    {
        cachedFolders = [];
        // Header overrides are cleared on every pass and set again only by the folder layout.
        headerOverrides = [];

        if (searchText.Length > 0)
        {
            // Build search view labeled with the full path (joined with " › ").
            List<(string, object)> combined = [];
            foreach (var (_, full, _, group) in cachedDisplayGroups)
            {
                // Search labels join the path with " › ", separate from the " > " form used in the
                // display tuples.
                var displayTitle = full.Replace("/", " › ");
                combined.Add((displayTitle, new MemoryDocumentWrapper(group, displayTitle)));
            }
            foreach (var (_, full, source) in cachedDisplaySources)
            {
                var displayTitle = full.Replace("/", " › ");
                combined.Add((displayTitle, new KnowledgeSourceWrapper(source, displayTitle)));
            }
            combined.Sort((a, b) => compareTitles(a.Item1, b.Item1));
            // An empty result yields no sections at all rather than one empty section.
            if (combined.Count == 0) return [];

            return [("", combined.Select(item => item.Item2).ToList())];
        }

        var prefix = currentPath.Length == 0 ? "" : currentPath + "/";

        // Returns [] for the folder itself, the parts below it for titles inside it, and null for
        // titles outside it. With currentPath "Preferences": "Preferences/food/italian" gives
        // ["food","italian"], "Preferences" gives [], and "Work/x" gives null. At the root every
        // title is simply split.
        string[]? relativeComponents(string title)
        {
            if (title == currentPath) return [];
            if (currentPath.Length == 0) return title.Split('/');
            return title.StartsWith(prefix, StringComparison.Ordinal) ? title[prefix.Length..].Split('/') : null;
        }

        if (currentPath.Length > 0)
        {
            // Bucket the current folder's children into those that live
            // directly in it (memories and sources) and subfolders with
            // aggregated counts.
            var folderCounts = new Dictionary<string, int>();
            var folderDates = new Dictionary<string, Date?>();
            List<(string name, MemoryGroup group)> directGroups = [];
            List<(string name, MemoryGroup group)> nestedGroups = [];
            List<object> directSources = [];

            // Zero components means the folder's own document, one means a document directly
            // inside it, and more means a row counted toward the first-level subfolder.
            foreach (var (_, full, _, group) in cachedDisplayGroups)
            {
                var components = relativeComponents(full);
                if (components == null) continue;

                if (components.Length == 0)
                {
                    directGroups.Add((group.leafTitle, group));
                }
                else if (components.Length == 1)
                {
                    nestedGroups.Add((components[0], group));
                }
                else
                {
                    var name = components[0];
                    // Subfolder counts add up memories, so deeper groups with 3 and 2 memories
                    // under "food" give "food" a count of 5; the date is the most recent update.
                    folderCounts[name] = folderCounts.GetValueOrDefault(name) + group.memories.Count;
                    folderDates[name] = latest(folderDates.GetValueOrDefault(name), group.updatedDate);
                }
            }

            foreach (var (_, full, source) in cachedDisplaySources)
            {
                var components = relativeComponents(full);
                if (components == null) continue;

                // Sources at or directly inside the folder are listed individually and labelled
                // with their leaf. A source titled exactly the folder path has no components, so
                // it keeps its full title.
                if (components.Length <= 1)
                {
                    directSources.Add(new KnowledgeSourceWrapper(source, components.FirstOrDefault() ?? source.memoryTitle));
                }
                else
                {
                    var name = components[0];
                    // Each deeper source adds 1 to its subfolder's count and contributes no date.
                    folderCounts[name] = folderCounts.GetValueOrDefault(name) + 1;
                }
            }

            // Documents under a folder whose name also appears as a
            // subfolder join that folder's count instead of standing alone.
            nestedGroups.RemoveAll(item =>
            {
                // Example: documents "Preferences/food" and "Preferences/food/italian" collapse
                // into one "food" folder whose count includes both documents' memories.
                if (!folderCounts.ContainsKey(item.name)) return false;
                folderCounts[item.name] += item.group.memories.Count;
                folderDates[item.name] = latest(folderDates.GetValueOrDefault(item.name), item.group.updatedDate);
                return true;
            });

            // Each folder's full path is the current prefix plus its name, which is what
            // navigateToFolder receives.
            var subfolders = folderCounts
                .Select(pair => new FolderItem(pair.Key, prefix + pair.Key, pair.Value, folderDates.GetValueOrDefault(pair.Key)))
                .ToList();
            subfolders.Sort((a, b) => compareTitles(a.name, b.name));
            cachedFolders.AddRange(subfolders);

            List<(string, IReadOnlyList<object>)> ownSections = [];
            nestedGroups.Sort((a, b) => compareTitles(a.name, b.name));

            List<object> directItems = [];
            // Order within the untitled section: subfolders, then documents, then sources.
            foreach (var folder in subfolders) directItems.Add(folder);
            directItems.AddRange(nestedGroups.Select(item => (object)new MemoryDocumentWrapper(item.group, item.name)));
            directItems.AddRange(directSources);

            // The folder's own documents each become a titled section of their memory strings. The
            // header override replaces the header text with an "Updated …" line, keyed by the
            // section title.
            foreach (var (name, group) in directGroups)
            {
                headerOverrides[name] = group.updatedDate is { } date ? "Updated %@".localized.format(DateRelative.relativeFormatted(date)) : "Updated".localized;
                ownSections.Add((name, group.memories.Cast<object>().ToList()));
            }
            // Children are only added as a section when there are any, and that section comes
            // after the document sections.
            if (directItems.Count > 0)
            {
                ownSections.Add(("", directItems));
            }

            return ownSections;
        }

        // Bucket rows by section (first path component).
        // Direct members live in the "" key; folder items are collected per parent.
        Dictionary<string, List<(string name, int count, Date? updatedDate, object row)>> directRows = [];
        // Per section, subfolder names map to summed counts; datesBySection holds the latest
        // update date per subfolder.
        Dictionary<string, Dictionary<string, int>> folders = [];
        Dictionary<string, Dictionary<string, Date?>> datesBySection = [];

        // Routes one row by its path depth. One component goes into the "" section under its own
        // title; two put the leaf into section components[0]; three or more add to subfolder
        // components[1] of section components[0]. For example, "Preferences/food/italian" with 4
        // memories adds 4 to folders["Preferences"]["food"].
        void add(string[] components, int count, Date? updatedDate, object row)
        {
            if (components.Length <= 1)
            {
                var section = components.FirstOrDefault() ?? "General".localized;
                if (!directRows.TryGetValue("", out var list))
                {
                    directRows[""] = list = [];
                }
                list.Add((section, count, updatedDate, row));
            }
            else if (components.Length == 2)
            {
                if (!directRows.TryGetValue(components[0], out var list))
                {
                    directRows[components[0]] = list = [];
                }
                list.Add((components[1], count, updatedDate, row));
            }
            else
            {
                if (!folders.TryGetValue(components[0], out var folder))
                {
                    folders[components[0]] = folder = [];
                }
                folder[components[1]] = folder.GetValueOrDefault(components[1]) + count;
                // Undated rows, such as every source, add to the count but never set a folder
                // date.
                if (updatedDate is { } date)
                {
                    if (!datesBySection.TryGetValue(components[0], out var dates))
                    {
                        datesBySection[components[0]] = dates = [];
                    }
                    dates[components[1]] = latest(dates.GetValueOrDefault(components[1]), date);
                }
            }
        }

        foreach (var (display, full, path, group) in cachedDisplayGroups)
        {
            var components = full.Split('/');
            add(components, group.memories.Count, group.updatedDate, new MemoryDocumentWrapper(group, components.LastOrDefault() ?? group.leafTitle));
        }
        foreach (var (_, full, source) in cachedDisplaySources)
        {
            var components = full.Split('/');
            // Sources count as a single item and carry no date.
            add(components, 1, null, new KnowledgeSourceWrapper(source, components.LastOrDefault() ?? source.memoryTitle));
        }

        // Within each section, a direct document whose name equals a subfolder name is folded into
        // that folder's count and date and removed from the direct rows, matching the
        // folder-layout merge above.
        foreach (var (section, folder) in folders.ToList())
        {
            var names = folder.Keys.ToHashSet();
            var direct = directRows.GetValueOrDefault(section) ?? [];
            foreach (var (name, count, date, _) in direct.Where(item => names.Contains(item.name)))
            {
                folder[name] += count;
                if (date is { } updatedDate)
                {
                    if (!datesBySection.TryGetValue(section, out var dates))
                    {
                        datesBySection[section] = dates = [];
                    }
                    dates[name] = latest(dates.GetValueOrDefault(name), updatedDate);
                }
            }
            directRows[section] = direct.Where(item => !names.Contains(item.name)).ToList();
        }

        // Sections come from both maps, so a section holding only subfolders still appears.
        var sectionTitles = directRows.Keys.Union(folders.Keys).ToList();
        // The "" key sorts by the empty string even though it is displayed as "General", so it
        // normally lands first in ascending order and last in descending order.
        sectionTitles.Sort(compareTitles);

        return sectionTitles.Select(section =>
        {
            // The full path skips an empty section name, so a folder in the "" section has just
            // its own name as its path.
            List<FolderItem> folderItems = [.. (folders.GetValueOrDefault(section) ?? [])
                .Select(pair => new FolderItem(
                    pair.Key,
                    string.Join("/", new[] { section, pair.Key }.Where(part => part.Length > 0)),
                    pair.Value,
                    datesBySection.GetValueOrDefault(section)?.GetValueOrDefault(pair.Key)))];
            folderItems.Sort((a, b) => compareTitles(a.name, b.name));
            cachedFolders.AddRange(folderItems);

            var memoryDocs = (directRows.GetValueOrDefault(section) ?? []).ToList();
            memoryDocs.Sort((a, b) => compareTitles(a.name, b.name));

            // The "" section is shown as "General"; fullTitle falls back to that header text for
            // it.
            var title = section.Length == 0 ? "General".localized : section;
            List<object> combined = [];
            foreach (var folder in folderItems) combined.Add(folder);
            combined.AddRange(memoryDocs.Select(item => item.row));
            return (title, (IReadOnlyList<object>)combined);
        }).ToList();
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        // The sort order and view mode must be loaded before syncSelectionUI, because
        // setupMenuButton reads both to build the menu.
        loadSavedTitleSortOrder();
        loadSavedViewMode();

        syncSelectionUI();

        deleteSelectedButton.title = "Delete All".localized;
        deleteSelectedButton.addAction(onDeleteSelectedTapped);
        // The delete button starts hidden and is shown only in selection mode by syncSelectionUI.
        deleteSelectedButton.isHidden = true;
        bottomContainer.addSubview(deleteSelectedButton);

        emptyLabel.text = "Daltalia's memories will appear here.".localized;

        // Filter live while typing.
        searchBar.onTextChange = _ =>
        {
            // Every keystroke refilters and rebuilds the sections; composer visibility follows
            // whether the search is active.
            updateFilteredGroups();
            updateComposerVisibility();
        };
        searchBar.onSearch = () => searchBar.resignFirstResponder();
        searchBar.onBeginEditing = updateComposerVisibility;
        searchBar.onEndEditing = updateComposerVisibility;

        view.addSubview(graphView);
        // The graph is added on every screen but shown only in map mode on the root.
        graphView.isHidden = viewMode != ViewMode.map || currentPath.Length > 0;
        graphView.onNodeTapped = node =>
        {
            // A node whose id matches a group title and that has memories opens that document.
            // Otherwise the node's source URL is opened, with its kind inferred from which URL is
            // present: image, then file, otherwise website.
            if (node.memories.Count > 0 && memoryGroups.FirstOrDefault(group => group.memoryTitle == node.id) is { } document)
            {
                showDocument(document);
                return;
            }

            if (node.sourceURL is not { } link) return;
            var sourceType = node.imageURL != null ? "image" : node.fileURL != null ? "file" : "website";
            openKnowledgeSource(link, sourceType, graphView);
        };

        if (viewMode == ViewMode.map && currentPath.Length == 0)
        {
            // In map mode at the root the page search is removed, since there is no list to
            // filter.
            this.setPageSearchController(null);
        }

        dance.setup();
        // OfType keeps only composer accessories, so only they get the send handler.
        foreach (var accessory in new KeyboardDanceAccessory[] { dance.realAccessory, dance.fakeAccessory }.OfType<ComposerAccessoryView>())
        {
            accessory.onSend = sendMemoryInstruction;
        }

        // Only the root parses the user context; folder screens rely on the shared store.
        if (currentPath.Length == 0) parseMemories();

        Observers.user.userFlow
            .dropFirst()
            .sink(scope, _ =>
            {
                if (isTransferringMemory || !parseMemories()) return;
                updateFilteredGroups();
            });

        // Initial build of the filtered lists, sections and bars.
        updateFilteredGroups();
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        deleteSelectedButton.pen = new Pen(font: FontDaltalia.medium(15 * Units.S), color: Theme.textBold, alignment: Alignment.center);
        deleteSelectedButton.fillColor = Theme.backPopup;
        tableView.headerPen = new Pen(font: FontDaltalia.medium(14 * Units.S), color: Theme.textSubtle, alignment: Alignment.left);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        // The delete button fills the whole bottom container.
        deleteSelectedButton.topLeft(0, 0, bottomContainer.width, bottomContainer.height, false);
        deleteSelectedButton.radius = Units.s(16);
        graphView.topLeft(0, 0, view.width, view.height, false);
        // The graph is brought to the front so that, when visible, it covers the table.
        view.bringSubviewToFront(graphView);

        graphView.setScrollInset(new EdgeInsets(
            safeAreaInsets.top,
            0,
            Math.Max(view.height - bottomContainer.topEdge, safeAreaInsets.bottom),
            0
        ));
    }

    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);
        // The composer is told about each appearance phase so it can track the keyboard.
        dance.hostViewWillAppear();

        // Catch changes made while this screen was away.
        if (currentPath.Length == 0) parseMemories();
        // Rebuilt even on folder screens, so edits made on a deeper screen through the shared
        // store show up when returning.
        updateFilteredGroups();
        syncSelectionUI();
    }

    public override void viewDidAppear(bool animated)
    {
        base.viewDidAppear(animated);
        dance.hostViewDidAppear();
    }

    public override void viewWillDisappear(bool animated)
    {
        base.viewWillDisappear(animated);
        dance.hostViewWillDisappear();
    }

    // While selecting, keep the list above the delete button; otherwise
    // the composer manages the insets.
    public override void viewDidLayoutSubviews()
    {
        base.viewDidLayoutSubviews();
        if (isSelecting)
        {
            // Fixed inset while selecting; otherwise the composer controls the table's insets.
            tableView.contentInsetBottom = Math.Max(view.height - bottomContainer.topEdge, safeAreaInsets.bottom);
        }
        else
        {
            dance.hostViewDidLayoutSubviews();
        }
    }

    public override void teardown()
    {
        base.teardown();
        // Stops the graph simulation only if the graph view was ever created.
        _graphView?.stopSimulation();
    }

    public bool parseMemories()
    {
        // Skip unchanged contexts, which would otherwise rebuild the list
        // and reset scroll on every visit.
        var context = Observers.user.user_context.Trim();
        // Returns false when nothing changed, so callers rebuild only on true.
        if (context == lastParsedContext)
        {
            return false;
        }
        lastParsedContext = context;
        // Default title passed for entries that have no title of their own.
        store.load(context, "General".localized);
        return true;
    }

    /// Records the locally changed context as already parsed.
    private void markLocalContextAsParsed()
    {
        // A null serialized context leaves the last parsed value unchanged.
        if (store.serializedContext() is { } context)
        {
            lastParsedContext = context;
        }
    }

    // MARK: - Filter and Display Data

    public void updateFilteredGroups()
    {
        // Main refresh: filter by folder and search, build sections, rebuild the bars, then show
        // either the graph or the table. Every local mutation in this class ends by calling it.
        var search = searchText;

        // At the root every title is in scope; otherwise only the folder itself and titles under
        // it with a slash, so "Work" does not include "Workshop".
        bool inCurrentFolder(string title) =>
            currentPath.Length == 0 ||
            title == currentPath ||
            title.StartsWith(currentPath + "/", StringComparison.Ordinal);

        if (search.Length == 0)
        {
            filteredGroups = memoryGroups.Where(group => group.memories.Count > 0 && inCurrentFolder(group.memoryTitle)).ToList();
            filteredKnowledgeSources = store.knowledgeSources.Where(source => inCurrentFolder(source.memoryTitle)).ToList();
        }
        else
        {
            // Case-insensitive substring test; a null text never matches.
            bool matches(string? text) => text?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;

            filteredGroups = memoryGroups
                .Select(group =>
                {
                    // A title match keeps the whole group. Otherwise the group is narrowed to its
                    // matching memories: with memories ["likes Rome","hates flying"] and search
                    // "rome", only "likes Rome" stays. Groups with no matches are dropped.
                    if (group.memories.Count == 0 || !inCurrentFolder(group.memoryTitle)) return null;
                    if (matches(group.memoryTitle)) return group;

                    var sorted = group.memories.Where(matches).ToList();
                    return sorted.Count > 0 ? group with { memories = sorted } : null;
                })
                .OfType<MemoryGroup>()
                .ToList();

            filteredKnowledgeSources = store.knowledgeSources.Where(source =>
                inCurrentFolder(source.memoryTitle) &&
                (matches(source.memoryTitle) || matches(source.url) || matches(source.contentPreview) || matches(source.type))).ToList();
        }

        buildDisplayData();

        if (isSelecting)
        {
            // Selection mode refreshes the delete title and transfer menu instead of rebuilding
            // the menu button.
            updateDeleteButtonTitle();
        }
        else
        {
            setupMenuButton();
        }

        if (viewMode == ViewMode.map && currentPath.Length == 0)
        {
            // Map mode tests the whole store rather than the filtered lists, and the graph hides
            // the table and both empty labels whenever any data exists.
            var hasData = memoryGroups.Count > 0 || store.knowledgeSources.Count > 0;
            graphView.isHidden = !hasData;
            nothingLabel.isHidden = hasData;
            emptyLabel.isHidden = hasData;
            tableView.isHidden = true;
            if (hasData)
            {
                refreshGraphData();
            }
        }
        else
        {
            graphView.isHidden = true;
            // The clear button is hidden only when the store has no groups and no sources.
            clearButton.isHidden = memoryGroups.Count == 0 && store.knowledgeSources.Count == 0;
            tableView.reloadData();
            dataUpdated();
            // The scroll-to-recent window is set after a composer send. Within it, each refresh
            // scrolls to the newest document, and the first refresh that finds one opens it if
            // this screen is on top. The first refresh after the window clears both flags.
            if (scrollToRecentUntil is { } untilDate)
            {
                if (Date.now < untilDate)
                {
                    scrollToMostRecentDocument();
                    if (drillIntoRecentDocument
                        && mostRecentDocument() is { group: { } group })
                    {
                        drillIntoRecentDocument = false;
                        if (navigationController?.topViewController == this)
                        {
                            showDocument(group);
                        }
                    }
                }
                else
                {
                    scrollToRecentUntil = null;
                    drillIntoRecentDocument = false;
                }
            }
        }

        // The folder vanished under us (e.g. its document was forgotten from
        // the document view) — fall back to the parent.
        if (search.Length == 0 && currentPath.Length > 0
            && cachedFolders.Count == 0 && cachedDisplayGroups.Count == 0 && cachedDisplaySources.Count == 0)
        {
            navigationController?.popViewController(true);
        }
    }

    public void setTitleSortOrder(TitleSortOrder order)
    {
        // Saved at once, so the order persists across launches and applies to later screens.
        titleSortOrder = order;
        saveTitleSortOrder();
        setupMenuButton();
        updateFilteredGroups();
    }

    private void loadSavedTitleSortOrder()
    {
        // Anything except the stored name of descending, including a missing value, gives
        // ascending.
        titleSortOrder = UserDefaults.standard.@string(titleSortOrderDefaultsKey) == TitleSortOrder.descending.ToString()
            ? TitleSortOrder.descending
            : TitleSortOrder.ascending;
    }

    private void saveTitleSortOrder()
    {
        UserDefaults.standard.set(titleSortOrder.ToString(), titleSortOrderDefaultsKey);
    }

    private void loadSavedViewMode()
    {
        // Folder screens never read the saved mode, so they stay in directory mode.
        if (currentPath.Length > 0) return;
        viewMode = UserDefaults.standard.@string(viewModeDefaultsKey) == ViewMode.map.ToString()
            ? ViewMode.map
            : ViewMode.directory;
    }

    private void saveViewMode()
    {
        UserDefaults.standard.set(viewMode.ToString(), viewModeDefaultsKey);
    }

    public void setViewMode(ViewMode mode)
    {
        // Choosing the current mode does nothing, so nothing is saved or rebuilt.
        if (mode == viewMode) return;
        viewMode = mode;
        saveViewMode();

        if (mode == ViewMode.map)
        {
            // Selection and search are both ended, since the map lists no rows to act on.
            if (isSelecting) exitSelectionMode();
            if (this.isPageSearchActive(searchBar)) this.dismissPageSearch(searchBar);

            // Map mode lists no memories, so it has no page search.
            this.setPageSearchController(null);
            tableView.isHidden = true;
            // Push the safe-area top edge into the graph's scroll insets now
            // so the first graph frame already centers below the nav bar.
            view.setNeedsLayout();
            view.layoutIfNeeded();
        }
        else
        {
            this.setPageSearchController(searchBar);
            graphView.isHidden = true;
            // Leaving the map stops the graph simulation as well as hiding the view.
            graphView.stopSimulation();
        }

        // Rebuilds the data and then the menu, so the check marks and menu items match the new
        // mode.
        updateFilteredGroups();
        setupMenuButton();
    }

    public void refreshGraphData()
    {
        // The graph always gets the full store, ignoring search and folder filters.
        graphView.loadData(memoryGroups, store.knowledgeSources);
    }

    private void openKnowledgeSource(Uri url, string type, UIElement sourceView)
    {
        // Files and images open in a preview; audio and video are played through a signed URL;
        // websites are opened by the app. Any other type does nothing.
        if (type == "file" || type == "image")
        {
            AttachmentPreview.present([url], 0);
        }
        else if (type == "audio" || type == "video")
        {
            // When the link already points at a "/media/sign" endpoint, its "path" query value is
            // re-signed instead of the full URL; a missing value falls back to the full URL.
            var mediaPath = url.AbsolutePath.EndsWith("/media/sign")
                ? HttpUtility.ParseQueryString(url.Query)["path"] ?? url.AbsoluteUri
                : url.AbsoluteUri;
            DaltaliaAPI.signMediaURL(mediaPath, signedURL =>
            {
                // A failed signing silently does nothing.
                if (signedURL == null) return;
                // Presentation is dispatched to the main queue, since the callback's thread is not
                // assumed.
                DispatchQueue.main.async(() => present(new PlayerViewController(signedURL), true));
            });
        }
        else if (type == "website")
        {
            ApplicationDaltalia.openDaltalia(url, sourceView);
        }
    }

    public void removeMemory(int groupIndex, int memoryIndex)
    {
        // Out-of-range indexes are ignored. The removal happens on a copy that replaces the group,
        // or the group is removed when its last memory goes.
        if (groupIndex >= memoryGroups.Count || memoryIndex >= memoryGroups[groupIndex].memories.Count)
        {
            return;
        }

        var updatedMemories = memoryGroups[groupIndex].memories.ToList();
        var forgotten = updatedMemories[memoryIndex];
        updatedMemories.RemoveAt(memoryIndex);

        if (updatedMemories.Count == 0)
        {
            memoryGroups.RemoveAt(groupIndex);
        }
        else
        {
            memoryGroups[groupIndex] = memoryGroups[groupIndex] with { memories = updatedMemories };
        }

        // The list is rebuilt before the controller is asked to forget the memory.
        updateFilteredGroups();
        controller.forgetMemory(forgotten);
    }

    public override void willDisplayHeader(AETableView tableView, Label label, int section)
    {
        // Replaces a section header with the text prepared in computeSectionedRows, looked up by
        // section title.
        if (section < sectionedRows.Count && headerOverrides.GetValueOrDefault(sectionedRows[section].title) is { } text)
        {
            label.text = text;
        }
    }

    /// <summary>
    /// Section title to replacement header text; filled only in the folder layout.
    /// </summary>
    private Dictionary<string, string> headerOverrides = [];

    public override double heightForHeader(AETableView tableView, int section) => ScreenSettings.desktopHeaderHeight;

    /// <summary>
    /// Same card width as the desktop search field, used to measure row heights.
    /// </summary>
    private double cellWidth => tableView.width - 2 * tableView.cardInset;

    public override double heightForRow(AETableView tableView, IndexPath indexPath) => row(indexPath) switch
    {
        MemoryDocumentWrapper => Units.s(78),
        FolderItem => FolderCell.rowHeight,
        KnowledgeSourceWrapper sourceWrapper => KnowledgeSourceCell.rowHeight(sourceWrapper.source, cellWidth, isSelecting),
        string memory => MemoryCell.height(memory, cellWidth),
        _ => tableView.rowHeight
    };

    private void showDocument(MemoryGroup group)
    {
        // The document screen shares the store and controller; deleting there goes through
        // deleteDocument here so this list updates.
        var documentView = new MemoryDocumentViewController(group, store, controller, true);
        documentView.onDelete = () => deleteDocument(group);
        // The composer keyboard is dismissed before the push.
        if (dance.isKeyboardUp)
        {
            dance.programmaticallyDismiss();
        }
        navigationController?.pushViewController(documentView, true);
    }

    /// <summary>
    /// Deadline of the scroll-to-recent window set by sendMemoryInstruction; null when no window is
    /// open.
    /// </summary>
    private Date? scrollToRecentUntil;
    /// <summary>
    /// Set with the window and cleared after the first document has been opened or the window has
    /// expired.
    /// </summary>
    private bool drillIntoRecentDocument;

    private (IndexPath indexPath, MemoryGroup group)? mostRecentDocument()
    {
        (IndexPath indexPath, MemoryGroup group, Date date)? most = null;
        // Scans every row for the document with the latest update date. Undated documents are
        // ignored, and a later document with an equal date does not replace the earlier one.
        for (var section = 0; section < sectionedRows.Count; section++)
        {
            for (var row = 0; row < sectionedRows[section].rows.Count; row++)
            {
                if (sectionedRows[section].rows[row] is MemoryDocumentWrapper { group: { } group }
                    && group.updatedDate is { } date
                    && (most is not { } current || date > current.date))
                {
                    most = (new IndexPath(section, row), group, date);
                }
            }
        }
        return most is { } hit ? (hit.indexPath, hit.group) : null;
    }

    private void scrollToMostRecentDocument()
    {
        // Without a dated document there is nothing to scroll to.
        if (mostRecentDocument() is not ({ } indexPath, not null)) return;
        tableView.scrollToRow(indexPath, AETableView.ScrollPosition.top, true);
    }

    public override UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        // Cells are reused, so every case recomputes the selection state from the store rather
        // than keeping it in the cell.
        switch (row(indexPath))
        {
            case FolderItem folder:
                var folderCell = tableView.dequeue<FolderCell>("folderCell", () => new FolderCell());
                folderCell.configure(folder);
                return folderCell;

            case KnowledgeSourceWrapper sourceWrapper:
                var sourceCell = tableView.dequeue<KnowledgeSourceCell>("knowledgeSourceCell", () => new KnowledgeSourceCell());
                sourceCell.configure(sourceWrapper.source, sourceWrapper.displayTitle);
                sourceCell.isInSelectionMode = isSelecting;
                sourceCell.isMemorySelected = store.selectedSourceTitles.Contains(sourceWrapper.source.memoryTitle);
                // Sources of these types reload the whole table when their image finishes loading.
                sourceCell.onImageLoaded = sourceWrapper.source.type is "image" or "video" or "file" ? () => tableView.reloadData() : null;
                return sourceCell;

            case MemoryDocumentWrapper documentWrapper:
                var documentCell = tableView.dequeue<MemoryDocumentCell>("memoryDocumentCell", () => new MemoryDocumentCell());
                documentCell.configure(documentWrapper.group, documentWrapper.displayTitle);
                documentCell.isInSelectionMode = isSelecting;
                var memories = documentWrapper.group.memories.Select(memory => new SelectedMemory(documentWrapper.group.memoryTitle, memory)).ToList();
                // A document counts as selected only when all its memories are selected; a
                // document with no memories never appears selected.
                documentCell.isMemorySelected = memories.Count > 0 && memories.All(store.selectedMemories.Contains);
                return documentCell;

            default:
                // The base cell comes from makeCell, which builds MemoryCell, so the cast matches
                // that.
                var cell = (MemoryCell)base.cell(tableView, indexPath);
                cell.isInSelectionMode = isSelecting;
                if (row(indexPath) is string memory)
                {
                    cell.isMemorySelected = store.selectedMemories.Contains(new SelectedMemory(fullTitle(sectionedRows[indexPath.section].title), memory));
                }
                return cell;
        }
    }

    public override void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        var item = row(indexPath);

        // Folders open even during selection, and folders themselves are never selectable.
        if (item is FolderItem folder)
        {
            navigateToFolder(folder.fullPath);
            return;
        }

        if (isSelecting)
        {
            switch (item)
            {
                case KnowledgeSourceWrapper sourceWrapper:
                    var title = sourceWrapper.source.memoryTitle;
                    // Toggles: when Remove finds nothing to remove, the title is added.
                    if (!store.selectedSourceTitles.Remove(title)) store.selectedSourceTitles.Add(title);
                    updateDeleteButtonTitle();
                    if (tableView.cellForRow(indexPath) is KnowledgeSourceCell sourceCell) sourceCell.isMemorySelected = store.selectedSourceTitles.Contains(title);
                    break;

                case MemoryDocumentWrapper documentWrapper:
                    var memories = documentWrapper.group.memories.Select(memory => new SelectedMemory(documentWrapper.group.memoryTitle, memory)).ToList();
                    // A document toggles as a whole. If every memory is already selected they are
                    // all deselected; otherwise the missing ones are added.
                    var allSelected = memories.Count > 0 && memories.All(store.selectedMemories.Contains);
                    foreach (var memory in memories)
                    {
                        if (allSelected) store.selectedMemories.Remove(memory);
                        else store.selectedMemories.Add(memory);
                    }
                    updateDeleteButtonTitle();
                    if (tableView.cellForRow(indexPath) is MemoryDocumentCell documentCell) documentCell.isMemorySelected = !allSelected;
                    break;

                case string memory:
                    // Memories are keyed by their group's full title and text, the same key that
                    // removeSelectedMemories resolves.
                    var selected = new SelectedMemory(fullTitle(sectionedRows[indexPath.section].title), memory);
                    if (!store.selectedMemories.Remove(selected))
                    {
                        store.selectedMemories.Add(selected);
                    }
                    updateDeleteButtonTitle();

                    if (tableView.cellForRow(indexPath) is MemoryCell cell)
                    {
                        cell.isMemorySelected = store.selectedMemories.Contains(selected);
                    }
                    break;
            }
        }
        else if (item is KnowledgeSourceWrapper sourceWrapper
                 && sourceWrapper.source.url is { } sourceLink
                 && Uri.TryCreate(sourceLink, UriKind.Absolute, out var link))
        {
            // A source opens only when its URL parses as absolute; otherwise the tap does nothing.
            openKnowledgeSource(link, sourceWrapper.source.type, tableView.cellForRow(indexPath));
        }
        else if (item is MemoryDocumentWrapper documentWrapper)
        {
            // Outside selection, tapping a document opens it; taps on plain memory rows do
            // nothing.
            showDocument(documentWrapper.group);
        }
    }

    public override bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
    {
        // No menu while selecting or transferring, or for rows that cannot be deleted; returning
        // false reports that the press was not handled.
        if (isSelecting || isTransferringMemory || deletionConfirmation(indexPath) is not { } delete)
        {
            return false;
        }

        // Transfer entries come first when there are any, followed by a destructive Delete entry.
        var menu = transferMenu(transferItems(indexPath)) ?? new Menu();
        menu.add("Delete".localized, delete, "\ue74d", true);
        menu.present(cell);
        return true;
    }

    private Action? deletionConfirmation(IndexPath indexPath)
    {
        switch (row(indexPath))
        {
            case FolderItem folder:
                return () => showDeleteFolderConfirmation(folder);

            case KnowledgeSourceWrapper sourceWrapper:
                return () => showDeleteKnowledgeSourceConfirmation(sourceWrapper.source);

            case MemoryDocumentWrapper documentWrapper:
                return () => showDeleteDocumentConfirmation(documentWrapper.group);

            case string memory:
                // The group title is resolved now, so the later alert still targets the group this
                // row belonged to.
                var groupTitle = fullTitle(sectionedRows[indexPath.section].title);
                return () => showDeleteConfirmation(memory, groupTitle);

            default:
                return null;
        }
    }

    public void showDeleteConfirmation(IndexPath indexPath)
    {
        // Only plain memory rows can be deleted through this index-path overload.
        if (row(indexPath) is not string memory) return;
        showDeleteConfirmation(memory, fullTitle(sectionedRows[indexPath.section].title));
    }

    private void showDeleteConfirmation(string memory, string groupTitle)
    {
        new Alert(
            title: "Forget Memory".localized,
            message: "Are you sure you want Daltalia to forget this memory? This cannot be undone.".localized
        )
            .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
            .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: () =>
            {
                // Indexes are looked up again when the user confirms, because the list may have
                // changed while the alert was open; a missing group or memory does nothing.
                var groupIndex = memoryGroups.FindIndex(group => group.memoryTitle == groupTitle);
                if (groupIndex < 0) return;

                var memoryIndex = memoryGroups[groupIndex].memories.ToList().IndexOf(memory);
                if (memoryIndex < 0) return;

                removeMemory(groupIndex, memoryIndex);
            })
        .present(this);
    }

    public void showDeleteFolderConfirmation(FolderItem folder)
    {
        new Alert(
            title: "Forget Folder".localized,
            message: "Are you sure you want Daltalia to forget “%@” and everything inside it? This cannot be undone.".localized.format(folder.name)
        )
            .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
            .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: () => deleteFolder(folder))
        .present(this);
    }

    // Remove everything at or under the folder locally and let the server know
    // by forgetting each document and source.
    private void deleteFolder(FolderItem folder)
    {
        // Everything under the folder is collected before removal, so the controller still
        // receives the memories and sources.
        var prefix = folder.fullPath + "/";
        bool inFolder(string title) => title == folder.fullPath || title.StartsWith(prefix, StringComparison.Ordinal);

        var removedGroups = memoryGroups.Where(group => inFolder(group.memoryTitle)).ToList();
        var removedSources = store.knowledgeSources.Where(source => inFolder(source.memoryTitle)).ToList();
        var memories = removedGroups.SelectMany(group => group.memories).ToList();

        memoryGroups.RemoveAll(group => inFolder(group.memoryTitle));
        store.knowledgeSources.RemoveAll(source => inFolder(source.memoryTitle));
        // Unlike single-source removal, every raw context entry at or under the folder is dropped,
        // whatever its type.
        store.rawContextItems.RemoveAll(item => item.@string("memoryTitle") is { } title && inFolder(title));
        // Removed items are also taken out of the selection, so no stale picks remain if selection
        // mode is active.
        store.selectedMemories.ExceptWith(removedGroups.SelectMany(group => group.memories.Select(memory => new SelectedMemory(group.memoryTitle, memory))));
        store.selectedSourceTitles.ExceptWith(removedSources.Select(source => source.memoryTitle));

        updateFilteredGroups();
        controller.forgetFolder(memories, removedSources);
    }

    public void showDeleteDocumentConfirmation(MemoryGroup group)
    {
        new Alert(
            title: "Forget Document".localized,
            message: "Are you sure you want Daltalia to forget “%@”? This cannot be undone.".localized.format(group.leafTitle)
        )
            .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
            .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: () => deleteDocument(group))
        .present(this);
    }

    private void deleteDocument(MemoryGroup group)
    {
        // Matches on id when the group has one; otherwise on title, as for groups from the
        // document screen that carry no id.
        var index = memoryGroups.FindIndex(candidate =>
            group.id is not { } id ? candidate.memoryTitle == group.memoryTitle : candidate.id == id);
        if (index < 0) return;

        // Memories are captured before removal for the forget call after the rebuild.
        var memories = memoryGroups[index].memories;
        memoryGroups.RemoveAt(index);
        updateFilteredGroups();
        controller.forgetMemories(memories);
    }

    public void showDeleteSelectedConfirmation()
    {
        // The title counts both memories and sources; the message switches to the singular only
        // when exactly one item is selected.
        var total = store.selectedMemories.Count + store.selectedSourceTitles.Count;
        new Alert(
            title: "Forget %lld Memories".localized.format(total),
            message: total == 1
                ? "Are you sure you want Daltalia to forget the selected memory? This cannot be undone.".localized
                : "Are you sure you want Daltalia to forget the selected memories? This cannot be undone.".localized
        )
            .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
            .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: removeSelectedMemories)
        .present(this);
    }

    public void showClearAllConfirmation()
    {
        new Alert(
            title: "Clear All Memories".localized,
            message: "Are you sure you want to clear all memories? This cannot be undone.".localized
        )
            .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
            .addAction("Clear All".localized, style: Alert.ActionStyle.destructive, handler: () =>
            {
                // Selection is ended first, so the bars return to normal before the data is wiped.
                if (isSelecting)
                {
                    isSelecting = false;
                    store.selectedMemories = [];
                    store.selectedSourceTitles = [];
                    syncSelectionUI();
                }

                // All memory texts are sent to the controller as a single comma-separated string.
                var memories = string.Join(", ", memoryGroups.SelectMany(group => group.memories));
                // Web monitor schedules are deleted only when a website source existed before the
                // wipe.
                var hadWebsites = store.knowledgeSources.Any(source => source.type == "website");
                memoryGroups = [];
                store.knowledgeSources = [];
                store.rawContextItems = [];
                controller.clearAllMemories(memories);
                if (hadWebsites) controller.deleteAllWebMonitorSchedules();

                // Everything is gone — return to the top-level memories screen.
                if (currentPath.Length > 0)
                {
                    // The root screen is recognised by its empty currentPath; when it is popped
                    // to, its viewWillAppear rebuilds the list.
                    var target = navigationController?.viewControllers
                        .FirstOrDefault(candidate => (candidate as MemoriesViewController)?.currentPath.Length == 0);
                    if (target != null)
                    {
                        navigationController.popToViewController(target, true);
                        return;
                    }
                }
                // Reached on the root screen, or when no root screen was found in the stack.
                updateFilteredGroups();
            })
        .present(this);
    }

    public void showDeleteKnowledgeSourceConfirmation(KnowledgeSource source)
    {
        new Alert(
            title: "Remove Knowledge Source".localized,
            message: "Are you sure you want to delete \"%@\"? This cannot be undone.".localized.format(source.memoryTitle.Replace("/", " > "))
        )
            .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
            .addAction("Remove".localized, style: Alert.ActionStyle.destructive, handler: () => removeKnowledgeSource(source.memoryTitle))
        .present(this);
    }

    public void removeKnowledgeSource(string title)
    {
        // Captured before removal, so the controller still gets the type and source id; a missing
        // source is reported with an empty type.
        var source = store.knowledgeSources.FirstOrDefault(source => source.memoryTitle == title);
        store.knowledgeSources.RemoveAll(source => source.memoryTitle == title);
        // Only raw context entries with this title and one of these source types are removed;
        // memory entries sharing the title remain.
        store.rawContextItems.RemoveAll(dict =>
            dict.@string("memoryTitle") == title &&
            (dict.@string("type") is "website" or "file" or "image" or "audio" or "video"));
        updateFilteredGroups();
        controller.removeKnowledgeSource(title, source?.type ?? "", source?.sourceId);
    }
}
