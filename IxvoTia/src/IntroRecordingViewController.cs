/*
 * Drives a screen for recording a spoken introduction of up to 30 seconds, playing it back,
 * recording it again and saving it. The recording state lives in internal fields on this view
 * controller. The IntroRecordingController receives this instance as vc and handles the button
 * taps. updateUI redraws labels, the button images and colors, and which controls are enabled, all
 * from that shared state. A save succeeds only when didSave can turn the recording into an
 * IntroductionRecordingValue, which it then hands to the onSaved callback given at construction.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia
{
    public class IntroRecordingViewController : DMViewController
    {
        internal readonly IntroductionScope recordingScope;
        private readonly Action<IntroductionRecordingValue> onSaved;
        readonly IntroRecordingController controller = new IntroRecordingController();

        readonly Label titleLabel = new() { numberOfLines = 0 };
        readonly Label explanationLabel = new() { numberOfLines = 0 };
        readonly AEScrollView scrollView = new();
        readonly GlassView cardView = GlassView.glass(Theme.glassStyle);
        readonly Label stateLabel = new();
        readonly Label durationLabel = new();
        readonly Label warningLabel = new() { numberOfLines = 0 };
        internal readonly AEButton redoButton = AEButtonMitra.mitraSystem();
        internal readonly AEButton recordButton = AEButtonMitra.mitraSystem();
        readonly AEButton saveButton = AEButtonMitra.mitraCustom();

        /// <summary>
        /// A non-null value means a recording exists, and updateUI then switches the card from
        /// record mode to review (playback) mode.
        /// </summary>
        internal string? recordedURL;
        internal double recordedDuration;
        /// <summary>
        /// Shown in the duration label only while isRecording is true; otherwise recordedDuration
        /// is shown.
        /// </summary>
        internal double currentRecordingTime;
        /// <summary>
        /// Together with hasDurationError and the duration policy, this decides whether the save
        /// button can be enabled.
        /// </summary>
        internal bool didDetectVoice;
        internal bool hasDurationError;
        internal bool isRecording;
        internal bool isPlaying;
        internal bool isSaving;

        public IntroRecordingViewController(IntroductionScope scope, Action<IntroductionRecordingValue> onSaved)
        {
            recordingScope = scope;
            this.onSaved = onSaved;
        }

        /// <summary>
        /// Must be called after any change to the state fields, since nothing else pushes them into
        /// the views.
        /// </summary>
        internal void updateUI()
        {
            // For example, while recording this shows currentRecordingTime; once stopped it shows
            // recordedDuration. The "0:30" suffix is fixed text.
            var shown = isRecording ? currentRecordingTime : recordedDuration;
            durationLabel.text = $"{controller.formatTime(shown)} / 0:30";

            if (recordedURL is not null)
            {
                // isSaving is checked first, so the saving message wins even if playback is still
                // flagged.
                stateLabel.text = isSaving ? StringAcheron.localized("Saving your introduction…") :
                    isPlaying ? StringAcheron.localized("Playing your recording") :
                    StringAcheron.localized("Ready to review");
                recordButton.image = glyph(isPlaying ? "Pause" : "Play");
                // While saving, the button is dimmed and, further down, also made non-interactive.
                recordButton.fillColor = isSaving ? Theme.textSubtle : ColorMitra.mitraAccent;
                recordButton.tintColor = isSaving ? ColorAcheron.white.alpha(0.5) : ColorAcheron.white;
                AutomationProperties.SetName(recordButton, isSaving ? StringAcheron.localized("Saving") :
                    StringAcheron.localized(isPlaying ? "Stop Playback" : "Play Recording"));
            }
            else
            {
                stateLabel.text = isRecording ? StringAcheron.localized("Recording…") :
                    StringAcheron.localized("Ready when you are");
                recordButton.image = glyph(isRecording ? "Stop" : "Mic");
                recordButton.fillColor = isRecording ? ColorMitra.mitraSwipeDelete : ColorMitra.mitraAccent;
                recordButton.tintColor = ColorAcheron.white;
                AutomationProperties.SetName(recordButton, StringAcheron.localized(isRecording ? "Stop Recording" : "Start Recording"));
            }

            var hasRecording = recordedURL is not null;
            // Without a recording, redo is both invisible (alpha 0) and non-interactive. With a
            // recording, it is visible but still blocked while saving.
            redoButton.alpha = hasRecording ? 1 : 0;
            redoButton.isUserInteractionEnabled = hasRecording && !isSaving;
            // Every condition must hold. A recording whose length the policy accepts but with
            // didDetectVoice false still leaves save disabled.
            var hasValidRecording = hasRecording && IntroRecordingDurationPolicy.accepts(recordedDuration) &&
                !hasDurationError && didDetectVoice;
            saveButton.isEnabled = hasValidRecording && !isSaving;
            recordButton.isUserInteractionEnabled = !isSaving;
            // Hiding the back button while saving keeps the user from leaving this screen
            // mid-save.
            navigationItem.hidesBackButton = isSaving;
            updateSaveButton();
        }

        /// <summary>
        /// Returns null when no image has that name, because the null-conditional call skips
        /// withRenderingMode.
        /// </summary>
        static Image? glyph(string name) => Image.named(name)?.withRenderingMode(true);

        /// <summary>
        /// Called from both updateUI and colorSubviews, so the title follows isSaving and the fill
        /// is reapplied whenever colors refresh.
        /// </summary>
        void updateSaveButton()
        {
            saveButton.title = isSaving ? StringAcheron.localized("Saving…") :
                StringAcheron.localized("Save Introduction");
            saveButton.fillColor = Theme.backControl;
        }

        /// <summary>
        /// The warning is toggled through alpha, not removed, so hideWarning keeps the old text.
        /// </summary>
        internal void showWarning(string text)
        {
            warningLabel.text = text;
            warningLabel.alpha = 1;
        }

        internal void hideWarning()
        {
            warningLabel.alpha = 0;
        }

        /// <summary>
        /// Returns false and skips onSaved when the recording can't be turned into a value.
        /// </summary>
        internal bool didSave(IntroRecording recording)
        {
            var value = IntroductionRecordingValue.from(recording);
            if (value is null)
                return false;

            onSaved(value);
            return true;
        }

        public override void setupSubviews()
        {
            base.setupSubviews();
            // Set before the button actions are wired, so the controller can reach this view
            // controller when a tap arrives.
            controller.vc = this;

            navigationItem.title = StringAcheron.localized("Record Introduction");
            view.addSubview(scrollView);
            titleLabel.text = StringAcheron.localized("Tell callers why you use Daltalia");
            scrollView.contentView.addSubview(titleLabel);
            explanationLabel.text = StringAcheron.localized("Callers hear this right before Daltalia answers. In your own words, explain why Daltalia takes your calls and what it can help with. Callers engage best when they know what to expect.");
            scrollView.contentView.addSubview(explanationLabel);
            ViewMitraTheme.applyFixedCorners(cardView, Units.s(28));
            scrollView.contentView.addSubview(cardView);
            cardView.contentView.addSubview(stateLabel);
            durationLabel.text = "0:00 / 0:30";
            cardView.contentView.addSubview(durationLabel);
            recordButton.imageSize = Units.s(32);
            recordButton.addAction(controller.onRecordTapped);
            cardView.contentView.addSubview(recordButton);
            redoButton.image = glyph("Sync");
            redoButton.imageSize = Units.s(16);
            redoButton.title = StringAcheron.localized("Record Again");
            redoButton.tintColor = ColorMitra.mitraAccentText;
            redoButton.addAction(controller.onRedoTapped);
            cardView.contentView.addSubview(redoButton);
            // The warning stays hidden until showWarning is called.
            warningLabel.alpha = 0;
            scrollView.contentView.addSubview(warningLabel);
            saveButton.disabledAlpha = 0.42;
            saveButton.addAction(controller.onSaveTapped);
            scrollView.contentView.addSubview(saveButton);
            // Applies the initial state-dependent image, colors and enablement, which
            // setupSubviews leaves unset.
            updateUI();
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            cardView.applyGlass(Theme.glassStyle);
            redoButton.fillColor = Theme.backMain.alpha(0.58);
            updateSaveButton();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            // Pens are rebuilt on each layout pass, so font sizes follow the current Units.S
            // scale.
            titleLabel.pen = new Pen(FontDaltalia.book(24 * Units.S), Theme.textBold, Alignment.center);
            explanationLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
            stateLabel.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textBold, Alignment.center);
            durationLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
            warningLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), ColorMitra.mitraSwipeDelete, Alignment.center);
            redoButton.pen = new Pen(FontDaltalia.medium(15 * Units.S), ColorMitra.mitraAccentText, Alignment.center);
            saveButton.pen = new Pen(FontDaltalia.medium(18 * Units.S), Theme.textTitle, Alignment.center);

            scrollView.top(0, 0, SettingsViewController.contentWidth(view), view.height);
            var contentWidth = scrollView.width - Units.s(40);
            // Elements stack vertically, each placed from the previous one's bottomEdge. Text
            // heights are rounded up with Math.Ceiling so the last line isn't clipped.
            titleLabel.top(0, Screen.safeTop + Units.s(56), contentWidth, Math.Ceiling(titleLabel.textHeight(contentWidth)));
            explanationLabel.top(0, titleLabel.bottomEdge + Units.s(10), scrollView.width - Units.s(56),
                Math.Ceiling(explanationLabel.textHeight(scrollView.width - Units.s(56))));
            // The card has a fixed height of 270 scaled units, and its children use fixed offsets
            // inside it. The record button spans 91–173 and the redo button spans 198–240, so both
            // stay within that height.
            cardView.top(0, explanationLabel.bottomEdge + Units.s(26), scrollView.width - Units.s(40), Units.s(270));
            stateLabel.top(0, Units.s(24), cardView.width - Units.s(32), Units.s(23));
            durationLabel.top(0, stateLabel.bottomEdge + Units.s(4), cardView.width - Units.s(32), Units.s(21));
            recordButton.top(0, Units.s(91), Units.s(82), Units.s(82));
            // Half the height as radius turns the square record button into a circle and gives the
            // redo button pill-shaped ends.
            recordButton.radius = recordButton.height / 2;
            redoButton.top(0, Units.s(198), Units.s(164), Units.s(42));
            redoButton.radius = redoButton.height / 2;
            warningLabel.top(0, cardView.bottomEdge + Units.s(10), contentWidth, Units.s(60));
            saveButton.top(0, warningLabel.bottomEdge + Units.s(20), scrollView.width - Units.s(40), Units.s(50));
            saveButton.radius = Units.s(8);
            // Content height ends 40 scaled units below the save button, so the scroll view can
            // reach it on short screens.
            scrollView.contentHeight = saveButton.bottomEdge + Units.s(40);
        }

        public override void viewDidAppear(bool animated)
        {
            base.viewDidAppear(animated);
            // The audio session is prepared, and inline audio elsewhere in the app is paused, each
            // time this screen appears.
            controller.primeAudioSession();
            Observers.inlineAudio.pause();
        }

        public override void viewWillDisappear(bool animated)
        {
            base.viewWillDisappear(animated);
            // Tears down only when the screen is actually leaving (popped, dismissed, or inside a
            // navigation controller being dismissed), not when another screen merely covers it.
            if (isMovingFromParent || isBeingDismissed || (navigationController as AEViewController)?.isBeingDismissed == true)
                controller.tearDown(true);
        }

        public override void teardown()
        {
            base.teardown();
            // Also tears down the controller here, so both this path and viewWillDisappear can
            // trigger it.
            controller.tearDown(true);
        }

        /// <summary>
        /// Clearing isPlaying lets updateUI switch the record button back to the Play image and
        /// label.
        /// </summary>
        internal void audioPlayerDidFinishPlaying()
        {
            isPlaying = false;
            updateUI();
        }

        public override bool showsFringeOnTabSwitch => true;
    }
}
