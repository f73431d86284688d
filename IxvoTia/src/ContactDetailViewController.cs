/*
 * Shows and edits the stored memories of one subject, either a contact or an assistant, as table
 * sections built from slash-separated memory titles, with an optional graph map at the root level.
 * A root instance creates the MemoryStore and the subject's memory controller. Folder navigation
 * pushes child instances that share both, so selections and deletions made at one level are
 * visible at every level. Data flows from subjectContext through parseSubjectMemories into the
 * store; updateFilteredGroups then filters by path and search, buildDisplayData and
 * computeMemorySections turn the result into cached rows, and rebuildSectionLayout maps table
 * sections onto those rows. Edits change the shared store first, refresh the table, then ask the
 * detail controller to forget items, while busy flags block overlapping sends and transfers and
 * hide the composer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    /// <summary>
    /// One instance per folder level. The root (isRootLevel true) owns a fresh MemoryStore and
    /// detail controller, and for contacts it also shows phone, email and call-rule sections above
    /// the memories. Child levels get the same store and controller through the private constructor
    /// and only show titles under currentPath.
    /// </summary>
    public class ContactDetailViewController : SettingsTableViewController
    {
        /// <summary>
        /// Persisted per subject under titleSortOrderDefaultsKey as the enum member name, which is
        /// read back by comparing against "descending".
        /// </summary>
        public enum TitleSortOrder { ascending, descending }
        /// <summary>
        /// Map mode only takes effect at the root: loadSavedViewMode returns early for child
        /// levels, so they stay in directory mode.
        /// </summary>
        public enum ViewMode { directory, map }

        /// <summary>
        /// Fixed for the life of the controller; child levels receive the same subject, so every
        /// defaults key and API call targets the same person or assistant.
        /// </summary>
        public readonly MemorySubject subject;
        public readonly MemoryStore store;
        /// <summary>
        /// Shared with every child level; deletions made here end in forgetMemory, forgetMemories,
        /// clearAllMemories or removeKnowledgeSource calls on it, always after the local store has
        /// been changed.
        /// </summary>
        public readonly MemorySubjectController detailController;
        /// <summary>
        /// Slash-separated folder path shown by this level; empty at the root, where every title
        /// matches.
        /// </summary>
        public readonly string currentPath;
        public readonly bool isRootLevel;
        public readonly bool allowsMemoryEditing;
        /// <summary>
        /// Only set by the public constructor for a contact subject with a person, so it is null
        /// for assistants and for every child level; header view and height checks test it before
        /// use.
        /// </summary>
        readonly ContactDetailHeaderView? detailHeaderView;

        /// <summary>
        /// True while a composer instruction is in flight; blocks further sends, selection mode and
        /// hides the composer until the callback clears it.
        /// </summary>
        bool isUpdatingMemory;
        /// <summary>
        /// True between the start of transfer and its final refresh callback. While set, the
        /// subject flows skip reparsing so the list is not rebuilt mid-transfer, and edits and long
        /// presses are refused.
        /// </summary>
        bool isTransferringMemory;

        Contact? contact =>
            (subject as MemorySubject.ContactSubject)?.person;

        /// <summary>
        /// Resolves the contact's group on every access, with no caching, so callers such as
        /// contactRows and phoneWindows resolve it again each time. It tries the E.164 form of the
        /// phone number first, then a group lookup on the contact itself, and finally wraps the
        /// lone contact in a new single-member group. It is therefore null only when the subject
        /// has no person.
        /// </summary>
        ContactGroup? contactGroup
        {
            get
            {
                var c = contact;
                if (c == null) return null;
                var key = StringDaltalia.toE164(c.phoneNo);
                // The phone route needs both a contact found by the normalized number and a group
                // for that contact; if either step is missing, the identity-based lookup below is
                // tried.
                if (key != null && Observers.contacts.contact(key) is { } reached && Observers.contacts.group(reached) is { } byPhone) return byPhone;
                if (Observers.contacts.group(c) is { } byIden) return byIden;
                return new ContactGroup(new List<Contact> { c });
            }
        }
        /// <summary>
        /// These three fall back to empty lists, so the phone and rules sections still build row
        /// counts for a contact with no group data.
        /// </summary>
        List<Contact> contactPhones => contactGroup?.contacts ?? new List<Contact>();
        List<string> contactEmails => contactGroup?.emails ?? new List<string>();
        List<InboundRoadStruct> contactRoads => contactGroup?.inboundRoads ?? new List<InboundRoadStruct>();

        bool isAssistant =>
            this.subject is MemorySubject.AssistantSubject;

        string? assistantId =>
            (this.subject as MemorySubject.AssistantSubject)?.id;

        /// <summary>
        /// Trims the stored assistant name and falls back to the localized "Assistant" when the id
        /// is missing, the assistant is not found, or the name is blank.
        /// </summary>
        string assistantName
        {
            get
            {
                var id = this.assistantId;
                var name = ((id == null ? null : Observers.assistants.assistant(id))?.name.Trim()) ?? "";
                return name.Length > 0 ? name : "Assistant".localized;
            }
        }

        string composerPlaceholder =>
            this.isAssistant
                ? "Tell %@ what to remember".localized.format(this.assistantName)
                : "Tell Daltalia what to remember".localized;

        /// <summary>
        /// Queried at each guard rather than cached, so a memory update started elsewhere for the
        /// same assistant blocks edits here at once. Always false for contact subjects.
        /// </summary>
        bool isAssistantMemoryUpdateActive
        {
            get
            {
                var id = this.assistantId;
                return id != null && Observers.assistants.isMemoryUpdateActive(id);
            }
        }

        /// <summary>
        /// Identifies the subject inside the defaults keys. For contacts the group id is preferred
        /// over the person's iden, so every contact of a group shares one sort order and view mode;
        /// any missing id collapses to an empty string.
        /// </summary>
        string subjectKey =>
            this.subject switch
            {
                MemorySubject.ContactSubject s => this.contactGroup?.id ?? s.person?.iden,
                MemorySubject.AssistantSubject s => s.id,
                _ => null
            } ?? "";

        /// <summary>
        /// Raw memory text of the subject that parseSubjectMemories loads into the store. For
        /// contacts it is the group's newestMeaningfulLongTermMemory; for assistants it is the
        /// assistant's stored memory body passed through DaltaliaAPI.memoryString. Any other shape
        /// yields an empty string.
        /// </summary>
        public string subjectContext =>
            this.subject switch
            {
                MemorySubject.ContactSubject { person: { } person } =>
                    (this.contactGroup ?? new ContactGroup(new List<Contact> { Observers.contacts.index.GetValueOrDefault(person.iden) ?? person })).newestMeaningfulLongTermMemory,
                MemorySubject.AssistantSubject { id: { } id } => DaltaliaAPI.memoryString(Observers.assistants.assistant(id)?.raw.body.memory),
                _ => ""
            };

        /// <summary>
        /// Sort order and view mode are remembered per subject, e.g. a subject key of "g1" stores
        /// "ContactDetail.g1.titleSortOrder".
        /// </summary>
        string titleSortOrderDefaultsKey => $"ContactDetail.{this.subjectKey}.titleSortOrder";
        string viewModeDefaultsKey => $"ContactDetail.{this.subjectKey}.viewMode";

        /// <summary>
        /// Pass-through to the shared store, so reassigning or mutating it here changes what every
        /// pushed level sees.
        /// </summary>
        public List<MemoryGroup> memoryGroups
        {
            get => store.groups;
            set => store.groups = value;
        }
        /// <summary>
        /// Groups under currentPath, narrowed further by the search text; rebuilt by
        /// updateFilteredGroups and turned into display rows by buildDisplayData.
        /// </summary>
        public List<MemoryGroup> filteredGroups = [];
        public List<KnowledgeSource> filteredKnowledgeSources = [];
        /// <summary>
        /// Folder rows produced by the last computeMemorySections run; updateFilteredGroups uses it
        /// to decide whether anything is left to show.
        /// </summary>
        List<FolderItem> cachedFolders = [];
        /// <summary>
        /// One entry per non-empty filtered group: the title shown (leaf title, or the full path
        /// joined with " › " while searching), the full slash title used for lookups, and the group
        /// itself.
        /// </summary>
        List<(string DisplayTitle, string FullTitle, MemoryGroup Group)> cachedDisplayGroups = [];
        List<(string DisplayTitle, KnowledgeSource Source)> cachedDisplaySources = [];
        /// <summary>
        /// Backing data for every memory section. Each row is a FolderItem, MemoryDocumentWrapper,
        /// KnowledgeSourceWrapper or raw memory string, and SectionKind.Memories indexes into this
        /// list.
        /// </summary>
        List<(string SectionTitle, List<object> Rows)> cachedMemorySections = [];
        /// <summary>
        /// Header text keyed by section title; filled for sections that list a group's memories
        /// directly, so willDisplayHeader shows "Updated …" in place of the title.
        /// </summary>
        Dictionary<string, string> headerOverrides = [];
        public TitleSortOrder titleSortOrder;
        public ViewMode viewMode;
        public override bool showsFringeOnTabSwitch => true;

        MemoryGraphView? _graphView;
        /// <summary>
        /// Created on first use. teardown reads the backing field instead, so a controller that
        /// never showed the map does not build a graph only to stop it.
        /// </summary>
        MemoryGraphView graphView => _graphView ??= new MemoryGraphView();

        /// <summary>
        /// Trimmed context last loaded into the store; parseSubjectMemories reloads only when
        /// subjectContext differs from it.
        /// </summary>
        string lastParsedContext = "";
        readonly SearchBar searchBar = new();
        readonly Label nothingLabel = new();
        readonly Label emptyLabel = new();
        readonly AEView emptyStateContainer = new();
        /// <summary>
        /// Lives in the shared store, so selection mode and the selected items carry across folder
        /// levels.
        /// </summary>
        public bool isSelecting
        {
            get => store.isSelecting;
            set => store.isSelecting = value;
        }
        readonly AEButton deleteSelectedButton = AEButtonMitra.mitraSystem();
        readonly AEView bottomContainer = new();
        KeyboardDanceController? _dance;
        /// <summary>
        /// Built lazily with a factory for the composer accessory, so the placeholder is computed
        /// from the subject at creation time.
        /// </summary>
        KeyboardDanceController dance => _dance ??= new KeyboardDanceController(this, tableView, () => new ComposerAccessoryView(composerPlaceholder));
        /// <summary>
        /// Maps each table section to its kind; rebuilt by rebuildSectionLayout after every filter
        /// pass, and every table callback goes through it.
        /// </summary>
        private List<SectionKind> sectionLayout = [];

        /// <summary>
        /// Used only by navigateToFolder for child levels, which reuse the parent's store and
        /// controller instead of creating new ones.
        /// </summary>
        private ContactDetailViewController(MemorySubject subject, string path, MemoryStore store, MemorySubjectController controller, bool allowsMemoryEditing)
            : base()
        {
            this.subject = subject;
            currentPath = path;
            isRootLevel = false;
            this.allowsMemoryEditing = allowsMemoryEditing;
            this.store = store;
            detailController = controller;
            // Seeds the parse marker from the store's current serialization, so a later context
            // equal to it does not reload the shared store when this level's flow sinks fire.
            lastParsedContext = store.serializedContext() ?? "";
        }

        /// <summary>
        /// Root-level constructor. It creates the store, picks the controller type from the
        /// subject, and hands the store to that controller so both edit the same data.
        /// </summary>
        public ContactDetailViewController(MemorySubject subject, bool allowsMemoryEditing = true) : base()
        {
            this.subject = subject;
            currentPath = "";
            isRootLevel = true;
            this.allowsMemoryEditing = allowsMemoryEditing;
            store = new MemoryStore();

            switch (subject)
            {
                // Contact subjects get a phone-number-keyed controller and a header view; without
                // a person the case falls to the default and throws.
                case MemorySubject.ContactSubject @case when @case.person is { } person:
                    detailController = new ContactDetailController { contactPhoneNumber = person.phoneNo };
                    detailHeaderView = new ContactDetailHeaderView(person);
                    break;

                // Assistant subjects get a per-assistant controller and a fixed "Memories" title;
                // no header view is created.
                case MemorySubject.AssistantSubject @case when @case.id is { } assistantId:
                    detailController = new AssistantMemoryController(assistantId);
                    title = "Memories".localized;
                    break;

                default:
                    // Also reached by contact or assistant subjects whose person or id is null, so
                    // callers must pass a fully populated subject.
                    throw new ArgumentException("Unknown memory subject");
            }

            // Must follow the switch because detailController is only assigned inside it.
            detailController.store = store;
        }

        public ContactDetailViewController(Contact contact, bool allowsMemoryEditing = true) :
            this(subject: MemorySubject.contact(contact), allowsMemoryEditing: allowsMemoryEditing)
        {
        }

        /// <summary>
        /// Only the group's primary contact becomes the subject; contactGroup later resolves the
        /// full group again from that contact.
        /// </summary>
        public ContactDetailViewController(ContactGroup contactGroup, bool allowsMemoryEditing = true) :
            this(subject: MemorySubject.contact(contactGroup.primaryContact), allowsMemoryEditing: allowsMemoryEditing)
        {
        }

        public ContactDetailViewController(string assistantId) : this(subject: MemorySubject.assistant(assistantId), allowsMemoryEditing: true)
        {
        }

        void onDoneTapped() => exitSelectionMode();

        /// <summary>
        /// Does nothing while editing is off, an assistant update is running, or a transfer is in
        /// flight. With nothing selected the button reads "Delete All", so the tap leads to the
        /// clear-all prompt instead of deleting a selection.
        /// </summary>
        void onDeleteSelectedTapped()
        {
            if (!allowsMemoryEditing || isAssistantMemoryUpdateActive || isTransferringMemory)
                return;

            if (store.selectedMemories.Count == 0 && store.selectedSourceTitles.Count == 0)
            {
                showClearAllConfirmation();
                return;
            }

            showDeleteSelectedConfirmation();
        }

        /// <summary>
        /// Refused under the same busy conditions as sending, so a selection cannot start while the
        /// memory list may be replaced. Selections are reset before the UI syncs, so the delete
        /// title starts at "Delete All".
        /// </summary>
        public void enterSelectionMode()
        {
            if (!allowsMemoryEditing || isUpdatingMemory || isAssistantMemoryUpdateActive || isTransferringMemory)
                return;

            isSelecting = true;
            store.selectedMemories = [];
            store.selectedSourceTitles = [];
            syncSelectionUI();
            setSelectionMode(true);
        }

        /// <summary>
        /// Has no guards, so it can always leave selection mode even while busy; transfer and
        /// deletion paths call it to reset state.
        /// </summary>
        public void exitSelectionMode()
        {
            isSelecting = false;
            store.selectedMemories = [];
            store.selectedSourceTitles = [];
            syncSelectionUI();
            setSelectionMode(false);
        }

        /// <summary>
        /// Only touches cells currently on screen; cells dequeued later pick up the mode in cell(),
        /// which reads isSelecting and the store's selections.
        /// </summary>
        void setSelectionMode(bool selecting)
        {
            foreach (var indexPath in tableView.visibleIndexPaths)
            {
                switch (tableView.cellForRow(indexPath))
                {
                    case MemoryCell cell:
                        cell.isInSelectionMode = selecting;
                        if (!selecting) cell.isMemorySelected = false;
                        break;

                    case MemoryDocumentCell cell:
                        cell.isInSelectionMode = selecting;
                        if (!selecting) cell.isMemorySelected = false;
                        break;

                    case KnowledgeSourceCell cell:
                        cell.isInSelectionMode = selecting;
                        if (!selecting) cell.isMemorySelected = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Single place that reconciles the navigation items, delete button and composer with the
        /// selection state. When editing is not allowed it forces selection off and clears both
        /// selection sets, so stale selections cannot be acted on.
        /// </summary>
        public void syncSelectionUI()
        {
            if (!allowsMemoryEditing)
            {
                isSelecting = false;
                store.selectedMemories = [];
                store.selectedSourceTitles = [];
                setupMenuButton();
                deleteSelectedButton.isHidden = true;
                updateComposerVisibility();
                return;
            }

            // In selection mode the right bar shows Done plus any transfer button, and the delete
            // title reflects the selected count; otherwise the usual menu button returns.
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

        /// <summary>
        /// Rebuilds the bar from scratch on each call because the transfer button must know whether
        /// anything is selected. For contacts transferMenu returns null, so only the Done button
        /// appears.
        /// </summary>
        void updateSelectionNavigationItems()
        {
            var doneButton = new BarButtonItem(title: null, image: ImageDaltalia.daltalia("checkmark"), glyph: null, style: BarButtonItem.Style.plain, action: onDoneTapped) { tintColor = Theme.textBold };
            var items = selectedTransferItems();
            var menu = transferMenu(items);
            navigationItem.rightBarButtonItems = menu == null
                ? [doneButton]
                : [doneButton, MemoryTransferSupport.selectionButton(menu, items.Count > 0)];
        }

        /// <summary>
        /// Returns the cached row behind an index path, or null when the section is not a memory
        /// section or the row is out of range; used where a tap or height query may land outside
        /// memory rows.
        /// </summary>
        object? memoryRow(IndexPath indexPath) =>
            indexPath.section < sectionLayout.Count && sectionLayout[indexPath.section] is SectionKind.Memories section && indexPath.row < cachedMemorySections[section.index].Rows.Count
                ? cachedMemorySections[section.index].Rows[indexPath.row]
                : null;

        /// <summary>
        /// Collects what a long-pressed row would transfer. Folders expand to every group and
        /// knowledge source at or below the folder path, documents to the whole group, knowledge
        /// sources to themselves, and a raw memory string to that single memory of its section's
        /// group.
        /// </summary>
        List<MemoryTransferItem> transferItems(IndexPath indexPath)
        {
            switch (memoryRow(indexPath))
            {
                case FolderItem folder:
                {
                    // The trailing slash keeps siblings apart: for folder "Work", "Work/Notes"
                    // matches but "Workshop" does not.
                    var prefix = folder.fullPath + "/";
                    var items = new List<MemoryTransferItem>();
                    items.AddRange(MemoryTransferSupport.items(folder, memoryGroups));
                    items.AddRange(store.knowledgeSources.Where(source => source.memoryTitle == folder.fullPath || source.memoryTitle.StartsWith(prefix, StringComparison.Ordinal)).Select(MemoryTransferSupport.item));
                    return items;
                }

                case KnowledgeSourceWrapper wrapper:
                    return [MemoryTransferSupport.item(wrapper.source)];
                case MemoryDocumentWrapper wrapper:
                    return MemoryTransferSupport.items([wrapper.group]);
                // A string row only occurs in a section listing one group's memories, so the
                // section title (the group's leaf title) is mapped back to the full title to find
                // the owning group; if no group matches, nothing is offered.
                case string memory:
                {
                    var section = (SectionKind.Memories)sectionLayout[indexPath.section];
                    var groupTitle = fullTitle(cachedMemorySections[section.index].SectionTitle);
                    var group = memoryGroups.FirstOrDefault(group => group.memoryTitle == groupTitle);
                    return group == null ? new List<MemoryTransferItem>() : [MemoryTransferSupport.item(group, memory)];
                }

                default:
                    return new List<MemoryTransferItem>();
            }
        }

        /// <summary>
        /// Combines selected single memories, resolved against the current groups, with every
        /// knowledge source whose title is among the selected source titles.
        /// </summary>
        List<MemoryTransferItem> selectedTransferItems()
        {
            var items = new List<MemoryTransferItem>();
            items.AddRange(MemoryTransferSupport.items(store.selectedMemories, memoryGroups));
            items.AddRange(store.knowledgeSources.Where(source => store.selectedSourceTitles.Contains(source.memoryTitle)).Select(MemoryTransferSupport.item));
            return items;
        }

        /// <summary>
        /// Transfers only exist for assistant subjects; for contacts this returns null, which hides
        /// the transfer button and leaves long-press menus with Delete only.
        /// </summary>
        Menu? transferMenu(List<MemoryTransferItem> items)
        {
            // The two callbacks differ in direction and ids: to shared memory, this assistant is
            // the target id and there is no source; to another assistant, that assistant is the
            // target and this one is the source.
            if (assistantId is not { } sourceAssistantId)
                return null;
            var menu = new Menu();
            MemoryTransferSupport.addAssistantMemoryMenus(
                menu,
                sourceAssistantId,
                mode => transfer(items, mode, "to_shared", sourceAssistantId, null, "Global Memory".localized),
                (mode, assistant) =>
                {
                    var name = assistant.name.Trim();
                    transfer(
                        items,
                        mode,
                        "to_assistant",
                        assistant.id,
                        sourceAssistantId,
                        name.Length == 0 ? "Assistant".localized : name);
                });
            return menu;
        }

        /// <summary>
        /// Sends the chosen items to the server, then reconciles local state in one of three
        /// outcomes: nothing changed, success, or failure. Every outcome clears
        /// isTransferringMemory on the main queue, which re-enables edits and the composer.
        /// </summary>
        void transfer(List<MemoryTransferItem> items, MemoryTransferMode mode, string direction, string assistantId, string? sourceAssistantId, string destination)
        {
            // Empty selections and overlapping transfers are ignored; the paywall check can also
            // stop the call before any state changes.
            if (items.Count == 0 || isTransferringMemory)
                return;
            if (PaywallViewController.refuseIfAccessPaused(this)) return;

            // Set before the request so the flow sinks in setupSubviews skip reparsing until the
            // final refresh completes.
            isTransferringMemory = true;
            updateComposerVisibility();
            DaltaliaAPI.transferMemories(
                direction,
                mode.rawValue,
                assistantId,
                items.Select(item => item.payload).ToList(),
                response =>
                {
                    DispatchQueue.main.async(() =>
                    {
                        // A response that reports no change, or a transferred count of zero, is
                        // treated alike: the store is refreshed without a local removal and the
                        // user is told nothing changed.
                        if (!response.changed || response.transferredCount <= 0)
                        {
                            MemoryTransferSupport.refreshAfterTransfer(
                                direction,
                                assistantId,
                                sourceAssistantId,
                                false,
                                () =>
                                {
                                    isTransferringMemory = false;
                                    if (parseSubjectMemories()) updateFilteredGroups();
                                    syncSelectionUI();
                                    MemoryTransferSupport.showNoChange(this);
                                });
                            return;
                        }

                        // Leaving selection mode first clears the selected sets, so the local
                        // removal below cannot leave selections pointing at moved items.
                        if (isSelecting) exitSelectionMode();
                        // Only a move removes items locally; a copy leaves this subject's memories
                        // as they are.
                        if (mode == MemoryTransferMode.move)
                        {
                            MemoryTransferSupport.remove(items, memoryGroups);
                            // Items with a source type stand for knowledge sources; their titles
                            // decide which sources leave the store.
                            var movedSources = items.Where(item => item.sourceType != null).Select(item => item.memoryTitle).ToHashSet();
                            store.knowledgeSources.RemoveAll(source => movedSources.Contains(source.memoryTitle));
                            // Records the store's new serialization as already parsed, so the
                            // refresh does not bring the moved items back if the server context
                            // still matches the old state.
                            markLocalContextAsParsed();
                            updateFilteredGroups();
                        }
                        MemoryTransferSupport.showSuccess(mode, destination, this);
                        // The completion reparses and refreshes only if the subject context
                        // changed, then resyncs the selection UI with the flag cleared.
                        MemoryTransferSupport.refreshAfterTransfer(
                            direction,
                            assistantId,
                            sourceAssistantId,
                            mode == MemoryTransferMode.move,
                            () =>
                            {
                                isTransferringMemory = false;
                                if (parseSubjectMemories()) updateFilteredGroups();
                                syncSelectionUI();
                            });
                    });
                },
                reason =>
                {
                    // On failure nothing is removed locally; only the busy flag and UI are
                    // restored before the failure message is shown.
                    DispatchQueue.main.async(() =>
                    {
                        isTransferringMemory = false;
                        syncSelectionUI();
                        MemoryTransferSupport.showFailure(reason, this);
                    });
                });
        }

        /// <summary>
        /// Scope sent with composer instructions: the root asks for all memories, a child level
        /// limits it to its own folder path.
        /// </summary>
        Dictionary<string, string> composerScope =>
            isRootLevel ? new() { ["kind"] = "all" } : new() { ["kind"] = "folder", ["path"] = currentPath };

        /// <summary>
        /// Recomputed after every state change that affects typing. The composer is hidden while
        /// editing is off, selecting, transferring, or while page search is active, and for a
        /// contact root in map mode.
        /// </summary>
        void updateComposerVisibility()
        {
            dance.isAccessoryHidden =
                !allowsMemoryEditing ||
                isSelecting ||
                isTransferringMemory ||
                this.isPageSearchActive(searchBar) ||
                (!isAssistant && isRootLevel && viewMode == ViewMode.map);
            view.setNeedsLayout();
        }

        /// <summary>
        /// Sends free text to the assistant or to the contact's memory endpoint. The composer is
        /// cleared up front and restored on failure, so the text is not lost.
        /// </summary>
        void sendMemoryInstruction(string content)
        {
            // Same guards as selection mode, so only one instruction can be in flight and none
            // during a transfer.
            if (!allowsMemoryEditing || isUpdatingMemory || isAssistantMemoryUpdateActive || isTransferringMemory)
                return;
            if (PaywallViewController.refuseIfAccessPaused(this)) return;

            isUpdatingMemory = true;
            updateComposerVisibility();
            // Clearing happens before the request, so a failed send relies on restoreComposer to
            // put the text back.
            clearComposer();
            // Assistant sends go through Observers.assistants, which reports whether it started;
            // false means no callback will arrive, so the state is reset inline below.
            if (assistantId is { } targetAssistantId)
            {
                var started = Observers.assistants.updateMemory(
                    targetAssistantId,
                    content,
                    composerScope,
                    response =>
                    {
                        DispatchQueue.main.async(() =>
                        {
                            isUpdatingMemory = false;
                            updateComposerVisibility();
                            if (subject is MemorySubject.ContactSubject)
                                (detailController as ContactDetailController)?.refetchContacts();
                        });
                    },
                    reason =>
                    {
                        DispatchQueue.main.async(() =>
                        {
                            isUpdatingMemory = false;
                            updateComposerVisibility();
                            restoreComposer(content);
                        });
                    });
                if (!started)
                {
                    isUpdatingMemory = false;
                    updateComposerVisibility();
                    restoreComposer(content);
                }
                return;
            }

            // Contact sends need the raw record id; the response callback refetches contacts so
            // the new memory text flows back through contactsFlow.
            if (contact?.raw.id is { } id)
            {
                DaltaliaAPI.updateMemory(
                    content,
                    composerScope,
                    response =>
                    {
                        DispatchQueue.main.async(() =>
                        {
                            isUpdatingMemory = false;
                            updateComposerVisibility();
                            if (subject is MemorySubject.ContactSubject)
                                (detailController as ContactDetailController)?.refetchContacts();
                        });
                    },
                    reason =>
                    {
                        DispatchQueue.main.async(() =>
                        {
                            isUpdatingMemory = false;
                            updateComposerVisibility();
                            restoreComposer(content);
                        });
                    },
                    id);
                return;
            }

            // Reached when the subject has neither an assistant id nor a contact id: the flag is
            // reset and the text restored at once and again on the next main-queue turn. The
            // second restore is skipped by restoreComposer's check whenever text is already
            // present.
            isUpdatingMemory = false;
            updateComposerVisibility();
            restoreComposer(content);
            DispatchQueue.main.async(() =>
            {
                isUpdatingMemory = false;
                updateComposerVisibility();
                restoreComposer(content);
            });
        }

        /// <summary>
        /// Both the real and the fake accessory hold a copy of the field, so both are cleared and
        /// the accessory reloaded to keep them in step.
        /// </summary>
        void clearComposer()
        {
            dance.realAccessory.danceField.text = "";
            dance.fakeAccessory.danceField.text = "";
            dance.reloadAccessory();
        }

        /// <summary>
        /// Writes the text back only if both fields are still empty, so anything typed while the
        /// request was pending is kept.
        /// </summary>
        void restoreComposer(string content)
        {
            if (dance.realAccessory.danceField.text.Length > 0 || dance.fakeAccessory.danceField.text.Length > 0)
                return;

            dance.realAccessory.danceField.text = content;
            dance.fakeAccessory.danceField.text = content;
            dance.reloadAccessory();
        }

        /// <summary>
        /// Builds the right bar menu for the current mode. With no memories under this path it
        /// removes the bar items and the page search as well, so an empty level offers neither.
        /// </summary>
        public void setupMenuButton()
        {
            // Counts only groups with memories at or below currentPath; knowledge sources alone do
            // not make the menu appear.
            var hasMemories = memoryGroups.Any(group =>
                group.memories.Count > 0 &&
                (currentPath.Length == 0 ||
                    group.memoryTitle == currentPath ||
                    group.memoryTitle.StartsWith(currentPath + "/", StringComparison.Ordinal)));
            if (!hasMemories)
            {
                navigationItem.rightBarButtonItems = Array.Empty<BarButtonItem>();
                this.setPageSearchController(null);
                return;
            }

            var menu = new Menu();

            // Selection and sorting are only offered in directory mode; the map has no rows to
            // select or sort.
            if (viewMode == ViewMode.directory)
            {
                if (allowsMemoryEditing)
                    menu.add("Select Memories".localized, enterSelectionMode, "\uE762");
                menu.add("Sort By".localized, new Menu()
                    .add("A to Z".localized, () => setTitleSortOrder(TitleSortOrder.ascending),
                        titleSortOrder == TitleSortOrder.ascending ? "\uE73E" : null)
                    .add("Z to A".localized, () => setTitleSortOrder(TitleSortOrder.descending),
                        titleSortOrder == TitleSortOrder.descending ? "\uE73E" : null),
                    glyph: "\uE8CB");
            }

            // The view switch appears only at the root, matching loadSavedViewMode, which ignores
            // map mode on child levels.
            if (isRootLevel)
            {
                menu.add("View As".localized, new Menu()
                    .add("Directory".localized, () => setViewMode(ViewMode.directory),
                        viewMode == ViewMode.directory ? "\uE73E" : null)
                    .add("Map".localized, () => setViewMode(ViewMode.map),
                        viewMode == ViewMode.map ? "\uE73E" : null),
                    glyph: "\uE8A9");
            }

            var menuButton = new BarButtonItem(title: null, image: null, glyph: "\uE712", style: BarButtonItem.Style.plain, action: null);
            menuButton.accessibilityLabel = "More".localized;
            // The action is attached after construction because the closure needs the button
            // itself as the menu's anchor.
            menuButton.action = () => BarButtonItemMenu.presentMenu(menuButton, menu);
            navigationItem.rightBarButtonItems = [menuButton];

            // Search is installed only for directory mode; the map branch above leaves it removed.
            if (viewMode == ViewMode.directory)
            {
                this.setPageSearchController(searchBar);
            }
        }

        /// <summary>
        /// Title reads "Delete All" at zero selections, otherwise the count of memories plus
        /// sources, e.g. 3 memories and 1 source give "Delete (4)". It also rebuilds the nav items,
        /// since the transfer button depends on the selection.
        /// </summary>
        public void updateDeleteButtonTitle()
        {
            var totalCount = store.selectedMemories.Count + store.selectedSourceTitles.Count;
            deleteSelectedButton.title = totalCount == 0
                ? "Delete All".localized
                : "Delete (%d)".localized.format(totalCount);
            updateSelectionNavigationItems();
        }

        /// <summary>
        /// Persists the order name per subject, then rebuilds the menu so its checkmark moves, and
        /// re-sorts the rows.
        /// </summary>
        public void setTitleSortOrder(TitleSortOrder order)
        {
            titleSortOrder = order;
            UserDefaults.standard.set(order.ToString(), this.titleSortOrderDefaultsKey);
            setupMenuButton();
            updateFilteredGroups();
        }

        /// <summary>
        /// Child levels always stay in directory mode; at the root any stored value other than
        /// "map" means directory.
        /// </summary>
        void loadSavedViewMode()
        {
            if (!isRootLevel) return;

            viewMode = UserDefaults.standard.@string(viewModeDefaultsKey) == "map"
                ? ViewMode.map
                : ViewMode.directory;
        }

        void saveViewMode()
        {
            UserDefaults.standard.set(viewMode.ToString(), viewModeDefaultsKey);
        }

        /// <summary>
        /// Map mode replaces the title with a two-line view: a contact shows name and formatted
        /// phone number, an assistant its raw name (or the localized app name if missing) with no
        /// second line.
        /// </summary>
        void applyMapTitle()
        {
            var (name, detail) = subject switch
            {
                MemorySubject.ContactSubject { person: { } person } => (person.displayName, Daltalia.formatPhoneNumber(person.phoneNumber)),
                MemorySubject.AssistantSubject { id: { } id } => (Observers.assistants.assistant(id)?.raw.name ?? "Daltalia".localized, ""),
                _ => ("", "")
            };
            navigationItem.titleView = new MapTitleView(name: name, detail: detail);
        }

        /// <summary>
        /// Switching modes is a no-op for the current mode. Otherwise it saves the choice, swaps
        /// visible views and search, then refreshes rows, menu and composer in that order so each
        /// sees the new mode.
        /// </summary>
        public void setViewMode(ViewMode mode)
        {
            if (mode == viewMode) return;
            viewMode = mode;
            saveViewMode();

            // Entering the map drops selection and search first, because neither exists on the
            // graph; the layout pass runs now so the graph is sized before the data loads.
            if (mode == ViewMode.map)
            {
                applyMapTitle();
                if (isSelecting) exitSelectionMode();
                if (this.isPageSearchActive(searchBar)) this.dismissPageSearch(searchBar);
                this.setPageSearchController(null);
                tableView.isHidden = true;
                view.setNeedsLayout();
                view.layoutIfNeeded();
            }
            else
            {
                // Restores the plain title; child levels use the last path component as title, as
                // in setupSubviews.
                navigationItem.titleView = null;
                if (!isRootLevel)
                    title = currentPath.Split('/').Last();
                this.setPageSearchController(searchBar);
                graphView.isHidden = true;
                // The graph's simulation is stopped while hidden so it does not keep running
                // behind the table.
                graphView.stopSimulation();
            }

            updateFilteredGroups();
            setupMenuButton();
            updateComposerVisibility();
        }

        /// <summary>
        /// Feeds the whole store, not the filtered lists, to the graph, so search text has no
        /// effect on the map.
        /// </summary>
        public void refreshGraphData()
        {
            graphView.loadData(memoryGroups, store.knowledgeSources);
        }

        void showMemoriesSheet(string title, IReadOnlyList<string> memories)
        {
            var sheet = new AENavigationController(new MemoryListSheetViewController(title, memories));
            sheet.modalPresentationStyle = ModalPresentationStyle.pageSheet;
            sheet.sheetDetents = [SheetDetent.medium, SheetDetent.large];
            present(sheet);
        }

        /// <summary>
        /// Removes one memory by group and memory index. The group's list is copied and the record
        /// rebuilt with `with`, or the group is dropped when its last memory goes. Local state
        /// refreshes before the controller is told to forget the text. Out-of-range indices,
        /// disabled editing or an active assistant update make it a no-op.
        /// </summary>
        public void removeMemory(int groupIndex, int memoryIndex)
        {
            if (!allowsMemoryEditing || isAssistantMemoryUpdateActive || groupIndex >= memoryGroups.Count || memoryIndex >= memoryGroups[groupIndex].memories.Count)
                return;

            var memories = memoryGroups[groupIndex].memories.ToList();
            var memory = memories[memoryIndex];
            memories.RemoveAt(memoryIndex);

            if (memories.Count == 0)
            {
                memoryGroups.RemoveAt(groupIndex);
            }
            else
            {
                memoryGroups[groupIndex] = memoryGroups[groupIndex] with { memories = memories };
            }

            updateFilteredGroups();

            detailController.forgetMemory(memory);
        }

        /// <summary>
        /// Deletes every selected memory and source. Each selection is matched by full group title
        /// and removed once; selections whose group or text no longer exists are skipped and not
        /// sent to forgetMemories.
        /// </summary>
        public void removeSelectedMemories()
        {
            if (!allowsMemoryEditing || isAssistantMemoryUpdateActive)
                return;

            var forgotten = new List<string>();
            foreach (var selected in store.selectedMemories)
            {
                var index = memoryGroups.FindIndex(group => group.memoryTitle == selected.groupTitle);
                if (index < 0) continue;
                var memories = memoryGroups[index].memories.ToList();
                // List.Remove drops only the first equal text, so duplicate memory texts in one
                // group lose one copy per selection.
                if (!memories.Remove(selected.memory)) continue;
                memoryGroups[index] = memoryGroups[index] with { memories = memories };
                forgotten.Add(selected.memory);
            }

            // Groups emptied by the loop are dropped here in one pass, so indices found earlier in
            // the loop stay valid.
            memoryGroups.RemoveAll(group => group.memories.Count == 0);
            // The sources are copied before removal because the removal empties the store's list
            // of them and the controller still needs the objects.
            var forgottenSources = store.knowledgeSources
                .Where(source => store.selectedSourceTitles.Contains(source.memoryTitle))
                .ToList();
            store.knowledgeSources.RemoveAll(source => store.selectedSourceTitles.Contains(source.memoryTitle));
            isSelecting = false;
            store.selectedMemories = [];
            store.selectedSourceTitles = [];
            syncSelectionUI();
            updateFilteredGroups();

            // Server-side forgetting runs last, after the selection is cleared and the table
            // refreshed.
            detailController.forgetMemories(forgotten);
            forgottenSources.ForEach(detailController.removeKnowledgeSource);
        }

        /// <summary>
        /// Search is closed first, then a child level is pushed that shares this controller's
        /// store, detail controller and editing permission.
        /// </summary>
        public void navigateToFolder(string path)
        {
            if (this.isPageSearchActive(searchBar))
                this.dismissPageSearch(searchBar);
            navigationController?.pushViewController(
                new ContactDetailViewController(subject, path, store, detailController, allowsMemoryEditing),
                animated: true);
        }

        string searchText => searchBar.text.Trim();

        /// <summary>
        /// Central refresh. It filters groups and sources by path and search, rebuilds the display
        /// caches and section layout, decides the empty states, swaps between graph and table, and
        /// pops a child level that has become empty. Almost every state change ends here.
        /// </summary>
        public void updateFilteredGroups()
        {
            string search = searchText;

            // Without search, only path matters: a title matches when currentPath is empty, equals
            // it, or starts with it plus a slash.
            if (search.Length == 0)
            {
                bool matchesCurrentPath(string title) =>
                    currentPath.Length == 0 ||
                    title == currentPath ||
                    title.StartsWith(currentPath + "/", StringComparison.Ordinal);

                filteredGroups = memoryGroups
                    .Where(group => group.memories.Count > 0 && matchesCurrentPath(group.memoryTitle))
                    .ToList();

                filteredKnowledgeSources = store.knowledgeSources
                    .Where(source => matchesCurrentPath(source.memoryTitle))
                    .ToList();
            }
            else
            {
                // Case-insensitive substring match; a null text never matches, so sources without
                // a content preview match only by title.
                bool matchesText(string? text) =>
                    text?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;

                bool matchesCurrentPath(string title) =>
                    currentPath.Length == 0 ||
                    title == currentPath ||
                    title.StartsWith(currentPath + "/", StringComparison.Ordinal);

                filteredGroups = memoryGroups
                    .Select(group =>
                    {
                        if (group.memories.Count == 0 || !matchesCurrentPath(group.memoryTitle)) return null;
                        // A group whose title matches the search keeps all its memories; otherwise
                        // it is rebuilt with just the matching memories, or dropped when none
                        // match.
                        if (matchesText(group.memoryTitle)) return group;
                        var memories = group.memories.Where(matchesText).ToList();
                        return memories.Count == 0 ? null : group with { memories = memories };
                    })
                    .OfType<MemoryGroup>()
                    .ToList();

                filteredKnowledgeSources = store.knowledgeSources
                    .Where(source =>
                        matchesCurrentPath(source.memoryTitle) &&
                        (matchesText(source.memoryTitle) || matchesText(source.contentPreview)))
                    .ToList();
            }

            buildDisplayData();

            // hasData looks at the whole store, not the filtered lists, so it separates "no
            // memories at all" from "search found nothing".
            var hasData = memoryGroups.Any(group => group.memories.Count > 0) || store.knowledgeSources.Count > 0;
            // The "no memories found" state needs existing data, a non-empty search, and no
            // folders, groups or sources in the cached display data.
            var showsNoMemoriesFound = hasData && search.Length > 0 && cachedFolders.Count == 0 && cachedDisplayGroups.Count == 0 && cachedDisplaySources.Count == 0;
            var showsAssistantEmptyState = isAssistant && !hasData;
            if (isAssistant)
            {
                nothingLabel.text = showsNoMemoriesFound ? "No memories found.".localized : "Nothing here yet.".localized;
                emptyLabel.text = showsNoMemoriesFound
                    ? "Search came up empty.".localized
                    : "%@'s memories will appear here.".localized.format(assistantName);
                // For assistants the one overlay covers both cases: the search-empty texts when a
                // search finds nothing, and an invitation naming the assistant when there is no
                // data at all.
                emptyStateContainer.isHidden = !showsNoMemoriesFound && !showsAssistantEmptyState;
            }
            // For contacts the empty message becomes a table footer section, except on the root
            // map, where the table is hidden anyway.
            showsSearchEmpty = showsNoMemoriesFound && !isAssistant &&
                (viewMode != ViewMode.map || !isRootLevel);
            if (showsSearchEmpty)
            {
                nothingLabel.text = "No memories found.".localized;
                emptyLabel.text = "Search came up empty.".localized;
                emptyLabel.isHidden = false;
            }

            // Must run after showsSearchEmpty is set, because the layout adds a SearchEmpty
            // section only when that flag is true.
            rebuildSectionLayout();

            // Selection mode keeps its own bar items; only outside it is the menu rebuilt.
            if (isSelecting)
            {
                updateDeleteButtonTitle();
            }
            else
            {
                setupMenuButton();
            }

            // The root map hides the table and shows the graph only when any data exists; the
            // graph is reloaded only in that case.
            if (viewMode == ViewMode.map && isRootLevel)
            {
                graphView.isHidden = !hasData;
                tableView.isHidden = true;
                if (hasData)
                    refreshGraphData();
            }
            else
            {
                if (isRootLevel) graphView.isHidden = true;
                tableView.isHidden = false;
                // The page search is removed when the store is empty and reinstalled in directory
                // mode once data exists.
                if (!hasData)
                    this.setPageSearchController(null);
                else if (viewMode == ViewMode.directory)
                    this.setPageSearchController(searchBar);
                tableView.reloadData();
            }

            // A child level with no search, no folders and no groups left pops itself, but only
            // while it is on top of the stack, so a pushed document screen is not disturbed.
            if (search.Length == 0 && !isRootLevel && cachedFolders.Count == 0 && cachedDisplayGroups.Count == 0)
            {
                if (navigationController?.topViewController == this)
                    navigationController.popViewController(animated: true);
            }
        }

        /// <summary>
        /// Turns the filtered lists into display tuples. While searching, titles show the full path
        /// with " › " separators, e.g. "Work/Projects" becomes "Work › Projects"; otherwise only
        /// the last component is shown.
        /// </summary>
        void buildDisplayData()
        {
            var search = searchText;

            cachedDisplayGroups = filteredGroups
                .Where(g => g.memories.Count > 0)
                .Select(g => (search.Length == 0 ? g.leafTitle : g.memoryTitle.Replace("/", " › "), g.memoryTitle, g))
                .ToList();

            cachedDisplaySources = filteredKnowledgeSources
                .Select(s => (search.Length == 0 ? s.memoryTitle.Split('/').Last() : s.memoryTitle.Replace("/", " › "), s))
                .ToList();

            sortCachedData();
            cachedMemorySections = computeMemorySections();

            // Knowledge sources always come last as one extra section, after the path-based
            // sections.
            if (cachedDisplaySources.Count > 0)
                cachedMemorySections.Add(("Knowledge Sources".localized, cachedDisplaySources.Select(item => (object)new KnowledgeSourceWrapper(item.Source, item.DisplayTitle)).ToList()));
        }

        /// <summary>
        /// Culture-aware, case-insensitive comparison in Localization.locale, negated for
        /// descending; used by every sort here so folders, documents and sections follow one order.
        /// </summary>
        int compareTitles(string lhs, string rhs)
        {
            var result = string.Compare(lhs, rhs, true, Localization.locale);
            return titleSortOrder == TitleSortOrder.ascending ? result : -result;
        }

        /// <summary>
        /// Sorts the display lists in place before computeMemorySections groups them;
        /// computeMemorySections then rebuilds cachedFolders itself.
        /// </summary>
        void sortCachedData()
        {
            cachedFolders.Sort((a, b) => compareTitles(a.name, b.name));
            cachedDisplayGroups.Sort((a, b) => compareTitles(a.DisplayTitle, b.DisplayTitle));
            cachedDisplaySources.Sort((a, b) => compareTitles(a.DisplayTitle, b.DisplayTitle));
        }

        /// <summary>
        /// Maps a section's display title back to a group's full title by first match in
        /// cachedDisplayGroups; with no match the display title itself is returned, which is
        /// correct for top-level groups whose full title has no slash.
        /// </summary>
        string fullTitle(string displayTitle) =>
            cachedDisplayGroups.Where(item => item.DisplayTitle == displayTitle).Select(item => item.FullTitle).FirstOrDefault() ?? displayTitle;

        /// <summary>
        /// Returns the later of two optional dates, ignoring a missing candidate: (null, d) gives
        /// d, (d1, null) gives d1, and for two dates the greater wins.
        /// </summary>
        static Date? latest(Date? current, Date? candidate) =>
            candidate is not Date updated
                ? current
                : current is not Date existing ? updated : existing > updated ? existing : updated;

        /// <summary>
        /// Builds the sections for the current level and refills cachedFolders and headerOverrides.
        /// Search mode returns one flat untitled section; a child level returns direct sections
        /// plus one untitled folder and document section; the root groups by first title component.
        /// </summary>
        List<(string SectionTitle, List<object> Rows)> computeMemorySections()
        {
            cachedFolders = new List<FolderItem>();
            headerOverrides = new Dictionary<string, string>();

            // With search active every matching group is a document row in one untitled section,
            // and no folders are produced, whatever the path depth.
            if (searchText.Length > 0)
            {
                var all = cachedDisplayGroups
                    .OrderBy(item => item.DisplayTitle, Comparer<string>.Create(compareTitles))
                    .Select(item => (object)new MemoryDocumentWrapper(item.Group, item.DisplayTitle))
                    .ToList();
                return all.Count > 0
                    ? new List<(string, List<object>)> { ("", all) }
                    : new List<(string, List<object>)>();
            }

            // Prefix used to strip the current folder from titles; empty at the root so titles are
            // split whole.
            var prefix = currentPath.Length == 0 ? "" : currentPath + "/";
            // Splits a title into parts relative to currentPath: an empty array for the folder
            // itself, null for titles outside it. For currentPath "Work", "Work/A/B" gives ["A",
            // "B"].
            string?[]? relativeParts(string title)
            {
                if (title == currentPath)
                    return Array.Empty<string>();
                if (currentPath.Length == 0)
                    return title.Split('/');
                return title.StartsWith(prefix, StringComparison.Ordinal) ? title.Substring(prefix.Length).Split('/') : null;
            }

            // Child level: a group titled exactly currentPath gets its own section listing its
            // memories; one level down becomes a document row; two or more levels down are counted
            // into a folder named by the first relative part.
            if (currentPath.Length > 0)
            {
                var folderCounts = new Dictionary<string, int>();
                var folderDates = new Dictionary<string, Date?>();
                var direct = new List<(string Title, MemoryGroup Group)>();
                var deeper = new List<(string SectionTitle, MemoryGroup Group)>();
                foreach (var item in cachedDisplayGroups)
                {
                    // Example at currentPath "Work": "Work" is direct, "Work/Notes" is deeper, and
                    // "Work/Trips/Rome" adds its memory count to folder "Trips".
                    if (relativeParts(item.FullTitle) is not { } parts) continue;
                    if (parts.Length == 0)
                        direct.Add((item.Group.leafTitle, item.Group));
                    else if (parts.Length == 1)
                        deeper.Add((parts[0]!, item.Group));
                    else {
                        folderCounts[parts[0]!] = (folderCounts.GetValueOrDefault(parts[0]!)) + item.Group.memories.Count;
                        folderDates[parts[0]!] = latest(folderDates.GetValueOrDefault(parts[0]!), item.Group.updatedDate);
                    }
                }

                // A document whose name equals a folder name is merged into that folder: its count
                // and date are added and its row removed, so "Work/Trips" and "Work/Trips/Rome"
                // show as one "Trips" folder.
                deeper.RemoveAll(item =>
                {
                    if (!folderCounts.ContainsKey(item.SectionTitle)) return false;
                    folderCounts[item.SectionTitle] += item.Group.memories.Count;
                    folderDates[item.SectionTitle] = latest(folderDates.GetValueOrDefault(item.SectionTitle), item.Group.updatedDate);
                    return true;
                });

                // Folder full paths are rebuilt with the prefix, so navigateToFolder receives an
                // absolute path such as "Work/Trips".
                var folders = folderCounts.Select(pair => new FolderItem(pair.Key, prefix + pair.Key, pair.Value, folderDates.GetValueOrDefault(pair.Key))).ToList();
                folders.Sort((a, b) => compareTitles(a.name, b.name));
                cachedFolders.AddRange(folders);

                var sectionRows = new List<(string SectionTitle, List<object> Rows)>();
                foreach (var item in direct)
                {
                    // Direct sections get a header override showing the group's relative update
                    // time, or plain "Updated" when the date is missing.
                    headerOverrides[item.Title] = item.Group.updatedDate is Date updated
                        ? "Updated %@".localized.format(updated.relativeFormatted())
                        : "Updated".localized;
                    sectionRows.Add((item.Title, item.Group.memories.Cast<object>().ToList()));
                }

                // Folders come first in the untitled section, then documents, each sorted by
                // compareTitles; the section is added only if it has rows.
                deeper.Sort((a, b) => compareTitles(a.SectionTitle, b.SectionTitle));
                var rootGroupRows = new List<object>();
                foreach (var folder in folders)
                    rootGroupRows.Add(folder);
                rootGroupRows.AddRange(deeper.Select(item => (object)new MemoryDocumentWrapper(item.Group, item.SectionTitle)));
                if (rootGroupRows.Count > 0)
                    sectionRows.Add(("", rootGroupRows));

                return sectionRows;
            }

            // Root level: titles with one or two parts become document rows in a section named by
            // the first part (or the General section for one-part titles); deeper titles are
            // counted as folders keyed by section and second part.
            var sectionDirectItems = new Dictionary<string, List<(string Name, int Count, Date? Updated, object Row)>>();
            var sectionFolderCounts = new Dictionary<string, Dictionary<string, int>>();
            var sectionFolderDates = new Dictionary<string, Dictionary<string, Date?>>();
            foreach (var item in cachedDisplayGroups)
            {
                var parts = item.FullTitle.Split('/');
                var row = (object)new MemoryDocumentWrapper(item.Group, parts.LastOrDefault() ?? item.Group.leafTitle);
                // Example: "Work" lands in General as "Work", "Work/Notes" in section "Work" as
                // "Notes", and "Work/Trips/Rome" adds to folder "Trips" in section "Work".
                if (parts.Length <= 2)
                {
                    var section = parts.Length <= 1 ? "" : parts[0];
                    var name = parts.Length > 1 ? parts[1] : parts.FirstOrDefault() ?? "General".localized;
                    if (!sectionDirectItems.TryGetValue(section, out var items)) sectionDirectItems[section] = items = new List<(string, int, Date?, object)>();
                    items.Add((name, item.Group.memories.Count, item.Group.updatedDate, row));
                }
                else
                {
                    // Folder dates are only recorded when a group has an update date, so a folder
                    // can exist in the counts with no date entry.
                    if (!sectionFolderCounts.TryGetValue(parts[0]!, out var folders)) sectionFolderCounts[parts[0]!] = folders = new Dictionary<string, int>();
                    folders[parts[1]!] = folders.GetValueOrDefault(parts[1]!) + item.Group.memories.Count;
                    if (item.Group.updatedDate is Date updated)
                    {
                        if (!sectionFolderDates.TryGetValue(parts[0]!, out var folderDates)) sectionFolderDates[parts[0]!] = folderDates = new Dictionary<string, Date?>();
                        folderDates[parts[1]!] = latest(folderDates.GetValueOrDefault(parts[1]!), updated);
                    }
                }
            }

            // Iterates over a snapshot because sectionDirectItems is reassigned inside the loop.
            // Document rows whose name matches a folder in the same section are merged into that
            // folder and dropped from the direct list.
            foreach (var (section, folderCounts) in sectionFolderCounts.ToList())
            {
                var names = folderCounts.Keys.ToHashSet();
                var direct = sectionDirectItems.GetValueOrDefault(section) ?? new();
                foreach (var row in direct.Where(item => names.Contains(item.Name)))
                {
                    folderCounts[row.Name] = folderCounts[row.Name] + row.Count;
                    if (row.Updated is Date updated)
                    {
                        if (!sectionFolderDates.TryGetValue(section, out var dates)) sectionFolderDates[section] = dates = new Dictionary<string, Date?>();
                        dates[row.Name!] = latest(dates.GetValueOrDefault(row.Name!), updated);
                    }
                }
                sectionDirectItems[section] = direct.Where(item => !names.Contains(item.Name)).ToList();
            }

            // Section titles come from both maps; the empty title is displayed as the localized
            // "General" and is placed by the same compareTitles order as the rest.
            var sectionTitles = sectionDirectItems.Keys.Union(sectionFolderCounts.Keys).ToList();
            sectionTitles.Sort((a, b) => compareTitles(a, b));
            return sectionTitles.Select(section =>
            {
                var folders = (sectionFolderCounts.GetValueOrDefault(section) ?? new Dictionary<string, int>())
                    .Select(pair =>
                    {
                        var name = pair.Key;
                        // Empty parts are dropped when joining, so a folder in the untitled
                        // section has just its name as path instead of a leading slash.
                        var fullPath = string.Join("/", new[] { section, pair.Key }.Where(part => part.Length > 0));
                        var count = pair.Value;
                        var date = sectionFolderDates.GetValueOrDefault(section)?.GetValueOrDefault(pair.Key);
                        return new FolderItem(name, fullPath, count, date);
                    })
                    .ToList();
                folders.Sort((a, b) => compareTitles(a.name, b.name));
                cachedFolders.AddRange(folders);

                var rows = new List<object>();
                rows.AddRange(folders);
                var directItems = sectionDirectItems.GetValueOrDefault(section) ?? new List<(string, int, Date?, object)>();
                directItems.Sort((a, b) => compareTitles(a.Name, b.Name));
                rows.AddRange(directItems.Select(item => item.Row));

                // Each section lists its folders first, then its documents, both sorted by name.
                return (section.Length == 0 ? "General".localized : section, rows);
            }).ToList();
        }

        /// <summary>
        /// Order matters for index math: at a contact's root, phone numbers sit at section 0 and
        /// rules at 1, memory sections follow in cachedMemorySections order, and the search-empty
        /// footer section comes last.
        /// </summary>
        public void rebuildSectionLayout()
        {
            var layout = new List<SectionKind>();

            if (isRootLevel && subject is MemorySubject.ContactSubject)
            {
                layout.Add(new SectionKind.PhoneNumbers());
                layout.Add(new SectionKind.Rules());
            }

            for (int i = 0; i < cachedMemorySections.Count; i++)
                layout.Add(new SectionKind.Memories(i));

            if (showsSearchEmpty)
                layout.Add(new SectionKind.SearchEmpty());

            sectionLayout = layout;
        }

        /// <summary>
        /// Closed set of section kinds used in switches across the table callbacks; Memories
        /// carries the index into cachedMemorySections.
        /// </summary>
        private abstract record SectionKind
        {
            public sealed record PhoneNumbers : SectionKind;
            public sealed record Rules : SectionKind;
            public sealed record Memories(int index) : SectionKind;
            public sealed record SearchEmpty : SectionKind;
        }

        /// <summary>
        /// Last row of the rules section; tapping it reaches editRule with a null index, which adds
        /// a new rule.
        /// </summary>
        class AddRuleCell : DMTableViewCell
        {
            readonly ImageView plusView = new(ImageDaltalia.daltalia("plus")) { contentMode = ImageView.ContentMode.scaleAspectFit };
            readonly Label titleLabel = new();

            public AddRuleCell() : base(AETableViewCell.Style.@default)
            {
                plusView.tintColor = Theme.checkmarkTint;
                this.addSubview(plusView);
                titleLabel.text = "Add New Rule".localized;
                this.addSubview(titleLabel);
            }

            /// <summary>
            /// The pen is set in layout, not in the constructor, so font and color follow the
            /// current Units scale and Theme on every layout pass.
            /// </summary>
            public override void layoutSubviews()
            {
                base.layoutSubviews();
                titleLabel.pen = new Pen(font: FontDaltalia.regular(13 * Units.S), color: Theme.checkmarkTint, alignment: Alignment.natural);
                plusView.left(ScreenSettings.rowInset, 0, Units.s(16), Units.s(16));
                titleLabel.left(plusView.trailingEdge + Units.s(10), 0, this.width - plusView.trailingEdge - Units.s(10) - ScreenSettings.rowInset, Units.s(20));
            }
        }

        /// <summary>
        /// Title view for map mode; the second label is hidden when the detail text is empty and
        /// the name is then centred alone.
        /// </summary>
        class MapTitleView : AEView
        {
            readonly Label nameLabel = new();
            readonly Label phoneLabel = new();

            public MapTitleView(string name, string detail)
            {
                nameLabel.text = name;
                this.addSubview(nameLabel);
                phoneLabel.text = detail;
                phoneLabel.isHidden = detail.Length == 0;
                this.addSubview(phoneLabel);
            }

            public override void layoutSubviews()
            {
                nameLabel.pen = new Pen(font: FontDaltalia.medium(17 * Units.S), color: Theme.textBold, alignment: Alignment.center);
                phoneLabel.pen = new Pen(font: FontDaltalia.regular(12 * Units.S), color: Theme.textSubtle, alignment: Alignment.center);
                // Content height is 22 scaled units for the name, plus 1 + 16 when the detail line
                // shows, and the pair is centred vertically in the view.
                var contentHeight = Units.s(22) + (phoneLabel.isHidden ? 0 : Units.s(1) + Units.s(16));
                nameLabel.top(0, (this.height - contentHeight) / 2, this.width, Units.s(22));
                phoneLabel.top(0, nameLabel.bottomEdge + Units.s(1), this.width, Units.s(16));
            }
        }

        /// <summary>
        /// Rules section rows: 0 is the message access row, 1 through the road count are rules, and
        /// the next row adds a rule. With 2 roads, row 3 is the add row and numberOfRows reports 4.
        /// </summary>
        public int addRuleRowIndex => contactRoads.Count + 1;

        /// <summary>
        /// Returns a rule only for rows strictly between the access row and the add row, shifting
        /// by one into contactRoads: row 1 gives contactRoads[0].
        /// </summary>
        InboundRoadStruct? road(int rulesRow) =>
            rulesRow > daltaliaRowIndex && rulesRow < addRuleRowIndex ? contactRoads[rulesRow - 1] : null;

        /// <summary>
        /// Phone numbers first, then emails, then contact card rows; built again on every access,
        /// so phoneTitle and phoneWindows rebuild the whole list for one row.
        /// </summary>
        List<(string Label, string Value)> contactRows
        {
            get
            {
                var rows = new List<(string Label, string Value)>();
                rows.AddRange(contactPhones.Select(phone => (phone.displayPhoneLabel, Daltalia.formatPhoneNumber(phone.phoneNumber))));
                rows.AddRange(contactEmails.Select(email => ("Email".localized, email)));
                rows.AddRange(contactGroup?.card is { } card ? ContactCardRows.detailRows(card) : new List<(string Label, string Value)>());
                return rows;
            }
        }

        /// <summary>
        /// Phone rows show a single unlabelled value with the label used as the cell title instead.
        /// </summary>
        List<ContactDetailCell.Window> phoneWindows(int row) => new()
        {
            new("", contactRows[row].Value)
        };

        string phoneTitle(int row) => contactRows[row].Label;

        /// <summary>
        /// Describes one rule as label/value pairs. Blocked rules show "Blocked" and skip transfer
        /// and call audio settings; rules with nothing set show "No changes" so the cell is never
        /// empty.
        /// </summary>
        List<ContactDetailCell.Window> ruleWindows(InboundRoadStruct road)
        {
            var windows = new List<ContactDetailCell.Window>();
            if (road.blocked == true)
                windows.Add(new("Calls".localized, "Blocked".localized));
            if (roadAssistantName(road) is { } assistant)
                windows.Add(new("Answered by".localized, assistant));
            // A transfer target only shows for rules that are not blocked and only when a name can
            // be derived for it.
            if (road.blocked != true && ContactRuleDraft.transferName(road.transferTo) is { } named)
                windows.Add(new("Direct transfer to".localized, named));
            if (BrowserPermissionModeDaltalia.from(road.daltalia ?? "") is { } daltaliaMode)
                windows.Add(new("Allow messages to my Daltalia".localized, daltaliaMode.title));
            if (road.recording is bool enabled)
                windows.Add(new("Recording".localized, enabled ? "On".localized : "Off".localized));
            if (road.blocked != true)
            {
                if (road.typingSound is bool sounds)
                    windows.Add(new("Typing Sounds".localized, sounds ? "On".localized : "Off".localized));
                if (road.holdMusic is { } music)
                    windows.Add(new("Hold Music".localized, CallAudioChoice.label(music, CallAudioKind.hold)));
                if (road.backgroundAudio is { } audio)
                    windows.Add(new("Background Audio".localized, CallAudioChoice.label(audio, CallAudioKind.background)));
                if (road.voicemail is bool voicemail)
                    windows.Add(new("Voicemail".localized, voicemail ? "On".localized : "Off".localized));
                if (road.callbacks is bool callbacks)
                    windows.Add(new("Callbacks".localized, callbacks ? "On".localized : "Off".localized));
            }

            var languages = roadLanguageNames(road.language);
            if (languages.Count > 0)
                windows.Add(new("Language".localized, string.Join(", ", languages)));

            if (windows.Count == 0)
                windows.Add(new("", "No changes".localized));

            return windows;
        }

        /// <summary>
        /// Opens the rule editor for the resolved group with all current roads. A null index adds a
        /// rule, otherwise it is the zero-based position in contactRoads. The editor's commit
        /// writes through saveRoads.
        /// </summary>
        void editRule(int? index)
        {
            if (contactGroup is not { } group)
                return;
            var editor = new ContactRuleEditorViewController(group.displayName, group.id, contactRoads, index);
            editor.commit = (roads, done) => saveRoads(roads, group, done);
            navigationController?.pushViewController(editor, true);
        }

        /// <summary>
        /// Writes the same road list to every contact in the group. The callback fires once, after
        /// the last response, with true only if none failed.
        /// </summary>
        void saveRoads(List<InboundRoadStruct> roads, ContactGroup group, Action<bool> done)
        {
            var pending = group.contacts.Count;
            var failed = false;
            // Decrements on the main queue, so responses arriving on other threads update the
            // counter one at a time; with 3 contacts, the third response reloads the table and
            // calls done.
            void finish()
            {
                DispatchQueue.main.async(() =>
                {
                    pending -= 1;
                    if (pending > 0) return;
                    tableView.reloadData();
                    done(!failed);
                });
            }
            foreach (var contact in group.contacts)
            {
                DaltaliaAPI.setContactInboundRoads(contact.raw.id, roads,
                    saved =>
                    {
                        // Each contact keeps the road list returned by the server, not the one
                        // sent.
                        contact.raw.body.inboundRoads = saved;
                        finish();
                    },
                    () =>
                    {
                        failed = true;
                        finish();
                    });
            }
        }

        /// <summary>
        /// The message access row is always the first row of the rules section.
        /// </summary>
        int daltaliaRowIndex => 0;

        /// <summary>
        /// Order matters: a day's index here is also its offset in localDate and the sort key in
        /// roadDayLabel.
        /// </summary>
        static readonly string[] weekdayCodes = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

        /// <summary>
        /// Reads the setting from the first road with no days and no times; null when there is no
        /// such road or its value does not map to a mode.
        /// </summary>
        BrowserPermissionMode? daltaliaAllDayMode
        {
            get
            {
                var road = contactRoads.FirstOrDefault(isAllDay);
                if (road == null) return null;
                return BrowserPermissionModeDaltalia.from(road.daltalia ?? "");
            }
        }

        /// <summary>
        /// Shows the stored all-day mode or the effective default, and adds a note when any timed
        /// rule carries its own setting.
        /// </summary>
        List<ContactDetailCell.Window> daltaliaWindows
        {
            get
            {
                var stored = daltaliaAllDayMode?.title;
                var mixed = contactRoads.Any(road => !isAllDay(road) && road.daltalia != null);
                var value = stored ?? "Default (%@)".localized.format(DaltaliaLinkStep.receiving.effectiveMode.title);
                return new() { new(mixed ? "Some times differ, see rules".localized : "", value) };
            }
        }

        /// <summary>
        /// A rule applies all day when it has no days and blank start and end; missing fields count
        /// as empty.
        /// </summary>
        static bool isAllDay(InboundRoadStruct road) =>
            (road.days ?? new()).Count == 0 &&
                (road.start ?? "").Trim().Length == 0 &&
                (road.end ?? "").Trim().Length == 0;

        /// <summary>
        /// Offers "Default", stored as a null mode, followed by every mode, with a check mark after
        /// the current one; the chosen value goes to every contact in the group.
        /// </summary>
        void chooseDaltaliaAccess(UIElement cell)
        {
            if (contactGroup is not { } group)
                return;
            var alert = new Alert(
                "Can %@’s Daltalia message yours?".localized.format(group.displayName),
                "Their Daltalia reaches whichever assistant would answer their call.".localized,
                Alert.Style.actionSheet);
            var current = daltaliaAllDayMode;
            // The default option's title includes the mode that applies when no setting is stored,
            // taken from DaltaliaLinkStep.receiving.
            var options = new List<(string Title, BrowserPermissionMode? Mode)>
            {
                ("Default (%@)".localized.format(DaltaliaLinkStep.receiving.effectiveMode.title), null)
            };
            options.AddRange(BrowserPermissionMode.allCases.Select(mode => (mode.title, (BrowserPermissionMode?)mode)));
            foreach (var (title, mode) in options)
                alert.addAction(current == mode ? title + " ✓" : title, style: Alert.ActionStyle.@default, handler: () => setDaltaliaAccess(mode, group));
            alert.addAction("Cancel".localized, style: Alert.ActionStyle.cancel);
            alert.present(this);
        }

        /// <summary>
        /// Same fan-out as saveRoads: one request per contact, with a main-queue counter. The table
        /// reloads after the last response and an alert appears if any request failed.
        /// </summary>
        void setDaltaliaAccess(BrowserPermissionMode? mode, ContactGroup group)
        {
            var pending = group.contacts.Count;
            var failed = false;
            void finish()
            {
                DispatchQueue.main.async(() =>
                {
                    pending -= 1;
                    if (pending > 0) return;
                    tableView.reloadData();
                    if (failed)
                        new Alert("Allow messages to my Daltalia".localized, "This setting couldn't be saved. Please try again.".localized).addAction("OK".localized).present(this);
                });
            }
            foreach (var contact in group.contacts)
            {
                DaltaliaAPI.setContactDaltaliaAccess(contact.raw.id, mode,
                    roads =>
                    {
                        contact.raw.body.inboundRoads = roads;
                        finish();
                    },
                    () =>
                    {
                        failed = true;
                        finish();
                    });
            }
        }

        /// <summary>
        /// Null unless the rule names an assistant that exists and has a non-blank trimmed name.
        /// </summary>
        static string? roadAssistantName(InboundRoadStruct road) =>
            road.assistantId is { } id && Observers.assistants.assistant(id)?.name.Trim() is { Length: > 0 } name
                ? name : null;

        /// <summary>
        /// Builds the rule title from its days and hours. Hours read "from–until", "from –" or "–
        /// until" depending on which ends are set, joined to the days with " · ", and the rule
        /// reads "Any time" when neither days nor hours apply.
        /// </summary>
        static string roadWindowLabel(InboundRoadStruct road)
        {
            var days = roadDayLabel(road.days);
            var start = road.start?.Trim() ?? "";
            var end = road.end?.Trim() ?? "";
            var from = start.Length == 0 ? null : displayRoadTime(start);
            var until = end.Length == 0 ? null : displayRoadTime(end);
            var hours = from != null && until != null ? $"{from}–{until}" : from != null ? $"{from} –" : until != null ? $"– {until}" : null;
            return days != null && hours != null ? $"{days} · {hours}" : days ?? hours ?? "Any time".localized;
        }

        /// <summary>
        /// Splits a stored language value on commas, slashes, bars or semicolons, maps each part to
        /// a localized name, and drops names already seen, ignoring case; e.g. "en, fr / en" yields
        /// two names.
        /// </summary>
        static List<string> roadLanguageNames(string? raw)
        {
            var value = raw?.Trim() ?? "";
            if (value.Length == 0) return new();

            var seen = new HashSet<string>();
            var names = new List<string>();
            foreach (var part in value.Split(new[] { ',', '/', '|', ';' }))
            {
                var text = part.Trim();
                if (text.Length == 0) continue;
                var name = Daltalia.localizedLanguageName(text);
                if (seen.Add(name.ToLowerInvariant())) names.Add(name);
            }
            return names;
        }

        /// <summary>
        /// Builds a local time on a fixed base day, with the day shifted by the weekday index, so
        /// formatting gives the matching weekday or time of day in the user's locale.
        /// </summary>
        static Date localDate(int weekday = 0, int hour = 12, int minute = 0) =>
            Date.fromInstant(new DateTimeOffset(new DateTime(2026, 10, 4 + weekday, hour, minute, 0, DateTimeKind.Local)));

        /// <summary>
        /// Formats "H" or "H:MM" in the locale's hour style. Hour 24 is shown as midnight; hours
        /// outside 0 to 24, minutes outside 0 to 59, or a non-numeric hour return the raw text,
        /// e.g. "25:00" stays "25:00".
        /// </summary>
        static string displayRoadTime(string raw)
        {
            var pieces = raw.Split(':');
            if (!int.TryParse(pieces[0], out var hour) || hour < 0 || hour > 24)
                return raw;
            // A missing or non-numeric minute part counts as zero, so "9" and "9:xx" both format
            // as 9 o'clock.
            var minute = pieces.Length > 1 && int.TryParse(pieces[1], out var parsedMinute) ? parsedMinute : 0;
            if (minute < 0 || minute >= 60)
                return raw;
            return localDate(hour: hour == 24 ? 0 : hour, minute: minute).format(DateTemplate.bestPattern("jm"));
        }

        /// <summary>
        /// Normalizes day codes to distinct sorted indexes, ignoring unknown codes. Null means no
        /// day restriction: no days, only unknown days, or all seven days.
        /// </summary>
        static string? roadDayLabel(List<string>? days)
        {
            if (days == null) return null;
            var indexes = days
                .Select(code => Array.IndexOf(weekdayCodes, code.Trim().ToLowerInvariant()))
                .Where(index => index >= 0)
                .Distinct()
                .Order()
                .ToList();
            if (indexes.Count == 0 || indexes.Count >= weekdayCodes.Length)
                return null;
            var names = indexes.Select(index => localDate(weekday: index).format("ccc")).ToList();
            // A contiguous run of two or more days collapses to a range, e.g. mon, tue, wed gives
            // first–last short names; gaps such as mon and wed give a comma list.
            return names.Count >= 2 && indexes[^1] - indexes[0] == indexes.Count - 1
                ? names[0] + "–" + names[^1]
                : string.Join(", ", names);
        }

        /// <summary>
        /// Loads subjectContext into the shared store only when its trimmed text changed since the
        /// last load, and reports whether it did so that callers can skip refreshes. Untitled
        /// memories go to a "Notes" group for assistants and a "General" group for contacts.
        /// </summary>
        public bool parseSubjectMemories()
        {
            var context = subjectContext.Trim();
            if (context == lastParsedContext) return false;
            lastParsedContext = context;
            store.load(context, isAssistant ? "Notes".localized : "General".localized);
            return true;
        }

        /// <summary>
        /// Used after local edits: records the store's own serialization as parsed, so a later
        /// context equal to it does not reload the store.
        /// </summary>
        void markLocalContextAsParsed()
        {
            if (store.serializedContext() is { } context)
                lastParsedContext = context;
        }

        /// <summary>
        /// Desktop search is only passed on for assistant subjects; contacts use the page search
        /// bar instead.
        /// </summary>
        public override void installDesktopSearch(SearchBar? requested)
        {
            base.installDesktopSearch(isAssistant ? requested : null);
        }

        public override bool keepsDesktopSearchInSettings => isAssistant;

        public override double desktopSearchWidth =>
            tableView.width - 2 * tableView.cardInset;

        // MARK: - Subviews

        public override void setupSubviews()
        {
            // Runs once when the view is built; the order below matters because later steps read
            // values set by earlier ones.
            base.setupSubviews();
            // Gives the contact controller a back reference to this screen; assistant controllers
            // receive none.
            if (detailController is ContactDetailController detail)
                detail.vc = this;
            if (!isRootLevel)
                title = currentPath.Split('/').Last();
            // The saved sort order must be read before the first updateFilteredGroups below, which
            // sorts with it.
            titleSortOrder = UserDefaults.standard.@string(titleSortOrderDefaultsKey) == "descending"
                ? TitleSortOrder.descending : TitleSortOrder.ascending;
            tableView.separatorColor = Theme.separator;

            searchBar.placeholder = "Search memories".localized;
            SearchBarMitra.applyCapsuleField(searchBar);
            // Every keystroke reruns filtering and also updates the composer, which stays hidden
            // while search is active.
            searchBar.onTextChange = _ =>
            {
                updateFilteredGroups();
                updateComposerVisibility();
            };
            searchBar.onSearch = () => searchBar.resignFirstResponder();
            searchBar.onBeginEditing = updateComposerVisibility;
            searchBar.onEndEditing = updateComposerVisibility;
            this.configureSearchPlacement(searchBar);
            this.setPageSearchController(searchBar);

            deleteSelectedButton.title = "Delete All".localized;
            deleteSelectedButton.addAction(onDeleteSelectedTapped);
            deleteSelectedButton.isHidden = true;
            bottomContainer.addSubview(deleteSelectedButton);
            view.addSubview(bottomContainer);

            nothingLabel.text = "No memories found.".localized;
            emptyLabel.text = "Search came up empty.".localized;
            emptyStateContainer.addSubview(nothingLabel);
            emptyStateContainer.addSubview(emptyLabel);
            // The empty-state overlay is added to the view only for assistants; for contacts the
            // same labels appear as the SearchEmpty footer through viewForFooter.
            emptyStateContainer.isHidden = !isAssistant;
            emptyStateContainer.isUserInteractionEnabled = false;
            if (isAssistant)
                view.addSubview(emptyStateContainer);

            // Root-only setup: the view mode is restored before the graph's visibility is set, and
            // the first parse fills the store before any rows are built.
            if (isRootLevel)
            {
                loadSavedViewMode();
                if (viewMode == ViewMode.map)
                    applyMapTitle();
                view.addSubview(graphView);
                graphView.isHidden = viewMode != ViewMode.map;
                // Tapping a graph node with memories opens them in a sheet; nodes without memories
                // do nothing.
                graphView.onNodeTapped = node =>
                {
                    if (node.memories.Count > 0)
                        showMemoriesSheet(node.title, node.memories);
                };
                if (viewMode == ViewMode.map)
                    this.setPageSearchController(null);
                parseSubjectMemories();
                if (subject is MemorySubject.ContactSubject)
                {
                    Observers.contacts.thumbnailsVersionFlow.sink(scope, _ => detailHeaderView?.refreshAvatar());
                }
            }

            switch (subject)
            {
                case MemorySubject.ContactSubject:
                    // dropFirst skips the value the flow holds at subscription, since the store
                    // was just parsed. Later contact changes reparse and refresh unless a transfer
                    // is running.
                    Observers.contacts.contactsFlow.dropFirst().sink(scope, _ =>
                    {
                        if (isTransferringMemory) return;
                        parseSubjectMemories();
                        updateFilteredGroups();
                    });
                    break;

                case MemorySubject.AssistantSubject:
                    Observers.assistants.assistantsFlow.dropFirst().sink(scope, _ =>
                    {
                        // Assistant updates refresh the rows only when the assistant's memory text
                        // actually changed.
                        if (isTransferringMemory || !parseSubjectMemories()) return;
                        updateFilteredGroups();
                    });
                    // The busy state of assistant memory updates drives composer visibility only;
                    // it is not skipped during transfers.
                    Observers.assistants.memoryUpdatingAssistantIdsFlow.sink(scope, _ => updateComposerVisibility());
                    break;
            }

            // The accessories exist only after setup, so onSend is wired to both afterwards, and
            // rows and bar items are built last.
            dance.setup();
            foreach (var accessory in new[] { dance.realAccessory, dance.fakeAccessory }.OfType<ComposerAccessoryView>())
                accessory.onSend = sendMemoryInstruction;
            updateFilteredGroups();
            syncSelectionUI();
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            deleteSelectedButton.pen = new Pen(font: FontDaltalia.medium(15 * Units.S), color: Theme.textBold, alignment: Alignment.center);
            tableView.headerPen = new Pen(font: FontDaltalia.medium(14 * Units.S), color: Theme.textSubtle, alignment: Alignment.natural);
        }

        bool showsSearchEmpty;

        /// <summary>
        /// Positions the delete button in a bottom bar above the tab bar, and fits the graph's
        /// scroll insets so nodes stay clear of both the bar and the safe area.
        /// </summary>
        public override void layoutSubviews()
        {
            base.layoutSubviews();

            nothingLabel.pen = new Pen(font: FontDaltalia.medium(16 * Units.S), color: Theme.textBold, alignment: Alignment.center);
            emptyLabel.pen = new Pen(font: FontDaltalia.regular(14 * Units.S), color: Theme.textSubtle, alignment: Alignment.center);
            bottomContainer.bottom(0, -this.tabBarHeight - Units.s(6), SettingsViewController.actionWidth(view), Units.s(50));
            deleteSelectedButton.topLeft(0, 0, bottomContainer.width, bottomContainer.height);

            graphView.topLeft(0, 0, view.width, view.height);
            // The bottom inset is the larger of the space under the delete bar and the safe-area
            // bottom.
            graphView.setScrollInset(new EdgeInsets(safeAreaInsets.top, 0, Math.Max(view.height - bottomContainer.topEdge, safeAreaInsets.bottom), 0));

            // Assistants place the empty-state labels at fixed offsets over the full view and
            // bring the overlay to front; contacts lay them out inside the footer container.
            if (isAssistant)
            {
                emptyStateContainer.topLeft(0, 0, view.width, view.height);
                nothingLabel.top(0, Units.s(420), Units.s(250), Units.s(20));
                emptyLabel.top(0, Units.s(448.5), Units.s(314), Units.s(20));
                view.bringSubviewToFront(emptyStateContainer);
            }
            else
            {
                nothingLabel.topLeft(Units.s(20), Units.s(30), emptyStateContainer.width - Units.s(40), Units.s(20));
                emptyLabel.topLeft(Units.s(20), Units.s(58), emptyStateContainer.width - Units.s(40), Units.s(20));
            }
            view.bringSubviewToFront(bottomContainer);
        }

        /// <summary>
        /// In selection mode a fixed inset leaves room for the delete button; otherwise the
        /// keyboard controller manages insets for the composer.
        /// </summary>
        public override void viewDidLayoutSubviews()
        {
            base.viewDidLayoutSubviews();
            if (isSelecting)
                tableView.contentInsetBottom = Units.s(50);
            else
                dance.hostViewDidLayoutSubviews();
        }

        /// <summary>
        /// The root reparses on each appearance so changes made on pushed screens show up; every
        /// level then refreshes rows and bar items.
        /// </summary>
        public override void viewWillAppear(bool animated)
        {
            base.viewWillAppear(animated);
            dance.hostViewWillAppear();
            if (isRootLevel)
            {
                parseSubjectMemories();
                detailHeaderView?.refreshAvatar();
            }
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

        /// <summary>
        /// Uses the backing field so a graph that was never created is not built just to stop it.
        /// </summary>
        public override void teardown()
        {
            base.teardown();
            _graphView?.stopSimulation();
        }
        public override int numberOfSections(AETableView tableView) =>
            sectionLayout.Count;

        /// <summary>
        /// Rule rows are the access row, one row per road and the add row, hence addRuleRowIndex +
        /// 1.
        /// </summary>
        public override int numberOfRows(AETableView tableView, int section)
        {
            if (section >= sectionLayout.Count) return 0;
            return sectionLayout[section] switch
            {
                SectionKind.PhoneNumbers => contactRows.Count,
                SectionKind.Rules => addRuleRowIndex + 1,
                SectionKind.Memories s => cachedMemorySections[s.index].Rows.Count,
                _ => 0
            };
        }

        public override string? titleForHeader(AETableView tableView, int section)
        {
            if (section >= sectionLayout.Count) return null;
            return sectionLayout[section] switch
            {
                SectionKind.Rules => "Rules".localized,
                SectionKind.Memories s => cachedMemorySections[s.index].SectionTitle,
                _ => null
            };
        }

        /// <summary>
        /// Resolves the section kind first. Phone and rule rows share one cell type; memory rows
        /// are chosen by the cached row type, and each selectable cell reads the current selection
        /// state so reused cells never show stale checks.
        /// </summary>
        public override UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            var sl = sectionLayout[indexPath.section];
            switch (sl)
            {
                case SectionKind.PhoneNumbers:
                {
                    var cell = tableView.dequeue<ContactDetailCell>(identifier: "phoneCell", make: () => new ContactDetailCell());
                    cell.load(phoneTitle(indexPath.row), phoneWindows(indexPath.row));
                    return cell;
                }

                case SectionKind.Rules:
                {
                    // Row 0 shows the message access summary, the following rows the rules, and
                    // anything else falls through to the add-rule cell.
                    if (indexPath.row == daltaliaRowIndex)
                    {
                        var cell = tableView.dequeue<ContactDetailCell>(identifier: "phoneCell", make: () => new ContactDetailCell());
                        cell.load("Allow messages to my Daltalia".localized, daltaliaWindows);
                        return cell;
                    }
                    if (this.road(indexPath.row) is { } road)
                    {
                        var cell = tableView.dequeue<ContactDetailCell>(identifier: "phoneCell", make: () => new ContactDetailCell());
                        cell.load(roadWindowLabel(road), ruleWindows(road));
                        return cell;
                    }
                    return tableView.dequeue<AddRuleCell>(identifier: "addRuleCell", make: () => new AddRuleCell());
                }

                default:
                {
                    var section = (SectionKind.Memories)sl;
                    var rows = cachedMemorySections[section.index].Rows;
                    switch (rows[indexPath.row])
                    {
                        case FolderItem folder:
                        {
                            var cell = tableView.dequeue<FolderCell>(identifier: "folderCell", make: () => new FolderCell());
                            cell.configure(folder);
                            return cell;
                        }
                        case KnowledgeSourceWrapper wrapper:
                        {
                            var cell = tableView.dequeue<KnowledgeSourceCell>(identifier: "knowledgeSourceCell", make: () => new KnowledgeSourceCell());
                            cell.configure(wrapper.source, wrapper.displayTitle);
                            cell.isInSelectionMode = isSelecting;
                            cell.isMemorySelected = store.selectedSourceTitles.Contains(wrapper.source.memoryTitle);
                            // Image sources reload the table once their image arrives, presumably
                            // so row heights follow; other source types need no callback.
                            cell.onImageLoaded = wrapper.source.type == "image" ? () => tableView.reloadData() : null;
                            return cell;
                        }
                        case MemoryDocumentWrapper wrapper:
                        {
                            var cell = tableView.dequeue<MemoryDocumentCell>(identifier: "memoryDocumentCell", make: () => new MemoryDocumentCell());
                            cell.configure(wrapper.group, wrapper.displayTitle);
                            cell.isInSelectionMode = isSelecting;
                            var selected = wrapper.group.memories
                                .Select(memory => new SelectedMemory(wrapper.group.memoryTitle, memory))
                                .ToList();
                            // A document counts as selected only when every one of its memories is
                            // selected; an empty group never is.
                            cell.isMemorySelected = selected.Count > 0 && selected.All(store.selectedMemories.Contains);
                            return cell;
                        }
                        case string memoryText:
                        {
                            var cell = tableView.dequeue<MemoryCell>(identifier: "memoryCell", make: () => new MemoryCell());
                            cell.load(memoryText);
                            cell.isInSelectionMode = isSelecting;
                            // The selection key uses the group's full title resolved from the
                            // section title, matching the keys built in didSelectRow.
                            cell.isMemorySelected = store.selectedMemories.Contains(new SelectedMemory(fullTitle(cachedMemorySections[section.index].SectionTitle), memoryText));
                            return cell;
                        }
                        default:
                            return tableView.dequeue<MemoryCell>(identifier: "memoryCell", make: () => new MemoryCell());
                    }
                }
            }
        }

        /// <summary>
        /// The contact header sits above section 0 at the root only; its height is added to the
        /// usual header height below.
        /// </summary>
        public override UIElement? viewForHeader(AETableView tableView, int section)
        {
            if (section == 0 && detailHeaderView != null && isRootLevel)
                return detailHeaderView;
            return null;
        }

        public override double heightForHeader(AETableView tableView, int section)
        {
            if (section == 0 && detailHeaderView != null && isRootLevel)
                return ContactDetailHeaderView.height + Units.s(36);
            return Units.s(36);
        }

        public override UIElement? viewForFooter(AETableView tableView, int section)
        {
            if (section < sectionLayout.Count && sectionLayout[section] is SectionKind.SearchEmpty)
                return emptyStateContainer;
            return null;
        }

        /// <summary>
        /// Only the search-empty section has a footer of fixed height; every other section returns
        /// -1.
        /// </summary>
        public override double heightForFooter(AETableView tableView, int section)
        {
            if (section < sectionLayout.Count && sectionLayout[section] is SectionKind.SearchEmpty)
                return Units.s(120);
            return -1;
        }

        /// <summary>
        /// Replaces the title of a direct group section with its "Updated …" text after the label
        /// is configured.
        /// </summary>
        public override void willDisplayHeader(AETableView tableView, Label label, int section)
        {
            if (section < sectionLayout.Count && sectionLayout[section] is SectionKind.Memories s
                && headerOverrides.GetValueOrDefault(cachedMemorySections[s.index].SectionTitle) is { } text)
                label.text = text;
        }

        double cellWidth => tableView.width - 2 * tableView.cardInset;

        /// <summary>
        /// Heights follow the same row mapping as cell(): window-based heights for phone and rule
        /// rows, fixed heights for documents, folders and the add row, measured heights for sources
        /// and memory text.
        /// </summary>
        public override double heightForRow(AETableView tableView, IndexPath indexPath)
        {
            switch (sectionLayout[indexPath.section])
            {
                case SectionKind.PhoneNumbers:
                    return ContactDetailCell.rowHeight(phoneWindows(indexPath.row), tableView.width - 2 * tableView.cardInset);

                case SectionKind.Rules:
                    if (indexPath.row == daltaliaRowIndex)
                        return ContactDetailCell.rowHeight(daltaliaWindows, tableView.width - 2 * tableView.cardInset);
                    return road(indexPath.row) is { } rule
                        ? ContactDetailCell.rowHeight(ruleWindows(rule), tableView.width - 2 * tableView.cardInset)
                        : Units.s(48);

                default:
                    return memoryRow(indexPath) switch
                    {
                        MemoryDocumentWrapper => Units.s(78),
                        FolderItem => Units.s(62),
                        KnowledgeSourceWrapper wrapper => KnowledgeSourceCell.rowHeight(wrapper.source, cellWidth, isSelecting),
                        string text => MemoryCell.height(text, cellWidth),
                        _ => tableView.rowHeight
                    };
            }
        }

        /// <summary>
        /// Phone rows cannot be selected; rule and memory rows can.
        /// </summary>
        public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
        {
            if (indexPath.section >= sectionLayout.Count) return false;
            return sectionLayout[indexPath.section] is SectionKind.Rules or SectionKind.Memories;
        }

        /// <summary>
        /// Opens a group in the document screen, casting the shared controller to the type the
        /// subject implies. With editing allowed, deleting there goes through deleteDocument here,
        /// so this level's rows update too.
        /// </summary>
        void showDocument(MemoryGroup group)
        {
            MemoryDocumentViewController controller = this.subject switch
            {
                MemorySubject.ContactSubject c when c.person is { } person => new MemoryDocumentViewController(group, store, (ContactDetailController)detailController, person, allowsMemoryEditing),
                MemorySubject.AssistantSubject a when a.id is { } id => new MemoryDocumentViewController(group, store, (AssistantMemoryController)detailController, id, allowsMemoryEditing),
                _ => throw new InvalidOperationException()
            };

            if (allowsMemoryEditing)
            {
                controller.onDelete = () => deleteDocument(group);
            }
            navigationController?.pushViewController(controller, true);
        }

        /// <summary>
        /// Handles taps by section: the access row and rules open their editors and return; memory
        /// rows fall through to the row-type switch below.
        /// </summary>
        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            if (indexPath.section >= sectionLayout.Count) return;
            // During an assistant memory update, taps are ignored unless selecting, so selections
            // can still be changed.
            if (isAssistantMemoryUpdateActive && !isSelecting) return;

            switch (sectionLayout[indexPath.section])
            {
                case SectionKind.PhoneNumbers:
                case SectionKind.Memories:
                    break;

                case SectionKind.Rules:
                    // The add row passes null to create a rule; a rule row passes its zero-based
                    // road index, e.g. row 2 gives index 1.
                    if (indexPath.row == daltaliaRowIndex)
                        chooseDaltaliaAccess(tableView.cellForRow(indexPath)!);
                    else
                        editRule(road(indexPath.row) != null ? indexPath.row - 1 : null);
                    return;

                default:
                    return;
            }

            switch (memoryRow(indexPath))
            {
                case FolderItem folder:
                    navigateToFolder(folder.fullPath);
                    break;

                // In selection mode a source tap toggles its title; outside it, an absolute URL is
                // opened, and sources without one do nothing.
                case KnowledgeSourceWrapper wrapper:
                {
                    if (isSelecting)
                    {
                        var title = wrapper.source.memoryTitle;
                        if (!store.selectedSourceTitles.Remove(title))
                            store.selectedSourceTitles.Add(title);
                        updateDeleteButtonTitle();
                        if (tableView.cellForRow(indexPath) is KnowledgeSourceCell cell)
                            cell.isMemorySelected = store.selectedSourceTitles.Contains(title);
                    }
                    else if (Uri.TryCreate(wrapper.source.url, UriKind.Absolute, out var url))
                    {
                        ApplicationDaltalia.openDaltalia(url);
                    }
                    break;
                }

                case MemoryDocumentWrapper wrapper:
                    if (!isSelecting)
                    {
                        showDocument(wrapper.group);
                        break;
                    }

                    var selected = wrapper.group.memories
                        .Select(memory => new SelectedMemory(wrapper.group.memoryTitle, memory))
                        .ToList();
                    // Toggles the whole document: if every memory is selected all are removed,
                    // otherwise all are added, so a partly selected document becomes fully
                    // selected.
                    var allSelected = selected.Count > 0 && selected.All(store.selectedMemories.Contains);
                    foreach (var memory in selected)
                    {
                        if (allSelected)
                            store.selectedMemories.Remove(memory);
                        else
                            store.selectedMemories.Add(memory);
                    }
                    updateDeleteButtonTitle();
                    if (tableView.cellForRow(indexPath) is MemoryDocumentCell documentCell)
                        documentCell.isMemorySelected = !allSelected;
                    break;

                case string memoryText:
                    if (isSelecting)
                    {
                        // Single memories toggle by full group title and text; Remove returning
                        // false means it was not selected yet.
                        var memory = new SelectedMemory(fullTitle(cachedMemorySections[((SectionKind.Memories)sectionLayout[indexPath.section]).index].SectionTitle), memoryText);
                        if (!store.selectedMemories.Remove(memory))
                            store.selectedMemories.Add(memory);

                        updateDeleteButtonTitle();

                        if (tableView.cellForRow(indexPath) is MemoryCell cell)
                        {
                            cell.isMemorySelected = store.selectedMemories.Contains(memory);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows a per-row menu of transfer options, if any, plus Delete. It is refused while busy,
        /// selecting or when editing is off, and only memory sections respond; returning false
        /// leaves the press unhandled.
        /// </summary>
        public override bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
        {
            if (!allowsMemoryEditing || isSelecting || isAssistantMemoryUpdateActive || isTransferringMemory) return false;
            int sectionIndex;
            if (indexPath.section < sectionLayout.Count && sectionLayout[indexPath.section] is SectionKind.Memories memories)
                sectionIndex = memories.index;
            else
                return false;
            // The row and section index are captured now, so the Delete action acts on the pressed
            // row even if the table changes before it is chosen.
            var row = cachedMemorySections[sectionIndex].Rows[indexPath.row];
            var items = transferItems(indexPath);
            // For contacts transferMenu is null, so the menu holds only Delete.
            var transfers = items.Count > 0 ? transferMenu(items) : null;
            var menu = transfers ?? new Menu();
            menu.add("Delete".localized, () =>
            {
                switch (row)
                {
                    case FolderItem folder:
                        showDeleteFolderConfirmation(folder);
                        break;
                    case KnowledgeSourceWrapper wrapper:
                        showDeleteKnowledgeSourceConfirmation(wrapper.source);
                        break;
                    case MemoryDocumentWrapper wrapper:
                        showDeleteDocumentConfirmation(wrapper.group);
                        break;
                    case string _:
                        showDeleteConfirmation(sectionIndex, indexPath.row);
                        break;
                }
            }, "\uE74D", destructive: true);
            menu.present(cell);
            return true;
        }

        /// <summary>
        /// Confirms deleting one memory string. The group and position are looked up again when the
        /// user confirms, so changes made while the alert was open are tolerated; if the memory is
        /// gone nothing happens.
        /// </summary>
        public void showDeleteConfirmation(int sectionIndex, int rowIndex)
        {
            var (displayTitle, rows) = cachedMemorySections[sectionIndex];
            if (rows[rowIndex] is not string memory) return;
            var groupTitle = fullTitle(displayTitle);

            new Alert(
                title: "Forget Memory".localized,
                message: "Are you sure you want Daltalia to forget this memory? This cannot be undone.".localized
            ).addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
             .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: () =>
             {
                 var groupIndex = memoryGroups.FindIndex(group => group.memoryTitle == groupTitle);
                 if (groupIndex < 0) return;
                 var memoryIndex = memoryGroups[groupIndex].memories.ToList().IndexOf(memory);
                 if (memoryIndex >= 0)
                     removeMemory(groupIndex, memoryIndex);
             })
             .present(this);
        }

        /// <summary>
        /// Confirms, then hands the group to deleteDocument, which matches by id or title.
        /// </summary>
        public void showDeleteDocumentConfirmation(MemoryGroup group)
        {
            new Alert(
                title: "Forget Document".localized,
                message: "Are you sure you want Daltalia to forget “%@”? This cannot be undone.".localized.format(group.leafTitle)
            ).addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
             .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: () => deleteDocument(group))
             .present(this);
        }

        /// <summary>
        /// Removes a whole group locally, then forgets all its memories. A group with an id is
        /// matched by id; one without an id is matched by title.
        /// </summary>
        void deleteDocument(MemoryGroup group)
        {
            if (isAssistantMemoryUpdateActive) return;
            var index = memoryGroups.FindIndex(candidate => group.id is { } id ? candidate.id == id : candidate.memoryTitle == group.memoryTitle);
            if (index < 0) return;
            var memories = memoryGroups[index].memories;
            memoryGroups.RemoveAt(index);
            updateFilteredGroups();
            detailController.forgetMemories(memories);
        }

        public void showDeleteFolderConfirmation(FolderItem folder)
        {
            new Alert(
                title: "Forget Folder".localized,
                message: "Are you sure you want Daltalia to forget “%@” and everything inside it? This cannot be undone.".localized.format(folder.name)
            ).addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
             .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: () => deleteFolder(folder))
             .present(this);
        }

        /// <summary>
        /// Removes every group and source at or under the folder path, prunes those memories from
        /// the selection, refreshes, then asks the controller to forget the memories and sources.
        /// </summary>
        void deleteFolder(FolderItem folder)
        {
            if (isAssistantMemoryUpdateActive) return;
            var prefix = folder.fullPath + "/";
            bool inFolder(string title) => title == folder.fullPath || title.StartsWith(prefix, StringComparison.Ordinal);

            var groups = memoryGroups.Where(group => inFolder(group.memoryTitle)).ToList();
            var memories = groups.SelectMany(group => group.memories).ToList();
            memoryGroups.RemoveAll(group => inFolder(group.memoryTitle));
            var sources = store.knowledgeSources.Where(source => inFolder(source.memoryTitle)).ToList();
            store.knowledgeSources.RemoveAll(source => inFolder(source.memoryTitle));
            // Pruning keeps the selection count and delete title from counting memories that no
            // longer exist.
            store.selectedMemories.ExceptWith(groups.SelectMany(group => group.memories.Select(memory => new SelectedMemory(group.memoryTitle, memory))));
            updateFilteredGroups();

            detailController.forgetMemories(memories);
            sources.ForEach(detailController.removeKnowledgeSource);
        }

        /// <summary>
        /// Removal matches by title, so every source sharing that title leaves the store, though
        /// only the pressed source is passed to the controller.
        /// </summary>
        public void showDeleteKnowledgeSourceConfirmation(KnowledgeSource source)
        {
            new Alert(
                title: "Remove Knowledge Source".localized,
                message: "Are you sure you want to delete \"%@\"? This cannot be undone.".localized.format(source.memoryTitle)
            ).addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
             .addAction("Remove".localized, style: Alert.ActionStyle.destructive, handler: () =>
             {
                 store.knowledgeSources.RemoveAll(candidate => candidate.memoryTitle == source.memoryTitle);
                 updateFilteredGroups();
                 detailController.removeKnowledgeSource(source);
             })
             .present(this);
        }

        /// <summary>
        /// The title shows the combined memory and source count; the message switches to singular
        /// wording for exactly one.
        /// </summary>
        public void showDeleteSelectedConfirmation()
        {
            var totalCount = store.selectedMemories.Count + store.selectedSourceTitles.Count;
            new Alert(
                title: "Forget %lld Memories".localized.format(totalCount),
                message: totalCount == 1
                    ? "Are you sure you want Daltalia to forget the selected memory? This cannot be undone.".localized
                    : "Are you sure you want Daltalia to forget the selected memories? This cannot be undone.".localized
            ).addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
             .addAction("Forget".localized, style: Alert.ActionStyle.destructive, handler: removeSelectedMemories)
             .present(this);
        }

        /// <summary>
        /// Clears every memory and source of the subject, not just the current folder, after
        /// leaving selection mode.
        /// </summary>
        public void showClearAllConfirmation()
        {
            new Alert(
                title: "Clear All Memories".localized,
                message: "Are you sure you want to clear all memories? This cannot be undone.".localized
            ).addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
             .addAction("Clear All".localized, style: Alert.ActionStyle.destructive, handler: () =>
             {
                 if (isAssistantMemoryUpdateActive) return;
                 if (isSelecting)
                 {
                     isSelecting = false;
                     store.selectedMemories = [];
                     store.selectedSourceTitles = [];
                     syncSelectionUI();
                 }

                 // All memory texts are joined with ", " and passed to clearAllMemories; sources
                 // are removed one by one from a copy of the old list.
                 var remaining = string.Join(", ", memoryGroups.SelectMany(group => group.memories));
                 memoryGroups = new List<MemoryGroup>();
                 var sources = store.knowledgeSources;
                 store.knowledgeSources = new List<KnowledgeSource>();
                 detailController.clearAllMemories(remaining);
                 sources.ForEach(detailController.removeKnowledgeSource);

                 // A child level pops back to the first root instance in the stack, since its own
                 // folder is now empty; the root simply refreshes.
                 if (!isRootLevel && navigationController?.viewControllers
                         .FirstOrDefault(candidate => candidate is ContactDetailViewController detail && detail.isRootLevel) is { } root)
                     navigationController.popToViewController(root, true);
                 else
                     updateFilteredGroups();
             })
             .present(this);
        }
    }
}
