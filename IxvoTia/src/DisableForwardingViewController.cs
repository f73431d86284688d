using System;
using Acheron;
namespace IxvoTia
{
    /// <summary>
    /// Full-screen sheet that asks the user to turn off call answering before deleting their
    /// account and, on a phone carrier that needs it, dials the forwarding-off code inside this
    /// sheet.
    /// </summary>
    public class DisableForwardingViewController : DMViewController, CallAnsweringUI
    {
        /// <summary>
        /// Assigned to this sheet in setupSubviews, so the controller can present its prompts,
        /// alerts and loading pages over it.
        /// </summary>
        readonly CallAnsweringController controller = new(); // the carrier-forwarding flow; vc is this sheet
        public Action onForwardingDisabled;           // runs once the sheet has dismissed with forwarding off
        readonly ImageView iconImageView = new(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
        readonly Label titleLabel = new(null!, null!) { numberOfLines = 0 };
        readonly Label messageLabel = new(null!, null!) { numberOfLines = 0 };
        readonly AEButton turnOffButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        readonly AEButton cancelButton = AEButtonMitra.mitraSystem();
        AEViewController loadingModal;                    // the loading sheet, while it is shown

        static Pen titlePen => new(FontDaltalia.book(22 * Units.S), Theme.textTitle);
        static Pen messagePen => new(FontDaltalia.regular(15 * Units.S), ColorAcheron.alpha(Theme.textBold, 0.8));

        // Content padding + icon + gap + title + gap + message + gap + button + gap + cancel + padding.
        public static double preferredHeight
        {
            get
            {
                // Measured at the modal's default width because no view exists yet when the height
                // is asked for; layoutSubviews measures against the real content width instead.
                var labelWidth = MacModalAffordance.defaultWidth - Units.s(32) * 2;
                var titleHeight = titlePen.size("Turn Off Call Answering".localized, labelWidth).Height;
                var messageHeight = messagePen.size(
                    "Before deleting your account, you must turn off call answering. Otherwise, your carrier will continue routing calls to Daltalia — which will no longer exist.".localized, labelWidth).Height;
                // Must mirror the stacking in layoutSubviews; any change to a gap or control
                // height there has to be made here too, or the fixed detent clips or pads the
                // sheet.
                return Units.s(32) + Units.s(48) + Units.s(20) + titleHeight + Units.s(16) + messageHeight + Units.s(32) +
                       Units.s(50) + Units.s(12) + Units.s(44) + Units.s(32);
            }
        }

        // The button paints its title in its own pen; assign the panel's pen after the title so
        // the medium-weight treatment holds.
        void applyTurnOffStyle(string title)
        {
            turnOffButton.title = title;
            turnOffButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
        }

        void onTurnOffTapped()
        {
            // Taps are ignored while dialing so the forwarding-off code is never started twice.
            if (controller.isDialing) { return; }
            controller.onOffTapped();
            // Refreshes right away so the button disables and reads "Dialing…" before the flow
            // finishes.
            refreshSelection();
        }

        void finishTurnOff()
        {
            // onForwardingDisabled runs only after the dismiss animation completes, so the caller
            // can present the next step without racing this sheet.
            dismiss(animated: true, () => onForwardingDisabled?.Invoke());
        }

        // The code prompt and loading pages present as a matching full-screen sheet, locked when asked.
        void presentSheet(AEViewController modal, double height, bool locked)
        {
            modal.modalPresentationStyle = ModalPresentationStyle.fullScreen;
            // A locked modal cannot be swiped away, leaving its own buttons as the only exit.
            modal.isModalInPresentation = locked;
            modal.sheetDetents = new[] { SheetDetent.@fixed(height) };
            present(modal);
        }

        public override void setupSubviews()
        {
            base.setupSubviews();

            iconImageView.image = Acheron.Image.named("PhoneForwarding")?.withRenderingMode(template: true);
            base.view.addSubview(iconImageView);

            titleLabel.text = "Turn Off Call Answering".localized;
            base.view.addSubview(titleLabel);

            messageLabel.text = "Before deleting your account, you must turn off call answering. Otherwise, your carrier will continue routing calls to Daltalia — which will no longer exist.".localized;
            base.view.addSubview(messageLabel);

            // Must be set before any tap, since the controller presents through vc.
            controller.vc = this;
            // Dialing finished: dismiss and report forwarding as off.
            controller.onDialingFinished = () => finishTurnOff();

            applyTurnOffStyle("Turn Off Call Answering".localized);
            base.view.addSubview(turnOffButton);
            turnOffButton.addAction(() => onTurnOffTapped());

            cancelButton.title = "Cancel".localized;
            base.view.addSubview(cancelButton);
            cancelButton.addAction(() =>
            {
                // Dismissing without finishTurnOff leaves onForwardingDisabled uncalled, so a
                // cancel never reports forwarding as off.
                if (controller.isDialing) // close mid-dial: stop the dialing state, then dismiss without claiming forwarding is off
                {
                    controller.cancelDialing();
                }
                dismiss();
            });
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            base.view.backgroundColor = Theme.backMain;
            iconImageView.tintColor = ColorMitra.mitraAccentText;
            cancelButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle);
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();

            var contentWidth = TabletLayout.contentWidth(view.width) - Units.s(32) * 2;
            // Pens are reassigned on every layout so the scaled fonts track the current Units.S.
            titleLabel.pen = titlePen;
            messageLabel.pen = messagePen;

            iconImageView.top(0, Units.s(32), Units.s(48), Units.s(48));
            // Each control is placed under the previous one's bottom edge, so this order matters.
            titleLabel.top(0, iconImageView.bottomEdge + Units.s(20), contentWidth, titleLabel.textHeight(contentWidth));
            messageLabel.top(0, titleLabel.bottomEdge + Units.s(16), contentWidth, messageLabel.textHeight(contentWidth));
            turnOffButton.top(0, messageLabel.bottomEdge + Units.s(32), contentWidth, Units.s(50));
            cancelButton.top(0, turnOffButton.bottomEdge + Units.s(12), contentWidth, Units.s(44));
        }

        public override void viewWillDisappear(bool animated)
        {
            base.viewWillDisappear(animated);
            // Swipe-down dismissal can bypass the Cancel button mid-dial; stop the dialing as
            // Cancel does.
            if (isBeingDismissed && controller.isDialing)
            {
                controller.cancelDialing();
            }
        }

        public void refreshSelection()
        {
            var dialing = controller.isDialing;
            turnOffButton.isEnabled = !dialing;
            applyTurnOffStyle(dialing ? "Dialing…".localized : "Turn Off Call Answering".localized);
        }

        public void presentDialCodePrompt(ForwardingDialPrompt prompt, Action<bool> onContinue)
        {
            var sheet = new CallForwardingCodePromptViewController(prompt, onContinue, () => controller.cancelDialing());
            // The prompt can only be swiped away when it offers a nevermind choice; otherwise the
            // user must answer it.
            presentSheet(sheet, CallForwardingCodePromptViewController.preferredHeight, locked: !prompt.showsNevermind);
        }

        // Instructive only: the message is the same for every mode, and OK runs onDismiss and
        // then completes the flow.
        public void presentCarrierForwardingInstructions(AnsweringMode mode, Action onDismiss = null)
        {
            var alert = new Alert("Disable Call Forwarding".localized, "To turn off call answering, disable call forwarding in your carrier's app or settings.".localized, Alert.Style.alert);
            alert.addAction("OK".localized, Alert.ActionStyle.@default, () => { onDismiss?.Invoke(); finishTurnOff(); });
            alert.present(this);
        }

        public void showLoading(string message)
        {
            // Only one loading sheet at a time; a second call while one is shown does nothing.
            if (loadingModal != null) { return; }
            var sheet = new LoadingSheetViewController(message);
            loadingModal = sheet;
            presentSheet(sheet, LoadingSheetViewController.preferredHeight, locked: true);
        }

        public void hideLoading(Action completion)
        {
            var modal = loadingModal;
            // With no loading sheet shown, completion still runs at once, so callers can always
            // rely on it.
            if (modal == null) { completion?.Invoke(); return; }
            // Cleared before dismissing so a showLoading during the animation can present a new
            // sheet.
            loadingModal = null;
            modal.dismiss(animated: true, completion);
        }

        public void presentError(string title, string message)
        {
            var alert = new Alert(title, message, Alert.Style.alert);
            alert.addAction("OK".localized, Alert.ActionStyle.@default);
            alert.present(this);
        }

        // CallAnsweringUI members this sheet never raises.
        public void presentSetupWizard(Action onFinished) { }
        public void presentCallAnsweringTest() { }
        public void presentCarrierSelection(string carrierName, Action<string> onSelected) { }
        public void presentAnswerAllWarning(Action onContinue) { }
        public void presentCarrierNote(string message, Action onNext, Action onCancel) { }
        public void presentGoogleFiVerification(Action onNext, Action onCancel) { }
    }
}
