/*
 * Builds and drives the sidebar list of assistants: a header of pinned assistant buttons, sections
 * for folders, a "General" group and a collapsed "Hidden" group, plus desktop search, add, profile
 * and update controls. Changes to assistants, the user, thread stats or the search text all run
 * recompute, which re-sorts and groups the assistants into rowSections and rebuilds the pinned
 * buttons. The table data source maps table section 0 to the pinned header and section n to
 * rowSections[n - 1]. Folder and pin edits go through performOrganizationWrite, which allows one
 * write at a time and refreshes the list after the server call succeeds.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Windows.Foundation;
using Windows.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace IxvoTia
{
	public class ChatListViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
	{
		/// <summary>
		/// Created on first access and then reused.
		/// </summary>
		public AENavigationController navController => _navController ?? (_navController = new AENavigationController(this));
		AENavigationController? _navController;
		public Action<Assistant> onAssistantSelected = _ => { };
		public Action onNewChat = () => { };
		public Action onClose = () => { };
		bool desktopCompact;
		readonly ColorView pinnedBoundary = new ColorView(Color.clear);
		readonly SearchBar desktopSearch = new SearchBar();
		readonly AEButton desktopAdd = AEButtonMitra.mitraSystem();
		readonly AEButton desktopSettings = AEButtonMitra.mitraCustom();
		readonly ImageView desktopProfileImage = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
		readonly Label desktopProfileName = new Label();
		readonly ColorView desktopFooterBoundary = new ColorView(Color.clear);
		readonly UpdateButton desktopUpdate = new UpdateButton();
		/// <summary>
		/// The update button is shown only when an update is available and the sidebar is not
		/// compact. The view is laid out again because the footer width depends on whether the
		/// button is shown.
		/// </summary>
		void refreshDesktopUpdate()
		{
			desktopUpdate.isHidden = !Updater.isAvailable || desktopCompact;
			desktopUpdate.refresh();
			view.setNeedsLayout();
		}

		readonly AETableView tableView = new AETableView(AETableView.Style.plain);
		readonly Label nothingLabel = new Label { isHidden = true };
		readonly Label emptyLabel = new Label { isHidden = true };
		/// <summary>
		/// Already trimmed. An empty string means no search is active.
		/// </summary>
		string searchQuery = "";
		bool showingSearchResults;
		/// <summary>
		/// Assistants that match the search, newest activity first, including hidden and pinned
		/// ones. The empty-state check uses it.
		/// </summary>
		List<Assistant> rows = new List<Assistant>();

		/// <summary>
		/// Table sections after the pinned header, in display order: folders by name, then General
		/// or an ungrouped section, then Hidden.
		/// </summary>
		List<Section> rowSections = new List<Section>();
		readonly AEView pinnedHeader = new AEView { Background = null };
		List<PinnedAssistantButton> pinnedButtons = new List<PinnedAssistantButton>();
		/// <summary>
		/// Records compare by value, so a new Group.Folder(id) finds an existing entry. Hidden
		/// starts out collapsed.
		/// </summary>
		readonly HashSet<Group> collapsedFolders = new HashSet<Group> { Group.hidden };
		/// <summary>
		/// Maps folder id to folder name. An empty dictionary is returned when no user is loaded.
		/// </summary>
		Dictionary<string, string> folders => Observers.user.user?.raw.assistantFolders ?? new Dictionary<string, string>();

		bool presentingNewAssistant;
		bool organizationWriteInProgress;

		/// <summary>
		/// The search row is centered on this y value. When it is null, layoutSubviews uses
		/// Units.s(22), which puts the search field at the top.
		/// </summary>
		double? _desktopHeaderCenterY;
		public double? desktopHeaderCenterY
		{
			get { return _desktopHeaderCenterY; }
			set
			{
				// Skips the layout pass when the value has not changed.
				if (_desktopHeaderCenterY == value) return;
				_desktopHeaderCenterY = value;
				view.setNeedsLayout();
			}
		}

		public void setDesktopCompact(bool compact)
		{
			if (compact == desktopCompact) return;
			desktopCompact = compact;
			desktopSearch.isHidden = compact;
			desktopAdd.isHidden = compact;
			desktopProfileName.isHidden = compact;
			refreshDesktopUpdate();
			// Compact mode hides the search bar, so the query is cleared to keep a hidden filter
			// from staying active.
			if (compact)
			{
				searchQuery = "";
				desktopSearch.text = "";
			}
			recompute();
			view.setNeedsLayout();
		}

		void refreshDesktopProfile()
		{
			desktopProfileName.text = Observers.user.name;
			view.setNeedsLayout();
			AutomationProperties.SetName(desktopSettings, Observers.user.name);
			// Shows the cached image right away and replaces it when the refresh calls back.
			desktopProfileImage.image = ProfileImages.userProfileImage();
			ProfileImages.refreshUserProfileImage(() => desktopProfileImage.image = ProfileImages.userProfileImage());
		}

		public override void setupSubviews()
		{
			base.setupSubviews();
			title = null;
			pinnedHeader.addSubview(pinnedBoundary);
			desktopSearch.placeholder = "Search %@".localized.format("Assistants".localized.ToLower(Localization.locale));
			SearchBarMitra.applyDesktopField(desktopSearch);
			desktopSearch.onTextChange = text =>
			{
				searchQuery = text.Trim();
				recompute();
			};
			view.addSubview(desktopSearch);
			desktopAdd.image = Image.named("Plus")?.withRenderingMode(true);
			AutomationProperties.SetName(desktopAdd, "New Assistant".localized);
			desktopAdd.addAction(newChatTapped);
			view.addSubview(desktopAdd);
			AutomationProperties.SetHelpText(desktopSettings, "Profile".localized);
			desktopSettings.addSubview(desktopProfileImage);
			desktopSettings.addSubview(desktopProfileName);
			refreshDesktopProfile();
			desktopSettings.addAction(() => (Daltalia.rootShell as DashboardViewController)?.presentProfile(desktopSettings));
			view.addSubview(desktopSettings);
			view.addSubview(desktopFooterBoundary);
			view.addSubview(desktopUpdate);
			desktopUpdate.onWidthChanged = view.setNeedsLayout;
			// Subscriptions are tied to scope. refreshDesktopUpdate is also called directly so the
			// first state is shown without waiting for a change.
			Updater.stateDidChange.sink(scope, _ => refreshDesktopUpdate());
			refreshDesktopUpdate();
			tableView.Background = null;
			tableView.dataSource = this;
			tableView.@delegate = this;
			tableView.separatorColor = Color.clear;
			tableView.rowHeight = AssistantCell.rowHeight;
			view.addSubview(tableView);
			view.addSubview(nothingLabel);
			view.addSubview(emptyLabel);
			// Besides regrouping, an assistants change may have removed the one that is open, so
			// selection moves on.
			Observers.assistants.assistantsFlow.sink(scope, _ =>
			{
				recompute();
				fallThroughIfCurrentRemoved();
			});
			Observers.user.userFlow.sink(scope, _ =>
			{
				recompute();
				refreshDesktopProfile();
			});
			Observers.messages.threadStatsChanged.sink(scope, _ => recompute());
		}

		public override void colorSubviews()
		{
			base.colorSubviews();
			desktopAdd.tintColor = Theme.isDark ? Color.white : Color.black;
			desktopSettings.tintColor = Theme.textButton;
			pinnedBoundary.backgroundColor = Theme.separator;
			desktopFooterBoundary.backgroundColor = Theme.separator;
			tableView.selectionColor = ColorMitra.mitraAccent.alpha(0.24);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			// Pens are rebuilt on every layout pass so Theme colors and Units.S scaling stay
			// current.
			nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.center);
			emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
			// The search field is 44 tall, so its top is the center minus 22, clamped at 0. With a
			// center of Units.s(30), the top is Units.s(8).
			var searchTop = Math.Max(0, (desktopHeaderCenterY ?? Units.s(22)) - Units.s(22));
			desktopSearch.topLeft(0, searchTop, view.width - Units.s(50), Units.s(44), false);
			// The 34-tall add button sits on the same center line: searchTop + 22 - 17.
			desktopAdd.topRight(-Units.s(12), searchTop + Units.s(22) - Units.s(17), Units.s(34), Units.s(34), false);
			desktopAdd.imageSize = Units.s(16);
			desktopProfileName.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.left);
			desktopUpdate.bottomRight(-Units.s(12), -Units.s(13), desktopUpdate.preferredWidth, Units.s(26), false);
			// The footer width available to the profile button leaves room for the update button
			// and its gap when that button is visible.
			var footerWidth = view.width - Units.s(8) - (desktopUpdate.isHidden ? 0 : desktopUpdate.width + Units.s(12));
			// The name is as wide as its text but never wider than footerWidth minus Units.s(50).
			// In compact mode it takes no width.
			var profileNameWidth = desktopCompact ? 0 : Math.Min(desktopProfileName.pen.size(desktopProfileName.text ?? "").Width, footerWidth - Units.s(50));
			// In compact mode the profile button spans the footer and the image is centered in it.
			// Otherwise the width is the image column (42), the name, and 8 of padding.
			desktopSettings.bottomLeft(0, -Units.s(4), desktopCompact ? footerWidth : Units.s(42) + profileNameWidth + Units.s(8), Units.s(44), false);
			desktopProfileImage.left(desktopCompact ? (desktopSettings.width - Units.s(28)) / 2 : Units.s(4), 0, Units.s(28), Units.s(28), false);
			desktopProfileImage.cornerRadius = Units.s(14);
			desktopProfileName.left(Units.s(42), 0, profileNameWidth, Units.s(24), false);
			desktopFooterBoundary.topLeft(Units.s(4), desktopSettings.topEdge - Units.s(4), view.width - Units.s(12), Units.s(0.5), false);
			// The table sits just under the search field, or near the top when the search field is
			// hidden in compact mode. It reaches down to the footer separator.
			var tableTop = desktopCompact ? Units.s(8) : desktopSearch.bottomEdge + Units.s(6);
			tableView.topLeft(Units.s(8), tableTop, view.width - Units.s(16), desktopFooterBoundary.topEdge - tableTop, false);
			tableView.contentInsetBottom = Units.s(16);
			// Pinned button positions depend on tableView.width, so they are placed after the
			// table frame is set.
			layoutPinnedAssistants();
			nothingLabel.top(0, Units.s(420), Units.s(250), Units.s(20), false);
			emptyLabel.top(0, Units.s(448.5), Units.s(314), Units.s(20), false);
		}

		public void focusSearch()
		{
			desktopSearch.textField.becomeFirstResponder();
		}

		// Creates a new assistant through the standard creation sheet, as if the add button was tapped.
		public void createAssistant()
		{
			newChatTapped();
		}

		/// <summary>
		/// Updates the highlight on pinned buttons and on visible cells only. Off-screen cells are
		/// styled by cell() when they are dequeued.
		/// </summary>
		public void refreshSelection()
		{
			foreach (var button in pinnedButtons)
				button.updateSelection();
			foreach (var path in tableView.visibleIndexPaths)
				if (tableView.cellForRow(path) is AssistantCell cell)
					styleSelection(cell);
		}

		static void styleSelection(AssistantCell cell)
		{
			// A null assistant matches a null current id, so a cell without an assistant counts as
			// current when nothing is selected.
			bool isCurrent = cell.assistant?.id == Daltalia.currentAssistantId;
			cell.backgroundColor = isCurrent ? Theme.backSelect : Color.clear;
			cell.isCurrent = isCurrent;
		}

		// After the selected assistant disappears, either open the next one or take the user to a chat that will create one.
		void fallThroughAfterRemoval(bool wasActive)
		{
			if (!wasActive) return;
			// Takes the first assistant in the observer's own order, not the activity order shown
			// in the list.
			if (Observers.assistants.assistants.FirstOrDefault() is Assistant next)
				onAssistantSelected(next);
			else
			{
				Daltalia.currentAssistantId = null;
				onNewChat();
			}
		}

		void fallThroughIfCurrentRemoved()
		{
			var id = Daltalia.currentAssistantId;
			// Nothing happens when no assistant is current or when the current one still exists.
			if (id == null || Observers.assistants.assistants.Any(assistant => assistant.id == id)) return;
			fallThroughAfterRemoval(wasActive: true);
		}

		void confirmArchive(Assistant assistant)
		{
			new Alert(null, "Are you sure you want to archive %@?".localized.format(assistant.name))
				.addAction("Cancel".localized, Alert.ActionStyle.cancel)
				.addAction("Archive".localized, Alert.ActionStyle.@default, () =>
				{
					// Read before archiving, because archiving takes the assistant out of the list
					// that fallThroughAfterRemoval picks from.
					var wasActive = assistant.id == Daltalia.currentAssistantId;
					Observers.assistants.archive(assistant.id, true);
					fallThroughAfterRemoval(wasActive);
				})
				.present(this);
		}

		/// <summary>
		/// An assistant with an empty name is shown and searched under the localized "Daltalia"
		/// name.
		/// </summary>
		static string displayName(Assistant assistant) => assistant.name.Length == 0 ? "Daltalia".localized : assistant.name;

		static bool contains(string text, string query) => text.Contains(query, StringComparison.CurrentCultureIgnoreCase);

		void recompute()
		{
			// This flag makes every section expanded and blocks folder toggling while a query is
			// active.
			showingSearchResults = searchQuery.Length > 0;
			var folders = this.folders;
			// Returns null when the assistant has no folder or its folder id is not in the
			// dictionary. Such assistants count as General.
			string? folderName(Assistant assistant) => assistant.folderId is string id ? folders.GetValueOrDefault(id) : null;
			// Sorts by last activity date, newest first.
			var all = Observers.assistants.assistants.Select(assistant => (assistant, date: Observers.assistants.lastActivityDate(assistant))).OrderByDescending(pair => pair.date).Select(pair => pair.assistant).ToList();
			rows = all.Where(assistant =>
			{
				if (searchQuery.Length == 0) return true;
				if (contains(displayName(assistant), searchQuery)) return true;
				if (folderName(assistant) is string name && contains(name, searchQuery)) return true;
				// Assistants without a folder also match a search for "General", but only when
				// folders exist, because that label appears only then.
				return folders.Count > 0 && folderName(assistant) == null && contains("General".localized, searchQuery);
			}).ToList();
			var shown = rows.Where(assistant => !assistant.isHidden).ToList();
			var hidden = rows.Where(assistant => assistant.isHidden).ToList();
			var pinned = shown.Where(assistant => assistant.isPinned).ToList();
			// Regular means not pinned and without a known folder. Pinned assistants appear only
			// in the header, never in a section.
			var regular = shown.Where(assistant => !assistant.isPinned && folderName(assistant) == null).ToList();
			// Folders are sorted by name, ignoring case and accents, in the app locale. While
			// searching, a folder stays when it has matching members or its own name matches. Such
			// a folder can be an empty section.
			rowSections = folders.OrderBy(pair => pair.Value, StringComparer.Create(Localization.locale, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace)).Select(pair => (pair, members: shown.Where(assistant => !assistant.isPinned && assistant.folderId == pair.Key).ToList()))
				.Where(entry => searchQuery.Length == 0 || entry.members.Count > 0 || contains(entry.pair.Value, searchQuery)).Select(entry => new Section(new Group.Folder(entry.pair.Key), entry.members)).ToList();
			// With no folders the ungrouped section has a null group, which gets no header (height
			// 0). With folders it becomes a titled "General" group, kept while searching only when
			// it has members or "General" matches.
			if (folders.Count == 0)
				rowSections.Add(new Section(null, regular));
			else if (searchQuery.Length == 0 || regular.Count > 0 || contains("General".localized, searchQuery))
				rowSections.Add(new Section(Group.general, regular));
			if (hidden.Count > 0) rowSections.Add(new Section(Group.hidden, hidden));
			// Compact mode flattens everything into one headerless section of unpinned, visible
			// assistants. Hidden assistants and folder grouping are dropped.
			if (desktopCompact)
				rowSections = new List<Section> { new Section(null, shown.Where(assistant => !assistant.isPinned).ToList()) };
			// Old buttons are detached before new ones are made so pinnedHeader does not build up
			// stale subviews.
			foreach (var button in pinnedButtons) ViewAcheron.removeFromSuperview(button);
			pinnedButtons = pinned.Select(assistant =>
			{
				var button = new PinnedAssistantButton(assistant) { isCompactDesktop = desktopCompact };
				button.addAction(() =>
				{
					onAssistantSelected(assistant);
					refreshSelection();
				});
				button.contextMenu = () => assistantMenu(assistant);
				pinnedHeader.addSubview(button);
				return button;
			}).ToList();
			// The table is reloaded before pinned buttons are laid out and before the empty labels
			// are chosen, so the header height matches the new button count.
			tableView.reloadData();
			layoutPinnedAssistants();
			var searching = searchQuery.Length > 0;
			var hadAssistants = Observers.assistants.assistants.Count > 0;
			// "No results" shows only when a search matches no assistant and no titled section
			// remains. A folder whose name matches still counts as a titled section, even with no
			// members.
			if (rows.Count == 0 && !rowSections.Any(section => section.group != null) && searching && hadAssistants)
			{
				nothingLabel.text = "No results found.".localized;
				emptyLabel.text = "Search came up empty.".localized;
				nothingLabel.isHidden = false;
				emptyLabel.isHidden = false;
			}
			else if (rows.Count == 0 && folders.Count == 0)
			{
				nothingLabel.text = "Nothing here yet.".localized;
				emptyLabel.text = "Your %@ will appear here.".localized.format("Assistants".localized.ToLower(Localization.locale));
				nothingLabel.isHidden = false;
				emptyLabel.isHidden = false;
			}
			else
			{
				nothingLabel.isHidden = true;
				emptyLabel.isHidden = true;
			}
		}

		/// <summary>
		/// Sections with no group (the single ungrouped or compact section) can never collapse.
		/// </summary>
		bool isExpanded(Section section) => showingSearchResults || section.group == null || !collapsedFolders.Contains(section.group);

		void toggleFolder(Group group)
		{
			if (showingSearchResults || !rowSections.Any(section => section.group == group)) return;
			// Remove returns false when the group is not collapsed, so the same call toggles
			// either way.
			if (!collapsedFolders.Remove(group)) collapsedFolders.Add(group);
			tableView.reloadData();
		}

		Menu folderMenu(string id) => new Menu()
			.add("Rename".localized, () => editFolderName(id), "\uE70F")
			.add("Remove".localized, () => removeFolder(id), "\uE74D", destructive: true);

		Menu moveMenu(Assistant assistant)
		{
			var menu = new Menu();
			var folders = this.folders;
			// The checkmark glyph goes on General when the assistant has no folder or its folder
			// id no longer exists.
			if (folders.Count > 0) menu.add("General".localized, () => move(assistant, null), assistant.folderId == null || !folders.ContainsKey(assistant.folderId) ? "\uE73E" : null);
			foreach (var folder in folders.OrderBy(pair => pair.Value, StringComparer.Create(Localization.locale, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace)))
				menu.add(folder.Value, () => move(assistant, folder.Key), assistant.folderId == folder.Key ? "\uE73E" : null);
			// When every folder is gone but the assistant still has a stale folder id, this is the
			// only way to clear it.
			if (folders.Count == 0 && assistant.folderId != null)
				menu.add("Remove from Folder".localized, () => move(assistant, null), "\uE8F4");
			return menu;
		}

		// Allows one folder or pin write at a time so an older request can't finish last and overwrite a newer folder layout.
		void performOrganizationWrite(Func<Task> operation)
		{
			// A call made while a write is running is dropped, not queued. The user has to try
			// again.
			if (organizationWriteInProgress) return;
			organizationWriteInProgress = true;
			// The user id is captured so results arriving after an account switch do not touch the
			// new user's list or show an error there.
			var userId = Observers.user.userId;
			async void run()
			{
				try
				{
					if (Observers.user.userId != userId) return;
					await operation();
					if (Observers.user.userId != userId) return;
					// The list refreshes only after the whole operation succeeds. On failure only
					// an alert is shown.
					Observers.assistants.onIndexLoaded();
					recompute();
				}
				catch (Exception error)
				{
					if (Observers.user.userId != userId) return;
					new Alert("Error".localized, error.Message).addAction("OK".localized).present(this);
				}
				finally { organizationWriteInProgress = false; }
			}
			run();
		}

		void setPinned(bool pinned, Assistant assistant)
		{
			performOrganizationWrite(async () =>
			{
				await DaltaliaAPI.setAssistantPinned(assistant.id, pinned);
				// The list's own copy: a sync may have replaced the one the menu was built with.
				Observers.assistants.assistant(assistant.id)?.raw.body.isPinned = pinned;
			});
		}

		void setReceptionist(Assistant assistant)
		{
			// Runs outside performOrganizationWrite, so it is not serialized with folder and pin
			// writes. It updates through Observers and does not call recompute here.
			async void run()
			{
				try { await Observers.assistants.setReceptionist(assistant.id); }
				catch (Exception error) { new Alert("Error".localized, error.Message).addAction("OK".localized).present(this); }
			}
			run();
		}

		// Offers each other assistant as a replacement receptionist.
		void presentReceptionistPicker(Assistant current)
		{
			var alert = new Alert("Replace Receptionist".localized, "The receptionist is the default assistant who answers your incoming calls.".localized);
			// Offers every other assistant. With one assistant the alert has only Cancel.
			foreach (var other in Observers.assistants.assistants.Where(candidate => candidate.id != current.id))
				alert.addAction(displayName(other), Alert.ActionStyle.@default, () => setReceptionist(other));
			alert.addAction("Cancel".localized, Alert.ActionStyle.cancel);
			alert.present(this);
		}

		void move(Assistant assistant, string? folderId)
		{
			performOrganizationWrite(async () =>
			{
				await DaltaliaAPI.setAssistantFolder(assistant.id, folderId);
				// Changes the local copy only after the server call succeeds, so a failed request
				// leaves the local folder as it was.
				assistant.raw.body.folderId = folderId;
			});
		}

		void editFolderName(string? id = null, Assistant? moving = null)
		{
			var alert = new Alert(id == null ? "New Folder".localized : "Rename Folder".localized);
			alert.addTextField(field =>
			{
				field.placeholder = "Name".localized;
				// A rename fills in the current name. A new folder starts with an empty field.
				field.text = id == null ? "" : folders.GetValueOrDefault(id) ?? "";
			});
			alert.addAction("Cancel".localized, Alert.ActionStyle.cancel);
			alert.addAction("Save".localized, Alert.ActionStyle.@default, () =>
			{
				// Blank or whitespace-only names are ignored silently.
				var name = alert.textFields.FirstOrDefault()?.text.Trim() ?? "";
				if (name.Length == 0) return;
				// When creating, a name that matches an existing folder, ignoring case, reuses
				// that folder's id. Saving "work" when "Work" exists renames that folder to "work"
				// instead of making a duplicate. A rename keeps its own id.
				var existing = folders.FirstOrDefault(pair => string.Compare(pair.Value, name, Localization.locale, CompareOptions.IgnoreCase) == 0).Key;
				var folderId = id ?? existing ?? Acheron.StringAcheron.uuid().ToLowerInvariant();
				performOrganizationWrite(async () =>
				{
					await DaltaliaAPI.setAssistantFolderName(folderId, name);
					// The folder name is saved before any move, so the assistant's new folder
					// exists when the list regroups.
					if (Observers.user.user is User user) user.raw.assistantFolders[folderId] = name;
					if (moving is Assistant assistant)
					{
						await DaltaliaAPI.setAssistantFolder(assistant.id, folderId);
						assistant.raw.body.folderId = folderId;
					}
					// Expands the folder so a newly created or target folder is visible after the
					// write.
					collapsedFolders.Remove(new Group.Folder(folderId));
				});
			});
			alert.present(this);
		}

		void removeFolder(string id)
		{
			// Archived assistants are included so none keeps a folder id that no longer exists.
			// The member list is taken now, before the write starts.
			var members = Observers.assistants.assistants.Concat(Observers.assistants.archivedAssistants).Where(assistant => assistant.folderId == id).ToList();
			performOrganizationWrite(async () =>
			{
				// Each member is cleared one by one before the folder name is removed. A failure
				// partway stops the rest and leaves the folder in place.
				foreach (var assistant in members)
				{
					await DaltaliaAPI.setAssistantFolder(assistant.id, null);
					assistant.raw.body.folderId = null;
				}
				await DaltaliaAPI.setAssistantFolderName(id, null);
				Observers.user.user?.raw.assistantFolders.Remove(id);
				collapsedFolders.Remove(new Group.Folder(id));
			});
		}

		void newChatTapped()
		{
			// presentingNewAssistant covers the presentation animation, and
			// presentedViewController covers the time the sheet is open. Together they block a
			// second sheet.
			if (presentingNewAssistant || presentedViewController != null) return;
			presentingNewAssistant = true;
			var detailVC = new AssistantViewController(null);
			var navController = new AENavigationController(detailVC);
			navController.modalPresentationStyle = ModalPresentationStyle.pageSheet;
			navController.preferredContentSize = new Size(Units.s(560), Units.s(500));
			detailVC.onSave = draft =>
			{
				// A draft without a voice id is not sent to the server.
				if (draft.voiceId is not string voiceId) return;
				async void create()
				{
					try
					{
						var assistant = await DaltaliaAPI.createAssistant(
							draft.name ?? "",
							draft.body.avatar ?? "",
							draft.body.customAvatars ?? new(),
							draft.body.instructions ?? "",
							voiceId,
							draft.body.proactivity,
							draft.body.topic);
						// The new assistant is added locally and shown. This does not select it.
						Observers.assistants.add(assistant);
						recompute();
					}
					catch (Exception error) { presentCreateFailed(error); }
				}
				create();
			};
			present(navController, animated: true, completion: () => presentingNewAssistant = false);
		}

		void presentAssistantEditor(Assistant assistant)
		{
			var vc = new AssistantDetailViewController(assistant.id);
			var navController = new AENavigationController(vc);
			navController.modalPresentationStyle = ModalPresentationStyle.pageSheet;
			navController.preferredContentSize = new Size(Units.s(600), Units.s(700));
			present(navController);
		}

		void presentCreateFailed(Exception error) => new Alert("Couldn't create assistant".localized, error.Message)
			.addAction("OK".localized)
			.present(this);

		Menu assistantMenu(Assistant assistant)
		{
			// The first item toggles between read and unread, based on the current unread state.
			var showsUnread = Observers.assistants.showsUnread(assistant);
			var isReceptionist = assistant.id == Observers.assistants.receptionistId;
			var menu = new Menu()
				.add((showsUnread ? "Mark as Read" : "Mark as Unread").localized, () =>
				{
					if (showsUnread) Observers.assistants.markAsRead(assistant.id, true);
					else Observers.assistants.setMarkedUnread(assistant.id, true);
				}, showsUnread ? "\uE8C3" : "\uE715");
			// The receptionist gets a Replace item instead of Set. The last argument is true when
			// fewer than two assistants exist, since the picker would then offer no one.
			if (isReceptionist)
				menu.add("Replace Receptionist".localized, () => presentReceptionistPicker(assistant), "\uE8AB", false, Observers.assistants.assistants.Count < 2);
			else
				menu.add("Set as Receptionist".localized, () => setReceptionist(assistant), "\uE734");
			menu
				.add((assistant.isPinned ? "Unpin" : "Pin").localized, () => setPinned(!assistant.isPinned, assistant), assistant.isPinned ? "\uE77A" : "\uE718")
				.add("New Folder".localized, () => editFolderName(null, assistant), "\uE8F4")
				.add((assistant.isHidden ? "Unhide" : "Hide").localized, () => Observers.assistants.setHidden(assistant.id, !assistant.isHidden), assistant.isHidden ? "\uE890" : "\uED1A");
			var more = new Menu();
			// Move to appears only when there are folders to choose or a stale folder id to clear.
			if (folders.Count > 0 || assistant.folderId != null) more.add("Move to".localized, moveMenu(assistant), "\uE8DE");
			more.add("Edit".localized, () => presentAssistantEditor(assistant), "\uE70F")
				.add("Archive".localized, () => confirmArchive(assistant), "\uE7B8");
			return menu.add("More".localized, more, "\uE712");
		}

		void layoutPinnedAssistants()
		{
			if (pinnedButtons.Count == 0) return;
			// Rows are 86 tall, or 64 in compact mode. The last 8 of each row is a gap.
			var buttonHeight = Units.s(desktopCompact ? 64 : 86);
			// Columns are the table width divided by Units.s(116), rounded down, with at least
			// one, and exactly one in compact mode. Each column gets an equal share of the width.
			var columns = desktopCompact ? 1 : Math.Max(1, (int)(tableView.width / Units.s(116)));
			var size = tableView.width / columns;
			for (int i = 0; i < pinnedButtons.Count; i++)
			{
				var row = i / columns;
				// A partly filled last row is centered. At width 300 (scale 1) there are 2 columns
				// of 150. The third of three buttons starts at (300 - 150) / 2 = 75.
				var rowCount = Math.Min(columns, pinnedButtons.Count - row * columns);
				pinnedButtons[i].topLeft((tableView.width - rowCount * size) / 2 + i % columns * size, Units.s(8) + row * buttonHeight, size, buttonHeight - Units.s(8), false);
			}
			// The separator sits just above the bottom of the header height that
			// pinnedHeaderHeight reports.
			pinnedBoundary.top(0, pinnedHeaderHeight - Units.s(5), tableView.width - Units.s(20), Units.s(1), false);
		}

		double pinnedHeaderHeight
		{
			get
			{
				// Must use the same row height and column count as layoutPinnedAssistants so the
				// header frame fits the buttons.
				if (pinnedButtons.Count == 0) return 0;
				var buttonHeight = Units.s(desktopCompact ? 64 : 86);
				var columns = desktopCompact ? 1 : Math.Max(1, (int)(tableView.width / Units.s(116)));
				// Uses ceiling division for the row count, plus 20 of padding. Three buttons in
				// two columns give 2 × 86 + 20 = 192 at scale 1.
				return (pinnedButtons.Count + columns - 1) / columns * buttonHeight + Units.s(20);
			}
		}

		public int numberOfSections(AETableView tableView)
		{
			// The extra section 0 holds only the pinned header and no rows.
			return rowSections.Count + 1;
		}

		public int numberOfRows(AETableView tableView, int section)
		{
			// A collapsed section reports zero rows but still has a header, so it can be expanded
			// again.
			return section == 0 ? 0 : (isExpanded(rowSections[section - 1]) ? rowSections[section - 1].assistants.Count : 0);
		}

		public UIElement cell(AETableView tableView, IndexPath indexPath)
		{
			var assistants = rowSections[indexPath.section - 1].assistants;
			var cell = tableView.dequeue<AssistantCell>("thread", () => new AssistantCell());
			cell.setDesktopCompact(desktopCompact);
			// first is true for every row except the last in its section.
			cell.load(assistants[indexPath.row], first: indexPath.row < assistants.Count - 1);
			styleSelection(cell);
			return cell;
		}

		public bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
		{
			var assistant = rowSections[indexPath.section - 1].assistants[indexPath.row];
			(cell as DMTableViewCell)?.setContextMenuHighlighted(true);
			assistantMenu(assistant).present(cell, onClose: () => (cell as DMTableViewCell)?.setContextMenuHighlighted(false));
			return true;
		}

		public double heightForHeader(AETableView tableView, int section)
		{
			// Sections with a null group get no header height.
			return section == 0 ? pinnedHeaderHeight : (rowSections[section - 1].group == null ? 0 : AssistantFolderHeader.rowHeight);
		}

		public UIElement? viewForHeader(AETableView tableView, int section)
		{
			if (section == 0) return pinnedButtons.Count > 0 ? pinnedHeader : null;
			var section_ = rowSections[section - 1];
			// Only the ungrouped section has no group, and it gets no header view.
			if (section_.group is not Group group) return null;
			var header = new AssistantFolderHeader();
			string title;
			if (group is Group.Folder folder)
			{
				// A folder removed from the user's dictionary is not shown, even if the section is
				// still there.
				if (folders.GetValueOrDefault(folder.id) is not string name) return null;
				title = name;
				header.contextMenu = () => folderMenu(folder.id);
			}
			else if (group is Group.Hidden) title = "Hidden".localized;
			else title = "General".localized;
			// An unread indicator appears only on the Hidden header, because its rows are
			// collapsed by default.
			var showsUnread = group is Group.Hidden && section_.assistants.Any(Observers.assistants.showsUnread);
			header.load(title, section_.assistants.Count, isExpanded(section_), showingSearchResults, showsUnread);
			header.onToggle = () => toggleFolder(group);
			return header;
		}

		public void didSelectRow(AETableView tableView, IndexPath indexPath)
		{
			// rowSections is indexed one lower than the table section, because section 0 is the
			// pinned header.
			onAssistantSelected(rowSections[indexPath.section - 1].assistants[indexPath.row]);
			refreshSelection();
		}

		/// <summary>
		/// A section's grouping. Folders carry their id, and record equality lets folder groups be
		/// found in collapsedFolders by id. General and Hidden each have one shared instance.
		/// </summary>
		abstract record Group
		{
			public static readonly Group general = new General();
			public static readonly Group hidden = new Hidden();
			public sealed record Folder(string id) : Group;
			public sealed record Hidden : Group;
			public sealed record General : Group;
		}

		/// <summary>
		/// A null group means a section with no header that never collapses.
		/// </summary>
		sealed record Section(Group? group, List<Assistant> assistants);
	}
}
