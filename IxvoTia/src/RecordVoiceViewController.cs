/*
 * Shows a screen for recording a short voice clip in a chosen language, playing it back, redoing
 * it and moving on. Button taps are forwarded to RecordVoiceController, which gets a
 * back-reference to this controller in setupSubviews. The public state fields describe the current
 * take, and updateUI turns them into button images, titles, visibility and enablement before
 * asking for layout. layoutSubviews stacks the views top to bottom and moves the record button
 * depending on whether a take exists. Each time the screen appears, the audio session is primed
 * and a headphone alert sheet is shown if no headphones are connected; leaving the screen stops
 * playback and tears the controller down.
 */
namespace IxvoTia;

public class RecordVoiceViewController : DMViewController
{
    // ========================================
    // Constants
    // ========================================

    static readonly string[] languages = new[]
    {
        "Arabic", "Bengali", "Bulgarian", "Chinese", "Croatian", "Czech", "Danish",
        "Dutch", "English", "Finnish", "French", "Georgian", "German", "Greek",
        "Gujarati", "Hebrew", "Hindi", "Hungarian", "Indonesian", "Italian",
        "Japanese", "Kannada", "Korean", "Malay", "Malayalam", "Marathi",
        "Norwegian", "Polish", "Portuguese", "Punjabi", "Romanian", "Russian",
        "Slovak", "Spanish", "Swedish", "Tagalog", "Tamil", "Telugu", "Thai",
        "Turkish", "Ukrainian", "Vietnamese"
    };

    /// <summary>
    /// The `is var lang` pattern always matches and only binds the mapped name. Only a name found
    /// in languages is used, and anything else falls back to English. Because this is a property,
    /// it is re-evaluated on each access, while selectedLanguage reads it once per instance.
    /// </summary>
    static string defaultLanguage => IxvoTia.Daltalia.getLanguageFromIso(Daltalia.appLanguage) is var lang && languages.Contains(lang) ? lang : "English";

    // ========================================
    // Controller
    // ========================================

    public readonly RecordVoiceController controller = new RecordVoiceController();

    // ========================================
    // Views
    // ========================================

    public readonly Label titleLabel = new Label(null) { numberOfLines = 0 };
    public readonly Label subtitleLabel = new Label(null);

    public readonly AEButton languageButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
    public readonly Label promptHintLabel = new Label(null) { numberOfLines = 0 };
    public readonly Label promptSentenceLabel = new Label(null) { numberOfLines = 0 };

    public readonly Label durationLabel = new Label(null);
    public readonly Label warningLabel = new Label(null) { numberOfLines = 0 };

    public readonly AEButton redoButton = AEButtonMitra.mitraCustom();
    public readonly AEButton recordButton = AEButtonMitra.mitraCustom();
    public readonly AEButton nextButton = AEButtonMitra.mitraGlass(Theme.glassStyle);

    // ========================================
    // Data
    // ========================================

    public string selectedLanguage = defaultLanguage;
    public bool isRecording;
    /// <summary>
    /// Non-null means a finished take exists. This switches the record button into playback mode,
    /// reveals Redo and shifts the record button sideways in layoutSubviews.
    /// </summary>
    public string? recordedURL;
    /// <summary>
    /// This value is passed to formatTime when not recording and checked against the 5–15 window in
    /// updateUI.
    /// </summary>
    public double recordedDuration;
    public double currentRecordingTime;
    public bool isPlayingBack;
    /// <summary>
    /// This must be true, along with a duration in range, before Next becomes usable.
    /// </summary>
    public bool didDetectVoice;

    // ========================================
    // Properties
    // ========================================

    public override bool showsFringeOnTabSwitch => true;

    // ========================================
    // Actions
    // ========================================

    public void updateUI()
    {
        languageButton.title = Daltalia.localizedLanguageName(selectedLanguage) + " ▼";

        // duration label
        durationLabel.text = controller.formatTime(isRecording ? currentRecordingTime : recordedDuration);
        // The duration stays invisible until a recording has started or a take exists.
        durationLabel.alpha = isRecording || recordedURL is not null ? 1 : 0;

        // record button appearance
        if (recordedURL is not null)
        {
            // Once a take exists, the same button switches from recording to playing back the
            // take, with a fixed gray fill.
            recordButton.image = ImageDaltalia.daltalia(isPlayingBack ? "stop.fill" : "play.fill");
            recordButton.title = isPlayingBack ? " Stop".localized : " Play".localized;
            recordButton.fillColor = ColorAcheron.rgb(0x8E8E93);
            redoButton.alpha = 1;
        }
        else
        {
            recordButton.image = ImageDaltalia.daltalia(isRecording ? "stop.fill" : "mic.fill");
            recordButton.title = isRecording ? " Stop".localized : " Record".localized;
            // While recording, the fill switches to the same color warningLabel uses for its text.
            recordButton.fillColor = isRecording ? ColorMitra.mitraSwipeDelete : ColorMitra.mitraAccent;
            redoButton.alpha = 0;
        }
        // Redo is tappable exactly when it is visible, which is only when a take exists.
        redoButton.isUserInteractionEnabled = recordedURL is not null;

        // The lower bound is strict and the upper bound is inclusive: 5.0 fails, 5.1 passes, 15.0
        // passes and 15.01 fails, and all of these also need a detected voice.
        bool durationValid = recordedDuration > 5 && recordedDuration <= 15 && didDetectVoice;
        nextButton.alpha = recordedURL is not null && durationValid ? 1 : 0;
        // isEnabled depends only on durationValid, while visibility and touch also require a take,
        // so Next is only usable when both conditions hold.
        nextButton.isEnabled = durationValid;
        nextButton.isUserInteractionEnabled = recordedURL is not null && durationValid;

        // A new layout pass is required because layoutSubviews places the record button according
        // to recordedURL.
        view.setNeedsLayout();
    }

    public void showWarning(string text)
    {
        // The text is set and layout is requested before the fade, so the label's frame is sized
        // to the new text when it appears.
        warningLabel.text = text;
        view.setNeedsLayout();
        ViewAnimation.animate(0.3, () => warningLabel.alpha = 1);
    }

    public void hideWarning()
    {
        // Hiding only fades the label out; the text remains and still takes up height in layout.
        ViewAnimation.animate(0.3, () => warningLabel.alpha = 0);
    }

    public void showLanguagePicker()
    {
        // The picker lists the languages array with the current choice preselected and shows
        // localized names. selectedLanguage is assigned before the prompt refresh and updateUI, so
        // both work from the new choice.
        var picker = new PickerViewController("Select Voice Clone Language".localized, languages, selectedLanguage, null, Daltalia.localizedLanguageName, null, selected =>
        {
            selectedLanguage = selected;
            controller.updatePromptSentence();
            updateUI();
        });
        picker.modalPresentationStyle = ModalPresentationStyle.pageSheet;
        // The sheet can rest at medium height or be dragged to large.
        picker.sheetDetents = [SheetDetent.medium, SheetDetent.large];
        present(picker);
    }

    public void audioPlayerDidFinishPlaying()
    {
        // Clearing this flag lets updateUI turn the Stop button back into Play.
        isPlayingBack = false;
        updateUI();
    }

    public override void setupSubviews()
    {
        base.setupSubviews();

        // The back-reference is set first, before any action is wired up and before the closing
        // updatePromptSentence call.
        controller.vc = this;

        // title
        titleLabel.text = "Record a voice clip".localized;
        view.addSubview(titleLabel);

        // language button
        languageButton.title = Daltalia.localizedLanguageName(selectedLanguage) + " ▼";
        view.addSubview(languageButton);
        // Taps go to the controller, not directly to showLanguagePicker.
        languageButton.addAction(() => controller.onLanguageTapped());

        // prompt hint
        promptHintLabel.text = "Need something to say? Try this.".localized;
        view.addSubview(promptHintLabel);

        // prompt sentence
        view.addSubview(promptSentenceLabel);

        // duration label
        durationLabel.text = "0:00";
        // The label starts hidden; updateUI reveals it once recording starts or a take exists.
        durationLabel.alpha = 0;
        view.addSubview(durationLabel);

        // warning label
        warningLabel.alpha = 0;
        view.addSubview(warningLabel);

        // redo button
        redoButton.image = ImageDaltalia.daltalia("arrow.counterclockwise");
        redoButton.title = " Redo".localized;
        // Redo starts invisible and untappable; updateUI toggles both together.
        redoButton.alpha = 0;
        redoButton.isUserInteractionEnabled = false;
        view.addSubview(redoButton);
        redoButton.addAction(() => controller.onRedoTapped());

        // record button
        recordButton.image = ImageDaltalia.daltalia("mic.fill");
        recordButton.title = " Record".localized;
        recordButton.fillColor = ColorMitra.mitraAccent;
        view.addSubview(recordButton);
        recordButton.addAction(() => controller.onRecordTapped());

        // next button
        nextButton.title = "Next".localized;
        // Next starts hidden and untappable until updateUI finds a valid take.
        nextButton.alpha = 0;
        nextButton.isUserInteractionEnabled = false;
        view.addSubview(nextButton);
        nextButton.addAction(() => controller.onNextTapped());

        // initial prompt sentence
        controller.updatePromptSentence();
    }

    public override void colorSubviews()
    {
        view.backgroundColor = Theme.backMain;

        // The record button's fill is not set here because updateUI chooses it from state.
        redoButton.tintColor = ColorMitra.mitraAccentText;
        redoButton.fillColor = Theme.backControl;
        recordButton.tintColor = ColorAcheron.white;
    }

    public override void layoutSubviews()
    {
        // padding is the total horizontal margin, so full-width labels get view.width - padding.
        // halfWidth gives each action button half of what remains after 60.s().
        double padding = 20.s() * 2;
        double buttonHeight = 60.s();
        double halfWidth = (view.width - 60.s()) / 2;

        // Pens are rebuilt on every layout pass.
        titleLabel.pen = new Pen(FontDaltalia.book(22.s()), Theme.textBold, Alignment.center);
        subtitleLabel.pen = new Pen(FontDaltalia.regular(14.s()), Theme.textBold.alpha(0.8), Alignment.center);

        languageButton.pen = new Pen(FontDaltalia.medium(16.s()), Theme.textBold, Alignment.center);

        promptHintLabel.pen = new Pen(FontDaltalia.regular(14.s()), Theme.textBold.alpha(0.8), Alignment.center);
        promptSentenceLabel.pen = new Pen(FontDaltalia.regular(14.s()), Theme.textBold.alpha(0.8), Alignment.center);

        durationLabel.pen = new Pen(FontDaltalia.regular(16.s()), Theme.textBold, Alignment.center);
        warningLabel.pen = new Pen(FontDaltalia.regular(14.s()), ColorMitra.mitraSwipeDelete, Alignment.center);

        redoButton.pen = new Pen(FontDaltalia.medium(16.s()), ColorMitra.mitraAccentText, Alignment.center);
        recordButton.pen = new Pen(FontDaltalia.medium(16.s()), ColorAcheron.white, Alignment.center);
        nextButton.pen = new Pen(FontDaltalia.medium(18.s()), Theme.textTitle, Alignment.center);

        redoButton.imageSize = 18.s();
        recordButton.imageSize = 18.s();

        // title
        titleLabel.top(0, Screen.safeTop + 80.s(), view.width - padding, Math.Ceiling(titleLabel.textHeight(view.width - padding)));

        // subtitle
        subtitleLabel.top(0, titleLabel.bottomEdge + 8.s(), view.width, 20.s());

        // language button
        languageButton.top(0, subtitleLabel.bottomEdge + 20.s(), 160.s(), 44.s());

        // prompt hint
        promptHintLabel.top(0, languageButton.bottomEdge + 30.s(), view.width - padding, Math.Ceiling(promptHintLabel.textHeight(view.width - padding)));
        // Each wrapping label is measured at the width it will occupy and rounded up, so its frame
        // is never shorter than its text.
        promptSentenceLabel.top(0, promptHintLabel.bottomEdge + 8.s(), view.width - padding, Math.Ceiling(promptSentenceLabel.textHeight(view.width - padding)));

        // buttons — redo on left, record on right
        redoButton.topLeft(padding / 2, promptSentenceLabel.bottomEdge + 40.s(), halfWidth, buttonHeight);
        // A radius of half the height gives the button rounded ends.
        redoButton.radius = buttonHeight / 2;

        // Without a take, the offset centers the button. Taking padding = 40 and 60.s() = 60 on a
        // 400-wide view, halfWidth is 170 and the offset is -115, so the button spans 115–285.
        // With a take, the offset is -20, so it spans 210–380 beside Redo at 20–190.
        recordButton.topRight(recordedURL is not null ? -padding / 2 : -(view.width - halfWidth) / 2, promptSentenceLabel.bottomEdge + 40.s(), halfWidth, buttonHeight);
        recordButton.radius = buttonHeight / 2;

        // duration, warning
        durationLabel.top(0, recordButton.bottomEdge + 16.s(), view.width, 24.s());
        // The warning sits below the duration, and the Next button below is pushed past
        // view.height - 164.s() if the warning extends further down.
        warningLabel.top(0, durationLabel.bottomEdge + 8.s(), view.width - padding, Math.Ceiling(warningLabel.textHeight(view.width - padding)));

        // next button
        nextButton.top(0, Math.Max(view.height - 164.s(), warningLabel.bottomEdge + 16.s()), 200.s(), 56.s());
        nextButton.radius = 56.s() / 2;
    }

    // ========================================
    // Lifecycle
    // ========================================

    public override void viewWillDisappear(bool animated)
    {
        base.viewWillDisappear(animated);
        // Playback is stopped as soon as the screen starts to leave.
        if (isPlayingBack) controller.stopCurrentPlayback();
    }

    public override void viewDidDisappear(bool animated)
    {
        base.viewDidDisappear(animated);
        // Teardown happens only when the screen is actually removed (popped, dismissed, or its
        // navigation controller dismissed), not when another view covers it.
        if (isMovingFromParent || isBeingDismissed || (navigationController?.isBeingDismissed ?? false))
        {
            controller.tearDown();
        }
    }

    public override void viewDidAppear(bool animated)
    {
        base.viewDidAppear(animated);
        // The audio session is primed on every appearance, before the headphone check returns
        // early.
        controller.primeAudioSession();

        if (HeadphoneAlertViewController.isHeadphoneConnected) return;

        var alert = new HeadphoneAlertViewController();
        alert.modalPresentationStyle = ModalPresentationStyle.pageSheet;
        // The alert cannot be swiped away, and its sheet is fixed to the height it reports.
        alert.isModalInPresentation = true;
        alert.sheetDetents = [SheetDetent.@fixed(HeadphoneAlertViewController.preferredHeight)];
        present(alert);
    }

    public override void teardown()
    {
        base.teardown();
        // Teardown here also tears down the recording controller.
        controller.tearDown();
    }
}
