namespace IxvoTia;

using System;
using System.Globalization;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

// MARK: - View

public class AssistantO3ViewController : O3ViewController {
    public AssistantO3ViewController() : base(Mode.assistant) { }

    readonly ImageView avatarView = new ImageView();
    readonly TextField nameField = new TextField();
    readonly AEButton voiceButton = new AEButton();
    readonly ImageView voiceChevron = new ImageView {
        image = ImageDaltalia.daltalia("chevron.right"),
        contentMode = ImageView.ContentMode.scaleAspectFit,
    };
    /// <summary>
    /// Set by setAvatar only; while false, colorSubviews keeps re-deriving avatarId from the
    /// current tone, so a theme switch changes the default logo.
    /// </summary>
    bool avatarPicked;
    public string? restoredName;

    /// <summary>
    /// Starts as the sun logo in the tone's colour: parchment when dark, clay when light.
    /// </summary>
    public string avatarId { get; private set; } = toneAvatarId(Theme.isDark);

    static string toneAvatarId(bool dark) {
        var s = new AssistantAvatar.Selection(
            AssistantAvatar.Logo.sun,
            dark ? AssistantAvatar.LogoColor.parchment : AssistantAvatar.LogoColor.clay);
        return s.id;
    }
    public string voiceName { get; private set; } = "male " + accent;
    /// <summary>
    /// Trimmed, so a name of only spaces reads as empty and leaves the Continue button disabled.
    /// </summary>
    public string assistantName => nameField.text.Trim();

    public void setAvatar(string id) {
        avatarPicked = true;
        avatarId = id;
        refreshAvatar();
    }

    public void setVoice(string name) {
        voiceName = name;
        refreshVoiceButton();
    }

    /// <summary>
    /// Maps the UI language's two-letter code to an accent word; any language not listed, including
    /// English, falls back to "American".
    /// </summary>
    static string accent {
        get {
            var code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return code switch {
                "es" => "Spanish",
                "fr" => "French",
                "pt" => "Brazilian",
                "de" => "German",
                "nl" => "Dutch",
                "it" => "Italian",
                "sv" => "Swedish",
                "pl" => "Polish",
                "ru" => "Russian",
                "tr" => "Turkish",
                "hi" => "Indian",
                "zh" => "Chinese",
                "ko" => "Korean",
                "ja" => "Japanese",
                "ar" => "Arab",
                _ => "American",
            };
        }
    }

    public override void colorSubviews() {
        base.colorSubviews();
        nameField.backgroundColor = Theme.backControl;
        // The BorderBrush draws the box outline; the fill behind keeps its colour.
        nameField.BorderBrush = new SolidColorBrush(Theme.textSubtle.alpha(0.35));
        voiceChevron.tintColor = Theme.textTitle;
        // Until the user picks another avatar, read the active tone's logo.
        if (!avatarPicked) {
            // Re-derived on every recolour so the default logo follows a light/dark switch until a
            // pick pins it.
            avatarId = toneAvatarId(Theme.isDark);
        }
        refreshAvatar();
    }

    protected override double displayHeight =>
        // 20pt gap above the avatar, 96pt avatar, 8pt gap, name field, 16pt gap,
        // voice button.
        236.s();

    // MARK: - MVC

    public override void viewDidLoad() {
        instructionLabel.text = "Meet your main assistant".localized;
        doButton.title = "Continue".localized;
        // Titles are set before base.viewDidLoad, which presumably lays the buttons out from them;
        // the skip title is set after it.
        base.viewDidLoad();
        skipButton.title = "Change name".localized;
        noteLabel.isHidden = true;
        // Locked until changeName unlocks it; onReturn locks it again.
        nameField.isUserInteractionEnabled = false;

        // The avatar rides the display card itself; the name field and voice
        // button sit below the image inside the card.
        avatarView.addAction(() => controller.onChooseAvatarTapped());
        displayView.contentView.addSubview(avatarView);
        nameField.placeholder = "Name".localized;
        nameField.autocorrection = false;
        nameField.onChange = nameChanged;
        nameField.onReturn = () => {
            nameField.resignFirstResponder();
            nameField.isUserInteractionEnabled = false;
        };
        displayView.contentView.addSubview(nameField);

        voiceButton.addAction(() => controller.onChooseVoiceTapped());
        voiceButton.addSubview(voiceChevron);
        displayView.contentView.addSubview(voiceButton);

        // Restored cards keep the previous name; fresh cards take the generated
        // one or draw a new random one. Typing later replaces it.
        var generated = controller.generatedAssistantName;
        // An empty generated name counts as none, so the field is never left blank on a fresh
        // card.
        nameField.text = restoredName ?? (generated.Length == 0 ? AssistantNamer.immediate() : generated);
        refreshVoiceButton();
        refreshDoButton();
    }

    public override void viewDidLayoutSubviews() {
        base.viewDidLayoutSubviews();
        nameField.pen = new Pen(
            FontDaltalia.medium(24 * Units.S), Theme.textTitle, Alignment.center);
        voiceButton.pen = new Pen(
            FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.center);
        // The box's corners are painted to match the rest of the app.
        nameField.applyFixedCorners(8.s());
        // The thin outline rides the XAML BorderBrush; this sets its thickness.
        nameField.BorderThickness = new Microsoft.UI.Xaml.Thickness(1.s());
        // The avatar image is built from the name too, so each layout pass redraws it with the
        // current text.
        avatarView.image = AssistantAvatar.image(avatarId, assistantName, 96.s());
        avatarView.top(0, 20.s(), 96.s(), 96.s());
        // 8pt from avatar to name field and 16pt above the voice button.
        nameField.top(0, 124.s(), 306.s(), 40.s());
        // 180 = 124 + 40 field + 16 gap; 180 + 40 = 220, leaving room inside the 236pt display
        // height.
        voiceButton.top(0, 180.s(), 306.s(), 40.s());
        // Pinned to the button's trailing edge.
        voiceChevron.right(-8.s(), 0, 12.s(), 12.s());
    }

    // Enables editing and pops the keyboard for a custom name.
    public void changeName() {
        nameField.isUserInteractionEnabled = true;
        nameField.becomeFirstResponder();
        // Selecting everything lets the first keystroke replace the whole name.
        nameField.selectAll();
    }

    // MARK: - Actions

    void refreshAvatar() {
        // The avatar is composited at its final size — redraw it.
        if (isViewLoaded) {
            view.setNeedsLayout();
        }
    }

    void refreshVoiceButton() {
        // Shows the localized form of the stored voice name, not the raw key.
        voiceButton.title = "Voice".localized + ": " + VoicesObserver.localizedVoiceName(voiceName);
    }

    void refreshDoButton() {
        doButton.isEnabled = assistantName.Length > 0;
        // Every name change also refreshes the avatar, since its image takes the name.
        refreshAvatar();
    }

    void nameChanged(string text) {
        // Caps the name at 24 characters; assigning the cut text presumably fires onChange again,
        // and that second pass refreshes the button.
        if (text.Length > 24) {
            nameField.text = text[..24];
            return;
        }
        refreshDoButton();
    }
}
