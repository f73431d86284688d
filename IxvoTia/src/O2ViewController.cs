/*
 * Builds the onboarding screens for entering a phone number and a six-digit verification code, on
 * top of a shared base screen. O2ViewController holds the back button, logo, instruction and note
 * labels, and a Next button with a spinner inside it. Subclasses add their own inputs in
 * viewDidLoad and place them by overriding layoutNextButton, which viewDidLayoutSubviews calls
 * last. User actions go out through the controller field, which subclass viewDidLoad already
 * reads, so it must be set before the view loads. Next is enabled only when the subclass check
 * passes: a number that yields an E.164 string, or exactly six digits while no verification is
 * running.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

public class O2ViewController : AEViewController
{
	/// <summary>
	/// Public and not set in the constructor, so the owner must assign it before viewDidLoad and
	/// before any button is tapped.
	/// </summary>
	public OnboardingController controller;
	public readonly AEButton backButton;
	public readonly ImageView daltaliaView;
	public readonly Label instructionLabel;
	public readonly Label noteLabel;
	public readonly AEButton nextButton;
	readonly SpinnerView nextSpinner;

	public readonly Mode mode;
	/// <summary>
	/// Holds the Next title while the spinner replaces it; it stays null until the first loading
	/// call.
	/// </summary>
	string? savedNextTitle;

	public O2ViewController(Mode mode)
	{
		backButton = AEButtonMitra.mitraSystem();
		daltaliaView = new ImageView(Daltalia.brandLogoImage)
		{
		    contentMode = ImageView.ContentMode.scaleAspectFit
		};
		instructionLabel = new Label
		{
		    numberOfLines = 2
		};
		noteLabel = new Label
		{
		    numberOfLines = 2
		};
		nextButton = AEButtonMitra.mitraSystem();
		nextSpinner = new SpinnerView(SpinnerView.Size.small);
		nextSpinner.isHidden = true;
		this.mode = mode;
	}

	public virtual void colorSubviews()
	{
		view.backgroundColor = Theme.backPopup;
		daltaliaView.tintColor = Theme.textMonochrome;
		nextButton.fillColor = ColorMitra.mitraAccent;
		backButton.tintColor = Theme.textTitle;
		nextSpinner.color = ColorAcheron.white;
	}

	/// <summary>
	/// Disables Next, blanks its title and spins while loading, then restores the saved title. If
	/// this is called with false before any true, savedNextTitle is null and the title stays as it
	/// is.
	/// </summary>
	public virtual void setNextLoading(bool loading)
	{
		nextButton.isEnabled = !loading;
		if(loading)
		{
			savedNextTitle = nextButton.title;
			nextButton.title = "";
			nextSpinner.startAnimating();
		}
		else
		{
			nextSpinner.stopAnimating();
			if(savedNextTitle is string title)
				nextButton.title = title;
		}
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();

		backButton.image = ImageDaltalia.daltalia("chevron.left")?.withRenderingMode(true);
		AutomationProperties.SetName(backButton, StringAcheron.localized("Go Back"));
		// The back button is hidden in fullName mode, which also makes handleBack return false.
		backButton.isHidden = mode == Mode.fullName;
		view.addSubview(backButton);
		view.addSubview(daltaliaView);
		view.addSubview(instructionLabel);
		view.addSubview(noteLabel);

		nextButton.title = StringAcheron.localized("Next");
		view.addSubview(nextButton);
		// The lambda reads controller when the button is tapped, not when the view loads.
		nextButton.addAction(() => controller.onO2NextTapped(this));
		// The spinner is a child of nextButton, so its center call in layoutNextButton places it
		// inside the button.
		nextButton.addSubview(nextSpinner);

		colorSubviews();
	}

	public override void themeDidChange()
	{
		colorSubviews();
	}

	/// <summary>
	/// Returns false when the back button is hidden so the caller can handle back itself; otherwise
	/// it fires the button's own actions, so the subclass back handlers run.
	/// </summary>
	public override bool handleBack()
	{
		if(backButton.isHidden)
			return false;

		backButton.sendActions();
		return true;
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();

		// Pens are rebuilt on every layout so they pick up the current Units.S scale and theme
		// colors.
		instructionLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
		noteLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
		nextButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), ColorAcheron.white, Alignment.center);
		nextButton.radius = Units.s(8);

		backButton.topLeft(
		    safeAreaInsets.left + Units.s(24),
		    safeAreaInsets.top + Units.s(24),
		    Units.s(40),
		    Units.s(40));
		daltaliaView.top(
		    0,
		    Units.s(48),
		    Units.s(32),
		    Units.s(32));
		instructionLabel.top(
		    0,
		    Units.s(164),
		    Units.s(386),
		    Units.s(70));
		noteLabel.top(
		    0,
		    Units.s(324),
		    Units.s(386),
		    Units.s(40));
		// Runs last so subclass overrides can place views relative to frames set above.
		layoutNextButton();
	}

	public virtual void layoutNextButton()
	{
		// The width is capped by the view edges: at scale 1 and view width 360 it is min(354, 312)
		// = 312.
		nextButton.top(0,Units.s(420),Math.Min(Units.s(354),view.width - Units.s(48)),Units.s(44));
		nextSpinner.center(0, 0, Units.s(16), Units.s(16));
	}

	/// <summary>
	/// fullName hides the back button; phoneNumber and validate are used by the subclasses below.
	/// </summary>
	public enum Mode { phoneNumber, validate, fullName }
}

public class PhoneNumberO2ViewController : O2ViewController
{
	/// <summary>
	/// While true, the referral button shows "Checking code…", is disabled, and prefillReferralCode
	/// does nothing.
	/// </summary>
	bool isCheckingReferral;
	/// <summary>
	/// Guards phoneNumberChanged from running again when it writes the formatted text back into the
	/// field.
	/// </summary>
	bool isFormatting = false;
	/// <summary>
	/// Makes the clipboard read happen at most once per instance, even though viewWillAppear calls
	/// prefill each time.
	/// </summary>
	bool checkedPasteboard;

	/// <summary>
	/// validatePhoneNumber treats a null result as an invalid number.
	/// </summary>
	public string? e164PhoneNumber =>
	    phoneNumberField.text.toE164(countryCodePicker.regionCode, countryCodePicker.countryCode);

	public readonly CountryCodePicker countryCodePicker = new();
	readonly GlassView countryCodeView = new();
	public readonly TextField phoneNumberField = new(false) { keyboardType = TextField.KeyboardType.phone };
	readonly GlassView phoneNumberView = new();
	readonly AEButton referralButton = AEButtonMitra.mitraSystem();

	public PhoneNumberO2ViewController() : base(O2ViewController.Mode.phoneNumber) {}

	public override void colorSubviews()
	{
		base.colorSubviews();
		countryCodeView.applyInputSurface();
		phoneNumberView.applyInputSurface();
		refreshReferralButton();
	}

	public void refreshReferralButton()
	{
		referralButton.title = isCheckingReferral
		    ? StringAcheron.localized("Checking code…")
		    : controller.referralCode.Length == 0
		        ? StringAcheron.localized("Have a promo or referral code?")
		        : StringAcheron.format(StringAcheron.localized("Code %@ applied"), controller.referralCode);
		referralButton.isEnabled = !isCheckingReferral;
	}

	public void setReferralChecking(bool checking)
	{
		isCheckingReferral = checking;
		refreshReferralButton();
	}

	void promptForReferralCode()
	{
		// Each action refocuses the phone field, so the keyboard comes back after the alert
		// closes.
		var alert = new Alert(StringAcheron.localized("Promo or Referral Code"), StringAcheron.localized("Enter a promo or friend's referral code. New accounts only."));
		alert.addTextField(field =>
		{
			field.placeholder = StringAcheron.localized("PARTNERCODE or DALTALIA-XXXX");
			field.autocorrection = false;
			field.text = controller.referralCode;
		});

		// "Remove Code" appears only when a code is applied, and it clears the code by sending an
		// empty string.
		if(controller.referralCode.Length > 0)
		    alert.addAction(StringAcheron.localized("Remove Code"), Alert.ActionStyle.destructive, () =>
		    {
		        controller.onReferralCodeEntered("", quiet: false);
		        phoneNumberField.becomeFirstResponder();
		    });
		alert.addAction(StringAcheron.localized("Apply"), Alert.ActionStyle.@default, () =>
		{
		    // Sends the first text field's text, or an empty string if there is none.
		    controller.onReferralCodeEntered(alert.textFields.FirstOrDefault()?.text ?? "", quiet: false);
		    phoneNumberField.becomeFirstResponder();
		});
		alert.addAction(StringAcheron.localized("Cancel"), Alert.ActionStyle.cancel, phoneNumberField.becomeFirstResponder);
		alert.present(this);
	}

	/// <summary>
	/// Tries sources in order. First comes a pending code from user defaults, which is cleared
	/// before it is applied so it is used once. Then comes the clipboard, at most once. Preview
	/// mode, a code already applied, or a check in progress skip both.
	/// </summary>
	async void prefillReferralCode()
	{
		if(controller.isPreview || controller.referralCode.Length > 0 || isCheckingReferral)
		    return;

		string? pending = Observers.userDefaults.pendingReferralCode;
		if(pending?.Length > 0)
		{
		    Observers.userDefaults.pendingReferralCode = null;
		    controller.onReferralCodeEntered(pending, quiet: true);
		    return;
		}
		if(checkedPasteboard)
		    return;

		checkedPasteboard = true;
		try
		{
		    var dataPackage = Clipboard.GetContent();
		    if(!dataPackage.Contains(StandardDataFormats.Text))
		        return;

		    // Text is trimmed and uppercased before matching, so " daltalia-ab12 " becomes
		    // "DALTALIA-AB12" and matches.
		    string text = (await dataPackage.GetTextAsync()).Trim().ToUpperInvariant();
		    // Only clipboard text matching the DALTALIA- referral pattern is applied automatically;
		    // other clipboard contents are ignored.
		    if(System.Text.RegularExpressions.Regex.IsMatch(text, "^DALTALIA-[A-Z0-9]{4,20}$"))
		        controller.onReferralCodeEntered(text, quiet: true);
		}
		catch(System.Runtime.InteropServices.COMException) {}
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();

		// Unlimited lines, because layoutNextButton sizes the note from its measured text height.
		noteLabel.numberOfLines = 0;
		// Creating this delegate reads controller, so controller must already be set here.
		backButton.addAction(controller.onPhoneNumberBackTapped);
		instructionLabel.text = StringAcheron.localized("Enter your\nphone number");
		refreshVerificationCopy();
		view.addSubview(countryCodeView);
		view.addSubview(phoneNumberView);

		countryCodeView.contentView.addSubview(countryCodePicker);
		phoneNumberField.onChange = phoneNumberChanged;
		phoneNumberView.contentView.addSubview(phoneNumberField);

		// Next starts dimmed and disabled until validatePhoneNumber finds a valid number.
		nextButton.isEnabled = false;
		nextButton.alpha = 0.4;
		// A new region changes how the number is read, so the picker reloads and the number is
		// checked again.
		countryCodePicker.modal.onSelected = (regionCode, countryCode) =>
		{
		    countryCodePicker.load(regionCode, countryCode);
		    validatePhoneNumber();
		};
		referralButton.addAction(promptForReferralCode);
		view.addSubview(referralButton);
		refreshReferralButton();
	}

	public override void layoutNextButton()
	{
		base.layoutNextButton();
		phoneNumberField.pen = new Pen(FontDaltalia.regular(16 * Units.S), Theme.textButton);
		referralButton.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.center, lineHeightMultiple: 1, underline: true);

		countryCodeView.cornerRadius = Units.s(8);
		phoneNumberView.cornerRadius = Units.s(8);
		// The two boxes span 104 + 8 + 242 = 354 units, so this x value centers them as a pair.
		countryCodeView.topLeft((view.width - Units.s(354)) / 2,Units.s(252),Units.s(104),Units.s(56));
		countryCodePicker.center(0, 0, countryCodeView.width - Units.s(20), Units.s(48));
		phoneNumberView.topLeft((view.width - Units.s(354)) / 2 + Units.s(112),Units.s(252),Units.s(242),Units.s(56));
		phoneNumberField.center(0, 0, phoneNumberView.width - Units.s(20), Units.s(32));
		// The note's height comes from its measured text, rounded up, so the referral and Next
		// buttons stack under text of any length.
		noteLabel.top(0,Units.s(324),Units.s(386), Math.Ceiling(noteLabel.textHeight(Units.s(386))));
		referralButton.top(0,noteLabel.bottomEdge + Units.s(20),view.width,Units.s(24));
		// Keeps the width and height set by the base layout and only moves Next below the referral
		// button.
		nextButton.top(0,referralButton.bottomEdge + Units.s(28),nextButton.width,nextButton.height);
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		refreshVerificationCopy();
		validatePhoneNumber();
		refreshReferralButton();
		// prefillReferralCode is async void, so focus moves to the phone field without waiting for
		// the clipboard read.
		prefillReferralCode();
		phoneNumberField.becomeFirstResponder();
	}

	public void refreshVerificationCopy()
	{
		noteLabel.text = StringAcheron.localized("Daltalia will send you a text with a verification code.\nMessage and data rates may apply.");
		view.setNeedsLayout();
	}

	void phoneNumberChanged(string proposed)
	{
		if(isFormatting)
			return;

		// Caps the input to national digits for the chosen region before partial formatting, so
		// extra typed digits are dropped.
		string trimmed = proposed.cappedNationalPhoneDigits(countryCodePicker.regionCode, countryCodePicker.countryCode, true);
		isFormatting = true;
		phoneNumberField.text = new PartialFormatter(countryCodePicker.regionCode).formatPartial(trimmed);
		isFormatting = false;

		validatePhoneNumber();
	}

	void validatePhoneNumber()
	{
		bool valid = e164PhoneNumber is not null;
		nextButton.isEnabled = valid;
		nextButton.alpha = valid ? 1 : 0.4;
	}
}

/// <summary>
/// One rounded input box showing a single character; the surface is applied again when the theme
/// changes.
/// </summary>
public class DigitView : AEView
{
	readonly GlassView visualEffectView = new();
	readonly Label label = new();

	public DigitView()
	{
		visualEffectView.applyInputSurface();
		ActualThemeChanged += (_, _) => visualEffectView.applyInputSurface();
		addSubview(visualEffectView);
		visualEffectView.contentView.addSubview(label);
	}

	public string digit
	{
	    get => label.text;
	    set => label.text = value;
	}

	public override void layoutSubviews()
	{
		label.pen = new Pen(FontDaltalia.regular(16 * Units.S), Theme.textTitle, Alignment.center);
		visualEffectView.cornerRadius = Units.s(16);
		visualEffectView.topLeft(0, 0, width, height);
		label.center(0, 0, Units.s(36), Units.s(24));
	}
}

/// <summary>
/// An invisible TextField spans the whole view and takes keyboard input, while six DigitViews show
/// its characters. A tap anywhere on the view focuses the hidden field.
/// </summary>
public class ValidateField : AEView
{
	public readonly TextField hiddenField;
	public readonly IReadOnlyList<DigitView> digitViews;
	public Action<string>? onChanged;

	public ValidateField()
	{
		hiddenField = new TextField(false) { keyboardType = TextField.KeyboardType.number };
		digitViews = [
			new DigitView(), new DigitView(), new DigitView(),
			new DigitView(), new DigitView(), new DigitView(),
		];
		hiddenField.alpha = 0;
		hiddenField.onChange = textDidChange;
		addSubview(hiddenField);
		foreach(var digitView in digitViews)
		    addSubview(digitView);
		addAction(becomeFirstResponder);
	}

	public void becomeFirstResponder() => hiddenField.becomeFirstResponder();

	public string code => hiddenField.text;
	public void clear()
	{
		hiddenField.text = "";
		foreach(var digitView in digitViews)
			digitView.digit = "";
	}

	/// <summary>
	/// Keeps only ASCII digits, at most six. If that changes the text, for example "12a3456789"
	/// becomes "123456", it writes back the cleaned text and returns without updating boxes or
	/// calling onChanged.
	/// </summary>
	void textDidChange(string proposed)
	{
		string trimmed = string.Concat(
		    proposed.Where(char.IsAsciiDigit).Take(digitViews.Count));
		if(trimmed != proposed)
		{
			hiddenField.text = trimmed;
			return;
		}

		for(int i = 0; i < digitViews.Count; i++)
			digitViews[i].digit = i < trimmed.Length ? trimmed[i].ToString() : "";
		// onChanged gets only text that was already clean, never fewer than the digits shown.
		onChanged?.Invoke(trimmed);
	}

	public override void layoutSubviews()
	{
		hiddenField.center(0, 0, width, height);
		double digitWidth = Units.s(52);
		// Six boxes leave five gaps: at width 354 and scale 1 each gap is (354 − 312) / 5 = 8.4.
		double spacing = (width - digitViews.Count * digitWidth) / (digitViews.Count - 1);
		for(int i = 0; i < digitViews.Count; i++)
			digitViews[i].topLeft(
			    i * (digitWidth + spacing),
			    0,
			    digitWidth,
			    height,
			    true);
	}
}

public class ValidateO2ViewController : O2ViewController
{
	bool isResending;
	bool isVerifying;
	public readonly ValidateField validateField = new();
	readonly AEButton resendButton = AEButtonMitra.mitraSystem();

	public ValidateO2ViewController() : base(O2ViewController.Mode.validate) {}

	/// <summary>
	/// Sets isVerifying so code edits cannot re-enable Next during verification, and locks the back
	/// button as well.
	/// </summary>
	public override void setNextLoading(bool loading)
	{
		isVerifying = loading;
		base.setNextLoading(loading);
		backButton.isEnabled = !loading;
	}

	public void clearCodeEntry()
	{
		validateField.clear();
		nextButton.isEnabled = false;
		nextButton.alpha = 0.4;
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();

		backButton.addAction(controller.onValidateBackTapped);
		instructionLabel.text = StringAcheron.localized("We sent a code to\nyour phone number");
		noteLabel.text = StringAcheron.localized("Didn't get a code?");
		// The resend button covers the note label exactly, so its accessible name follows the note
		// text.
		AutomationProperties.SetName(resendButton, noteLabel.text);

		resendButton.addAction(onDidntGetCodeTapped);
		view.addSubview(resendButton);
		view.addSubview(validateField);

		nextButton.isEnabled = false;
		nextButton.alpha = 0.4;

		validateField.onChanged = code =>
		{
			if(isVerifying)
				return;

			// Next turns on only when all six digits are filled.
			bool valid = code.Length == 6;
			nextButton.isEnabled = valid;
			nextButton.alpha = valid ? 1 : 0.4;
		};
	}

	public override void layoutNextButton()
	{
		base.layoutNextButton();
		noteLabel.top(
		    0,
		    Units.s(320),
		    Units.s(240),
		    Units.s(48));
		resendButton.top(
		    0,
		    Units.s(320),
		    Units.s(240),
		    Units.s(48));
		validateField.top(
		    0,
		    Units.s(252),
		    Units.s(354),
		    Units.s(56));
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		// Resets the flag in case the screen is shown again after a verification that never called
		// setNextLoading(false).
		isVerifying = false;
		validateField.becomeFirstResponder();
	}

	/// <summary>
	/// The isResending flag ignores taps until a delay has passed after the resend result. The note
	/// then shows the outcome, and after the delay the prompt text comes back and the button is
	/// enabled again.
	/// </summary>
	void onDidntGetCodeTapped()
	{
		if(isResending)
			return;

		isResending = true;
		noteLabel.text = StringAcheron.localized("Resending...");
		resendButton.isEnabled = false;
		AutomationProperties.SetName(resendButton, noteLabel.text);
		controller.onResendCode(success =>
		{
			noteLabel.text = success ? StringAcheron.localized("Code resent!") : StringAcheron.localized("Failed to resend");
			AutomationProperties.SetName(resendButton, noteLabel.text);
			DispatchQueue.main.asyncAfter(3, () =>
			{
				noteLabel.text = StringAcheron.localized("Didn't get a code?");
				isResending = false;
				AutomationProperties.SetName(resendButton, noteLabel.text);
				resendButton.isEnabled = true;
			});
		});
	}
}
