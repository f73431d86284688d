/*
 * Runs a settings screen for picking an assistant's voice in one of three modes (Standard, Live,
 * Custom) and a phone-call language. The class is both data source and delegate of its own table,
 * and every table callback indexes into `sections`, whose layout depends on the
 * isUsingPersonalVoice and isUsingPremiumVoice flags. During setup the current voice name is
 * parsed into working sex, accent and language fields, and two voice flows are subscribed so that
 * the tab options and the custom-voice selection follow changes. Pickers and row taps write only
 * to those working fields and then reload the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.UI;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class VoiceLanguageViewController : DMViewController, AETableViewDataSource, AETableViewDelegate {
    /// <summary>
    /// Receives a back-reference to this view controller in setupSubviews, is handed to the tab
    /// cell and preview cells, and is torn down in teardown.
    /// </summary>
    public readonly VoiceLanguageController controller = new();
    /// <summary>
    /// Holds a `with {}` copy of the assistant passed to the constructor.
    /// </summary>
    public AssistantStruct assistant;
    public readonly Action<string> onAssistantVoiceChosen;
    public readonly AETableView tableView = new AETableView(AETableView.Style.insetGrouped);
    /// <summary>
    /// Personal takes precedence over premium wherever both are tested (selectedTab, sections,
    /// tabNote); neither set means Standard mode.
    /// </summary>
    public bool isUsingPersonalVoice, isUsingPremiumVoice;
    /// <summary>
    /// Live-mode sex (stored lowercase by the picker) and accent, kept apart from the temp fields
    /// that Standard mode uses.
    /// </summary>
    public string premiumSex, premiumEthnicity;
    /// <summary>
    /// selectedCustomVoice starts empty, and an empty value hides the Preview section in Custom
    /// mode.
    /// </summary>
    public string tempSex, tempEthnicity, tempLanguage, selectedCustomVoice = "";
    public bool isPlaying;
    /// <summary>
    /// Both fields are reassigned each time a preview row is built in cell(), so they refer to the
    /// most recently dequeued preview cell.
    /// </summary>
    public PlayButton? playButton;
    public VoicePreviewCell? previewCell;

    public override bool showsFringeOnTabSwitch => true;

    /// <summary>Display name of the live voice matching the current selection.</summary>
    public string selectedPremiumVoice => premiumSex + " " + premiumEthnicity + " (Live)";

    /// <summary>If the selected live voice isn't available, falls back to the first available one.</summary>
    public void settlePremiumSelection() {
        // The combined name has a row, for example "female British (Live)", so nothing changes.
        // Otherwise the sex is replaced only if it is not a premium sex, and the accent always
        // becomes the first one for that sex. When either list is empty, the old value is kept.
        if (Observers.voices.voiceRow(selectedPremiumVoice) != null) return;
        if (!Observers.voices.premiumSexes.Contains(premiumSex)) {
            premiumSex = Observers.voices.premiumSexes.FirstOrDefault() ?? premiumSex;
        }
        premiumEthnicity = Observers.voices.premiumAccents(premiumSex).FirstOrDefault() ?? premiumEthnicity;
    }
    /// <summary>
    /// This may be replaced by rebuildTabsIfNeeded, so a reference to the old instance goes stale.
    /// </summary>
    public VoiceTabCell voiceTabCell { get; private set; } = new(["Standard".localized, "Custom".localized]);

    /// <summary>
    /// The Live tab is listed only when at least one premium voice exists.
    /// </summary>
    List<string> tabOptions => Observers.voices.premiumVoices.Count == 0
        ? ["Standard".localized, "Custom".localized]
        : ["Standard".localized, "Live".localized, "Custom".localized];

    /// <summary>
    /// The localized label selected in the radio control, matched against tabOptions.
    /// </summary>
    string selectedTab =>
        isUsingPersonalVoice ? "Custom".localized : isUsingPremiumVoice ? "Live".localized : "Standard".localized;

    string tabNote => isUsingPersonalVoice
        ? "Custom voices use a voice you create from a recording. They work like Standard voices: words are transcribed, the assistant thinks, then the reply is spoken in your custom voice.".localized
        : !isUsingPremiumVoice
            ? "Standard voices work in three steps: words are transcribed, the assistant thinks, then the reply is spoken. The widest choice of voices and languages and the steadiest speaker tracking; replies take about a second longer.".localized
            : "Live voices listen and speak at the same time, so replies come faster and sound more natural. Fewer voices to pick from, and on a group call the assistant can't yet tell who is talking.".localized;

    static Acheron.Pen tabNotePen =>
        new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);

    /// <summary>
    /// Adds 20 scaled units to the measured text height at the table width minus 40. This matches
    /// VoiceTabNoteFooter's label, which has a 20 inset on each side, starts at y 8 and is 20
    /// shorter than the footer.
    /// </summary>
    double tabNoteHeight(AETableView tableView) =>
        tabNotePen.size(tabNote, tableView.width - Units.s(40), 0).Height + Units.s(20);

    void rebuildTabsIfNeeded() {
        // Builds a new cell only when the option lists differ in content or order. The controller
        // and the selected tab are reapplied on every call.
        if (!voiceTabCell.radioControl.options.SequenceEqual(tabOptions))
            voiceTabCell = new VoiceTabCell(tabOptions);
        voiceTabCell.controller = controller;
        voiceTabCell.radioControl.setSelectedOption(selectedTab);
    }

    public VoiceLanguageViewController(AssistantStruct assistant, Action<string> onAssistantVoiceChosen) {
        // Works on a copy, so picker edits here never touch the caller's value.
        this.assistant = assistant with {};
        this.onAssistantVoiceChosen = onAssistantVoiceChosen;
    }

    /// <summary>
    /// Capitalized for the picker; the chosen value is lowercased when stored.
    /// </summary>
    static readonly string[] sexOptions = ["Male", "Female"];

    static readonly string[] languageOptions = [
        "Afrikaans", "Albanian", "Arabic", "Azerbaijani", "Basque", "Belarusian", "Bengali", "Bosnian", "Bulgarian", "Catalan", "Chinese", "Croatian", "Czech", "Danish", "Dutch", "English", "Estonian", "Finnish", "French", "Galician", "German", "Greek", "Gujarati", "Hebrew", "Hindi", "Hungarian", "Indonesian", "Italian", "Japanese", "Kannada", "Kazakh", "Korean", "Latvian", "Lithuanian", "Macedonian", "Malay", "Malayalam", "Marathi", "Norwegian", "Persian", "Polish", "Portuguese", "Punjabi", "Romanian", "Russian", "Serbian", "Slovak", "Slovenian", "Spanish", "Swahili", "Swedish", "Tagalog", "Tamil", "Telugu", "Thai", "Turkish", "Ukrainian", "Urdu", "Vietnamese", "Welsh",
    ];

    /// <summary>
    /// Five sections, with Voice at index 2. viewForFooter and heightForFooter depend on that index
    /// and on which section is last.
    /// </summary>
    List<(string, List<SettingsItem>)> standardSections => [
        ("Current Voice".localized, [SettingsItem.vlCurrentVoice]),
        ("", [SettingsItem.vlTabs]),
        ("Voice".localized, [SettingsItem.vlIdentity, SettingsItem.vlAccent]),
        ("Language".localized, [SettingsItem.vlLanguage]),
        ("Preview".localized, [SettingsItem.vlPreview]),
    ];

    /// <summary>
    /// Has one Voice row per voice with a non-null name. With Preview added only when a custom
    /// voice is selected, the count is 4 or 5, which shifts the last section that carries the tab
    /// note.
    /// </summary>
    List<(string, List<SettingsItem>)> customSections {
        get {
            // OfType<string> drops voices whose name is null.
            var names = Observers.voices.voices.Select(voice => voice.raw.name).OfType<string>().ToList();
            var sections = new List<(string, List<SettingsItem>)> {
                ("Current Voice".localized, [SettingsItem.vlCurrentVoice]),
                ("", [SettingsItem.vlTabs]),
                ("Voice".localized, names.Select(name => SettingsItem.vlVoiceItem(name)).ToList()),
                ("Language".localized, [SettingsItem.vlLanguage]),
            };
            if (selectedCustomVoice.Length > 0) sections.Add(("Preview".localized, [SettingsItem.vlPreview]));
            return sections;
        }
    }

    /// <summary>
    /// Live mode shares the Standard layout; its rows read the premium fields because the cell code
    /// tests isUsingPremiumVoice.
    /// </summary>
    List<(string, List<SettingsItem>)> premiumSections => standardSections;

    /// <summary>
    /// Recomputed on every access, and in Custom mode a fresh list is built each time, so all
    /// callbacks see the current voices and flags.
    /// </summary>
    public List<(string, List<SettingsItem>)> sections => isUsingPersonalVoice
        ? customSections
        : isUsingPremiumVoice
            ? premiumSections
            : standardSections;

    string selectedVoiceName {
        get {
            // Falls back to the inherited voice name, then to "male American" if that is empty.
            // updateTempValuesFromCurrentVoice parses this string.
            var name = Observers.voices.voiceName(assistant.voiceId) ?? Observers.user.inheritedVoiceName;
            return name.Length != 0 ? name : "male American";
        }
    }

    /// <summary>
    /// Lowercases first because ToTitleCase leaves all-caps words alone; for example "FEMALE"
    /// becomes "Female".
    /// </summary>
    static string capitalized(string text) =>
        System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());

    void presentPicker(PickerViewController picker) {
        picker.modalPresentationStyle = ModalPresentationStyle.pageSheet;
        picker.sheetDetents = [SheetDetent.medium, SheetDetent.large];
        present(picker);
    }

    void showIdentityPicker() {
        // Captures the mode when the picker opens, so the callback writes to that mode's fields.
        var premium = isUsingPremiumVoice;
        // Premium sexes are capitalized for display and lowercased back in the callback. Standard
        // mode uses the fixed Male/Female list.
        IReadOnlyList<string> options = premium
            ? Observers.voices.premiumSexes.Select(capitalized).ToList()
            : sexOptions;
        presentPicker(new PickerViewController(
            "Select Identity".localized, options, capitalized(premium ? premiumSex : tempSex),
            null, option => option.localized, null,
            selected => {
                if (premium) {
                    premiumSex = selected.ToLowerInvariant();
                    // A new sex may not offer the current accent, so this picks a valid live
                    // voice.
                    settlePremiumSelection();
                } else {
                    tempSex = selected.ToLowerInvariant();
                }
                tableView.reloadData();
            }));
    }

    void showAccentPicker() {
        var premium = isUsingPremiumVoice;
        presentPicker(new PickerViewController(
            "Select Accent".localized,
            premium ? Observers.voices.premiumAccents(premiumSex) : VoicesObserver.getAccents(tempSex),
            premium ? premiumEthnicity : tempEthnicity, null, VoicesObserver.localizedAccent, null,
            selected => {
                if (premium) premiumEthnicity = selected;
                else tempEthnicity = selected;
                tableView.reloadData();
            }));
    }

    void showLanguagePicker() {
        presentPicker(new PickerViewController(
            "Select Language (Phone Call)".localized, languageOptions, tempLanguage, null,
            Daltalia.localizedLanguageName, null,
            selected => { tempLanguage = selected; tableView.reloadData(); }));
    }

    /// <summary>Syncs the temp identity values to the assistant's current voice. Also determines whether the voice is custom.</summary>
    void updateTempValuesFromCurrentVoice() {
        var name = selectedVoiceName;
        // Example: "female British (Live)" sets premium to true. The suffix is then stripped, and
        // splitting on spaces gives ["female", "British"].
        isUsingPremiumVoice = name.EndsWith(" (Live)", StringComparison.Ordinal);
        var recognized = (isUsingPremiumVoice ? name[..^" (Live)".Length] : name).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Needs at least two words with a first word of male or female, compared
        // case-insensitively. Anything else, such as a one-word name, is treated as a custom
        // voice.
        if (recognized.Length >= 2 && recognized[0].ToLowerInvariant() is "male" or "female") {
            isUsingPersonalVoice = false;
            tempSex = recognized[0].ToLowerInvariant();
            // Multi-word accents are kept whole: "male Southern US" gives the accent "Southern
            // US".
            tempEthnicity = string.Join(" ", recognized[1..]);
            if (isUsingPremiumVoice) {
                premiumSex = tempSex;
                premiumEthnicity = tempEthnicity;
            }
        } else {
            isUsingPersonalVoice = true;
            selectedCustomVoice = name;
        }
        // Always taken from the user's agent_language, whatever the voice.
        tempLanguage = Daltalia.getLanguageFromIso(Observers.user.agent_language);
    }

    void addVoiceTapped() {
        controller.onAddVoiceTapped();
    }

    public override void setupSubviews() {
        base.setupSubviews();
        // Set before anything else so the controller can reach this view controller from its
        // callbacks.
        controller.vc = this;
        title = "Voice".localized;
        tableView.dataSource = this;
        tableView.@delegate = this;
        tableView.Background = null;
        view.addSubview(tableView);
        // Must run before rebuildTabsIfNeeded, because selectedTab reads the mode flags it sets.
        updateTempValuesFromCurrentVoice();
        rebuildTabsIfNeeded();
        // Rebuilds the tabs on each emission, since tabOptions depends on the voice lists.
        Observers.voices.stockVoicesFlow.sink(scope, _ => {
            rebuildTabsIfNeeded();
            tableView.reloadData();
        });
        Observers.voices.voicesFlow.sink(scope, voices => {
            var names = voices.Select(voice => voice.raw.name).OfType<string>().ToList();
            // Falls back to a default when nothing is selected or the selected voice is gone from
            // the list, for example after a delete.
            if (selectedCustomVoice.Length == 0 || !names.Contains(selectedCustomVoice))
                selectedCustomVoice = defaultCustomVoiceName(voices);
            tableView.reloadData();
        });
    }

    /// <summary>
    /// Picks the last named voice: ["A", "B"] gives "B". With no named voices it returns "", which
    /// hides Preview.
    /// </summary>
    public static string defaultCustomVoiceName(IEnumerable<Voice> voices) =>
        voices.Select(voice => voice.raw.name).OfType<string>().LastOrDefault() ?? "";

    public override void colorSubviews() {
        base.colorSubviews();
        tableView.cardColor = Theme.backControl;
        tableView.separatorColor = Theme.separator;
        tableView.separatorInsetLeft = ScreenSettings.rowInset;
        // Selection highlight uses the accent color at 24% opacity.
        tableView.selectionColor = ColorMitra.mitraAccent.alpha(0.24);
        tableView.headerPen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textHeader);
        previewCell?.colorSubviews();
    }

    public override void layoutSubviews() {
        // Places the table below the top safe-area inset, with its width capped at 560 scaled
        // units and its height filling the rest of the view.
        tableView.top(0, base.safeAreaInsets.top, Math.Min(view.width, Units.s(560)), view.height - base.safeAreaInsets.top);
    }

    public override void teardown() {
        base.teardown();
        // The base teardown runs first, then the controller's.
        controller.tearDown();
    }

    class VoiceTabNoteFooter : AEView {
        readonly Label label = new() { numberOfLines = 0 };

        public VoiceTabNoteFooter(string note) {
            label.text = note;
            addSubview(label);
        }

        public override void layoutSubviews() {
            // Same pen as tabNoteHeight, so the measured height and the drawn text agree.
            label.pen = tabNotePen;
            // Insets that tabNoteHeight assumes: 20 on the sides, 8 at the top and 20 taken from
            // the height.
            label.topLeft(Units.s(20), Units.s(8), width - Units.s(40), height - Units.s(20));
        }
    }

    class AddVoiceFooter : AEView {
        /// <summary>
        /// The plus icon for the Add New Voice footer, tinted with the accent text color.
        /// </summary>
        readonly ImageView iconView = new(ImageDaltalia.daltalia("plus.circle.fill")) { contentMode = ImageView.ContentMode.scaleAspectFit };
        readonly Label label = new() { text = "Add New Voice".localized };

        public AddVoiceFooter() {
            iconView.tintColor = ColorMitra.mitraAccentText;
            addSubview(iconView);
            addSubview(label);
            // Gives the tappable footer its label text as the accessible name.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, label.text);
        }

        public override void layoutSubviews() {
            label.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textBold);
            iconView.topLeft(Units.s(20), Units.s(12), Units.s(22), Units.s(22));
            // Label starts 10 scaled units after the icon's trailing edge.
            label.topLeft(iconView.trailingEdge + Units.s(10), Units.s(12), Units.s(250), Units.s(22));
        }
    }

    public double heightForRow(AETableView tableView, IndexPath indexPath) {
        var item = sections[indexPath.section].Item2[indexPath.row];
        // Tab and preview rows are 60 scaled units tall; all other rows are 48.
        return item is SettingsItem.VlTabs or SettingsItem.VlPreview ? Units.s(60) : Units.s(48);
    }
    /// <summary>
    /// Untitled sections, such as the tab row, get a short 8-unit spacer instead of a full header.
    /// </summary>
    public double heightForHeader(AETableView tableView, int section) => sections[section].Item1.Length == 0 ? Units.s(8) : Units.s(28);

    public bool longPressRow(AETableView tableView, IndexPath indexPath, Microsoft.UI.Xaml.UIElement cell) {
        // Only custom voice rows with a name show the delete menu. Returning false leaves other
        // rows to default handling.
        if (sections[indexPath.section].Item2[indexPath.row] is not SettingsItem.VlVoiceItem { name: { } name }) return false;
        new Menu().add("Delete".localized, () => controller.onDeleteVoice(name), "\ue74d", true, false, null, null).present(cell);
        return true;
    }

    public UIElement? viewForFooter(AETableView tableView, int section) {
        // The last-section test comes first. In Custom mode without a preview the last section is
        // Language at index 3, so the Voice section at index 2 still gets the add footer.
        if (section == sections.Count - 1) return new VoiceTabNoteFooter(tabNote);
        if (isUsingPersonalVoice && section == 2) {
            var footer = new AddVoiceFooter();
            footer.addAction(addVoiceTapped);
            return footer;
        }
        return null;
    }

    public double heightForFooter(AETableView tableView, int section) {
        if (section == sections.Count - 1) return tabNoteHeight(tableView);
        // Must mirror viewForFooter's conditions, or a footer would get zero height or empty space
        // would appear.
        return isUsingPersonalVoice && section == 2 ? Units.s(46) : 0;
    }

    public bool canSelectRow(AETableView tableView, IndexPath indexPath) =>
        sections[indexPath.section].Item2[indexPath.row] is SettingsItem.VlIdentity or SettingsItem.VlAccent or SettingsItem.VlLanguage or SettingsItem.VlVoiceItem;

    public void didSelectRow(AETableView tableView, IndexPath indexPath) {
        // Forwards selection to the tap action passed as the last argument of NameValueCell.load.
        // The current-voice row passes null, so nothing happens for it.
        if (tableView.cellForRow(indexPath) is NameValueCell { onTap: { } onTap }) onTap();
    }

    public int numberOfSections(AETableView tableView) => sections.Count;
    public int numberOfRows(AETableView tableView, int section) => sections[section].Item2.Count;
    public string? titleForHeader(AETableView tableView, int section) => sections[section].Item1.Length == 0 ? null : sections[section].Item1;

    public UIElement? cell(AETableView tableView, IndexPath indexPath) {
        switch (sections[indexPath.section].Item2[indexPath.row]) {
            case SettingsItem.VlTabs _:
                // Returns the single shared tab cell rather than dequeuing one.
                return voiceTabCell;
            case SettingsItem.VlPreview _: {
                var cell = tableView.dequeue("preview", () => new VoicePreviewCell());
                // Loads the controller into the cell and records its play button for this view
                // controller.
                cell.load(controller);
                playButton = cell.playButton;
                previewCell = cell;
                return cell;
            }
            default: {
                var cell = tableView.dequeue("value", () => new NameValueCell());
                cell.accessoryTint = Theme.checkmarkTint;
                // Switches again on the same item to fill the reused value cell.
                switch (sections[indexPath.section].Item2[indexPath.row]) {
                    case SettingsItem.VlCurrentVoice _:
                        cell.load(VoicesObserver.localizedVoiceName(selectedVoiceName), "", true, null);
                        break;
                    case SettingsItem.VlIdentity _:
                        // Shows the premium or temp sex depending on the mode, capitalized and
                        // then localized.
                        cell.load("Identity".localized, capitalized(isUsingPremiumVoice ? premiumSex : tempSex).localized, false, showIdentityPicker);
                        break;
                    case SettingsItem.VlAccent _:
                        cell.load("Accent".localized, VoicesObserver.localizedAccent(isUsingPremiumVoice ? premiumEthnicity : tempEthnicity), false, showAccentPicker);
                        break;
                    case SettingsItem.VlLanguage _:
                        // Title is left empty because the section header already reads Language.
                        cell.load("", Daltalia.localizedLanguageName(tempLanguage), false, showLanguagePicker);
                        break;
                    case SettingsItem.VlVoiceItem { name: { } name }:
                        // Tapping selects this voice and reloads the table so the checkmark moves.
                        cell.load(name, "", false, () => { selectedCustomVoice = name; tableView.reloadData(); });
                        cell.accessoryType = name == selectedCustomVoice ? Acheron.AETableViewCell.Accessory.checkmark : Acheron.AETableViewCell.Accessory.none;
                        cell.accessoryTint = Theme.checkmarkTint;
                        break;
                }
                return cell;
            }
        }
    }
}
