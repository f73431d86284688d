using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Acheron;

namespace IxvoTia;

/// <summary>The assistant editor. Create mode builds a fresh draft that is
/// handed to the caller on Save; edit mode works on a copy of the given
/// assistant and saves changes as they are made (text fields after a 600ms
/// debounce, picker choices at once). Name and avatar sit in the profile
/// header above the rows.</summary>
public class AssistantViewController : DMTableViewController
{

  public Action<AssistantStruct>? onSave;
  public Action? onCancel;
  public Action? onScroll;

  readonly Mode mode;
  AssistantStruct draft;
  DispatchWorkItem? pendingSave;                 // edit mode's debounced save
  List<string> savedKey;                         // the last sent fields' comparison key

  // Whether the profile header is shown above the first section.
  public bool showsHeader = true;
  readonly AssistantHeaderView headerView = new();

  /// <summary>Name, topic and avatar rows; then voice and proactivity, plus
  /// the memories row when editing.</summary>
  List<List<SettingsItem>> sections => [
    [SettingsItem.asName(draft.name ?? ""), SettingsItem.asTopic(draft.body.topic ?? ""), SettingsItem.asAvatar],
    [SettingsItem.asVoice(voiceName), SettingsItem.asProactivity(proactivity.title),
     .. mode == Mode.edit ? new SettingsItem[] { SettingsItem.asMemories } : Array.Empty<SettingsItem>()]];

  /// <summary>New: a fresh draft with the inherited voice and a random avatar.
  /// Edit: a copy of the given assistant.</summary>
  public AssistantViewController(AssistantStruct? assistant)
    : base(true)
  {
    if (assistant != null)
    {
      mode = Mode.edit;
      // Edits go to a copy, so the given assistant stays unchanged until onSave hands back a new
      // copy.
      draft = copy(assistant);
    }
    else
    {
      mode = Mode.create;
      var values = Enum.GetValues<AssistantAvatar.Logo>();
      var colors = Enum.GetValues<AssistantAvatar.LogoColor>();
      draft = new()
      {
        id = StringAcheron.uuid(), userId = Observers.user.userId, voiceId = Observers.voices.voiceRow(Observers.user.inheritedVoiceName)?.raw.id, name = "",
        lastReadAt = null, archived = false, deleted = false,
        body = new() { avatar = new AssistantAvatar.Selection(values[Random.Shared.Next(values.Length)], colors[Random.Shared.Next(colors.Length)]).id },
        createdAt = new(), updatedAt = new()
      };
    }

    // Seed the custom avatar list from the saved one and make sure the current
    // custom avatar and the avatar in use sit in it.
    var avatar = draft.body.avatar ?? "";
    var customAvatar = draft.body.customAvatar;
    var customs = draft.body.customAvatars?.ToList() ?? [];
    // A non-empty current custom avatar goes at the end of the list, and an avatar in use that
    // counts as custom goes after it, so the last entry is the newest.
    if (customAvatar != null && customAvatar.Length > 0 && !customs.Contains(customAvatar)) customs.Add(customAvatar);
    if (AssistantAvatar.isCustom(avatar) && !customs.Contains(avatar)) customs.Add(avatar);
    // The current custom avatar becomes the list's last entry, or null when the list is empty.
    draft.body.customAvatar = customs.LastOrDefault();
    draft.body.customAvatars = customs;

    // The starting baseline: edit mode sends nothing until a persisted field moves away from these
    // values.
    savedKey = key(draft);
  }

  /// <summary>Copies the assistant's nested body too -- a shared body reference
  /// would leak edits into the original.</summary>
  static AssistantStruct copy(AssistantStruct assistant) => assistant with
  {
    body = assistant.body with { }
  };

  /// <summary>Create mode offers Cancel/Save, Save greyed until it can be
  /// used, and requests a generated name. Edit mode follows the assistant's
  /// server row.</summary>
  public override void setupSubviews()
  {
    base.setupSubviews();
    if (mode == Mode.create)
    {
      title = "New Assistant".localized;
      navigationItem.leftBarButtonItem = new BarButtonItem("Cancel".localized, null, null, BarButtonItem.Style.plain, cancelTapped);
      navigationItem.rightBarButtonItem = new BarButtonItem("Save".localized, null, null, BarButtonItem.Style.done, saveTapped);
    }
    tableView.rowHeight = Units.s(48.0);
    headerView.load(draft.name ?? "", draft.body.avatar ?? "");
    updateNavigationAction();

    // Edit: adopt the assistant's server row as it lands, without stomping
    // fields changed since the last save.
    if (mode == Mode.edit) Observers.assistants.assistantsFlow.sink(scope, assistants =>
    {
      var server = assistants.FirstOrDefault(assistant => assistant.id == draft.id)?.raw;
      if (server != null) adopt(server);
    });

    // The generated name only fills a name the user hasn't started typing.
    if (mode == Mode.create) AssistantNamer.generate(name =>
    {
      // The name arrives asynchronously; if the user has already typed something, that name wins.
      if ((draft.name ?? "").Length > 0) return;
      draft.name = name;
      refresh(fadeName: true);
    });
  }

  /// <summary>The table is pinned to the top, at most 560 units wide.</summary>
  public override void layoutSubviews()
  {
    base.layoutSubviews();
    tableView.top(0, 0,
      Math.Min(view.width, Units.s(560.0)),
      view.height);
  }

  /// <summary>Reloads the profile header, the rows and the Save action's
  /// enabled state, fading the name in when asked and there is one.</summary>
  void refresh(bool fadeName = false)
  {
    // The name fades in only when it is visible in the header and not empty.
    var fading = fadeName && showsHeader && (draft.name ?? "").Length > 0;
    headerView.load(draft.name ?? "", draft.body.avatar ?? "");
    tableView.reloadData();
    updateNavigationAction();
    if (!fading) return;
    // Starts the label at zero alpha so the 0.35s animation brings it in from invisible.
    headerView.nameLabel.alpha = 0;
    ViewAnimation.animate(0.35, () => headerView.nameLabel.alpha = 1);
  }

  /// <summary>Refreshes and sends any change made on a pushed screen.</summary>
  public override void viewWillAppear(bool animated)
  {
    base.viewWillAppear(animated);
    refresh();
    // Screens pushed from here report back through callbacks; this catches any change a pushed
    // screen made without a save having been sent.
    saveIfChanged();
  }

  /// <summary>Edit mode's debounce: each change queues a 600ms-later save,
  /// cancelling any queued one. Create mode waits for Save instead.</summary>
  void scheduleSave()
  {
    if (mode != Mode.edit) return;
    pendingSave?.cancel();
    // Each change replaces the queued save, so a burst of typing sends one save 600ms after the
    // last keystroke.
    var work = new DispatchWorkItem(saveIfChanged);
    pendingSave = work;
    DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 0.6, work);
  }

  /// <summary>Edit mode: sends the draft when a persisted field changed. A name
  /// changed to blank is not sent.</summary>
  void saveIfChanged()
  {
    // Clears any queued debounce so a save sent now is not followed by a second one 600ms later.
    pendingSave?.cancel();
    pendingSave = null;
    var now = key(draft);
    var hasName = (draft.name ?? "").Trim().Length > 0;
    // Blanking the name is never sent, but only when the name is what changed; an assistant whose
    // saved name is already blank can still save other fields.
    var wipeGuard = !hasName && now[0] != savedKey[0];
    // Create mode returns here too, so its draft only reaches the caller through Save; savedKey
    // moves forward only when a save is actually sent.
    if (mode != Mode.edit || now.SequenceEqual(savedKey) || wipeGuard) return;
    savedKey = now;
    onSave?.Invoke(copy(draft));
  }

  /// <summary>The nav bar's Save (create mode only): enabled once there is a
  /// name and a voice.</summary>
  void updateNavigationAction()
  {
    // Only create mode places a right bar button, so in edit mode this does nothing.
    if (navigationItem.rightBarButtonItem is { } saveItem)
      saveItem.isEnabled = (draft.name ?? "").Trim().Length > 0 && draft.voiceId != null;
  }

  /// <summary>The persisted fields, name first.</summary>
  static List<string> key(AssistantStruct assistant) =>
  [
    assistant.name ?? "", assistant.body.avatar ?? "",
    string.Join("\x1f", assistant.body.customAvatars ?? new List<string>()),
    assistant.voiceId ?? "", assistant.body.topic ?? "", assistant.body.proactivity ?? ""
  ];

  /// <summary>Adopts the server's row wholesale, but keeps any fields changed
  /// since the last save -- a blind copy would stomp an edit the user already
  /// made.</summary>
  void adopt(AssistantStruct server)
  {
    var current = key(draft);
    var copy = AssistantViewController.copy(server);
    // Each field compares the draft against the last sent key: a field that differs holds an
    // unsent edit, so the draft's value is kept over the server's.
    if (current[0] != savedKey[0]) copy.name = draft.name;
    // The avatar, the current custom avatar and the custom list travel as one unit, so a change to
    // either the avatar or the list keeps all three from the draft.
    if (current[1] != savedKey[1] || current[2] != savedKey[2])
    { copy.body.avatar = draft.body.avatar; copy.body.customAvatar = draft.body.customAvatar; copy.body.customAvatars = draft.body.customAvatars; }
    if (current[3] != savedKey[3]) copy.voiceId = draft.voiceId;
    if (current[4] != savedKey[4]) copy.body.topic = draft.body.topic;
    if (current[5] != savedKey[5]) copy.body.proactivity = draft.body.proactivity;
    draft = copy;
    // The server's key becomes the baseline, so fields kept from the draft still count as unsent
    // and go out with the next save.
    savedKey = key(server);
    // Skips reloading the table when adopting left every persisted field as it was on screen.
    if (key(copy).SequenceEqual(current)) return;
    refresh();
  }

  // MARK: values

  /// <summary>The draft voice's localized display name, falling back to the
  /// user's inherited voice and, when that is empty, to "male American".</summary>
  string voiceName
  {
    get
    {
      // An unknown voice id falls back to the inherited voice name, and an empty name falls back
      // to "male American" before it is localized.
      var name = Observers.voices.voiceName(draft.voiceId) ?? Observers.user.inheritedVoiceName;
      return VoicesObserver.localizedVoiceName(name.Length == 0 ? "male American" : name);
    }
  }

  AssistantProactivity proactivity => AssistantProactivityDaltalia.from(draft.body.proactivity);

  // MARK: actions

  /// <summary>Notifies the caller and closes.</summary>
  void cancelTapped()
  {
    onCancel?.Invoke();
    close();
  }

  /// <summary>Refuses a name another assistant already has; otherwise hands
  /// the draft to the caller and closes.</summary>
  void saveTapped()
  {
    var name = (draft.name ?? "").Trim();
    // Names are trimmed and compared case-insensitively in the current culture. The draft itself
    // is not excluded, though in create mode it has not yet joined this list.
    if (Observers.assistants.assistants.Any(assistant => string.Compare(assistant.name.Trim(), name, StringComparison.CurrentCultureIgnoreCase) == 0))
    {
      new Alert(StringAcheron.format("An assistant named “%@” already exists.".localized, new object[] { name })).addAction("OK".localized).present(this);
      return;
    }
    onSave?.Invoke(copy(draft));
    close();
  }

  /// <summary>Presented: dismiss the navigation controller; otherwise pop this
  /// screen within the caller's stack.</summary>
  void close()
  {
    // Dismisses when the navigation controller was presented; otherwise pops back within the
    // caller's stack.
    if (navigationController?.presentingViewController != null) navigationController!.dismiss(true, null);
    else navigationController?.popViewController(true);
  }

  // MARK: row taps

  void pushNameEditor()
  {
    navigationController?.pushViewController(new AssistantNameEditorViewController(draft.name ?? "", name =>
    {
      draft.name = name;
      refresh();
      // Typed text goes through the debounce, while picker choices below call saveIfChanged and
      // save at once.
      scheduleSave();
    }), true);
  }

  // The topic editor gets every other assistant's topic.
  void pushTopicEditor()
  {
    // Leaves out this assistant's own topic and trims the others.
    var others = Observers.assistants.assistants.Where(assistant => assistant.id != draft.id).Select(assistant => assistant.topic.Trim()).ToList();
    navigationController?.pushViewController(new AssistantTopicEditorViewController(draft.body.topic ?? "", others, topic =>
    {
      draft.body.topic = topic;
      refresh();
      scheduleSave();
    }), true);
  }

  /// <summary>Opens the avatar picker; a choice updates the avatar and the
  /// custom avatar list and saves at once.</summary>
  void pushAvatarPicker()
  {
    navigationController?.pushViewController(new AssistantAvatarPickerViewController(draft.body.avatar ?? "", draft.body.customAvatars ?? new List<string>(), (id, customs, _) =>
    {
      draft.body.avatar = id;
      draft.body.customAvatar = customs.LastOrDefault();
      draft.body.customAvatars = customs;
      refresh();
      saveIfChanged();
    }), true);
  }

  void pushVoiceScreen()
  {
    navigationController?.pushViewController(new VoiceLanguageViewController(draft, voice =>
    {
      // A voice with no row leaves voiceId null.
      draft.voiceId = Observers.voices.voiceRow(voice)?.raw.id;
      refresh();
      saveIfChanged();
    }), true);
  }

  void pushProactivityPicker()
  {
    navigationController?.pushViewController(new AssistantProactivityViewController(proactivity, level =>
    {
      draft.body.proactivity = level.rawValue;
      refresh();
      saveIfChanged();
    }), true);
  }

  /// <summary>Opens the assistant's detail screen with its memories (edit
  /// only).</summary>
  void pushMemories()
  {
    navigationController?.pushViewController(new ContactDetailViewController(draft.id), true);
  }

  // MARK: table

  public override int numberOfSections(AETableView tableView) => sections.Count;
  public override int numberOfRows(AETableView tableView, int section) => sections[section].Count;

  public override UIElement cell(AETableView tableView, IndexPath indexPath)
  {
    var cell = tableView.dequeue("settings", () => new SettingsCell());
    cell.load(sections[indexPath.section][indexPath.row]);
    return cell;
  }

  /// <summary>The profile header sits above the first section unless hidden;
  /// a hidden header leaves a short gap instead.</summary>
  public override UIElement? viewForHeader(AETableView tableView, int section) => section == 0 && showsHeader ? headerView : null;

  public override double heightForHeader(AETableView tableView, int section)
  {
    // Sections after the first are separated by a 24-unit gap; a hidden profile header leaves 12
    // units above the first section.
    if (section != 0) return Units.s(24.0);
    return showsHeader ? Units.s(88.0) : Units.s(12.0);
  }

  public override void didScroll(AETableView tableView) => onScroll?.Invoke();

  public override void didSelectRow(AETableView tableView, IndexPath indexPath)
  {
    switch (sections[indexPath.section][indexPath.row])
    {
      case SettingsItem.AsName: pushNameEditor(); break;
      case SettingsItem.AsTopic: pushTopicEditor(); break;
      case SettingsItem.AsAvatar: pushAvatarPicker(); break;
      case SettingsItem.AsVoice: pushVoiceScreen(); break;
      case SettingsItem.AsProactivity: pushProactivityPicker(); break;
      case SettingsItem.AsMemories: pushMemories(); break;
    }
  }

  public enum Mode { create, edit }
}
