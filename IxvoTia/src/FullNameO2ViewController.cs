/*
 * A profile-setup step that collects a full name. The next button starts disabled at 0.4 alpha and
 * stays that way until the field holds text that is not just whitespace. nameFieldChanged rechecks
 * this on every edit and on every appearance. The note above the field is chosen by whether
 * fullNameField, which is public, already has text when the screen appears. Layout is done in the
 * layoutNextButton override, which places the field container and the note after the base layout.
 */
using Acheron;
using System;
using Windows.UI;

namespace IxvoTia;

/// <summary>Full name screen of profile setup — enabled once a non-empty name is typed.</summary>
public class FullNameO2ViewController : O2ViewController
{
	public readonly TextField fullNameField = new TextField(multiline: false);
	readonly GlassView fullNameView = new GlassView();

	public FullNameO2ViewController() : base(Mode.fullName)
	{
	}

	public override void colorSubviews()
	{
		base.colorSubviews();
		fullNameView.applyInputSurface();
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		// Zero lines lets the multi-line note wrap fully; its height is measured in
		// layoutNextButton.
		noteLabel.numberOfLines = 0;
		instructionLabel.text = "What's your\nfull name?".localized;
		updateNote();
		view.addSubview(fullNameView);
		fullNameField.placeholder = "Full Name".localized;
		fullNameField.onChange = _ => nameFieldChanged();
		fullNameView.addSubview(fullNameField);
		nextButton.isEnabled = false;
		nextButton.alpha = 0.4;
	}

	public override void layoutNextButton()
	{
		base.layoutNextButton();
		fullNameField.pen = new Pen(FontDaltalia.regular(16 * Units.S), Theme.textButton, Alignment.left);
		fullNameView.cornerRadius = Units.s(8.0);
		fullNameView.top(0, Units.s(252.0), Units.s(354.0), Units.s(56.0));
		fullNameField.center(0, 0, Units.s(330.0), Units.s(32.0));
		// The note's height is re-measured at a width of 386 scaled units and rounded up. The
		// setNeedsLayout in updateNote makes this run again after the text changes.
		noteLabel.top(0, Units.s(324.0), Units.s(386.0), Math.Ceiling(noteLabel.textHeight(Units.s(386.0))));
	}

	void nameFieldChanged()
	{
		// Trimming makes input such as "   " count as empty, which keeps the button disabled.
		bool hasName = fullNameField.text.Trim().Length > 0;
		nextButton.isEnabled = hasName;
		nextButton.alpha = hasName ? 1 : 0.4;
	}

	/// <summary>The note depends on whether a name is already filled in; forces a layout pass
	/// after changing it.</summary>
	void updateNote()
	{
		bool prefilled = fullNameField.text.Trim().Length > 0;
		noteLabel.text = prefilled
			? "We found this name in your contacts —\nmake sure it's right before continuing.".localized
			: "We couldn't find your name in your contacts,\nso tell Daltalia what to call you.".localized;
		view.setNeedsLayout();
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		// Both checks read the field's current text, which may have been filled in while the
		// screen was hidden. Focus then goes to the field so typing can start at once.
		updateNote();
		nameFieldChanged();
		fullNameField.becomeFirstResponder();
	}
}
