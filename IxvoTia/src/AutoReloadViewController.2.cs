/*
 * Runs a dialog that turns automatic reload on, edits it or turns it off. The dialog has two
 * parts, one for chat credits and one for call time. Text fields and preset rows write into a few
 * state fields, and every change calls sync, which derives validity, selection, labels and the
 * Save button's state from that state. Amounts are typed in money and converted to credits using
 * the live "usageCredits" price, which updates once prices arrive. Save hands the assembled
 * AutoReload to onSave, or to onTurnOff when both parts are off. layoutSubviews stacks only the
 * visible sections and sizes the popup to fit them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.UI;

namespace IxvoTia;

public class AutoReloadViewController : DMViewController {
	public Action<AutoReload>? onSave;
	public Action? onTurnOff;

	/// <summary>Asks before discarding the setting — the rules apply on their own once it's on.</summary>
	public static void confirmTurnOff(AEViewController from, Action onConfirm) {
		new Alert(
			StringAcheron.localized("Are you sure?"),
			StringAcheron.localized("If you turn off automatic reload, you may be blocked the next time you reach a usage limit."),
			Alert.Style.actionSheet
		).addAction(StringAcheron.localized("Keep it on"))
			.addAction(StringAcheron.localized("Turn off automatic reload"), Alert.ActionStyle.destructive, onConfirm)
			.present(from);
	}

	readonly AutoReload stored;
	readonly int? balance;
	readonly SavedCard? card;
	readonly bool editing;

	/// <summary>
	/// Price in cents of one hundred credits, falling back to 1000 until the price list holds
	/// "usageCredits". With 1000, 100 credits cost 10.00.
	/// </summary>
	static int unitCents => Observers.appStore.billingPrices.GetValueOrDefault("usageCredits")?.amount ?? 1000;
	static string currencyCode => Observers.appStore.billingPrices.GetValueOrDefault("usageCredits")?.currency.ToUpperInvariant() ?? "USD";
	/// <summary>
	/// Rounds to the nearest credit. With unitCents 1000, 2700 cents gives 2700 * 100 / 1000 = 270
	/// credits.
	/// </summary>
	static int creditsFor(int cents) => (int)Math.Round(cents * 100.0 / unitCents);
	/// <summary>
	/// Plain field text for a credit amount, with no grouping so cents() can read it back. With
	/// unitCents 1000, 250 credits gives 1000 * 250 / 10000 = "25.00".
	/// </summary>
	static string moneyValue(int credits) => ((decimal)unitCents * credits / 10000).ToString("0.00", NumberFormatInfo.InvariantInfo);
	/// <summary>
	/// Drops the decimals for whole amounts, so 1000 cents shows with no fraction while 1050 shows
	/// two decimals.
	/// </summary>
	static string moneyText(int cents) => BillingPrice.formatted((decimal)cents / 100, currencyCode, cents % 100 == 0 ? 0 : 2);
	static string priceText(int credits) => moneyText(unitCents * credits / 100);
	/// <summary>
	/// Uses a dedicated price for the pack when one exists. Otherwise it scales the "topUp" price
	/// by hours / 5 with integer arithmetic: 500 cents and 10 hours gives 1000. It returns null
	/// when neither price is known, and callers then show no price.
	/// </summary>
	static int? packCents(int hours) {
		var pack = Observers.appStore.billingPrices.GetValueOrDefault($"topUp{hours}Hours");
		if (pack != null) return pack.amount;
		var hour = Observers.appStore.billingPrices.GetValueOrDefault("topUp");
		return hour == null ? null : hour.amount * hours / 5;
	}
	/// <summary>
	/// Formats the credit count in the invariant culture through the localized pattern, then swaps
	/// those digits for locale-grouped ones, so 1000 can read "1,000 credits".
	/// </summary>
	internal static string creditsText(int credits) => StringAcheron.format(StringAcheron.localized("%lld credits"), credits).Replace(credits.ToString(CultureInfo.InvariantCulture), credits.ToString("N0", Localization.locale));

	/// <summary>An amount such as "1,000.50" as cents, or null when it isn't a non-negative number.</summary>
	static int? cents(string text) {
		// Commas are removed before parsing, so "1,000.50" becomes 1000.50 and then 100050 cents.
		var trimmed = text.Trim().Replace(",", "");
		// Empty text, unparsable text, negative values, NaN and infinities all yield null.
		if (trimmed.Length == 0 || !double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || value < 0 || !double.IsFinite(value)) return null;
		return (int)Math.Round(value * 100);
	}

	// UI state. Custom amounts round to whole hundreds of credits.
	int? choice;
	/// <summary>
	/// Call-time pack size in hours. callBelow is the threshold in minutes. Both are taken from the
	/// row that was tapped.
	/// </summary>
	int hours;
	int callBelow;
	const int minCredits = 100, maxCredits = 100_000;
	/// <summary>
	/// A custom amount goes cents, then credits, then the nearest hundred. With unitCents 1000,
	/// "27" gives 2700 cents, then 270 credits, then 300.
	/// </summary>
	int? credits => choice ?? (cents(otherField.text) is int value ? (int)Math.Round(creditsFor(value) / 100.0) * 100 : null);
	/// <summary>
	/// Each of these validity checks passes whenever its part is switched off, so a hidden field
	/// can never block saving.
	/// </summary>
	bool creditsValid => !chatOn || (credits is int value && minCredits <= value && value <= maxCredits);
	int? belowCredits => cents(belowField.text) is int value ? creditsFor(value) : null;
	bool belowValid => !chatOn || (belowCredits is int value && value >= 1 && value <= maxCredits);
	bool capEmpty => capField.text.Trim().Length == 0;
	int? capCents => cents(capField.text);
	/// <summary>
	/// The cap may be empty. Otherwise it must be from 1 cent to 100,000,000 cents and at least the
	/// price of one reload of each enabled part. With unitCents 1000 and 500 credits, the chat
	/// reload costs 5000 cents, so the cap must be at least 50.00.
	/// </summary>
	bool capValid => capEmpty || capCents is int value && value >= 1 && value <= maxCredits * 1000 && (!chatOn || value >= unitCents * (credits ?? 0) / 100) && (!callsOn || value >= (packCents(hours) ?? 0));

	/// <summary>
	/// When chat is off, or its fields don't parse, the stored credits and minimum balance are
	/// kept, so switching chat off and on again loses nothing.
	/// </summary>
	AutoReload settings => new(
		chatOn, callsOn,
		chatOn ? credits ?? stored.credits : stored.credits,
		chatOn ? belowCredits ?? stored.below : stored.below,
		hours, callBelow,
		capEmpty ? null : capCents
	);
	/// <summary>
	/// A new setup always counts as changed. An edit counts only when the assembled settings differ
	/// from the stored ones.
	/// </summary>
	bool changed => !editing || settings != stored;

	void showInfo(string text) {
		// Anchors the popover to the minimum-balance info button above it.
		var info = new InfoBubbleViewController(text) {
			modalPresentationStyle = Acheron.ModalPresentationStyle.popover,
			popoverSourceView = belowInfoButton,
			popoverPlacement = FlyoutPlacementMode.Top,
		};
		present(info);
	}

	/// <summary>
	/// Null selects the custom field. A preset also drops keyboard focus from that field, so its
	/// focus handler doesn't immediately clear the choice.
	/// </summary>
	void choose(int? amount) {
		choice = amount;
		if (amount != null) otherField.resignFirstResponder();
		sync();
	}

	void onSaveTapped() {
		// Repeats the checks that enable the Save button.
		if (!creditsValid || !belowValid || !capValid || !changed) return;
		var saved = settings;
		// Saving with both parts off is the same as turning it off.
		if (!saved.isOn) {
			// onTurnOff runs only after the dismiss animation finishes, while onSave below runs
			// right away.
			dismiss(true, () => onTurnOff?.Invoke());
			return;
		}
		dismiss(true);
		onSave?.Invoke(saved);
	}

	string? errorText {
		get {
			// The amount error appears only once the custom field holds text, so an empty field
			// doesn't show an error while the user is still typing.
			if (chatOn && choice == null && otherField.text.Length > 0 && !creditsValid) return StringAcheron.format(StringAcheron.localized("Enter an amount from %@ to %@."), priceText(minCredits), priceText(maxCredits));
			// Likewise, the minimum-balance error waits until that field holds text. The cap error
			// shows whenever the cap is invalid.
			if (chatOn && belowField.text.Length > 0 && !belowValid) return StringAcheron.localized("Enter a minimum balance above zero.");
			if (!capValid) return StringAcheron.localized("The monthly limit has to cover at least one reload.");
			return null;
		}
	}

	// MARK: - Layout

	public AutoReloadViewController(AutoReload settings, int? balance, SavedCard? card, bool editing) {
		stored = settings;
		this.balance = balance;
		this.card = card;
		this.editing = editing;
		// A stored amount that matches no preset opens in the custom field instead.
		choice = StripeBilling.reloadAmounts.Contains(settings.credits) ? settings.credits : null;
		hours = settings.hours;
		callBelow = settings.callBelow;
		preferredContentSize = new(Units.s(560), Units.s(600));
	}

	readonly AEScrollView scrollView = new();
	readonly Label titleLabel = new();
	readonly AEButton closeButton = AEButtonMitra.mitraCustom();
	readonly Label subtitleLabel = new() { numberOfLines = 0 };
	readonly Label chatLabel = new();
	readonly DaltaliaSwitch chatSwitch = new();

	readonly AEView amountsView = new();
	readonly List<AmountRow> amountRows = new();
	readonly MoneyField otherField = new(StringAcheron.localized("Other amount"));
	readonly Label belowLabel = new();
	readonly MoneyField belowField = new(null);
	readonly AEButton belowInfoButton = AEButtonMitra.mitraCustom();

	readonly Label callsLabel = new();
	readonly DaltaliaSwitch callsSwitch = new();
	readonly AEView packsView = new();
	readonly List<AmountRow> packRows = new();
	readonly Label callBelowLabel = new() { numberOfLines = 0 };
	readonly AEView callBelowView = new();
	readonly List<AmountRow> callBelowRows = new();

	readonly Label capLabel = new();
	readonly MoneyField capField = new(StringAcheron.localized("No limit"));
	readonly Label errorLabel = new() { numberOfLines = 0 };

	readonly Label balanceLabel = new();
	readonly Label balanceValueLabel = new();
	readonly Label cardLabel = new();
	readonly AEButton turnOffButton = AEButtonMitra.mitraCustom();
	readonly AEButton cancelButton = AEButtonMitra.mitraCustom();
	readonly AEButton saveButton = AEButtonMitra.mitraCustom();
	bool chatOn => chatSwitch.isOn;
	bool callsOn => callsSwitch.isOn;

	/// <summary>
	/// Recomputes every derived piece of UI from the current state. It runs after every input
	/// change, toggle and price update, and once at the end of setup.
	/// </summary>
	void sync() {
		foreach (var row in amountRows) row.isSelected = choice == row.credits;
		foreach (var row in packRows) {
			row.isSelected = hours == row.credits;
			// Pack prices are refreshed here because they depend on prices that may arrive late.
			// For these rows, row.credits holds hours.
			row.price = packCents(row.credits) is int cents ? moneyText(cents) : null;
		}
		foreach (var row in callBelowRows) row.isSelected = callBelow == row.credits;
		// Hidden sections are also skipped by layoutSubviews, so the dialog shrinks to fit.
		foreach (var section in new AEView[] { amountsView, belowLabel, belowField, belowInfoButton }) section.isHidden = !chatOn;
		foreach (var section in new AEView[] { packsView, callBelowLabel, callBelowView }) section.isHidden = !callsOn;

		// The custom field is selected, and shows its credits, only when no preset is chosen.
		otherField.isSelected = choice == null;
		// The credit readout is cleared while the amount is invalid, so the field never shows a
		// value that Save would reject.
		otherField.credits = chatOn && choice == null && creditsValid ? credits : null;
		belowField.credits = chatOn && belowValid ? belowCredits : null;

		// Replaces the fields' initial "$" with the symbol for the live currency.
		var symbol = BillingPrice.symbol(currencyCode);
		foreach (var field in new[] { otherField, belowField, capField }) field.symbol = symbol;
		errorLabel.text = errorText;
		// A new setup also needs at least one part switched on before it can be saved.
		saveButton.isEnabled = creditsValid && belowValid && capValid && changed && (editing || chatOn || callsOn);
		// Toggles change which sections show, and error text changes height, so the layout must be
		// recomputed.
		view.setNeedsLayout();
	}

	public override void setupSubviews() {
		base.setupSubviews();
		view.addSubview(scrollView);
		var content = scrollView.contentView;

		titleLabel.text = editing ? StringAcheron.localized("Manage automatic reload") : StringAcheron.localized("Automatic reload");
		content.addSubview(titleLabel);

		closeButton.image = ImageDaltalia.daltalia("xmark");
		closeButton.imageSize = Units.s(12);
		AutomationProperties.SetName(closeButton, StringAcheron.localized("Close"));
		closeButton.addAction(() => dismiss(true));
		content.addSubview(closeButton);

		subtitleLabel.text = StringAcheron.localized("Buy chat credits and call time automatically when you’re running low");
		content.addSubview(subtitleLabel);

		chatLabel.text = StringAcheron.localized("Chat credits");
		content.addSubview(chatLabel);
		chatSwitch.onTintColor = ColorMitra.mitraSwitch;
		chatSwitch.thumbTintColor = ColorAcheron.white;
		chatSwitch.setOn(stored.chat, false);
		AutomationProperties.SetName(chatSwitch, chatLabel.text);
		chatSwitch.onValueChanged = _ => sync();
		content.addSubview(chatSwitch);

		content.addSubview(amountsView);
		// Each row's action closure captures that row, so a tap selects the row's own amount.
		foreach (var credits in StripeBilling.reloadAmounts) {
			var row = new AmountRow(credits, priceText(credits), creditsText(credits));
			row.addAction(() => choose(row.credits));
			amountsView.addSubview(row);
			amountRows.Add(row);
		}
		// Other starts empty when a preset is selected.
		otherField.text = choice == null ? moneyValue(stored.credits) : "";
		// Focusing the custom field deselects any preset. Typing does the same through onChange,
		// in case the field was reached without a focus event.
		otherField.onFocus = () => choose(null);
		otherField.onChange = () => {
			choice = null;
			sync();
		};
		amountsView.addSubview(otherField);

		belowLabel.text = StringAcheron.localized("Minimum balance");
		content.addSubview(belowLabel);
		belowField.text = moneyValue(stored.below);
		belowField.onChange = sync;
		content.addSubview(belowField);
		var belowInfo = StringAcheron.localized("Once your weekly chat usage is spent and your credits fall below this, a reload is charged.");
		belowInfoButton.image = ImageDaltalia.daltalia("info.circle");
		belowInfoButton.imageSize = Units.s(14);
		ToolTipService.SetToolTip(belowInfoButton, belowInfo);
		AutomationProperties.SetName(belowInfoButton, belowInfo);
		belowInfoButton.addAction(() => showInfo(belowInfo));
		content.addSubview(belowInfoButton);

		callsLabel.text = StringAcheron.localized("Call time");
		content.addSubview(callsLabel);
		callsSwitch.onTintColor = ColorMitra.mitraSwitch;
		callsSwitch.thumbTintColor = ColorAcheron.white;
		callsSwitch.setOn(stored.calls, false);
		AutomationProperties.SetName(callsSwitch, callsLabel.text);
		callsSwitch.onValueChanged = _ => sync();
		content.addSubview(callsSwitch);

		content.addSubview(packsView);
		// This loop variable hides the hours field, so the action below writes to this.hours.
		foreach (var hours in StripeBilling.callReloadHours) {
			// For call packs the row's number is hours, and its detail is that time shown as
			// minutes.
			var row = new AmountRow(hours, packCents(hours) is int cents ? moneyText(cents) : null, CallTime.compact(hours * 60));
			row.addAction(() => {
				this.hours = row.credits;
				sync();
			});
			packsView.addSubview(row);
			packRows.Add(row);
		}

		callBelowLabel.text = StringAcheron.localized("When call time falls below");
		content.addSubview(callBelowLabel);
		content.addSubview(callBelowView);
		foreach (var minutes in StripeBilling.callReloadBelow) {
			// Threshold chips show minutes only, with no price, centered, and are laid out side by
			// side.
			var row = new AmountRow(minutes, null, CallTime.compact(minutes), true);
			row.addAction(() => {
				callBelow = row.credits;
				sync();
			});
			callBelowView.addSubview(row);
			callBelowRows.Add(row);
		}

		capLabel.text = StringAcheron.localized("Maximum monthly spend (optional)");
		content.addSubview(capLabel);
		// The cap is shown as plain invariant money text, which cents() can parse back.
		capField.text = stored.monthlyCents is int monthly ? ((decimal)monthly / 100).ToString("0.00", NumberFormatInfo.InvariantInfo) : "";
		capField.onChange = sync;
		content.addSubview(capField);
		content.addSubview(errorLabel);

		balanceLabel.text = StringAcheron.localized("Current balance");
		content.addSubview(balanceLabel);
		balanceValueLabel.text = balance is int current ? creditsText(current) : "–";
		content.addSubview(balanceValueLabel);
		cardLabel.text = StringAcheron.localized("You’ll add a card next");
		// The card notice appears only when no saved card was passed in.
		cardLabel.isHidden = card != null;
		content.addSubview(cardLabel);

		turnOffButton.title = StringAcheron.localized("Turn off automatic reload");
		turnOffButton.isHidden = !editing;
		// Turns off without the confirmation in confirmTurnOff.
		turnOffButton.addAction(() => dismiss(true, () => onTurnOff?.Invoke()));
		content.addSubview(turnOffButton);
		cancelButton.title = StringAcheron.localized("Back");
		cancelButton.addAction(() => dismiss(true));
		content.addSubview(cancelButton);
		saveButton.title = editing ? StringAcheron.localized("Save") : StringAcheron.localized("Turn on automatic reload");
		saveButton.addAction(onSaveTapped);
		content.addSubview(saveButton);

		// Prices arrive after the first render; refresh once they do.
		Observers.appStore.billingPricesFlow.sink(scope, _ => sync());
		sync();
	}

	/// <summary>
	/// Row and field colors depend on their selection, so they are recolored along with the rest of
	/// the dialog.
	/// </summary>
	public override void colorSubviews() {
		base.colorSubviews();
		view.backgroundColor = Theme.backPopup;
		foreach (var group in new[] { amountsView, packsView, callBelowView }) group.backgroundColor = Theme.backControl;
		foreach (var row in amountRows.Concat(packRows).Concat(callBelowRows)) row.colorSubviews();
		foreach (var field in new[] { otherField, belowField, capField }) field.colorSubviews();
		otherField.backgroundColor = Theme.backPopup;
		cancelButton.fillColor = Theme.backControl;
		turnOffButton.fillColor = Theme.backControl;
		belowInfoButton.fillColor = ColorAcheron.clear;
		belowInfoButton.tintColor = Theme.textSubtle;
		closeButton.fillColor = ColorAcheron.clear;
		closeButton.tintColor = Theme.textSubtle;
		saveButton.fillColor = ColorMitra.mitraAccent;
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		// Fonts are rebuilt on every layout pass, which keeps them in step with the current
		// Units.S scale.
		titleLabel.pen = new Pen(FontDaltalia.medium(20 * Units.S), Theme.textTitle);
		subtitleLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
		chatLabel.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle);
		callsLabel.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle);
		belowLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
		callBelowLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
		capLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
		errorLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), ColorAcheron.rgb(0xFF4F30));
		balanceLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		balanceValueLabel.pen = new Pen(FontDaltalia.medium(12 * Units.S), Theme.textTitle);
		cardLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		cancelButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle, Alignment.center);
		turnOffButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle, Alignment.center);
		saveButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), ColorAcheron.white, Alignment.center);

		scrollView.topLeft(0, safeAreaInsets.top, view.width, view.height - safeAreaInsets.top);
		var pad = Units.s(24);
		var width = view.width - pad * 2;
		// y is a running cursor. Each placed section moves it down past the section and its gap.
		var y = pad;
		titleLabel.topLeft(pad, y, width - Units.s(36), Units.s(26));
		closeButton.topLeft(pad + width - Units.s(24), y - Units.s(1), Units.s(28), Units.s(28));
		closeButton.radius = Units.s(8);
		y = titleLabel.bottomEdge + Units.s(4);
		var subtitleHeight = Math.Ceiling(subtitleLabel.textHeight(width));
		subtitleLabel.topLeft(pad, y, width, subtitleHeight);
		y = subtitleLabel.bottomEdge + Units.s(18);
		var inset = Units.s(6);

		// Right-aligns the switch, centers a 20-unit label on it vertically, and moves the cursor
		// below it.
		void placeToggle(Label label, DaltaliaSwitch toggle) {
			var size = DaltaliaSwitch.size;
			toggle.topLeft(pad + width - size.Width, y, size.Width, size.Height);
			label.topLeft(pad, y + (size.Height - Units.s(20)) / 2, width - size.Width - Units.s(12), Units.s(20));
			y = toggle.bottomEdge + Units.s(10);
		}

		// Stacks 34-unit rows with 2-unit gaps inside the group. extra reserves space below the
		// rows. The return value is the y just after the last row plus its gap, where callers
		// place further content.
		double placeAmounts(AEView group, List<AmountRow> rows, double extra = 0) {
			var rowY = inset;
			foreach (var row in rows) {
				row.topLeft(inset, rowY, width - inset * 2, Units.s(34));
				rowY = row.bottomEdge + Units.s(2);
			}
			// Removes the last row's trailing gap and adds the bottom inset and the reserved
			// space.
			var groupHeight = rowY - Units.s(2) + inset + extra;
			group.topLeft(pad, y, width, groupHeight);
			group.cornerRadius = Units.s(14);
			return rowY;
		}

		placeToggle(chatLabel, chatSwitch);
		if (chatOn) {
			// Reserves 38 + 6 units so that the custom field placed at rowsBottom + 4 ends one
			// inset above the group's bottom edge.
			var rowsBottom = placeAmounts(amountsView, amountRows, Units.s(38) + Units.s(6));
			otherField.topLeft(inset, rowsBottom + Units.s(4), width - inset * 2, Units.s(38));
			y = amountsView.bottomEdge + Units.s(16);

			// The label is only as wide as its text, so the info button sits right after the
			// words.
			var belowLabelWidth = Math.Ceiling(belowLabel.pen.size(belowLabel.text ?? "").Width);
			belowLabel.topLeft(pad, y, belowLabelWidth, Units.s(18));
			belowInfoButton.topLeft(pad + belowLabelWidth + Units.s(2), y - Units.s(3), Units.s(24), Units.s(24));
			belowField.topLeft(pad, belowLabel.bottomEdge + Units.s(6), width, Units.s(38));
			y = belowField.bottomEdge + Units.s(8);
		}

		y += Units.s(10);
		placeToggle(callsLabel, callsSwitch);
		if (callsOn) {
			placeAmounts(packsView, packRows);
			y = packsView.bottomEdge + Units.s(16);

			callBelowLabel.topLeft(pad, y, width, Math.Ceiling(callBelowLabel.textHeight(width)));
			y = callBelowLabel.bottomEdge + Units.s(6);
			// Divides the inner width evenly among the chips after the 2-unit gaps between them.
			var chipWidth = (width - inset * 2 - Units.s(2) * (callBelowRows.Count - 1)) / callBelowRows.Count;
			for (var index = 0; index < callBelowRows.Count; index++) callBelowRows[index].topLeft(inset + index * (chipWidth + Units.s(2)), inset, chipWidth, Units.s(34));
			callBelowView.topLeft(pad, y, width, Units.s(34) + inset * 2);
			callBelowView.cornerRadius = Units.s(14);
			y = callBelowView.bottomEdge + Units.s(8);
		}

		y += Units.s(10);
		capLabel.topLeft(pad, y, width, Units.s(18));
		capField.topLeft(pad, capLabel.bottomEdge + Units.s(6), width, Units.s(38));
		// Always keeps at least one line of space for errors, so a message that appears or
		// disappears doesn't shift the buttons.
		var errorHeight = errorLabel.text?.Length > 0 ? Math.Max(Units.s(16), Math.Ceiling(errorLabel.textHeight(width))) : Units.s(16);
		errorLabel.topLeft(pad, capField.bottomEdge + Units.s(8), width, errorHeight);
		y = errorLabel.bottomEdge + Units.s(12);

		// Button widths follow their titles plus 28 units of padding, with minimum sizes for Save
		// and Back. The turn-off button takes space only while editing.
		var saveWidth = Math.Max(Units.s(80), Math.Ceiling(saveButton.pen.size(saveButton.title ?? "").Width) + Units.s(28));
		var cancelWidth = Math.Max(Units.s(72), Math.Ceiling(cancelButton.pen.size(cancelButton.title ?? "").Width) + Units.s(28));
		var turnOffWidth = editing ? Math.Ceiling(turnOffButton.pen.size(turnOffButton.title ?? "").Width) + Units.s(28) : 0;
		var actionWidth = saveWidth + Units.s(8) + cancelWidth + (editing ? Units.s(8) + turnOffWidth : 0);
		Label[] detailLabels = cardLabel.isHidden ? [balanceLabel, balanceValueLabel] : [balanceLabel, balanceValueLabel, cardLabel];
		var detailWidth = detailLabels.Max(line => Math.Ceiling(line.pen.size(line.text ?? "").Width));
		var detailLines = detailLabels.Length;
		// When the balance lines don't fit to the left of the buttons, they move onto their own
		// rows above the buttons at full width.
		var stacked = width - actionWidth - Units.s(12) < detailWidth;
		var detailX = stacked ? width : width - actionWidth - Units.s(12);
		// Side by side, the lines are centered on the 32-unit button height. Three 18-unit lines
		// give (32 - 54) / 2 = -11, so they extend above the buttons.
		var detailY = stacked ? y : y + (Units.s(32) - detailLines * Units.s(18)) / 2;
		if (stacked) y += detailLines * Units.s(18) + Units.s(12);
		saveButton.topLeft(pad + width - saveWidth, y, saveWidth, Units.s(32));
		saveButton.radius = Units.s(8);
		cancelButton.topLeft(pad + width - saveWidth - Units.s(8) - cancelWidth, y, cancelWidth, Units.s(32));
		cancelButton.radius = Units.s(8);
		if (editing) {
			turnOffButton.topLeft(pad + width - saveWidth - Units.s(8) - cancelWidth - Units.s(8) - turnOffWidth, y, turnOffWidth, Units.s(32));
			turnOffButton.radius = Units.s(8);
		}

		balanceLabel.topLeft(pad, detailY, detailX, Units.s(18));
		balanceValueLabel.topLeft(pad, balanceLabel.bottomEdge, detailX, Units.s(18));
		cardLabel.topLeft(pad, balanceValueLabel.bottomEdge, detailX, Units.s(18));
		var contentHeight = saveButton.bottomEdge + pad;
		scrollView.contentHeight = contentHeight;
		// Grows or shrinks the popup to fit its content. The 0.5 tolerance keeps rounding
		// differences from resetting the size on every layout pass.
		if (Math.Abs(preferredContentSize.Height - (contentHeight + safeAreaInsets.top)) > 0.5) preferredContentSize = new(preferredContentSize.Width, contentHeight + safeAreaInsets.top);
	}

	/// <summary>Explains what the field is for.</summary>
	sealed class InfoBubbleViewController : DMViewController {
		readonly Label label = new() { numberOfLines = 0 };
		public InfoBubbleViewController(string text) {
			label.text = text;
			label.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textTitle);
			// A label width of 236 equals 260 minus the 12-unit side insets in layoutSubviews. The
			// extra 20 matches the 10-unit top and bottom insets.
			preferredContentSize = new(Units.s(260), Math.Ceiling(label.textHeight(Units.s(236))) + Units.s(20));
		}
		public override void setupSubviews() {
			base.setupSubviews();
			view.addSubview(label);
		}
		public override void colorSubviews() {
			base.colorSubviews();
			view.backgroundColor = Theme.backPopup;
			// The pen is set again here so the text color follows the current theme.
			label.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textTitle);
		}
		public override void layoutSubviews() {
			base.layoutSubviews();
			label.topLeft(Units.s(12), Units.s(10), view.width - Units.s(24), view.height - Units.s(20));
		}
	}

	/// <summary>A selectable row: a price and its detail, or just the detail.</summary>
	sealed class AmountRow : AEView {
		readonly Label priceLabel = new();
		readonly Label creditsLabel = new();
		/// <summary>
		/// Holds credits, hours or minutes, depending on which list the row belongs to. The
		/// controller compares it with its state to mark the selection.
		/// </summary>
		public readonly int credits;
		readonly string detail;
		readonly bool centered;
		/// <summary>
		/// Setting the selection recolors the row right away, which is how sync's changes become
		/// visible.
		/// </summary>
		public bool isSelected { get; set { field = value; colorSubviews(); } }
		/// <summary>
		/// The detail gets a " · " separator only when a price precedes it. A null price leaves the
		/// detail on its own, and a price arriving later adds the separator.
		/// </summary>
		public string? price { get => priceLabel.text; set { priceLabel.text = value; creditsLabel.text = value == null ? detail : " · " + detail; setNeedsLayout(); } }
		public AmountRow(int credits, string? price, string detail, bool centered = false) {
			this.credits = credits; this.detail = detail; this.centered = centered;
			addSubview(priceLabel);
			addSubview(creditsLabel);
			this.price = price;
		}
		public void colorSubviews() {
			backgroundColor = isSelected ? Theme.textTitle.alpha(0.1) : ColorAcheron.clear;
			priceLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle);
			// A row without a price shows its detail in medium weight, highlighted when selected.
			// With a price, the detail is secondary text.
			creditsLabel.pen = price == null
				? new Pen(FontDaltalia.medium(14 * Units.S), isSelected ? Theme.textTitle : Theme.textSubtle, centered ? Alignment.center : Alignment.left)
				: new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
		}
		public override void layoutSubviews() {
			base.layoutSubviews();
			cornerRadius = Units.s(8);
			// Centered rows give the whole width to the detail and ignore the price.
			if (centered) {
				creditsLabel.left(0, 0, width, height);
				return;
			}
			var priceWidth = price == null ? 0 : Math.Ceiling(priceLabel.pen.size(priceLabel.text ?? "").Width);
			priceLabel.left(Units.s(12), 0, priceWidth, height);
			// The detail starts where the price ends, and its width never goes below zero on
			// narrow rows.
			creditsLabel.left(Units.s(12) + priceWidth, 0, Math.Max(0, width - priceWidth - Units.s(24)), height);
		}
	}

	/// <summary>“$” prefix plus bare credits on the right — the two read as the same amount.</summary>
	sealed class MoneyField : AEView {
		int? nextCredits;
		public Action onChange = () => { };
		public Action onFocus = () => { };
		/// <summary>
		/// "$" is only the initial symbol, which the controller's sync replaces with the live
		/// currency's symbol.
		/// </summary>
		readonly Label symbolLabel = new() { text = "$" };
		readonly TextField input = new() { keyboardType = TextField.KeyboardType.@decimal, autocorrection = false };
		readonly Label creditsLabel = new();
		public MoneyField(string? placeholder) {
			input.placeholder = placeholder;
			input.onChange = _ => onChange();
			// onFocus fires only when the field gains focus, not when it loses it.
			input.onFocus = focused => { if (focused) onFocus(); };
			addSubview(symbolLabel);
			addSubview(input);
			addSubview(creditsLabel);
		}
		public string text { get => input.text; set => input.text = value; }
		public string symbol {
			get => symbolLabel.text ?? "";
			set { symbolLabel.text = value; setNeedsLayout(); }
		}
		/// <summary>
		/// A null value clears the readout. Layout then gives the input that space.
		/// </summary>
		public int? credits { get => nextCredits; set { nextCredits = value; creditsLabel.text = value is int credits ? AutoReloadViewController.creditsText(credits) : null; setNeedsLayout(); } }
		/// <summary>
		/// A 2-unit border marks the selected field. Zero removes the border.
		/// </summary>
		public bool isSelected { get; set { field = value; borderWidth = value ? 2 : 0; } }
		public void resignFirstResponder() => input.resignFirstResponder();
		public void colorSubviews() {
			backgroundColor = Theme.backControl;
			borderColor = ColorMitra.mitraAccent.alpha(0.5);
			symbolLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
			// The credit readout sits at the trailing edge, and its alignment flips when the
			// layout runs right to left.
			creditsLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
			input.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textBold);
			input.placeholderColor = Theme.textSubtle.alpha(0.6);
		}
		public override void layoutSubviews() {
			base.layoutSubviews();
			cornerRadius = Units.s(10);
			var inset = Units.s(12);
			var symbolWidth = Math.Ceiling(symbolLabel.pen.size(symbolLabel.text ?? "").Width);
			var detailWidth = creditsLabel.text is string text ? Math.Ceiling(creditsLabel.pen.size(text).Width) : 0;
			symbolLabel.left(inset, 0, symbolWidth, height);
			// right() places the readout one inset from the trailing edge. The input then takes
			// whatever width remains between the symbol and the readout.
			creditsLabel.right(-inset, 0, detailWidth, height);
			var fieldX = inset + symbolWidth + Units.s(6);
			input.left(fieldX, 0, Math.Max(0, width - fieldX - detailWidth - inset * 2), height);
		}
	}
}
