/*
 * Runs a modal flow that adds, changes or removes the user's alternate phone number over four
 * steps: enter the number, confirm verification, wait on a call that shows a validation code, then
 * an outbound caller ID note. Each step's container is built and added in viewDidLoad, and each
 * one covers the whole view. showStep chooses which container is visible, and layoutAllSteps
 * positions every step and sets preferredContentSize from the current step's height. Input is
 * normalized through StringDaltalia.toE164 and compared with the primary and existing alternate
 * numbers before Continue can be enabled. Starting verification calls the API, shows the returned
 * code, then both listens to the user document and polls the server each second until
 * phone_switch_status reads "success" or "failed".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia {
    public class EditAlternatePhoneViewController : AEViewController {
        /// <summary>
        /// The four screens in flow order. currentStep picks which container is visible and which
        /// computed height becomes preferredContentSize. Both switches reach outboundCallerID
        /// through their default branch.
        /// </summary>
        private enum Step {
            enterNumber,
            verifyCaller,
            callingYou,
            outboundCallerID
        }

        /// <summary>
        /// Only creates the views; none of them joins the view hierarchy until viewDidLoad runs the
        /// setup methods. existingNumber is read once here, so the Remove button's visibility and
        /// the layout branches that depend on it keep the value from construction time.
        /// </summary>
        public EditAlternatePhoneViewController() {
            existingNumber = Observers.user.alternate_phone_number;
            
            numberContainer = new AEView();
            numberScrollView = new AEScrollView(null);
            numberTitleLabel = new Label(null) {
                numberOfLines = 0
            };
            numberNoteLabel = new Label(null) {
                numberOfLines = 0
            };
            countryCodePicker = new CountryCodePicker();
            countryCodeBg = new ColorView(Theme.backControl);
            phoneNumberField = TextFieldMitra.mitraInput();
            phoneNumberBg = new ColorView(Theme.backControl);
            sameNumberLabel = new Label(null);
            continueButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
            removeButton = AEButtonMitra.mitraSystem();
            numberCancelButton = AEButtonMitra.mitraSystem();
            
            verifyContainer = new AEView();
            verifyTitleLabel = new Label(null) { numberOfLines = 0 };
            verifyNoteLabel = new Label(null) { numberOfLines = 0 };
            checkItem1 = new VerifyItemView("Daltalia also picks up inbound calls to here".localized);
            checkItem2 = new VerifyItemView("Outbound calls still default from your primary".localized);
            checkItem3 = new VerifyItemView("Switch outbound caller IDs via Memories".localized);
            startVerifyButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
            verifyCancelButton = AEButtonMitra.mitraSystem();
            
            callingContainer = new AEView();
            callingTitleLabel = new Label(null) { numberOfLines = 0 };
            callingNoteLabel = new Label(null) { numberOfLines = 0 };
            codeDisplayBg = new ColorView(Theme.backControl);
            codeLabel = new Label(null);
            goBackButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
            
            outboundContainer = new AEView();
            outboundIconView = new ImageView(null) {
                contentMode = ImageView.ContentMode.scaleAspectFit
            };
            outboundTitleLabel = new Label(null) { numberOfLines = 0 };
            outboundNoteLabel = new Label(null) { numberOfLines = 0 };
            outboundOKButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
            
            // Starting size. layoutAllSteps later replaces the height with the active step's
            // computed height and keeps this width.
            preferredContentSize = new Size(Units.s(520), Units.s(540));
        }

        // MARK: - State
        
        private Step currentStep = Step.enterNumber;
        /// <summary>
        /// Set only in onContinueTapped, to the normalized input. It is the number sent to
        /// initiatePhoneSwitch.
        /// </summary>
        private string newPhoneNumber = "";
        private readonly string existingNumber;
        /// <summary>
        /// Carrier name and line type come from the phone-switch start response. An empty value
        /// means unknown: the forwarding prompt substitutes "unknown carrier" or "unknown line
        /// type".
        /// </summary>
        private string alternateCarrierName = "";
        private string alternateCarrierType = "";
        /// <summary>
        /// Makes the carrier alert in finishAlternatePhoneFlow appear at most once, because that
        /// alert's OK action calls finishAlternatePhoneFlow again.
        /// </summary>
        private bool googleVoiceNoteShown;
        /// <summary>
        /// True while code itself writes phoneNumberField.text. phoneNumberChanged returns early in
        /// that case, so a programmatic write does not trigger another round of formatting.
        /// </summary>
        private bool isFormatting;
        /// <summary>
        /// Listener and poll timer are both non-null only while a verification is being awaited.
        /// The success and failure handlers treat "both null" as already handled.
        /// </summary>
        private Firebase.UserDocListener phoneSwitchListener;
        private AETimer phoneSwitchPollTimer;
        /// <summary>
        /// Lets the document listener drop its first non-null snapshot, so it acts only on changes
        /// delivered after it attaches.
        /// </summary>
        private bool hasReceivedInitialSnapshot;
        /// <summary>
        /// onComplete runs after dismissal at the end of a verified flow. onRemoved runs after
        /// dismissal once removal succeeds and the user has been refreshed.
        /// </summary>
        public Action onComplete;
        public Action onRemoved;

        // MARK: - Views
        
        private readonly AEView numberContainer;
        private readonly AEScrollView numberScrollView;
        private readonly Label numberTitleLabel;
        private readonly Label numberNoteLabel;
        private readonly CountryCodePicker countryCodePicker;
        private readonly ColorView countryCodeBg;
        private readonly TextField phoneNumberField;
        private readonly ColorView phoneNumberBg;
        private readonly Label sameNumberLabel;
        private readonly AEButton continueButton;
        private readonly AEButton removeButton;
        private readonly AEButton numberCancelButton;
        
        private readonly AEView verifyContainer;
        private readonly Label verifyTitleLabel;
        private readonly Label verifyNoteLabel;
        private readonly VerifyItemView checkItem1;
        private readonly VerifyItemView checkItem2;
        private readonly VerifyItemView checkItem3;
        private readonly AEButton startVerifyButton;
        private readonly AEButton verifyCancelButton;
        
        private readonly AEView callingContainer;
        private readonly Label callingTitleLabel;
        private readonly Label callingNoteLabel;
        private readonly ColorView codeDisplayBg;
        private readonly Label codeLabel;
        private readonly AEButton goBackButton;
        
        private readonly AEView outboundContainer;
        private readonly ImageView outboundIconView;
        private readonly Label outboundTitleLabel;
        private readonly Label outboundNoteLabel;
        private readonly AEButton outboundOKButton;

        // MARK: - Layout
        
        private void setupNumberStep() {
            // Every container starts hidden. showStep(Step.enterNumber, false) in viewDidLoad
            // reveals the first one.
            numberContainer.isHidden = true;
            view.addSubview(numberContainer);
            
            numberContainer.addSubview(numberScrollView);
            
            numberTitleLabel.text = "Alternate Phone Number".localized;
            numberScrollView.contentView.addSubview(numberTitleLabel);
            
            numberNoteLabel.text = "Enter your alternate phone number.\nYou'll need to verify it next.".localized;
            numberScrollView.contentView.addSubview(numberNoteLabel);
            
            numberScrollView.contentView.addSubview(countryCodeBg);
            countryCodeBg.addSubview(countryCodePicker);
            // Region and country code feed normalizedInput, so choosing a country reloads the
            // picker and re-runs validation. The text already typed is left as it is.
            countryCodePicker.modal.onSelected = (regionCode, countryCode) => {
                countryCodePicker.load(regionCode, countryCode);
                refreshContinueButton();
            };
            
            numberScrollView.contentView.addSubview(phoneNumberBg);
            // Clearing the field's own background lets phoneNumberBg supply the rounded control
            // color behind it.
            phoneNumberField.Background = null;
            phoneNumberField.placeholder = "Phone number".localized;
            phoneNumberField.keyboardType = TextField.KeyboardType.phone;
            phoneNumberField.onChange = phoneNumberChanged;
            phoneNumberBg.addSubview(phoneNumberField);
            
            // The label starts fully transparent but keeps its slot in the layout.
            // refreshContinueButton fades it in or out instead of moving other views.
            sameNumberLabel.alpha = 0;
            numberScrollView.contentView.addSubview(sameNumberLabel);
            
            continueButton.title = "Continue".localized;
            continueButton.disabledAlpha = 0.4;
            // Continue stays disabled until refreshContinueButton finds a number that normalizes
            // and differs from both the primary and the existing alternate.
            continueButton.isEnabled = false;
            numberContainer.addSubview(continueButton);
            continueButton.addAction(onContinueTapped);
            
            removeButton.title = "Remove Number".localized;
            // Remove is offered only when an alternate number existed when the controller was
            // built.
            removeButton.isHidden = existingNumber.Length == 0;
            numberContainer.addSubview(removeButton);
            removeButton.addAction(onRemoveTapped);
            
            numberCancelButton.title = "Cancel".localized;
            numberContainer.addSubview(numberCancelButton);
            numberCancelButton.addAction(() => dismiss(true));
            
            // Runs after the picker and field are configured, because it loads both and then calls
            // refreshContinueButton. An unchanged prefilled number can therefore open with
            // Continue disabled and the "already your alternate" message showing.
            prefillExistingNumber();
        }

        private void setupVerifyStep() {
            verifyContainer.isHidden = true;
            view.addSubview(verifyContainer);
            
            verifyTitleLabel.text = "Verify Caller ID".localized;
            verifyContainer.addSubview(verifyTitleLabel);
            
            verifyNoteLabel.text = "Daltalia will verify your alternate number\nso it can be used for calls on your behalf.".localized;
            verifyContainer.addSubview(verifyNoteLabel);
            
            // All three list rows get the same checkmark image and tint; only their text, set in
            // the constructor, differs.
            foreach (var item in new[] { checkItem1, checkItem2, checkItem3 }) {
                item.imageView.image = ImageDaltalia.daltalia("checkmark.circle.fill");
                item.imageView.tintColor = Theme.checkmarkTint;
                verifyContainer.addSubview(item);
            }
            
            startVerifyButton.title = "Start Verification".localized;
            startVerifyButton.disabledAlpha = 0.4;
            verifyContainer.addSubview(startVerifyButton);
            // Begins the API request. The handler disables both verify-step buttons until the
            // request answers.
            startVerifyButton.addAction(onStartVerificationTapped);
            
            verifyCancelButton.title = "Cancel".localized;
            verifyContainer.addSubview(verifyCancelButton);
            verifyCancelButton.addAction(() => dismiss(true));
        }

        private void setupCallingStep() {
            callingContainer.isHidden = true;
            view.addSubview(callingContainer);
            
            callingTitleLabel.text = "We're calling you".localized;
            callingContainer.addSubview(callingTitleLabel);
            
            callingNoteLabel.text = "When prompted, enter this code on your dialpad.\nStay on the call until you hear the confirmation.".localized;
            callingContainer.addSubview(callingNoteLabel);
            
            callingContainer.addSubview(codeDisplayBg);
            // Stays empty until a successful initiatePhoneSwitch writes the validation code here.
            codeLabel.text = "";
            codeDisplayBg.addSubview(codeLabel);
            
            goBackButton.title = "Go Back".localized;
            callingContainer.addSubview(goBackButton);
            goBackButton.addAction(onGoBackTapped);
        }
        
        private void setupOutboundStep() {
            outboundContainer.isHidden = true;
            view.addSubview(outboundContainer);
            
            outboundIconView.image = ImageDaltalia.daltalia("phone.arrow.up.right");
            outboundIconView.tintColor = ColorMitra.mitraAccentText;
            outboundContainer.addSubview(outboundIconView);
            
            outboundTitleLabel.text = "Set Calling Identity".localized;
            outboundContainer.addSubview(outboundTitleLabel);
            
            outboundNoteLabel.text = "Your alternate number is verified. Outbound calls still use your primary number by default.\n\nTell Daltalia which caller ID to use for which outbound calls, and Daltalia will handle it.".localized;
            outboundContainer.addSubview(outboundNoteLabel);
            
            outboundOKButton.title = "OK".localized;
            outboundContainer.addSubview(outboundOKButton);
            // OK goes through finishAlternatePhoneFlow rather than dismissing directly, so the
            // carrier alert and the forwarding link still apply.
            outboundOKButton.addAction(finishAlternatePhoneFlow);
        }

        /// <summary>
        /// Positions every step on each pass, hidden or not, so a step already has its frames when
        /// showStep reveals it. Only the height chosen at the end depends on currentStep.
        /// </summary>
        private void layoutAllSteps() {
            double margin = Units.s(32);
            // Content column width: TabletLayout.contentWidth of the view minus a 32-unit margin
            // on each side.
            double containerWidth = TabletLayout.contentWidth(view.width) - margin * 2;
            double buttonHeight = Units.s(50);
            double bottomInset = safeAreaInsets.bottom;
            
            view.cornerRadius = Units.s(24);
            numberContainer.topLeft(0, 0, view.width, view.height);
            verifyContainer.topLeft(0, 0, view.width, view.height);
            callingContainer.topLeft(0, 0, view.width, view.height);
            outboundContainer.topLeft(0, 0, view.width, view.height);
            
            // The number step is built upward from the bottom. Cancel sits 4 units above the
            // safe-area inset. Remove's top is 52 above Cancel's top, which leaves 44 of height
            // plus an 8 gap. Continue goes 8 above whichever of those two is visible.
            numberCancelButton.top(0, view.height - bottomInset - Units.s(4) - Units.s(44), containerWidth, Units.s(44));
            removeButton.top(0, numberCancelButton.topEdge - Units.s(52), containerWidth, Units.s(44));
            // With no existing number, removeButton is hidden, so Continue rests on Cancel instead
            // of leaving an empty Remove slot.
            double continueTop = existingNumber.Length == 0 ? numberCancelButton.topEdge - Units.s(8) : removeButton.topEdge - Units.s(8);
            continueButton.top(0, continueTop - buttonHeight, containerWidth, buttonHeight);
            continueButton.radius = buttonHeight / 2;
            
            // The scrolling part starts 16 from the top and ends 44 above Continue's top edge.
            numberScrollView.top(0, Units.s(16), view.width, continueButton.topEdge - Units.s(44));
            
            numberTitleLabel.top(0, 0, containerWidth, numberTitleLabel.textHeight(containerWidth));
            numberNoteLabel.top(0, numberTitleLabel.bottomEdge + Units.s(12), containerWidth, numberNoteLabel.textHeight(containerWidth));
            
            // The country box is 100 wide at the column's left edge. The phone box starts 110 in,
            // leaving a 10-unit gap, and is containerWidth minus 110 wide, so both boxes end flush
            // with the column.
            countryCodeBg.topLeft((view.width - containerWidth) / 2, numberNoteLabel.bottomEdge + Units.s(24), Units.s(100), Units.s(50));
            countryCodeBg.cornerRadius = Units.s(14);
            countryCodePicker.topLeft(Units.s(12), 0, Units.s(100) - Units.s(24), Units.s(50));
            phoneNumberBg.topLeft((view.width - containerWidth) / 2 + Units.s(110), countryCodeBg.topEdge, containerWidth - Units.s(110), Units.s(50));
            phoneNumberBg.cornerRadius = Units.s(14);
            phoneNumberField.topLeft(Units.s(14), 0, phoneNumberBg.width - Units.s(28), Units.s(50));
            
            sameNumberLabel.top(0, countryCodeBg.bottomEdge + Units.s(10), containerWidth, Units.s(18));
            
            // Scroll content ends 16 below the same-number label, so the label can be reached by
            // scrolling on short views.
            numberScrollView.contentHeight = sameNumberLabel.bottomEdge + Units.s(16);
            
            verifyTitleLabel.top(0, margin, containerWidth, verifyTitleLabel.textHeight(containerWidth));
            verifyNoteLabel.top(0, verifyTitleLabel.bottomEdge + Units.s(12), containerWidth, verifyNoteLabel.textHeight(containerWidth));
            
            checkItem1.top(0, verifyNoteLabel.bottomEdge + Units.s(28), containerWidth, checkItem1.fittingHeight(containerWidth));
            checkItem2.top(0, checkItem1.bottomEdge + Units.s(16), containerWidth, checkItem2.fittingHeight(containerWidth));
            checkItem3.top(0, checkItem2.bottomEdge + Units.s(16), containerWidth, checkItem3.fittingHeight(containerWidth));
            
            startVerifyButton.top(0, checkItem3.bottomEdge + Units.s(32), containerWidth, buttonHeight);
            startVerifyButton.radius = buttonHeight / 2;
            verifyCancelButton.top(0, startVerifyButton.bottomEdge + Units.s(12), containerWidth, Units.s(44));
            
            callingTitleLabel.top(0, margin, containerWidth, callingTitleLabel.textHeight(containerWidth));
            callingNoteLabel.top(0, callingTitleLabel.bottomEdge + Units.s(12), containerWidth, callingNoteLabel.textHeight(containerWidth));
            
            codeDisplayBg.top(0, callingNoteLabel.bottomEdge + Units.s(28), containerWidth, Units.s(90));
            codeDisplayBg.cornerRadius = Units.s(20);
            codeLabel.topLeft(0, 0, codeDisplayBg.width, codeDisplayBg.height);
            
            goBackButton.top(0, codeDisplayBg.bottomEdge + Units.s(32), containerWidth, buttonHeight);
            goBackButton.radius = buttonHeight / 2;
            
            outboundIconView.top(0, margin, Units.s(48), Units.s(48));
            outboundTitleLabel.top(0, outboundIconView.bottomEdge + Units.s(20), containerWidth, outboundTitleLabel.textHeight(containerWidth));
            outboundNoteLabel.top(0, outboundTitleLabel.bottomEdge + Units.s(16), containerWidth, outboundNoteLabel.textHeight(containerWidth));
            outboundOKButton.top(0, outboundNoteLabel.bottomEdge + Units.s(32), containerWidth, buttonHeight);
            outboundOKButton.radius = buttonHeight / 2;
            
            // MARK: Height
            
            double numberHeight = numberScrollView.topEdge + numberScrollView.contentHeight + Units.s(44) + buttonHeight + Units.s(8) + (existingNumber.Length == 0 ? 0 : Units.s(44) + Units.s(8)) + Units.s(44) + Units.s(4) + bottomInset;
            // The other three steps stack downward, so their height is the last control's bottom
            // edge plus 16 or the margin.
            double verifyHeight = verifyCancelButton.bottomEdge + Units.s(16);
            double callingYouHeight = goBackButton.bottomEdge + margin;
            double outboundHeight = outboundOKButton.bottomEdge + margin;
            double contentHeight;
            switch (currentStep) {
                case Step.enterNumber: contentHeight = numberHeight; break;
                case Step.verifyCaller: contentHeight = verifyHeight; break;
                case Step.callingYou: contentHeight = callingYouHeight; break;
                default: contentHeight = outboundHeight; break;
            }
            
            // Differences of half a point or less are ignored, so repeated layout passes that
            // produce the same height leave preferredContentSize untouched.
            if (Math.Abs(preferredContentSize.Height - contentHeight) > 0.5) {
                preferredContentSize = new Size(preferredContentSize.Width, contentHeight);
            }
        }

        /// <summary>
        /// currentStep changes first, so the layout requested at the end measures the new step's
        /// height.
        /// </summary>
        private void showStep(Step step, bool animated) {
            currentStep = step;
            
            AEView[] containers = { numberContainer, verifyContainer, callingContainer, outboundContainer };
            AEView target;
            switch (step) {
                case Step.enterNumber: target = numberContainer; break;
                case Step.verifyCaller: target = verifyContainer; break;
                case Step.callingYou: target = callingContainer; break;
                default: target = outboundContainer; break;
            }
            
            if (animated) {
                // The target becomes visible at alpha 0 so it can fade in while every other
                // container fades to 0 in the same animation.
                target.alpha = 0;
                target.isHidden = false;
                ViewAnimation.animate(0.3, () => {
                    foreach (var container in containers) {
                        container.alpha = container == target ? 1 : 0;
                    }
                }, () => {
                    // After the fade, the other containers are hidden and set back to alpha 1. A
                    // later unanimated showStep, which only toggles isHidden, then reveals them
                    // fully opaque.
                    foreach (var container in containers.Where(container => container != target)) {
                        container.isHidden = true;
                        container.alpha = 1;
                    }
                    // Focus waits until the fade finishes, so the keyboard appears only once the
                    // number step is fully shown.
                    if (step == Step.enterNumber) {
                        phoneNumberField.becomeFirstResponder();
                    }
                }, 0.0);
            } else {
                // The unanimated path only toggles isHidden and leaves every alpha unchanged.
                foreach (var container in containers) {
                    container.isHidden = container != target;
                }
            }
            
            // Triggers viewDidLayoutSubviews, which recomputes preferredContentSize for the newly
            // current step.
            view.setNeedsLayout();
        }

        // MARK: - Phone Number
        
        private void prefillExistingNumber() {
            // With no existing number, or one the parser rejects, this returns and leaves the
            // picker and field at their defaults.
            if (existingNumber.Length == 0) return;
            PhoneNumbers.PhoneNumber parsed;
            try {
                parsed = Daltalia.phoneNumberKit.Parse(existingNumber, null);
            } catch (PhoneNumbers.NumberParseException) {
                return;
            }
            string region = Daltalia.phoneNumberKit.GetRegionCodeForCountryCode(parsed.CountryCode);
            // A null result or the unknown region "ZZ" falls back to "US". For example, country
            // code 1 resolves directly to "US", and the national digits are then formatted for
            // that region.
            string regionCode = region != null && region != "ZZ" ? region : "US";
            countryCodePicker.load(regionCode, parsed.CountryCode);
            // isFormatting is held around the write so phoneNumberChanged ignores the resulting
            // change event.
            isFormatting = true;
            phoneNumberField.text = new PartialFormatter(regionCode).formatPartial(parsed.NationalNumber.ToString());
            isFormatting = false;
            refreshContinueButton();
        }

        /// <summary>
        /// Combines the typed text with the picker's region and country code. Every caller treats a
        /// null result as "not a usable number".
        /// </summary>
        private string normalizedInput() {
            return StringDaltalia.toE164(phoneNumberField.text, countryCodePicker.regionCode, countryCodePicker.countryCode);
        }

        /// <summary>
        /// Strips everything but digits and '+', e.g. "+1 (555) 010-0000" becomes "+15550100000".
        /// This puts stored numbers in a form comparable with normalizedInput.
        /// </summary>
        private static string digitsAndPlus(string number) {
            return new string(number.Where(c => char.IsDigit(c) || c == '+').ToArray());
        }

        /// <summary>
        /// An exact string comparison between the normalized input and the primary number reduced
        /// to digits and '+'. It is false whenever the input does not normalize.
        /// </summary>
        private bool isSameAsPrimary() {
            string normalized = normalizedInput();
            return normalized is not null && normalized == digitsAndPlus(Observers.user.phoneNumber);
        }

        /// <summary>
        /// False when there is no existing alternate or the input does not normalize. Otherwise it
        /// compares against the stored alternate in the same way isSameAsPrimary does.
        /// </summary>
        private bool isSameAsExisting() {
            if (existingNumber.Length > 0) {
                string normalized = normalizedInput();
                if (normalized is not null) {
                    return normalized == digitsAndPlus(existingNumber);
                }
            }
            return false;
        }

        /// <summary>
        /// Valid means the input normalizes and matches neither the primary nor the current
        /// alternate number.
        /// </summary>
        private bool isCurrentNumberValid() {
            return normalizedInput() is not null && !isSameAsPrimary() && !isSameAsExisting();
        }

        /// <summary>
        /// The primary-number message wins when both checks match. When neither matches, the label
        /// keeps its last text while it fades out.
        /// </summary>
        private void refreshContinueButton() {
            bool valid = isCurrentNumberValid();
            bool samePrimary = isSameAsPrimary();
            bool sameExisting = isSameAsExisting();
            bool showError = samePrimary || sameExisting;
            if (samePrimary) {
                sameNumberLabel.text = "This is your primary number".localized;
            } else if (sameExisting) {
                sameNumberLabel.text = "This is already your alternate number".localized;
            }
            // Enabling Continue and fading the message happen in one 0.2-second animation, so the
            // two changes stay in step.
            ViewAnimation.animate(0.2, () => {
                continueButton.isEnabled = valid;
                sameNumberLabel.alpha = showError ? 1 : 0;
            }, null, 0.0);
        }

        /// <summary>
        /// Every user edit is reduced to digits by cappedNationalPhoneDigits for the selected
        /// region and reformatted. The field is rewritten, with the caret moved to the end, only
        /// when the formatted text differs from what is there.
        /// </summary>
        private void phoneNumberChanged(string text) {
            if (isFormatting) return;
            string digits = StringDaltalia.cappedNationalPhoneDigits(text, countryCodePicker.regionCode, countryCodePicker.countryCode);
            string formatted = new PartialFormatter(countryCodePicker.regionCode).formatPartial(digits);
            if (formatted != text) {
                isFormatting = true;
                phoneNumberField.text = formatted;
                TextFieldCaret.moveCaretToEnd(phoneNumberField);
                isFormatting = false;
            }
            // Validation runs on every user edit, whether or not the text was rewritten.
            refreshContinueButton();
        }

        private void onContinueTapped() {
            string normalized;
            // Validity is checked again at tap time. The assignment inside the condition captures
            // the normalized value only once the number has passed validation.
            if (!isCurrentNumberValid() || (normalized = normalizedInput()) is null) return;
            newPhoneNumber = normalized;
            // Hides the keyboard before the verify step replaces the input.
            phoneNumberField.resignFirstResponder();
            updateVerifyNoteText();
            showStep(Step.verifyCaller, true);
        }

        private void updateVerifyNoteText() {
            verifyNoteLabel.text = "Daltalia will verify your alternate number\nso it can be used for calls on your behalf.".localized;
        }

        /// <summary>
        /// After confirmation, the number step is locked (Remove shows a progress title, and
        /// Continue, Cancel and the field are disabled) while the API call runs. Success refreshes
        /// the user, dismisses, then calls onRemoved. Failure restores the controls.
        /// </summary>
        private void onRemoveTapped() {
            new Alert("Remove Alternate Phone Number?".localized, "Daltalia will no longer use this number as a caller ID for calls on your behalf and won't pick up calls to it.".localized, Alert.Style.alert)
                .addAction("Remove".localized, Alert.ActionStyle.destructive, () => {
                    removeButton.isEnabled = false;
                    removeButton.title = "Removing…".localized;
                    removeButton.pen = removeButton.pen.clone(null, Theme.textSubtle);
                    continueButton.isEnabled = false;
                    numberCancelButton.isEnabled = false;
                    phoneNumberField.isUserInteractionEnabled = false;
                    DaltaliaAPI.removeAlternatePhoneNumber(() => {
                        // API callbacks are moved onto the main queue before they touch the user
                        // model or views.
                        DispatchQueue.main.async(() => {
                            Observers.user.refreshUser(() => {
                                dismiss(true, () => onRemoved?.Invoke());
                            });
                        });
                    }, () => {
                        DispatchQueue.main.async(resetRemoveButton);
                    });
                })
                .addAction("Cancel".localized, Alert.ActionStyle.cancel)
                .present(this);
        }

        /// <summary>
        /// Reverses each change made when removal started, switches the Remove pen back to the
        /// accent color, then reports the failure in an alert.
        /// </summary>
        private void resetRemoveButton() {
            removeButton.isEnabled = true;
            removeButton.title = "Remove Number".localized;
            removeButton.pen = removeButton.pen.clone(null, ColorMitra.mitraAccentText);
            continueButton.isEnabled = true;
            numberCancelButton.isEnabled = true;
            phoneNumberField.isUserInteractionEnabled = true;
            showError("Failed to remove number. Please try again.".localized);
        }

        // MARK: - Verification
        
        private void onStartVerificationTapped() {
            // Both buttons stay disabled while the request runs, which blocks a second start or a
            // cancel mid-request.
            startVerifyButton.isEnabled = false;
            verifyCancelButton.isEnabled = false;
            startVerifyButton.title = "Verifying…".localized;
            
            string callerName = Observers.user.name;
            // The new number is sent with the "alternate" mode string and the user's name. Success
            // stores the carrier details, shows the validation code, starts waiting for the
            // result, and moves to the calling step.
            DaltaliaAPI.initiatePhoneSwitch(newPhoneNumber, "alternate", callerName, start => {
                DispatchQueue.main.async(() => {
                    alternateCarrierName = start.carrierName;
                    alternateCarrierType = start.carrierType;
                    codeLabel.text = start.validationCode;
                    // Listening begins before the step changes, so a result arriving during the
                    // transition is still handled.
                    startListeningForPhoneSwitchComplete();
                    // The verify button is restored now, so it is ready if the flow later returns
                    // to the verify step.
                    resetVerifyButton();
                    showStep(Step.callingYou, true);
                });
            }, error => {
                DispatchQueue.main.async(() => {
                    resetVerifyButton();
                    // The error text is searched for the "phone_number_in_use" marker to pick the
                    // message; every other error gets the generic one.
                    if (error.Contains("phone_number_in_use")) {
                        showError("This number is already in use by another account.".localized);
                    } else {
                        showError("Verification failed. Please try again.".localized);
                    }
                });
            });
        }
        
        private void resetVerifyButton() {
            startVerifyButton.isEnabled = true;
            verifyCancelButton.isEnabled = true;
            startVerifyButton.title = "Start Verification".localized;
        }

        // MARK: - Observers
        
        private void startListeningForPhoneSwitchComplete() {
            // Any earlier listener and timer are stopped first, so starting again after Go Back
            // never leaves two sets running. Without a signed-in user id, nothing is started.
            stopListeningForPhoneSwitchComplete();
            hasReceivedInitialSnapshot = false;
            string uid = Firebase.userId;
            if (uid == null) return;
            // The first non-null snapshot is dropped. Later ones go straight to
            // handlePhoneSwitchSnapshot from the listener callback.
            phoneSwitchListener = Firebase.observeUserDoc(uid, data => {
                if (data == null) return;
                if (!hasReceivedInitialSnapshot) {
                    hasReceivedInitialSnapshot = true;
                    return;
                }
                handlePhoneSwitchSnapshot(data);
            });
            // Polls the server every 1.0 seconds as a second path to the same status. Polled
            // results are not skipped and are handled on the main queue.
            phoneSwitchPollTimer = new AETimer();
            phoneSwitchPollTimer.configure(1.0, () => {
                Firebase.fetchUserDocFromServer(uid, data => {
                    if (data != null) {
                        DispatchQueue.main.async(() => handlePhoneSwitchSnapshot(data));
                    }
                });
            });
            phoneSwitchPollTimer.start();
        }

        private void handlePhoneSwitchSnapshot(Dictionary<string, object> data) {
            // A missing or non-string status becomes "". Any value other than "success" or
            // "failed" is ignored, and waiting continues.
            string status = data.GetValueOrDefault("phone_switch_status") as string ?? "";
            if (status == "success") {
                handlePhoneSwitchSuccess();
            } else if (status == "failed") {
                handlePhoneSwitchFailed();
            }
        }

        private void handlePhoneSwitchSuccess() {
            // The listener and the poll can both report the same status. The first report clears
            // both fields, so any later report returns here instead of finishing twice.
            if (phoneSwitchListener == null && phoneSwitchPollTimer == null) return;
            stopListeningForPhoneSwitchComplete();
            DispatchQueue.main.async(() => {
                Observers.user.refreshUser(() => {
                    // The outbound caller ID step is shown once, tracked by a user-defaults flag;
                    // after that, success finishes straight away. The user is refreshed first, so
                    // the new alternate number is loaded before either path.
                    if (Observers.userDefaults.hasSeenAlternateCallerIDMemoryPrompt) {
                        finishAlternatePhoneFlow();
                    } else {
                        Observers.userDefaults.hasSeenAlternateCallerIDMemoryPrompt = true;
                        showStep(Step.outboundCallerID, true);
                    }
                });
            });
        }

        private void handlePhoneSwitchFailed() {
            // Same single-handling guard as for success. On failure the flow returns to the verify
            // step, where Start Verification can begin a new attempt.
            if (phoneSwitchListener == null && phoneSwitchPollTimer == null) return;
            stopListeningForPhoneSwitchComplete();
            DispatchQueue.main.async(() => {
                showStep(Step.verifyCaller, true);
                showError("Verification failed. Please try again.".localized);
            });
        }

        /// <summary>
        /// The null-conditional calls let this run when nothing is active. Clearing both fields is
        /// what the success and failure guards test.
        /// </summary>
        private void stopListeningForPhoneSwitchComplete() {
            phoneSwitchListener?.remove();
            phoneSwitchListener = null;
            phoneSwitchPollTimer?.stop();
            phoneSwitchPollTimer = null;
        }

        /// <summary>
        /// Only the visible step changes. The listener and poll timer keep running until the next
        /// verification start, a reported status, or teardown.
        /// </summary>
        private void onGoBackTapped() {
            new Alert("Go Back?".localized, "Going back will generate a new verification code and the current one will expire. If you haven't received a call yet, please wait a minute before going back.".localized, Alert.Style.alert)
                .addAction("Go Back".localized, Alert.ActionStyle.destructive, () => {
                    showStep(Step.verifyCaller, true);
                })
                .addAction("Nevermind".localized, Alert.ActionStyle.cancel)
                .present(this);
        }

        /// <summary>
        /// Rebuilds every pen and background from the current Theme. It runs once in viewDidLoad
        /// and again on each theme change.
        /// </summary>
        private void updateColors() {
            view.backgroundColor = Theme.backMain;
            
            Pen titlePen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
            Pen notePen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
            Pen buttonPen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle, Alignment.center);
            Pen primaryButtonPen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
            
            numberTitleLabel.pen = titlePen;
            numberNoteLabel.pen = notePen;
            verifyTitleLabel.pen = titlePen;
            verifyNoteLabel.pen = notePen;
            callingTitleLabel.pen = titlePen;
            callingNoteLabel.pen = notePen;
            outboundTitleLabel.pen = titlePen;
            outboundNoteLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textBold.alpha(0.8), Alignment.center);
            sameNumberLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), ColorMitra.mitraAccentText, Alignment.center);
            
            codeLabel.pen = new Pen(FontDaltalia.medium(42 * Units.S), Theme.textTitle, Alignment.center);
            
            phoneNumberField.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.left);
            phoneNumberField.placeholderColor = Theme.textSubtle.alpha(0.5);
            
            countryCodeBg.backgroundColor = Theme.backControl;
            phoneNumberBg.backgroundColor = Theme.backControl;
            codeDisplayBg.backgroundColor = Theme.backControl;
            
            // Remove uses the accent color. While a removal is running, onRemoveTapped and
            // resetRemoveButton clone this pen with only the color changed.
            removeButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), ColorMitra.mitraAccentText, Alignment.center);
            foreach (var button in new[] { numberCancelButton, verifyCancelButton }) {
                button.pen = buttonPen;
            }
            foreach (var button in new[] { continueButton, startVerifyButton, goBackButton, outboundOKButton }) {
                button.fillColor = Theme.backControl;
                button.pen = primaryButtonPen;
            }
        }

        /// <summary>
        /// When the carrier name contains "google" (any case), a one-time alert appears first. Its
        /// OK calls back into this method, and the flag then skips the alert.
        /// </summary>
        private void finishAlternatePhoneFlow() {
            if (alternateCarrierName.Contains("google", StringComparison.OrdinalIgnoreCase) && !googleVoiceNoteShown) {
                googleVoiceNoteShown = true;
                new Alert("Google Voice Number".localized, "In Google Voice settings, have forwarded calls show the caller's number, not yours. Otherwise Daltalia may think those callers are you.".localized, Alert.Style.alert)
                    .addAction("OK".localized, Alert.ActionStyle.@default, finishAlternatePhoneFlow)
                    .present(this);
                return;
            }

            // The link is built before dismissal. The controller is dismissed, onComplete runs,
            // and the page opens only if a URI could be created.
            var url = alternateForwardingChatGPTURL();
            dismiss(true, () => {
                onComplete?.Invoke();
                if (url is not null) MitraWebPresenter.open(url);
            });
        }

        /// <summary>
        /// Puts the carrier, the line type and the user's formatted voip number into a forwarding
        /// question. The text is percent-escaped as the q query value. The result is null if the
        /// string is not a valid absolute URI.
        /// </summary>
        private Uri alternateForwardingChatGPTURL() {
            string carrier = alternateCarrierName.Length == 0 ? "unknown carrier" : alternateCarrierName;
            string lineType = alternateCarrierType.Length == 0 ? "unknown line type" : alternateCarrierType;
            string voipNumber = Daltalia.formatPhoneNumber(Observers.user.voip_number);
            string prompt = $"I just verified an alternate phone number in Daltalia. The carrier is {carrier} and the line type is {lineType}. I want Daltalia to answer all missed calls to that alternate number. In at most a few sentences, tell me how to set up call forwarding from that provider/phone to forward all missed calls, including unanswered, busy, declined, or unreachable calls, to {voipNumber}. If this line type does not support cellular star codes, briefly say whether I should use the provider app, dashboard, or support settings, and tell me exactly what number or code to enter.";
            return Uri.TryCreate("https://chatgpt.com/?q=" + Uri.EscapeDataString(prompt), UriKind.Absolute, out var url) ? url : null;
        }

        /// <summary>
        /// One alert shape is shared by every failure message in the flow.
        /// </summary>
        private void showError(string message) {
            new Alert("Error".localized, message)
                .addAction("OK".localized)
                .present(this);
        }

        // MARK: - AEViewController
        
        public override void viewDidLoad() {
            // Order matters: each setup method adds its container to the view, updateColors then
            // assigns pens to the finished views, and the unanimated showStep reveals only the
            // number step.
            base.viewDidLoad();
            isModalInPresentation = true;
            setupNumberStep();
            setupVerifyStep();
            setupCallingStep();
            setupOutboundStep();
            updateColors();
            showStep(Step.enterNumber, false);
        }

        public override void viewDidAppear(bool animated) {
            base.viewDidAppear(animated);
            // The keyboard is raised only if the flow is still on the number step when the view
            // appears.
            if (currentStep == Step.enterNumber) {
                phoneNumberField.becomeFirstResponder();
            }
        }

        public override void viewDidLayoutSubviews() {
            base.viewDidLayoutSubviews();
            // Every layout pass repositions all steps and may update preferredContentSize for the
            // current step.
            layoutAllSteps();
        }
        
        public override void themeDidChange() {
            updateColors();
        }
        
        public override void teardown() {
            base.teardown();
            // Stops the document listener and poll timer so neither keeps calling this controller
            // after teardown.
            stopListeningForPhoneSwitchComplete();
        }
    }
}
