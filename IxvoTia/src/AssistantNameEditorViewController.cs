/*
 * Edits one assistant name in a single rounded row that holds a caption and a text field prefilled
 * with the given name. Every keystroke passes the field's full text to the onChange callback, so
 * the caller sees each intermediate value. Return only dismisses the keyboard and commits nothing
 * extra.
 */
using System;
using Acheron;

namespace IxvoTia;

public class AssistantNameEditorViewController(string name, Action<string> onChange) : DMViewController {
	private readonly string initialName = name;
	private readonly Action<string> onChange = onChange;
	private readonly AEView nameRow = new();
	private readonly Label nameLabel = new();
	private readonly TextField nameField = TextFieldMitra.mitraInput();

	public override void setupSubviews() {
		base.setupSubviews();
		title = StringAcheron.localized("Name");
		nameRow.backgroundColor = Theme.backControl;
		view.addSubview(nameRow);
		nameLabel.text = StringAcheron.localized("Name");
		nameRow.addSubview(nameLabel);
		nameField.text = initialName;
		nameField.placeholder = StringAcheron.localized("Name");
		nameField.onChange = text => onChange(text);
		nameField.onReturn = () => nameField.resignFirstResponder();
		nameRow.addSubview(nameField);
	}
	public override void viewDidAppear(bool animated) {
		base.viewDidAppear(animated);
		// Focus is taken after the screen appears, so typing can start at once.
		nameField.becomeFirstResponder();
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		nameLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		nameField.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
		// The row sits 24 units below the navigation bar and is capped at 520 units wide; on a
		// 400-unit-wide view it is 400 − 48 = 352 units.
		nameRow.top(0, this.navBarHeight + Units.s(24), Math.Min(view.width - Units.s(48), Units.s(520)), Units.s(68));
		ViewMitraTheme.applyFixedCorners(nameRow, Units.s(16));
		nameLabel.topLeft(Units.s(16), Units.s(8), nameRow.width - Units.s(32), Units.s(16));
		nameField.topLeft(Units.s(16), Units.s(28), nameRow.width - Units.s(32), Units.s(32));
	}
}
