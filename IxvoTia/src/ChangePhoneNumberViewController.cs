/*
 * Walks the user through changing their phone number in a modal with four screens: turning off
 * call answering if it is on, entering and checking a new number, asking for a caller-ID
 * verification call, and waiting for the server to report the result. All four screens are built
 * once into separate full-size containers. showStep cross-fades between them, while layoutAllSteps
 * places every screen on each layout pass and sizes the modal to the visible one. Turning off call
 * answering may dial a queue of carrier codes, advancing one code each time the app becomes active
 * again. After verification starts, a user-document listener and a server poll both feed
 * checkPhoneSwitchStatus, and whichever first sees success or failure stops both and ends the
 * flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI;
using Acheron;

namespace IxvoTia;

public class ChangePhoneNumberViewController : AEViewController
{
    /// <summary>
    /// The screens in flow order; showStep maps each value to one container, and any value other
    /// than the first three falls through to the calling screen.
    /// </summary>
    enum Step
    {
        disableCallAnswering,
        enterNumber,
        verifyCaller,
        callingYou
    }

    /// <summary>
    /// The screen being shown; layoutAllSteps reads it to pick the bottom edge that sets the modal
    /// height.
    /// </summary>
    Step currentStep;
    /// <summary>
    /// The E.164 number accepted by onContinueTapped and later sent to initiatePhoneSwitch; it
    /// stays empty until Continue succeeds.
    /// </summary>
    string newPhoneNumber = "";
    /// <summary>
    /// True while the off-code queue is being dialed, so further taps on the turn-off button do
    /// nothing.
    /// </summary>
    bool isDialing;
    /// <summary>
    /// Set only while phoneNumberChanged writes formatted text back into the field, so a change
    /// event raised by that write returns at once instead of formatting again.
    /// </summary>
    bool isFormatting;

    /// <summary>
    /// The listener and the poll timer are created together in startListeningForPhoneSwitchComplete
    /// and cleared together in stopListeningForPhoneSwitchComplete; the success and failure
    /// handlers treat both being null as already handled.
    /// </summary>
    Firebase.UserDocListener phoneSwitchListener;
    AETimer phoneSwitchPollTimer;
    /// <summary>
    /// Lets the listener skip its first non-null snapshot, so only later document changes are
    /// checked; it is reset each time listening starts.
    /// </summary>
    bool hasReceivedInitialSnapshot;

    /// <summary>
    /// Each screen has its own container holding its widgets; the four groups of fields follow the
    /// screens' order.
    /// </summary>
    readonly AEView disableContainer;
    readonly ImageView disableIconView;
    readonly Label disableTitleLabel;
    readonly Label disableMessageLabel;
    readonly AEButton turnOffButton;
    readonly AEButton disableCancelButton;

    readonly AEView numberContainer;
    readonly Label numberTitleLabel;
    readonly Label numberNoteLabel;
    readonly CountryCodePicker countryCodePicker;
    readonly ColorView countryCodeBg;
    readonly TextField phoneNumberField;
    readonly ColorView phoneNumberBg;
    readonly Label sameNumberLabel;
    readonly AEButton continueButton;
    readonly AEButton numberCancelButton;

    readonly AEView verifyContainer;
    readonly Label verifyTitleLabel;
    readonly Label verifyNoteLabel;
    readonly VerifyItemView checkItem1;
    readonly VerifyItemView checkItem2;
    readonly VerifyItemView checkItem3;
    readonly AEButton startVerifyButton;
    readonly AEButton verifyCancelButton;

    readonly AEView callingContainer;
    readonly Label callingTitleLabel;
    readonly Label callingNoteLabel;
    readonly ColorView codeDisplayBg;
    readonly Label codeLabel;
    readonly AEButton goBackButton;

    /// <summary>
    /// Only creates the views; their text, actions and place in the hierarchy are set in
    /// viewDidLoad through the setup methods.
    /// </summary>
    public ChangePhoneNumberViewController()
    {
        disableContainer = new AEView();
        disableIconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
        disableTitleLabel = new Label() { numberOfLines = 0 };
        disableMessageLabel = new Label() { numberOfLines = 0 };
        turnOffButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        disableCancelButton = AEButtonMitra.mitraSystem();

        numberContainer = new AEView();
        numberTitleLabel = new Label() { numberOfLines = 0 };
        numberNoteLabel = new Label() { numberOfLines = 0 };
        countryCodePicker = new CountryCodePicker();
        countryCodeBg = new ColorView(Theme.backControl);
        phoneNumberField = TextFieldMitra.mitraInput();
        phoneNumberBg = new ColorView(Theme.backControl);
        sameNumberLabel = new Label();
        continueButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        numberCancelButton = AEButtonMitra.mitraSystem();

        verifyContainer = new AEView();
        verifyTitleLabel = new Label() { numberOfLines = 0 };
        verifyNoteLabel = new Label() { numberOfLines = 0 };
        checkItem1 = new VerifyItemView("You and Daltalia can make calls at the same time".localized);
        checkItem2 = new VerifyItemView("Call anyone, anywhere, anytime with Daltalia".localized);
        checkItem3 = new VerifyItemView("After, you can turn on call answering in Profile".localized);
        startVerifyButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        verifyCancelButton = AEButtonMitra.mitraSystem();

        callingContainer = new AEView();
        callingTitleLabel = new Label() { numberOfLines = 0 };
        callingNoteLabel = new Label() { numberOfLines = 0 };
        codeDisplayBg = new ColorView(Theme.backControl);
        codeLabel = new Label();
        goBackButton = AEButtonMitra.mitraGlass(Theme.glassStyle);

        // The opening screen is the disable screen when call forwarding is marked active,
        // otherwise the number screen; it is applied only when viewDidLoad passes it to showStep.
        currentStep = Observers.userDefaults.isCallForwardingActive ? Step.disableCallAnswering : Step.enterNumber;
    }

    /// <summary>
    /// Each setup method adds its container hidden; showStep later reveals exactly one of the four.
    /// </summary>
    void setupDisableStep()
    {
        disableContainer.isHidden = true;
        view.addSubview(disableContainer);

        // If the named image is missing, the null-conditional call leaves the image null rather
        // than failing.
        disableIconView.image = Image.named("PhoneForwarding")?.withRenderingMode(true);
        disableIconView.tintColor = ColorMitra.mitraAccentText;
        disableContainer.addSubview(disableIconView);

        disableTitleLabel.text = "Turn Off Call Answering".localized;
        disableContainer.addSubview(disableTitleLabel);

        disableMessageLabel.text = "Before changing your phone number, you need to turn off call answering. This ensures your carrier stops forwarding calls during the change.".localized;
        disableContainer.addSubview(disableMessageLabel);

        turnOffButton.title = "Turn Off Call Answering".localized;
        disableContainer.addSubview(turnOffButton);
        turnOffButton.addAction(onTurnOffTapped);

        disableCancelButton.title = "Cancel".localized;
        disableContainer.addSubview(disableCancelButton);
        disableCancelButton.addAction(() => dismiss());
    }

    void setupNumberStep()
    {
        numberContainer.isHidden = true;
        view.addSubview(numberContainer);

        numberTitleLabel.text = "Change Phone Number".localized;
        numberContainer.addSubview(numberTitleLabel);

        numberNoteLabel.text = "Enter your new phone number.\nYou'll need to verify your caller ID next.".localized;
        numberContainer.addSubview(numberNoteLabel);

        numberContainer.addSubview(countryCodeBg);
        countryCodeBg.addSubview(countryCodePicker);

        // Picking a country reloads the picker and rechecks the number, because both the E.164
        // result and the comparison with stored numbers depend on the region and country code.
        countryCodePicker.modal.onSelected = (regionCode, countryCode) =>
        {
            countryCodePicker.load(regionCode, countryCode);
            refreshContinueButton();
        };

        numberContainer.addSubview(phoneNumberBg);

        // The field draws no background of its own; phoneNumberBg supplies the rounded backdrop.
        phoneNumberField.Background = null;
        phoneNumberField.placeholder = "Phone number".localized;
        phoneNumberField.keyboardType = TextField.KeyboardType.phone;
        phoneNumberField.onChange = phoneNumberChanged;
        phoneNumberBg.addSubview(phoneNumberField);

        sameNumberLabel.text = "This is your current number".localized;
        // The warning starts invisible but still laid out, so showing it only fades alpha and
        // never moves the button below it.
        sameNumberLabel.alpha = 0;
        numberContainer.addSubview(sameNumberLabel);

        continueButton.title = "Continue".localized;
        continueButton.disabledAlpha = 0.4;
        // Continue stays disabled until refreshContinueButton finds a valid new number.
        continueButton.isEnabled = false;
        numberContainer.addSubview(continueButton);
        continueButton.addAction(onContinueTapped);

        numberCancelButton.title = "Cancel".localized;
        numberContainer.addSubview(numberCancelButton);
        numberCancelButton.addAction(() => dismiss());
    }

    void setupVerifyStep()
    {
        verifyContainer.isHidden = true;
        view.addSubview(verifyContainer);

        verifyTitleLabel.text = "Verify Caller ID".localized;
        verifyContainer.addSubview(verifyTitleLabel);

        verifyNoteLabel.text = "Daltalia will use your new phone number to\nmake calls on your behalf going forward.\nThis lets people know it's you calling.".localized;
        verifyContainer.addSubview(verifyNoteLabel);

        // All three items get the same checkmark; their texts were set in the constructor.
        foreach (var item in new[] { checkItem1, checkItem2, checkItem3 })
        {
            item.imageView.image = ImageDaltalia.daltalia("checkmark.circle.fill");
            item.imageView.tintColor = Theme.checkmarkTint;
            verifyContainer.addSubview(item);
        }

        startVerifyButton.title = "Start Verification".localized;
        startVerifyButton.disabledAlpha = 0.4;
        verifyContainer.addSubview(startVerifyButton);
        startVerifyButton.addAction(onStartVerificationTapped);

        verifyCancelButton.title = "Cancel".localized;
        verifyContainer.addSubview(verifyCancelButton);
        verifyCancelButton.addAction(() => dismiss());
    }

    void setupCallingStep()
    {
        callingContainer.isHidden = true;
        view.addSubview(callingContainer);

        callingTitleLabel.text = "We're calling you".localized;
        callingContainer.addSubview(callingTitleLabel);

        callingNoteLabel.text = "When prompted, enter this code on your dialpad.\nStay on the call until you hear the confirmation.".localized;
        callingContainer.addSubview(callingNoteLabel);

        callingContainer.addSubview(codeDisplayBg);

        // Filled with the validation code when initiatePhoneSwitch succeeds.
        codeLabel.text = "";
        codeDisplayBg.addSubview(codeLabel);

        goBackButton.title = "Go Back".localized;
        callingContainer.addSubview(goBackButton);
        goBackButton.addAction(onGoBackTapped);
    }

    /// <summary>
    /// Positions the widgets of all four screens on every pass, not only the visible one, so a
    /// screen is already in place when showStep fades it in. Each widget is stacked under the
    /// bottom edge of the one above, and labels take their height from their text measured at
    /// labelWidth.
    /// </summary>
    void layoutAllSteps()
    {
        var hMargin = Units.s(32);
        var constrainedWidth = TabletLayout.contentWidth(view.width);
        // labelWidth is the content width less 32 scaled units on each side; every label and
        // button uses it.
        var labelWidth = constrainedWidth - (hMargin * 2);
        var buttonHeight = Units.s(50);
        var compactButtonWidth = labelWidth;

        view.cornerRadius = Units.s(24);
        // Every container covers the whole view; only hiding decides which one is seen.
        disableContainer.topLeft(0, 0, view.width, view.height);
        numberContainer.topLeft(0, 0, view.width, view.height);
        verifyContainer.topLeft(0, 0, view.width, view.height);
        callingContainer.topLeft(0, 0, view.width, view.height);

        // Disable step
        disableIconView.top(0, hMargin, Units.s(48), Units.s(48));
        disableTitleLabel.top(0, disableIconView.bottomEdge + Units.s(20), labelWidth, disableTitleLabel.textHeight(labelWidth));
        disableMessageLabel.top(0, disableTitleLabel.bottomEdge + Units.s(16), labelWidth, disableMessageLabel.textHeight(labelWidth));
        turnOffButton.top(0, disableMessageLabel.bottomEdge + Units.s(32), compactButtonWidth, buttonHeight);
        turnOffButton.radius = buttonHeight / 2;
        disableCancelButton.top(0, turnOffButton.bottomEdge + Units.s(12), compactButtonWidth, Units.s(44));

        // Enter number step
        numberTitleLabel.top(0, hMargin, labelWidth, numberTitleLabel.textHeight(labelWidth));
        numberNoteLabel.top(0, numberTitleLabel.bottomEdge + Units.s(12), labelWidth, numberNoteLabel.textHeight(labelWidth));

        var fieldWidth = labelWidth;
        var codeWidth = Units.s(100);
        // Centers the code box and number box as one row: for a 400-wide view and a 336-wide row,
        // fieldLeft is 32. The number box then starts after the 100-unit code box plus a 10-unit
        // gap and takes the rest of the row.
        var fieldLeft = (view.width - fieldWidth) / 2;
        countryCodeBg.topLeft(fieldLeft, numberNoteLabel.bottomEdge + Units.s(28), codeWidth, Units.s(50));
        countryCodeBg.cornerRadius = Units.s(14);
        countryCodePicker.left(Units.s(12), 0, codeWidth - Units.s(24), Units.s(50));

        phoneNumberBg.topLeft(fieldLeft + codeWidth + Units.s(10), countryCodeBg.topEdge, fieldWidth - codeWidth - Units.s(10), Units.s(50));
        phoneNumberBg.cornerRadius = Units.s(14);
        phoneNumberField.left(Units.s(14), 0, phoneNumberBg.width - Units.s(28), Units.s(50));

        sameNumberLabel.top(0, countryCodeBg.bottomEdge + Units.s(10), labelWidth, Units.s(18));

        continueButton.top(0, sameNumberLabel.bottomEdge + Units.s(10), compactButtonWidth, buttonHeight);
        continueButton.radius = buttonHeight / 2;
        numberCancelButton.top(0, continueButton.bottomEdge + Units.s(12), compactButtonWidth, Units.s(44));

        // Verify step
        verifyTitleLabel.top(0, hMargin, labelWidth, verifyTitleLabel.textHeight(labelWidth));
        verifyNoteLabel.top(0, verifyTitleLabel.bottomEdge + Units.s(12), labelWidth, verifyNoteLabel.textHeight(labelWidth));

        checkItem1.top(0, verifyNoteLabel.bottomEdge + Units.s(28), labelWidth, checkItem1.fittingHeight(labelWidth));
        checkItem2.top(0, checkItem1.bottomEdge + Units.s(16), labelWidth, checkItem2.fittingHeight(labelWidth));
        checkItem3.top(0, checkItem2.bottomEdge + Units.s(16), labelWidth, checkItem3.fittingHeight(labelWidth));

        startVerifyButton.top(0, checkItem3.bottomEdge + Units.s(32), compactButtonWidth, buttonHeight);
        startVerifyButton.radius = buttonHeight / 2;
        verifyCancelButton.top(0, startVerifyButton.bottomEdge + Units.s(12), compactButtonWidth, Units.s(44));

        // Calling you step
        callingTitleLabel.top(0, hMargin, labelWidth, callingTitleLabel.textHeight(labelWidth));
        callingNoteLabel.top(0, callingTitleLabel.bottomEdge + Units.s(12), labelWidth, callingNoteLabel.textHeight(labelWidth));

        codeDisplayBg.top(0, callingNoteLabel.bottomEdge + Units.s(28), labelWidth, Units.s(90));
        codeDisplayBg.cornerRadius = Units.s(20);
        codeLabel.topLeft(0, 0, codeDisplayBg.width, codeDisplayBg.height);

        goBackButton.top(0, codeDisplayBg.bottomEdge + Units.s(32), compactButtonWidth, buttonHeight);
        goBackButton.radius = buttonHeight / 2;

        // The modal height follows only the current screen: its last control's bottom plus a
        // margin. The calling screen has no cancel button, so it ends at Go Back plus hMargin.
        var bottomEdge = currentStep switch
        {
            Step.disableCallAnswering => disableCancelButton.bottomEdge + Units.s(20),
            Step.enterNumber => numberCancelButton.bottomEdge + Units.s(20),
            Step.verifyCaller => verifyCancelButton.bottomEdge + Units.s(20),
            _ => goBackButton.bottomEdge + hMargin
        };

        // The size is reassigned only when it differs by more than half a unit, so repeated layout
        // passes with the same result leave it alone. A width already set is kept; otherwise 520
        // scaled units is used.
        if (Math.Abs(preferredContentSize.Height - bottomEdge) > 0.5)
        {
            preferredContentSize = new Size(
                preferredContentSize.Width > 0 ? preferredContentSize.Width : Units.s(520),
                bottomEdge);
        }
    }

    /// <summary>
    /// Records the new step first, so the relayout requested at the end sizes the modal for the new
    /// screen.
    /// </summary>
    void showStep(Step step, bool animated)
    {
        currentStep = step;

        var containers = new[] { disableContainer, numberContainer, verifyContainer, callingContainer };
        var target = step switch
        {
            Step.disableCallAnswering => disableContainer,
            Step.enterNumber => numberContainer,
            Step.verifyCaller => verifyContainer,
            _ => callingContainer
        };

        if (animated)
        {
            // The target starts transparent but unhidden, so the animation can fade it in while
            // the others fade out.
            target.alpha = 0;
            target.isHidden = false;
            ViewAnimation.animate(0.3,
                () =>
                {
                    foreach (var container in containers)
                        container.alpha = container == target ? 1 : 0;
                },
                () =>
                {
                    // After the fade, the other containers are hidden and their alpha is restored
                    // to 1. The non-animated path only toggles isHidden and would otherwise reveal
                    // a transparent screen.
                    foreach (var container in containers.Where(container => container != target))
                    {
                        container.isHidden = true;
                        container.alpha = 1;
                    }
                    // Focus goes to the field only once the number screen is fully visible.
                    if (step == Step.enterNumber)
                        phoneNumberField.becomeFirstResponder();
                });
        }
        else
        {
            // Without animation, visibility is set directly and alpha is left as it is.
            foreach (var container in containers)
                container.isHidden = container != target;
        }

        view.setNeedsLayout();
    }

    /// <summary>
    /// Reapplies every theme-dependent color and font; it runs once in viewDidLoad and again from
    /// themeDidChange. Font sizes are multiplied by Units.S so they scale with the rest of the
    /// layout.
    /// </summary>
    void updateColors()
    {
        view.backgroundColor = Theme.backMain;

        var titlePen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
        var bodyPen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
        var buttonPen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle, Alignment.center);
        var primaryButtonPen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);

        disableTitleLabel.pen = titlePen;
        disableMessageLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textBold.alpha(0.8), Alignment.center);
        numberTitleLabel.pen = titlePen;
        numberNoteLabel.pen = bodyPen;
        verifyTitleLabel.pen = titlePen;
        verifyNoteLabel.pen = bodyPen;
        callingTitleLabel.pen = titlePen;
        callingNoteLabel.pen = bodyPen;

        sameNumberLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), ColorMitra.mitraAccentText, Alignment.center);
        codeLabel.pen = new Pen(FontDaltalia.medium(42 * Units.S), Theme.textTitle, Alignment.center);

        phoneNumberField.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.left);
        phoneNumberField.placeholderColor = Theme.textSubtle.alpha(0.5);

        countryCodeBg.backgroundColor = Theme.backControl;
        phoneNumberBg.backgroundColor = Theme.backControl;
        codeDisplayBg.backgroundColor = Theme.backControl;

        // Cancel buttons share the subdued pen; the four primary buttons share a filled background
        // and the title-colored pen.
        foreach (var button in new[] { disableCancelButton, numberCancelButton, verifyCancelButton })
            button.pen = buttonPen;
        foreach (var button in new[] { turnOffButton, continueButton, startVerifyButton, goBackButton })
        {
            button.fillColor = Theme.backControl;
            button.pen = primaryButtonPen;
        }
    }

    /// <summary>
    /// Turns off call answering in one of two ways. With manual forwarding, the mode is saved as
    /// off and synced at once, and an alert asks the user to change forwarding in the carrier's
    /// settings. Otherwise the carrier's off codes are dialed, and the number screen follows once
    /// the queue is empty.
    /// </summary>
    void onTurnOffTapped()
    {
        if (isDialing)
            return;

        if (Daltalia.usesManualCallForwarding)
        {
            Observers.userDefaults.callAnsweringMode = "off";
            DaltaliaAPI.syncCallAnsweringMode();

            var alert = new Alert(
                "Disable Call Forwarding".localized,
                "To turn off call answering, disable call forwarding in your carrier's app or settings.".localized,
                Alert.Style.alert);
            // Only tapping OK moves the flow on to the number screen.
            alert.addAction("OK".localized, Alert.ActionStyle.@default, () => showStep(Step.enterNumber, true));
            alert.present(this);
            return;
        }

        var codes = forwardingOffCodes();
        if (codes.Count == 0)
        {
            Observers.userDefaults.callAnsweringMode = "off";
            DaltaliaAPI.syncCallAnsweringMode();
            showStep(Step.enterNumber, true);
            return;
        }

        // The button stays disabled and relabeled for the whole dial sequence; dialOffCodes clears
        // isDialing when the queue runs out and then moves the flow on to the number screen.
        isDialing = true;
        turnOffButton.isEnabled = false;
        turnOffButton.title = "Dialing…".localized;
        dialOffCodes(codes);
    }

    /// Dials each code in turn. Once the app becomes active again after a dial,
    /// the next code is dialed; when none are left, call answering is marked as off.
    void dialOffCodes(List<string> queue)
    {
        // Example: with two codes, the first is dialed and the observer waits. On return the
        // second is dialed from a one-item list, and on the next return the empty list saves and
        // syncs the mode and shows the number screen half a second later.
        if (queue.Count == 0)
        {
            isDialing = false;
            Observers.userDefaults.callAnsweringMode = "off";
            DaltaliaAPI.syncCallAnsweringMode();
            DispatchQueue.main.asyncAfter(0.5, () => showStep(Step.enterNumber, true));
            return;
        }

        // The remainder is copied before dialing so the observer's callback can continue from it.
        var remaining = queue.Skip(1).ToList();
        IDisposable observer = null;
        // The observer is registered before the dial is opened, so it is already in place for the
        // return to the app. It disposes itself on its first call, so one activation advances the
        // queue by one code.
        observer = NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ =>
        {
            observer?.Dispose();
            observer = null;
            DispatchQueue.main.asyncAfter(0.4, () => dialOffCodes(remaining));
        });

        // Each code is percent-escaped into a tel URL, so characters such as '#' are encoded. If
        // no URL can be built, that code is skipped and the rest are dialed at once.
        if (Uri.TryCreate("tel://" + Uri.EscapeDataString(queue[0]), UriKind.Absolute, out var url))
            ApplicationDaltalia.openDaltalia(url);
        else
            dialOffCodes(remaining);
    }

    /// <summary>
    /// Picks the off codes by matching the lowercased carrier name in a fixed order; the first
    /// matching branch wins. A name that matches none falls through to a single default code, so
    /// every path returns at least one code.
    /// </summary>
    List<string> forwardingOffCodes()
    {
        string carrier = Observers.user.carrier_name.ToLowerInvariant();

        if (carrier.Contains("verizon") || carrier.Contains("u.s. cellular") || carrier.Contains("usc"))
            return new List<string> { "*73" };

        if (carrier.Contains("jio"))
            return new List<string> { "*402", "*404", "*406", "*410", "*413" };

        if (carrier.Contains("airtel"))
            return new List<string> { "##21#", "##61#", "##62#", "##67#" };

        // This short name is compared against the whole trimmed string rather than as a substring,
        // so it cannot match inside a longer name.
        if (carrier.Contains("vodafone") || carrier.Contains("idea") || carrier.Trim() == "vi")
            return new List<string> { "##002#", "##21#", "##61#", "##62#", "##67#" };

        if (carrier.Contains("bsnl") || carrier.Contains("mtnl"))
            return new List<string> { "##002#", "##21#", "##61#", "##62#", "##67#" };

        // The two-letter name counts only as the whole string or followed by a space, not as a
        // bare substring.
        if (carrier.Contains("kddi") || carrier == "au" || carrier.Contains("au "))
            return new List<string> { "1420" };

        if (carrier.Contains("telstra"))
            return new List<string> { "##002#" };

        if (CallAnsweringController.isTMobileNetwork(carrier))
            return new List<string> { "##21#" };

        return new List<string> { "##002#" };
    }

    /// <summary>
    /// Converts the typed text to E.164 using the picker's region and country code; null means no
    /// number could be formed, and every caller treats that as invalid.
    /// </summary>
    string normalizedInput() =>
        StringDaltalia.toE164(phoneNumberField.text, countryCodePicker.regionCode, countryCodePicker.countryCode);

    /// <summary>
    /// Keeps only digits and '+', so stored numbers with spaces or punctuation compare equal to the
    /// E.164 form: '+1 (555) 010-0000' becomes '+15550100000'.
    /// </summary>
    static string digitsAndPlus(string number) =>
        new string(number.Where(c => char.IsDigit(c) || c == '+').ToArray());

    /// <summary>
    /// A number is valid when it normalizes and differs from the current number and, if one is
    /// stored, from the alternate number.
    /// </summary>
    bool isCurrentNumberValid()
    {
        var normalized = normalizedInput();
        if (normalized == null)
            return false;

        // Not the user's current or alternate number.
        if (normalized == digitsAndPlus(Observers.user.phoneNumber))
            return false;

        var alternate = Observers.user.alternate_phone_number;
        // The alternate number is compared only when one is stored.
        if (alternate.Length > 0 && normalized == digitsAndPlus(alternate))
            return false;

        return true;
    }

    bool isSameAsExistingNumber()
    {
        var normalized = normalizedInput();
        return normalized != null && normalized == digitsAndPlus(Observers.user.phoneNumber);
    }

    bool isSameAsAlternateNumber()
    {
        var alternate = Observers.user.alternate_phone_number;
        if (alternate.Length == 0)
            return false;
        var normalized = normalizedInput();
        return normalized != null && normalized == digitsAndPlus(alternate);
    }

    /// <summary>
    /// Recomputes the enabled state and the warning after every edit or country change. The label
    /// text changes only when a match holds, so while fading out it keeps its last text.
    /// </summary>
    void refreshContinueButton()
    {
        var valid = isCurrentNumberValid();

        var isSameAsExisting = isSameAsExistingNumber();
        var isSameAsAlternate = isSameAsAlternateNumber();
        var showError = isSameAsExisting || isSameAsAlternate;

        if (isSameAsExisting)
            sameNumberLabel.text = "This is your current number".localized;
        else if (isSameAsAlternate)
            sameNumberLabel.text = "This is your alternate number".localized;

        ViewAnimation.animate(0.2, () =>
        {
            continueButton.isEnabled = valid;
            sameNumberLabel.alpha = showError ? 1 : 0;
        });
    }

    /// <summary>
    /// Reformats the field as the user types: digits are extracted and capped for the selected
    /// region, then partially formatted. The text is written back only when it differs, with the
    /// caret moved to the end.
    /// </summary>
    void phoneNumberChanged(string text)
    {
        if (isFormatting)
            return;

        var digits = StringDaltalia.cappedNationalPhoneDigits(text, countryCodePicker.regionCode, countryCodePicker.countryCode);
        var formatted = new PartialFormatter(countryCodePicker.regionCode).formatPartial(digits);
        if (formatted != text)
        {
            isFormatting = true;
            phoneNumberField.text = formatted;
            TextFieldCaret.moveCaretToEnd(phoneNumberField);
            isFormatting = false;
        }

        // The button check runs on every change, including when the text needed no reformatting.
        refreshContinueButton();
    }

    /// <summary>
    /// Checks validity again rather than relying on the button state, then stores the E.164 number,
    /// hides the keyboard and moves to the verify screen.
    /// </summary>
    void onContinueTapped()
    {
        if (!isCurrentNumberValid())
            return;

        var e164 = normalizedInput();
        if (e164 == null)
            return;

        newPhoneNumber = e164;

        phoneNumberField.resignFirstResponder();
        updateVerifyNoteText();
        showStep(Step.verifyCaller, true);
    }

    void updateVerifyNoteText()
    {
        verifyNoteLabel.text = "Daltalia will use your new phone number to\nmake calls on your behalf going forward.\nThis lets people know it's you calling.".localized;
    }

    /// <summary>
    /// Locks both buttons while the request runs. On success the returned code is shown, listening
    /// starts and the calling screen appears. On failure the buttons are restored and the error
    /// text is matched by substring to one of three messages. Both callbacks move to the main queue
    /// before touching views.
    /// </summary>
    void onStartVerificationTapped()
    {
        startVerifyButton.isEnabled = false;
        verifyCancelButton.isEnabled = false;
        startVerifyButton.title = "Verifying…".localized;

        var name = Observers.user.name;
        // Requests the switch for the primary number, passing the user's name along with the new
        // number.
        DaltaliaAPI.initiatePhoneSwitch(
            newPhoneNumber,
            "primary",
            name,
            success: start =>
            {
                DispatchQueue.main.async(() =>
                {
                    codeLabel.text = start.validationCode;
                    startListeningForPhoneSwitchComplete();
                    // The verify button is reset before leaving, so it is usable if the flow
                    // returns to this screen.
                    resetVerifyButton();
                    showStep(Step.callingYou, true);
                });
            },
            failure: error => DispatchQueue.main.async(() =>
            {
                resetVerifyButton();

                if (error.Contains("not_mobile"))
                    showError("This number must be a mobile number.".localized);
                else if (error.Contains("phone_number_in_use"))
                    showError("This number is already in use by another account.".localized);
                else
                    showError("Verification failed. Please try again.".localized);
            }));
    }

    void resetVerifyButton()
    {
        startVerifyButton.isEnabled = true;
        verifyCancelButton.isEnabled = true;
        startVerifyButton.title = "Start Verification".localized;
    }

    /// <summary>
    /// Watches for the server's result in two ways at once: a live listener on the user document
    /// and a server fetch on a timer configured with 1.0. Earlier watchers are stopped first, so at
    /// most one pair runs. Without a user id nothing is started.
    /// </summary>
    void startListeningForPhoneSwitchComplete()
    {
        stopListeningForPhoneSwitchComplete();
        hasReceivedInitialSnapshot = false;

        var uid = Firebase.userId;
        if (uid == null)
            return;

        phoneSwitchListener = Firebase.observeUserDoc(uid, data =>
        {
            if (data == null)
                return;

            if (!hasReceivedInitialSnapshot)
            {
                hasReceivedInitialSnapshot = true;
                return;
            }

            checkPhoneSwitchStatus(data);
        });

        phoneSwitchPollTimer = new AETimer();
        phoneSwitchPollTimer.configure(1.0, () =>
        {
            // Poll results are moved to the main queue before checking, while the listener
            // callback calls checkPhoneSwitchStatus directly.
            Firebase.fetchUserDocFromServer(uid, data =>
            {
                if (data != null)
                    DispatchQueue.main.async(() => checkPhoneSwitchStatus(data));
            });
        });
        phoneSwitchPollTimer.start();
    }

    /// <summary>
    /// A missing or non-string status becomes empty. Any status other than success or failed leaves
    /// both watchers running.
    /// </summary>
    void checkPhoneSwitchStatus(System.Collections.Generic.Dictionary<string, object> data)
    {
        var status = data.GetValueOrDefault("phone_switch_status") as string ?? "";
        if (status == "success")
            handlePhoneSwitchSuccess();
        else if (status == "failed")
            handlePhoneSwitchFailed();
    }

    /// <summary>
    /// Both sources may report success. The first call stops and clears both, so later calls return
    /// at the guard. The user is refreshed before the modal is dismissed.
    /// </summary>
    void handlePhoneSwitchSuccess()
    {
        if (phoneSwitchListener == null && phoneSwitchPollTimer == null)
            return;
        stopListeningForPhoneSwitchComplete();
        DispatchQueue.main.async(() =>
        {
            Observers.user.refreshUser(() => dismiss());
        });
    }

    /// <summary>
    /// Uses the same guard as success; on failure the flow returns to the verify screen so a new
    /// verification can be started.
    /// </summary>
    void handlePhoneSwitchFailed()
    {
        if (phoneSwitchListener == null && phoneSwitchPollTimer == null)
            return;
        stopListeningForPhoneSwitchComplete();
        DispatchQueue.main.async(() =>
        {
            showStep(Step.verifyCaller, true);
            showError("Verification failed. Please try again.".localized);
        });
    }

    /// <summary>
    /// The null-conditional calls let this run when nothing is active. Clearing the fields is what
    /// the result handlers' guards check.
    /// </summary>
    void stopListeningForPhoneSwitchComplete()
    {
        phoneSwitchListener?.remove();
        phoneSwitchListener = null;
        phoneSwitchPollTimer?.stop();
        phoneSwitchPollTimer = null;
    }

    /// <summary>
    /// Asks before leaving the calling screen; confirming returns to the verify screen, where
    /// starting again asks the server for a new code. Watching continues until
    /// startListeningForPhoneSwitchComplete replaces the watchers or teardown stops them.
    /// </summary>
    void onGoBackTapped()
    {
        var alert = new Alert(
            "Go Back?".localized,
            "Going back will generate a new verification code and the current one will expire. If you haven't received a call yet, please wait a minute before going back.".localized,
            Alert.Style.alert);

        alert.addAction("Go Back".localized, Alert.ActionStyle.destructive, () => showStep(Step.verifyCaller, true));
        alert.addAction("Nevermind".localized, Alert.ActionStyle.cancel);
        alert.present(this);
    }

    /// <summary>
    /// Shows a one-button alert; used by the verification failure paths.
    /// </summary>
    void showError(string message)
    {
        var alert = new Alert("Error".localized, message, Alert.Style.alert);
        alert.addAction("OK".localized, Alert.ActionStyle.@default);
        alert.present(this);
    }

    /// <summary>
    /// Builds all four screens before applying colors, then reveals the step chosen in the
    /// constructor without animation.
    /// </summary>
    public override void viewDidLoad()
    {
        base.viewDidLoad();

        isModalInPresentation = true;

        setupDisableStep();
        setupNumberStep();
        setupVerifyStep();
        setupCallingStep();
        updateColors();
        showStep(currentStep, false);
    }

    /// <summary>
    /// The number field gets focus when the modal opens on that screen; later arrivals at it get
    /// focus in showStep's completion.
    /// </summary>
    public override void viewDidAppear(bool animated)
    {
        base.viewDidAppear(animated);

        if (currentStep == Step.enterNumber)
            phoneNumberField.becomeFirstResponder();
    }

    /// <summary>
    /// All screens are laid out again after every layout pass, including the one that showStep
    /// requests.
    /// </summary>
    public override void viewDidLayoutSubviews()
    {
        base.viewDidLayoutSubviews();
        layoutAllSteps();
    }

    public override void themeDidChange() => updateColors();

    /// <summary>
    /// Stops the listener and poll timer when the controller is torn down, so neither keeps calling
    /// into it.
    /// </summary>
    public override void teardown()
    {
        base.teardown();
        stopListeningForPhoneSwitchComplete();
    }
}
