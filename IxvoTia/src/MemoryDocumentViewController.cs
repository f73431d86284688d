/*
 * Shows one memory document's strings in a searchable table, where the user can select, forget,
 * copy or move them, and sends free-text edit instructions from a composer attached to the
 * keyboard. The private Context kind decides where the document is reloaded from and which
 * observer flow triggers that reload, while the public constructors supply the matching forget and
 * refresh callbacks. The group field holds the current snapshot; refreshFromContext, transfer and
 * removeMemories replace it, and applySearchFilter rebuilds filteredMemories from it before
 * reloading the table. The busy flags and the assistant's active-update state gate every mutating
 * action, and syncSelectionUI must run after any of them changes so the buttons and composer
 * match. When the group disappears or empties, the controller pops itself if it is on top.
 */
using System.Runtime.InteropServices;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

/// Flat list of memory strings for one document, with an instruction composer below the list.
public class MemoryDocumentViewController : DMViewController, AETableViewDataSource, AETableViewDelegate {
	// MARK: - Types

	/// Where the opened document lives. The three memory-bearing row kinds (you, a contact, an
	/// assistant) differ only in where document memory reads and writes, so the view model and the
	/// two view controllers share one document flow instead of three near-identical copies.
	private abstract record Context {
		public sealed record User : Context;
		public sealed record ContactRow(string identifier) : Context;
		public sealed record AssistantRow(string id) : Context;
	}

	// MARK: - Subviews

	private readonly AETableView tableView = new(AETableView.Style.insetGrouped);
	/// <summary>
	/// Holds both labels together; applySearchFilter shows it only for a non-empty search with zero
	/// hits.
	/// </summary>
	private readonly AEView emptyStateContainer = new();
	private readonly Label nothingLabel = new();
	private readonly Label emptyLabel = new();
	private readonly SearchBar searchBar = new();
	private readonly AEButton deleteSelectedButton = AEButtonMitra.mitraSystem();
	/// <summary>
	/// Keyed by memory text, so equal strings in one document select together, and removeMemories
	/// also filters by value.
	/// </summary>
	private readonly HashSet<string> selectedMemories = [];

	private readonly MemoryStore store;
	private readonly Context context;
	private readonly bool allowsEditing;
	private readonly Action<IReadOnlyList<string>> persistForgottenMemories;
	private readonly Action refreshContext;
	public Action? onDelete;
	/// <summary>
	/// Not readonly: refreshFromContext, transfer and removeMemories swap in newer snapshots of the
	/// same document.
	/// </summary>
	private MemoryGroup group;
	private KeyboardDanceController? _dance;
	/// <summary>
	/// Created lazily on first access; the accessory factory reads composerPlaceholder, so the
	/// placeholder reflects the context when the accessory is built.
	/// </summary>
	private KeyboardDanceController dance => _dance ??= new KeyboardDanceController(
		this,
		tableView,
		() => new ComposerAccessoryView(composerPlaceholder)
	);
	private bool isSelecting;
	private bool isUpdatingMemory;
	private bool isTransferringMemory;
	/// <summary>
	/// Backs every row index; numberOfRows, heightForRow, cell, didSelectRow and longPressRow all
	/// index into it.
	/// </summary>
	private List<string> filteredMemories = [];

	/// The assistant a document action applies to, or nil in the user and people contexts.
	private string? assistantId => context is Context.AssistantRow row ? row.id : null;
	/// <summary>
	/// Null outside assistant contexts; a missing or whitespace-only assistant name falls back to
	/// the localized "Assistant".
	/// </summary>
	private string? assistantName {
		get {
			if (assistantId is not { } id) return null;
			var name = Observers.assistants.assistant(id)?.name.Trim() ?? "";
			return name.Length == 0 ? "Assistant".localized : name;
		}
	}
	private string composerPlaceholder => assistantName is { } name
		? "Tell %@ what to change or remove".localized.format(name)
		: "Tell Mitra what to change or remove".localized;
	/// <summary>
	/// False for user and contact documents; for assistants it reads shared observer state, so an
	/// edit started elsewhere also blocks actions here.
	/// </summary>
	private bool isAssistantMemoryUpdateActive => assistantId is { } id && Observers.assistants.isMemoryUpdateActive(id);

	/// Shared document controller setup. The public initializers pick the right forget and refresh hooks
	/// per kind; everything else is identical across user, contact, and assistant documents.
	private MemoryDocumentViewController(
		MemoryGroup group,
		MemoryStore store,
		Context context,
		bool allowsEditing,
		Action<IReadOnlyList<string>> persistForgottenMemories,
		Action refreshContext
	) {
		this.group = group;
		this.store = store;
		this.context = context;
		this.allowsEditing = allowsEditing;
		this.persistForgottenMemories = persistForgottenMemories;
		this.refreshContext = refreshContext;
		// Seeds the rows with the whole group so the table is filled before any search text
		// exists.
		filteredMemories = group.memories.ToList();
		title = group.leafTitle;
	}

	/// <summary>
	/// The user refresh hook is a no-op because the userFlow subscription in setupSubviews reloads
	/// the document.
	/// </summary>
	public MemoryDocumentViewController(MemoryGroup group, MemoryStore store, MemoriesController controller, bool allowsEditing = true) : this(
		group, store, new Context.User(), allowsEditing,
		memories => controller.forgetMemories(memories),
		() => { }
	) { }

	/// <summary>
	/// Contacts refetch after an instruction finishes; the contactsFlow subscription then triggers
	/// refreshFromContext.
	/// </summary>
	public MemoryDocumentViewController(MemoryGroup group, MemoryStore store, ContactDetailController controller, Contact contact, bool allowsEditing = true) : this(
		group, store, new Context.ContactRow(contact.iden), allowsEditing,
		memories => controller.forgetMemories(memories),
		controller.refetchContacts
	) { }

	public MemoryDocumentViewController(MemoryGroup group, MemoryStore store, AssistantMemoryController controller, string assistantId, bool allowsEditing = true) : this(
		group, store, new Context.AssistantRow(assistantId), allowsEditing,
		memories => controller.forgetMemories(memories),
		() => Observers.assistants.refresh(assistantId)
	) { }

	public override bool keepsDesktopSearchInSettings => true;

	/// <summary>
	/// Matches the search field to the card width, the same width heightForRow measures against.
	/// </summary>
	public override double desktopSearchWidth => tableView.width - 2 * tableView.cardInset;

	public override void setupSubviews() {
		base.setupSubviews();
		tableView.Background = null;
		tableView.dataSource = this;
		tableView.@delegate = this;
		tableView.separatorColor = Theme.separator;
		tableView.separatorInsetLeft = ScreenSettings.rowInset;
		view.addSubview(tableView);
		nothingLabel.text = "No memories found.".localized;
		emptyStateContainer.addSubview(nothingLabel);
		emptyLabel.text = "Search came up empty.".localized;
		emptyStateContainer.addSubview(emptyLabel);
		emptyStateContainer.isHidden = true;
		emptyStateContainer.isUserInteractionEnabled = false;
		view.addSubview(emptyStateContainer);
		searchBar.placeholder = "Search memories".localized;
		SearchBarMitra.applyCapsuleField(searchBar);
		// Every keystroke refilters from the current group, so typing never changes the stored
		// memories.
		searchBar.onTextChange = _ => applySearchFilter();
		searchBar.onSearch = () => searchBar.resignFirstResponder();
		this.setPageSearchController(searchBar);
		this.configureSearchPlacement(searchBar);
		// Touching the accessory flag here creates the keyboard controller lazily, before
		// dance.setup runs below.
		syncSelectionUI();
		// Set here as well because syncSelectionUI only sets the title while selecting.
		deleteSelectedButton.title = "Delete All".localized;
		deleteSelectedButton.addAction(onDeleteSelectedTapped);
		deleteSelectedButton.isHidden = true;
		view.addSubview(deleteSelectedButton);
		dance.setup();
		// Both the real and the stand-by accessory get the same send handler, so an instruction
		// sent from either one reaches sendInstruction.
		foreach (var accessory in new KeyboardDanceAccessory?[] { dance.realAccessory, dance.fakeAccessory }.OfType<ComposerAccessoryView>())
			accessory.onSend = sendInstruction;
		// Each context watches its own source; skipping the first value avoids a reload on
		// subscription, and the isTransferringMemory check defers reloads to the transfer's own
		// completion.
		switch (context) {
			case Context.User:
				Observers.user.userFlow.dropFirst().sink(scope, _ => { if (!isTransferringMemory) refreshFromContext(); });
				break;
			case Context.ContactRow:
				Observers.contacts.contactsFlow.dropFirst().sink(scope, _ => { if (!isTransferringMemory) refreshFromContext(); });
				break;
			case Context.AssistantRow:
				Observers.assistants.assistantsFlow.dropFirst().sink(scope, _ => { if (!isTransferringMemory) refreshFromContext(); });
				// No first value is skipped here; this only re-evaluates busy state, so buttons
				// and composer follow an assistant update as it starts or ends.
				Observers.assistants.memoryUpdatingAssistantIdsFlow.sink(scope, _ => syncSelectionUI());
				break;
		}
	}

	public override void colorSubviews() {
		base.colorSubviews();
		view.backgroundColor = Theme.backMain;
		tableView.cardColor = Theme.backControl;
		tableView.selectionColor = ColorMitra.mitraAccent.alpha(0.24);
		tableView.headerPen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textSubtle, Alignment.left);
		deleteSelectedButton.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textBold);
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
		emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
		// The table is narrowed to the tablet content width but keeps the full view height.
		tableView.top(dx: 0, dy: 0, width: TabletLayout.contentWidth(view.width), height: view.height);
		tableView.contentInsetTop = safeAreaInsets.top;
		emptyStateContainer.topLeft(0, 0, view.width, view.height);
		nothingLabel.top(dx: 0, dy: Units.s(420), width: Units.s(250), height: Units.s(20));
		emptyLabel.top(dx: 0, dy: Units.s(448.5), width: Units.s(314), height: Units.s(20));
		deleteSelectedButton.bottom(
			dx: 0,
			dy: -this.tabBarHeight - Units.s(6),
			width: TabletLayout.contentWidth(view.width) - Units.s(40),
			height: Units.s(50)
		);
	}

	public override void viewWillAppear(bool animated) {
		base.viewWillAppear(animated);
		dance.hostViewWillAppear();
	}

	public override void viewDidAppear(bool animated) {
		base.viewDidAppear(animated);
		dance.hostViewDidAppear();
	}

	public override void viewWillDisappear(bool animated) {
		base.viewWillDisappear(animated);
		dance.hostViewWillDisappear();
	}

	public override void viewDidLayoutSubviews() {
		base.viewDidLayoutSubviews();
		if (isSelecting) {
			var buttonSpace = deleteSelectedButton.isHidden ? 0 : view.height - deleteSelectedButton.topEdge + Units.s(8); // 8pt gap above the floating button
			// For example, with a view height of 800, a button top edge at 730, an 8 pt gap and a
			// 34 pt bottom safe area, the inset is 78 - 34 = 44; it never goes below zero.
			tableView.contentInsetBottom = Math.Max(0, buttonSpace - safeAreaInsets.bottom);
		} else {
			// Outside selection the keyboard controller owns the table insets.
			dance.hostViewDidLayoutSubviews();
		}
	}

	/// <summary>
	/// A single item naming the current group by id and title, carrying the chosen strings.
	/// </summary>
	private List<MemoryTransferItem> transferItems(IReadOnlyList<string>? memories = null) => new() {
		new(group.id, group.memoryTitle, memories)
	};

	/// Move or copy offered for this document. The destination set depends on the document: from the
	/// user profile only assistants are reachable; on an assistant's row it also offers the shared store.
	private Menu? transferMenu(List<MemoryTransferItem> items) {
		var menu = new Menu();
		switch (context) {
			case Context.User:
				MemoryTransferSupport.addGlobalMemoryMenus(menu, (mode, assistant) =>
					transfer(items, mode, "to_assistant", assistant.id, null, assistant.name.Trim()));
				break;
			case Context.AssistantRow { id: { } senderAssistantId }:
				MemoryTransferSupport.addAssistantMemoryMenus(
					menu,
					senderAssistantId,
					mode => transfer(items, mode, "to_shared", senderAssistantId, null, "Global Memory".localized),
					(mode, assistant) => transfer(items, mode, "to_assistant", assistant.id, senderAssistantId, assistant.name.Trim())
				);
				break;
		}
		// Null when nothing was added, so callers can omit the transfer button or fall back to a
		// plain menu.
		return menu.isEmpty ? null : menu;
	}

	private void transfer(List<MemoryTransferItem> items, MemoryTransferMode mode, string direction, string? assistantId, string? sourceAssistantId, string destination) {
		// Ignores empty requests and any request while another transfer is running.
		if (items.Count == 0 || isTransferringMemory) return;
		if (PaywallViewController.refuseIfAccessPaused(this)) return;
		// Setting the flag first makes syncSelectionUI hide the composer and makes the flow
		// subscriptions skip reloads until completion clears it.
		isTransferringMemory = true;
		syncSelectionUI();
		DaltaliaAPI.transferMemories(
			direction, mode.rawValue, assistantId,
			items.Select(item => item.payload).ToList(),
			response => DispatchQueue.main.async(() => {
				// A response reporting no change or no transferred items still refreshes, then
				// clears the flag and tells the user nothing moved.
				if (!response.changed || response.transferredCount <= 0) {
					MemoryTransferSupport.refreshAfterTransfer(direction, assistantId, sourceAssistantId, sourceChanged: false, completion: () => {
						isTransferringMemory = false;
						refreshFromContext();
						syncSelectionUI();
						MemoryTransferSupport.showNoChange(this);
					});
					return;
				}
				// Leaves selection mode before the group shrinks, so no selected string outlives
				// its row.
				if (isSelecting) onDoneTapped();
				if (mode == MemoryTransferMode.move) {
					// A move removes the items locally; if the group survives, the controller
					// adopts it, otherwise it closes.
					MemoryTransferSupport.remove(items, store.groups);
					if (store.groups.FirstOrDefault(matchesGroup) is { } moved) {
						group = moved;
						applySearchFilter();
					}
					else popIfTop();
				}
				// An empty destination name falls back to the localized "Assistant".
				MemoryTransferSupport.showSuccess(mode, destination.Length == 0 ? "Assistant".localized : destination, this);
				// The source store is only marked changed for a move, since a copy leaves this
				// document unchanged.
				MemoryTransferSupport.refreshAfterTransfer(direction, assistantId, sourceAssistantId, sourceChanged: mode == MemoryTransferMode.move, completion: () => {
					isTransferringMemory = false;
					refreshFromContext();
					syncSelectionUI();
				});
			}),
			reason => DispatchQueue.main.async(() => {
				// On failure the flag is cleared without reloading, since nothing changed locally.
				isTransferringMemory = false;
				syncSelectionUI();
				MemoryTransferSupport.showFailure(reason, this);
			})
		);
	}

	/// <summary>
	/// Prefers the group id; without one it matches by title, so a group with no id titled "Travel"
	/// matches any candidate titled "Travel".
	/// </summary>
	private bool matchesGroup(MemoryGroup candidate) => group.id is { } id ? candidate.id == id : candidate.memoryTitle == group.memoryTitle;

	/// Shows the select control while browsing and the done control with the delete button while
	/// selecting; a document that can't be edited shows neither.
	private void syncSelectionUI() {
		// A read-only document is forced out of selection, with no bar buttons, no delete button
		// and no composer.
		if (!allowsEditing) {
			isSelecting = false;
			selectedMemories.Clear();
			navigationItem.rightBarButtonItems = [];
			deleteSelectedButton.isHidden = true;
			dance.isAccessoryHidden = true;
			view.setNeedsLayout();
			return;
		}
		if (isSelecting) {
			updateSelectionNavigationItems();
			deleteSelectedButton.isHidden = false;
			updateDeleteButtonTitle();
		} else {
			navigationItem.rightBarButtonItems = [new BarButtonItem(
				image: ImageDaltalia.daltalia("checkmark"),
				style: BarButtonItem.Style.plain,
				action: onSelectTapped
			) { tintColor = Theme.textBold }];
			deleteSelectedButton.isHidden = true;
		}
		// The composer is hidden while selecting or transferring but not while an instruction
		// runs, so the next one can be typed.
		dance.isAccessoryHidden = isSelecting || isTransferringMemory;
		view.setNeedsLayout();
	}

	private void updateSelectionNavigationItems() {
		var doneItem = new BarButtonItem(
			image: ImageDaltalia.daltalia("checkmark"),
			style: BarButtonItem.Style.plain,
			action: onDoneTapped
		) { tintColor = Theme.textBold };
		// The transfer menu is rebuilt from the current selection on every refresh; its button is
		// enabled only when something is selected.
		if (transferMenu(transferItems([.. selectedMemories])) is { } menu)
			navigationItem.rightBarButtonItems = [doneItem, MemoryTransferSupport.selectionButton(menu, selectedMemories.Count > 0)];
		else
			navigationItem.rightBarButtonItems = [doneItem];
	}

	private void onSelectTapped() {
		// Selection stays off while a memory update or transfer runs.
		if (!allowsEditing || isUpdatingMemory || isAssistantMemoryUpdateActive || isTransferringMemory) return;
		enterSelectionMode();
	}

	private void enterSelectionMode() {
		if (!allowsEditing || isUpdatingMemory || isAssistantMemoryUpdateActive || isTransferringMemory) return;
		isSelecting = true;
		selectedMemories.Clear();
		syncSelectionUI();
		// Only visible cells are switched here; cells scrolled in later get the mode from
		// cell(tableView:indexPath:).
		foreach (var indexPath in tableView.visibleIndexPaths) {
			if (tableView.cellForRow(indexPath) is MemoryCell cell) cell.isInSelectionMode = true;
		}
	}

	/// <summary>
	/// Also used after a transfer and after a confirmed delete to leave selection and clear the
	/// checkmarks on visible cells.
	/// </summary>
	private void onDoneTapped() {
		isSelecting = false;
		selectedMemories.Clear();
		syncSelectionUI();
		foreach (var indexPath in tableView.visibleIndexPaths) {
			if (tableView.cellForRow(indexPath) is MemoryCell cell) {
				cell.isInSelectionMode = false;
				cell.isMemorySelected = false;
			}
		}
	}

	private void updateDeleteButtonTitle() {
		// Before any selection, the floating button reads Delete All instead of naming a count.
		deleteSelectedButton.title = selectedMemories.Count == 0
			? "Delete All".localized
			: "Delete (%d)".localized.format(selectedMemories.Count);
		updateSelectionNavigationItems();
	}

	private void onDeleteSelectedTapped() {
		// No deletion while an assistant update or a transfer is rewriting this document.
		if (!allowsEditing || isAssistantMemoryUpdateActive || isTransferringMemory) return;
		// Zero selected means the whole document.
		if (selectedMemories.Count == 0) {
			confirmForgetDocument();
			return;
		}
		// The alert wording switches on this count; the action below passes a copy of the set
		// because onDoneTapped clears it right after.
		var count = selectedMemories.Count;
		new Alert(
			title: "Forget %lld Memories".localized.format(count),
			message: count == 1
				? "Are you sure you want Mitra to forget the selected memory? This cannot be undone.".localized
				: "Are you sure you want Mitra to forget the selected memories? This cannot be undone.".localized
		)
		.addAction("Cancel".localized, Alert.ActionStyle.cancel)
		.addAction("Forget".localized, Alert.ActionStyle.destructive, () => {
			removeMemories([.. selectedMemories]);
			onDoneTapped();
		})
		.present(this);
	}

	private void refreshFromContext() {
		// The user document is decoded into a local list only, while contact and assistant
		// documents also replace store.groups.
		List<MemoryGroup>? decoded;
		switch (context) {
			case Context.User:
				var raw = Observers.user.user_context.Trim();
				// Empty text or anything other than a JSON array leaves the document untouched.
				if (raw.Length == 0 || Acheron.JSON.parse(raw) is not List<object?> objects) return;
				// Entries without a title, or with any non-string memory, are dropped rather than
				// failing the whole list.
				decoded = objects.OfType<Dictionary<string, object?>>().Select(dict => dict.@string("memoryTitle") is { } memoryTitle && dict.list("memories") is { } memories && memories.All(memory => memory is string)
					? new MemoryGroup(dict.@string("id"), memoryTitle, memories.Cast<string>().ToList(), dict.@string("updatedAt")) : null).OfType<MemoryGroup>().ToList();
				break;
			case Context.ContactRow { identifier: { } identifier }:
				if (Observers.contacts.index.GetValueOrDefault(identifier) is not { } contact) return; // contact removed
				// Uses the contact's group when it has one, otherwise a group of just this
				// contact.
				decoded = MemoryGroup.decodeArray((Observers.contacts.group(contact) ?? new ContactGroup([contact])).newestMeaningfulLongTermMemory.Trim());
				// A payload that fails to decode leaves the store and the view as they were.
				if (decoded is null) return;
				store.groups = decoded;
				break;
			case Context.AssistantRow { id: { } id }:
				decoded = MemoryGroup.decodeArray(DaltaliaAPI.memoryString(Observers.assistants.assistant(id)?.raw.body.memory).Trim());
				if (decoded is null) return;
				store.groups = decoded;
				break;
			default:
				return;
		}
		var match = decoded.FirstOrDefault(matchesGroup);
		// A document that vanished or emptied on the server closes the view.
		if (match is null || match.memories.Count == 0) {
			popIfTop();
			return;
		}
		// The title always follows the match, but refiltering and table reloading are skipped when
		// the title and the strings in order are unchanged.
		var changed = match.memoryTitle != group.memoryTitle || !match.memories.SequenceEqual(group.memories);
		group = match;
		title = group.leafTitle;
		if (!changed) return;
		applySearchFilter();
	}

	private void applySearchFilter() {
		var searchText = searchBar.text.Trim();
		// Matching is an ordinal, case-insensitive substring test, so "paris" matches "Trip to
		// Paris".
		filteredMemories = searchText.Length == 0
			? group.memories.ToList()
			: group.memories.Where(memory => memory.Contains(searchText, StringComparison.OrdinalIgnoreCase)).ToList();
		// A search with no matching memories reads as an empty state with a neutral message.
		emptyStateContainer.isHidden = searchText.Length == 0 || filteredMemories.Count > 0;
		tableView.reloadData();
	}

	/// Removes memories from the open document; the last one forgotten removes the now-empty group.
	private void removeMemories(List<string> memories) {
		// No forget while an assistant update or a transfer is rewriting the same group.
		if (!allowsEditing || isAssistantMemoryUpdateActive || isTransferringMemory || memories.Count == 0) return;
		// The group is looked up in the store by matchesGroup, not taken from the group field.
		var index = store.groups.FindIndex(matchesGroup);
		if (index < 0) return;
		// Forgetting three of five memories keeps two and updates the group; forgetting all five
		// removes the group and closes the view.
		var kept = store.groups[index].memories.Where(m => !memories.Contains(m)).ToList();
		var becameEmpty = kept.Count == 0;
		if (becameEmpty) store.groups.RemoveAt(index);
		else {
			store.groups[index] = store.groups[index] with { memories = kept };
			group = store.groups[index];
		}
		// Persistence runs after the local store is updated, passing only the forgotten strings.
		persistForgottenMemories(memories);
		if (becameEmpty) popIfTop();
		else applySearchFilter();
	}

	private void confirmForgetDocument() {
		if (!allowsEditing || isAssistantMemoryUpdateActive || isTransferringMemory) return;
		new Alert(
			title: "Forget Document".localized,
			message: "Are you sure you want Mitra to forget “%@”? This cannot be undone.".localized.format(group.leafTitle)
		)
		.addAction("Cancel".localized, Alert.ActionStyle.cancel)
		.addAction("Forget".localized, Alert.ActionStyle.destructive, () => {
			// The forgetting itself is left to the onDelete callback; this controller only closes
			// after it runs.
			onDelete?.Invoke();
			popIfTop();
		})
		.present(this);
	}

	private void popIfTop() {
		// Pops only when this controller is on top, so a reload while another screen is pushed
		// does not close that screen.
		if (!ReferenceEquals(navigationController?.topViewController, this)) return;
		navigationController!.popViewController(animated: true);
	}

	// MARK: - Instruct Mitra

	private void sendInstruction(string content) {
		// The isUpdatingMemory check keeps a second instruction from starting while one is
		// running.
		if (!allowsEditing || isUpdatingMemory || isAssistantMemoryUpdateActive || isTransferringMemory) return;
		if (PaywallViewController.refuseIfAccessPaused(this)) return;
		isUpdatingMemory = true;
		syncSelectionUI();
		// The target names the group by id when it has one, else by title, the same rule
		// matchesGroup uses.
		var target = group.id is { } id
			? new Dictionary<string, string>
			{
				["kind"] = "memory",
				["memoryId"] = id,
			}
			: new Dictionary<string, string>
			{
				["kind"] = "memory",
				["memoryTitle"] = group.memoryTitle,
			};
		clearComposer();
		// For assistants the assistantsFlow subscription reloads, so the refresh hook runs only in
		// other contexts.
		void finished(MemoryUpdateResponse _) => DispatchQueue.main.async(() => {
			isUpdatingMemory = false;
			syncSelectionUI();
			if (assistantId is null) refreshContext();
		});
		void failed(string _) => DispatchQueue.main.async(() => {
			isUpdatingMemory = false;
			syncSelectionUI();
			restoreComposer(content);
		});
		if (assistantId is { } targetAssistantId) {
			// A false return means the request was not started, so the flag is undone right away.
			if (!Observers.assistants.updateMemory(targetAssistantId, content, target, finished, failed)) {
				// The assistant already has an edit in flight; keep the instruction for a retry.
				isUpdatingMemory = false;
				syncSelectionUI();
				restoreComposer(content);
			}
			return;
		}
		if (context is Context.ContactRow { identifier: { } identifier }) {
			// A contact identifier that is not a GUID is rejected locally without calling the API.
			if (!Guid.TryParse(identifier, out _)) {
				isUpdatingMemory = false;
				syncSelectionUI();
				restoreComposer(content);
				failed("Contact not found.".localized);
				return;
			}
			DaltaliaAPI.updateMemory(content, target, finished, failed, contactId: identifier);
			return;
		}
		// The user context sends the instruction with no contact or assistant id.
		DaltaliaAPI.updateMemory(content, target, finished, failed);
	}

	/// Drops the committed instruction so another can be typed while the request runs; a failed request
	/// returns it unless the user already started the next one.
	private void clearComposer() {
		dance.realAccessory.danceField.text = "";
		dance.fakeAccessory.danceField.text = "";
		dance.reloadAccessory();
	}

	private void restoreComposer(string content) {
		if (dance.realAccessory.danceField.text.Length > 0 || dance.fakeAccessory.danceField.text.Length > 0) return; // user already typed the next one
		dance.realAccessory.danceField.text = content;
		dance.fakeAccessory.danceField.text = content;
		dance.reloadAccessory();
	}

	public int numberOfSections(AETableView tableView) => 1;
	public int numberOfRows(AETableView tableView, int section) => filteredMemories.Count;

	/// <summary>
	/// The header shows a relative update time only when rows are shown and the group has an update
	/// date.
	/// </summary>
	public string? titleForHeader(AETableView tableView, int section) => filteredMemories.Count > 0 && group.updatedDate is { } updated
		? "Updated %@".localized.format(updated.relativeFormatted())
		: null;

	/// <summary>
	/// Without a header title the section keeps a 12 pt spacer.
	/// </summary>
	public double heightForHeader(AETableView tableView, int section) => titleForHeader(tableView, section) == null ? Units.s(12) : ScreenSettings.desktopHeaderHeight;
	/// <summary>
	/// Height depends on the memory text and on the card width also used by the search field.
	/// </summary>
	public double heightForRow(AETableView tableView, IndexPath indexPath) => MemoryCell.height(filteredMemories[indexPath.row], tableView.width - 2 * tableView.cardInset);

	public UIElement cell(AETableView tableView, IndexPath indexPath) {
		var cell = tableView.dequeue("memoryCell", () => new MemoryCell());
		var memory = filteredMemories[indexPath.row];
		cell.load(memory);
		// Cells are reused, so the selection mode and checkmark are applied again on every
		// dequeue.
		cell.isInSelectionMode = isSelecting;
		cell.isMemorySelected = selectedMemories.Contains(memory);
		return cell;
	}

	public void didSelectRow(AETableView tableView, IndexPath indexPath) {
		// Taps outside selection mode or past the filtered rows are ignored.
		if (!isSelecting || indexPath.row >= filteredMemories.Count) return;
		var memory = filteredMemories[indexPath.row];
		// Remove returns false when the memory was not selected, which then adds it, so each tap
		// toggles.
		if (!selectedMemories.Remove(memory)) selectedMemories.Add(memory);
		if (tableView.cellForRow(indexPath) is MemoryCell cell) cell.isMemorySelected = selectedMemories.Contains(memory);
		updateDeleteButtonTitle();
	}

	/// Long-press offers copy/move of this one memory when there's somewhere else to put it, then a direct delete.
	public bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell) {
		// Returns false without a menu while editing is off, selection is active, an update or
		// transfer runs, or the row is out of range.
		if (!allowsEditing || isSelecting || isAssistantMemoryUpdateActive || isTransferringMemory || indexPath.row >= filteredMemories.Count) return false;
		var memory = filteredMemories[indexPath.row];
		// Falls back to an empty menu so Delete is always offered, even with no transfer
		// destinations.
		var menu = transferMenu(transferItems([memory])) ?? new Menu();
		menu.add("Delete".localized, () => showDeleteConfirmation(memory), "\uE74D", true);
		menu.present(cell);
		return true;
	}

	private void showDeleteConfirmation(string memory) {
		new Alert(
			title: "Forget Memory".localized,
			message: "Are you sure you want Mitra to forget this memory? This cannot be undone.".localized
		)
		.addAction("Cancel".localized, Alert.ActionStyle.cancel)
		.addAction("Forget".localized, Alert.ActionStyle.destructive, () => { removeMemories([memory]); })
		.present(this);
	}
}
