/*
 * Edits an assistant through a working copy: a copy of an existing assistant, or a new one with a
 * random logo and color. Table rows are rebuilt from that copy on each query, and each row opens a
 * sub-screen whose callback writes into the copy and refreshes. In create mode nothing is saved
 * until Save passes the copy to onSave. In edit mode onSave fires once the keyed fields differ
 * from the last saved state: name and topic after a 0.6 s debounce, the others at once. Server
 * updates are merged in by adopt, which keeps fields the user changed locally.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

public class AssistantViewController : DMTableViewController {
	public enum Mode {
		create,
		edit
	}

	public Action<AssistantStruct>? onSave;
	public Action? onCancel;
	public Action? onScroll;
	private readonly Mode mode;
	/// <summary>
	/// Working copy that every row and editor reads and writes; adopt replaces it wholesale when
	/// the server copy changes.
	/// </summary>
	private AssistantStruct draft;
	private DispatchWorkItem? pendingSave;
	/// <summary>
	/// Key of the last state sent or received, compared slot by slot with key(draft) to detect
	/// unsaved edits.
	/// </summary>
	private List<string> savedKey;
	private readonly AssistantHeaderView headerView = new();
	public bool showsHeader = true;

	/// <summary>
	/// Recomputed on every access, so rows follow the current state: model appears once
	/// chatModelList is loaded, thinking only while draft.body.model is set, memories only in edit
	/// mode.
	/// </summary>
	private List<List<SettingsItem>> sections => [
		[SettingsItem.asName(draft.name ?? ""), SettingsItem.asTopic(draft.body.topic ?? ""), SettingsItem.asAvatar],
		[
			SettingsItem.asVoice(voiceName),
			SettingsItem.asProactivity(proactivity.title),
			.. StripeBilling.chatModelList == null ? [] : new[] { SettingsItem.asModel(modelName) },
			.. draft.body.model == null ? [] : new[] { SettingsItem.asThinking(AssistantThinkingDaltalia.from(draft.body.thinking).title) },
			.. mode == Mode.edit ? new[] { SettingsItem.asMemories } : [],
		],
	];

	/// <summary>
	/// A null assistant means create mode; the new draft gets a fresh id, the user's inherited
	/// voice, an empty name and a random logo and color.
	/// </summary>
	public AssistantViewController(AssistantStruct? assistant) : base(true) {
		if (assistant != null) {
			mode = Mode.edit;
			draft = copy(assistant);
		} else {
			mode = Mode.create;
			var logos = Enum.GetValues<AssistantAvatar.Logo>();
			var logosColor = Enum.GetValues<AssistantAvatar.LogoColor>();
			draft = new AssistantStruct {
				id = StringAcheron.uuid(),
				userId = Observers.user.userId,
				voiceId = Observers.voices.voiceRow(Observers.user.inheritedVoiceName)?.raw.id,
				name = "",
				lastReadAt = null,
				archived = false,
				deleted = false,
				body = new AssistantBody {
					avatar = new AssistantAvatar.Selection(
						logos[Random.Shared.Next(logos.Length)],
						logosColor[Random.Shared.Next(logosColor.Length)]).id,
				},
				createdAt = new Date(),
				updatedAt = new Date(),
			};
		}
		// Folds the single customAvatar and a custom current avatar into customAvatars without
		// duplicates, then mirrors the last entry back. Example: customAvatars [a], customAvatar
		// b, current custom c gives [a, b, c] and customAvatar c.
		var current = draft.body.avatar ?? "";
		var customs = draft.body.customAvatars?.ToList() ?? new List<string>();
		var legacy = draft.body.customAvatar;
		if (legacy is { Length: > 0 } && !customs.Contains(legacy)) {
			customs.Add(legacy);
		}
		if (AssistantAvatar.isCustom(current) && !customs.Contains(current)) {
			customs.Add(current);
		}
		draft.body.customAvatar = customs.LastOrDefault();
		draft.body.customAvatars = customs;
		// Taken after the folding, so the folding itself never counts as an unsaved change.
		savedKey = key(draft);
	}
	/// <summary>
	/// Copies the record and, one level down, its body, so assigning body fields on the draft
	/// leaves the source unchanged.
	/// </summary>
	private static AssistantStruct copy(AssistantStruct assistant) => assistant with {
		body = assistant.body with { }
	};

	public override void setupSubviews() {
		base.setupSubviews();
		if (mode == Mode.create) {
			title = StringAcheron.localized("New Assistant");
			navigationItem.leftBarButtonItem = new BarButtonItem(StringAcheron.localized("Cancel"), null, null, BarButtonItem.Style.plain, cancelTapped);
			navigationItem.rightBarButtonItem = new BarButtonItem(StringAcheron.localized("Save"), null, null, BarButtonItem.Style.done, saveTapped);
		}
		tableView.rowHeight = Units.s(48);
		headerView.load(draft.name ?? "", draft.body.avatar ?? "");
		updateNavigationAction();
		if (mode == Mode.edit) {
			// Each emission that contains this assistant is merged into the draft by adopt.
			Observers.assistants.assistantsFlow.sink(scope, assistants => {
				if (assistants.FirstOrDefault(assistant => assistant.id == draft.id)?.raw is { } server) adopt(server);
			});
		}
		loadChatModels();
		if (mode == Mode.create) {
			// Drops the suggested name if the user has already typed one by the time it arrives.
			AssistantNamer.generate(name => {
				if ((draft.name ?? "").Length > 0) return;
				draft.name = name;
				refresh(true);
			});
		}
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		tableView.top(0, 0, Math.Min(view.width, Units.s(560)), view.height);
	}

	private void refresh(bool fadeName = false) {
		// The name fades in only when a fade is requested, the header is shown and the name is
		// non-empty.
		var same = fadeName && showsHeader && (draft.name ?? "").Length > 0;
		headerView.load(draft.name ?? "", draft.body.avatar ?? "");
		tableView.reloadData();
		updateNavigationAction();
		if (!same) return;
		headerView.nameLabel.alpha = 0;
		ViewAnimation.animate(0.35, () => headerView.nameLabel.alpha = 1);
	}
	public override void viewWillAppear(bool animated) {
		base.viewWillAppear(animated);
		// Coming back from a sub-screen flushes any pending debounced save at once.
		refresh();
		saveIfChanged();
	}

	/// <summary>
	/// Each call cancels the previous pending save, so keystrokes less than 0.6 s apart yield one
	/// save 0.6 s after the last.
	/// </summary>
	private void scheduleSave() {
		if (mode != Mode.edit) return;
		pendingSave?.cancel();
		var work = new DispatchWorkItem(saveIfChanged);
		pendingSave = work;
		DispatchQueue.main.asyncAfter(0.6, work);
	}
	private void saveIfChanged() {
		pendingSave?.cancel();
		pendingSave = null;
		var current = key(draft);
		// A blank name that differs from the saved name blocks the save, other changed fields
		// included, until a non-blank name returns.
		var discard = (draft.name ?? "").Trim().Length == 0 && current[0] != savedKey[0];
		if (mode != Mode.edit || current.SequenceEqual(savedKey) || discard) return;
		savedKey = current;
		onSave?.Invoke(copy(draft));
	}

	private void updateNavigationAction() {
		var item = navigationItem.rightBarButtonItem;
		// Enables Save only with a non-blank name and a voice; only create mode sets this button
		// in setupSubviews.
		if (item != null) item.isEnabled = (draft.name ?? "").Trim().Length > 0 && draft.voiceId != null;
	}

	/// <summary>
	/// Slot order is relied on by adopt and saveIfChanged: 0 name, 1 avatar, 2 custom avatars
	/// joined by a unit separator, 3 voice, 4 topic, 5 proactivity. Model and thinking are absent,
	/// so they never trigger onSave.
	/// </summary>
	private static List<string> key(AssistantStruct assistant) => [
		assistant.name ?? "",
		assistant.body.avatar ?? "",
		string.Join("\u001f", assistant.body.customAvatars ?? []),
		assistant.voiceId ?? "",
		assistant.body.topic ?? "",
		assistant.body.proactivity ?? "",
	];
	/// <summary>
	/// Starts from the server copy and keeps each draft field whose slot differs from savedKey, so
	/// unsaved edits survive. Example: the user renamed "A" to "B" before the save ran; the server
	/// still says "A", so adopted keeps "B".
	/// </summary>
	private void adopt(AssistantStruct server) {
		var before = key(draft);
		var adopted = copy(server);
		if (before[0] != savedKey[0]) adopted.name = draft.name;
		if (before[1] != savedKey[1] || before[2] != savedKey[2]) {
			adopted.body.avatar = draft.body.avatar;
			adopted.body.customAvatar = draft.body.customAvatar;
			adopted.body.customAvatars = draft.body.customAvatars;
		}
		if (before[3] != savedKey[3]) adopted.voiceId = draft.voiceId;
		if (before[4] != savedKey[4]) adopted.body.topic = draft.body.topic;
		if (before[5] != savedKey[5]) adopted.body.proactivity = draft.body.proactivity;
		draft = adopted;
		// The server becomes the baseline, so a kept local edit still differs and is saved by the
		// next saveIfChanged.
		savedKey = key(server);
		// Skips the reload when the merge changed no keyed field.
		if (key(adopted).SequenceEqual(before)) return;
		refresh();
	}
	private string voiceName {
		get {
			var name = Observers.voices.voiceName(draft.voiceId) ?? Observers.user.inheritedVoiceName;
			return VoicesObserver.localizedVoiceName(name.Length == 0 ? "male American" : name);
		}
	}
	private AssistantProactivity proactivity => AssistantProactivityDaltalia.from(draft.body.proactivity);
	private ChatModelOption? model => StripeBilling.chatModelList?.models.FirstOrDefault(option => option.key == draft.body.model);
	/// <summary>
	/// A null model is the default shown as Mitra; a key missing from the loaded list shows an
	/// empty name.
	/// </summary>
	private string modelName => draft.body.model != null ? model?.name ?? "" : "Mitra";
	private async void loadChatModels() {
		await StripeBilling.loadChatModels();
		// Reloading after the list arrives can add the model row.
		refresh();
	}

	private void cancelTapped() {
		onCancel?.Invoke();
		close();
	}
	private void saveTapped() {
		var name = (draft.name ?? "").Trim();
		// Rejects a name matching any existing assistant, ignoring case and surrounding spaces
		// under the current culture.
		if (Observers.assistants.assistants.Any(assistant => string.Compare(assistant.name.Trim(), name, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase) == 0)) {
			var alert = new Alert(StringAcheron.format(StringAcheron.localized("An assistant named “%@” already exists."), name), null);
			alert.addAction(StringAcheron.localized("OK"), Alert.ActionStyle.cancel, null);
			alert.present(this);
			return;
		}
		onSave?.Invoke(copy(draft));
		close();
	}
	private void close() {
		// Dismisses when presented modally; otherwise pops from the navigation stack.
		if (navigationController?.presentingViewController != null) {
			navigationController.dismiss();
		} else {
			navigationController?.popViewController();
		}
	}

	private void pushNameEditor() {
		navigationController?.pushViewController(new AssistantNameEditorViewController(draft.name ?? "", name => {
			draft.name = name;
			refresh();
			// Debounced because the name editor reports every keystroke.
			scheduleSave();
		}));
	}

	private void pushTopicEditor() {
		var others = Observers.assistants.assistants.Where(assistant => assistant.id != draft.id)
				.Select(assistant => assistant.topic.Trim()).ToList();
		navigationController?.pushViewController(new AssistantTopicEditorViewController(draft.body.topic ?? "", others, topic => {
			draft.body.topic = topic;
			refresh();
			scheduleSave();
		}));
	}

	private void pushAvatarPicker() {
		navigationController?.pushViewController(new AssistantAvatarPickerViewController(draft.body.avatar ?? "", draft.body.customAvatars ?? [], (id, customs, _) => {
			draft.body.avatar = id;
			draft.body.customAvatar = customs.LastOrDefault();
			draft.body.customAvatars = customs;
			refresh();
			// Avatar, voice and proactivity choices save at once, without debounce.
			saveIfChanged();
		}));
	}

	private void pushVoiceScreen() {
		navigationController?.pushViewController(new VoiceLanguageViewController(draft, voice => {
			draft.voiceId = Observers.voices.voiceRow(voice)?.raw.id;
			refresh();
			saveIfChanged();
		}));
	}

	private void pushProactivityPicker() {
		navigationController?.pushViewController(new AssistantProactivityViewController(proactivity, level => {
			draft.body.proactivity = level.rawValue;
			refresh();
			saveIfChanged();
		}));
	}

	private void pushModelPicker() {
		var list = StripeBilling.chatModelList;
		if (list == null) return;
		// The empty key stands for the default Mitra entry at the 1x rate; choosing it stores a
		// null model.
		var options = new List<AssistantOption> { new("", "Mitra", AssistantOption.multiple(1)) };
		options.AddRange(list.models.Select(option => new AssistantOption(option.key, option.name, AssistantOption.multiple(option.multiple))));
		var footer = StringAcheron.localized("Mitra is our optimized model, at the 1x rate. Each other model shows what its replies cost next to Mitra. Calls are not affected.");
		navigationController?.pushViewController(new AssistantOptionViewController(StringAcheron.localized("Model"), options, draft.body.model ?? "", footer, key => {
			draft.body.model = key.Length == 0 ? null : key;
			// Clears thinking when the new model does not offer the current level, including when
			// the default is picked.
			if (model is not { } picked || !picked.thinking.Contains(draft.body.thinking ?? ""))
				draft.body.thinking = null;
			refresh();
			saveModel();
		}));
	}
	/// <summary>
	/// In create mode model and thinking travel with the draft on Save instead.
	/// </summary>
	private void saveModel() {
		if (mode != Mode.edit) return;
		Observers.assistants.setModel(draft.body.model, draft.body.thinking, draft.id);
	}
	private void pushThinkingPicker() {
		// The options are the chosen model's own thinking levels.
		if (model is not { } picked) return;
		var options = picked.thinking.Select(level => new AssistantOption(level, AssistantThinkingDaltalia.from(level).title)).ToList();
		var footer = StringAcheron.localized("How long this assistant thinks before it replies. Higher levels are slower and use more credits.");
		navigationController?.pushViewController(new AssistantOptionViewController(StringAcheron.localized("Thinking"), options, AssistantThinkingDaltalia.from(draft.body.thinking).rawValue, footer, level => {
			draft.body.thinking = level;
			refresh();
			saveModel();
		}));
	}

	private void pushMemories() {
		navigationController?.pushViewController(new ContactDetailViewController(draft.id));
	}

	public override int numberOfSections(AETableView tableView) => sections.Count;
	public override int numberOfRows(AETableView tableView, int section) => sections[section].Count;
	public override UIElement? cell(AETableView tableView, IndexPath indexPath) {
		var cell = tableView.dequeue("settings", () => new SettingsCell());
		cell.load(sections[indexPath.section][indexPath.row]);
		return cell;
	}
	public override UIElement? viewForHeader(AETableView tableView, int section) {
		if (section != 0 || !showsHeader) return null;
		return headerView;
	}
	/// <summary>
	/// The first section reserves 88 units for the header when it is shown and 12 when hidden;
	/// other sections get 24.
	/// </summary>
	public override double heightForHeader(AETableView tableView, int section) {
		if (section != 0) return Units.s(24);
		else if (!showsHeader) return Units.s(12);
		else return Units.s(88);
	}
	public override void didScroll(AETableView tableView) => onScroll?.Invoke();
	public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
		switch (sections[indexPath.section][indexPath.row]) {
			case SettingsItem.AsName: pushNameEditor(); break;
			case SettingsItem.AsTopic: pushTopicEditor(); break;
			case SettingsItem.AsAvatar: pushAvatarPicker(); break;
			case SettingsItem.AsVoice: pushVoiceScreen(); break;
			case SettingsItem.AsProactivity: pushProactivityPicker(); break;
			case SettingsItem.AsModel: pushModelPicker(); break;
			case SettingsItem.AsThinking: pushThinkingPicker(); break;
			case SettingsItem.AsMemories: pushMemories(); break;
		}
	}
}
