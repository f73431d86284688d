/*
 * Lets the user set up automatic credit reloads in a sheet: a preset amount row or a typed money
 * amount, a minimum balance that triggers a reload, and an optional monthly spend cap. All amounts
 * are typed as money and converted to credits through unitCents, the price of 100 credits. Every
 * edit, row pick, switch toggle and billing price update goes through sync, which recomputes
 * selection, credit hints, the error text and Save's enabled state from the fields and the shared
 * choice field, then requests layout. layoutSubviews places the views top to bottom and sizes the
 * sheet to its content. Save builds an AutoReload from the fields plus the stored setting and
 * passes it to onSave, or calls onTurnOff when the setting isn't on.
 */
using System.Runtime.InteropServices;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace IxvoTia;

// The sheet for buying credits automatically: pick how much one reload buys and the balance at which it fires, optionally cap the monthly spend,
// and, when editing a saved setting, turn the feature off.
public class AutoReloadViewController : DMViewController
{
	/// <summary>
	/// Receives the built setting; it is invoked right after dismiss is called, not from the
	/// dismissal's completion.
	/// </summary>
	public Action<AutoReload>? onSave;
	/// <summary>
	/// Runs from the dismissal completion, both for the turn-off button and when Save builds a
	/// setting whose isOn is false.
	/// </summary>
	public Action? onTurnOff;

	/// <summary>
	/// Bounds for one reload's credits; maxCredits also caps the minimum balance.
	/// </summary>
	const int minCredits = 100;
	const int maxCredits = 100_000;

	/// <summary>
	/// Baseline for `changed`, source of the initial field values, and the only source of calls,
	/// hours and callBelow, which this sheet never edits.
	/// </summary>
	readonly AutoReload stored;
	/// <summary>
	/// Passed to the double overload of creditsText, so it is shown without creditsAdded; null
	/// shows a dash.
	/// </summary>
	readonly double? balance;
	/// <summary>
	/// Only its presence is used: when null, the "You’ll add a card next" line is shown.
	/// </summary>
	readonly SavedCard? card;
	/// <summary>
	/// Switches the titles, shows the turn-off button, and makes Save require a change against the
	/// stored setting.
	/// </summary>
	readonly bool editing;
	readonly AEScrollView scrollView = new(null);
	readonly Label titleLabel = new();
	readonly AEButton closeButton = AEButtonMitra.mitraCustom();
	readonly Label subtitleLabel = new() { numberOfLines = 0 };
	readonly Label chatLabel = new();
	readonly DaltaliaSwitch chatSwitch = new();
	readonly AEView amountsView = new();
	readonly List<AmountRow> amountRows = [];
	readonly MoneyField otherField = new("Other amount".localized);
	readonly Label belowLabel = new();
	readonly MoneyField belowField = new(null);
	readonly AEButton belowInfoButton = AEButtonMitra.mitraCustom();
	readonly Label capLabel = new();
	readonly MoneyField capField = new("No limit".localized);
	readonly Label errorLabel = new() { numberOfLines = 0 };
	readonly Label balanceLabel = new();
	readonly Label balanceValueLabel = new();
	readonly Label cardLabel = new();
	readonly AEButton turnOffButton = AEButtonMitra.mitraCustom();
	readonly AEButton cancelButton = AEButtonMitra.mitraCustom();
	readonly AEButton saveButton = AEButtonMitra.mitraCustom();
	/// <summary>
	/// The selected preset row's amount, or null when the "Other amount" field supplies the reload
	/// amount.
	/// </summary>
	int? choice;

	public AutoReloadViewController(AutoReload settings, double? balance, SavedCard? card, bool editing)
	{
		stored = settings;
		this.balance = balance;
		this.card = card;
		this.editing = editing;
		// A stored amount that matches a preset selects that row; any other amount goes into the
		// "Other amount" field during setup.
		choice = StripeBilling.reloadAmounts.Contains(settings.credits) ? settings.credits : null;
		// Starting size only; layoutSubviews replaces the height with the laid-out content height.
		preferredContentSize = new(Units.s(560), Units.s(600));
	}

	/// Asks before automatic reload is turned off.
	public static void confirmTurnOff(AEViewController from, Action onConfirm)
	{
		// The cancel action does nothing; only the destructive action calls onConfirm.
		var alert = new Alert("Are you sure?".localized, "If you turn off automatic reload, you may be blocked the next time you reach a usage limit.".localized, Alert.Style.actionSheet);
		alert.addAction("Keep it on".localized, Alert.ActionStyle.cancel, null);
		alert.addAction("Turn off automatic reload".localized, Alert.ActionStyle.destructive, onConfirm);
		alert.present(from);
	}

	/// <summary>
	/// Cents charged for 100 credits, as priceText and creditsFor use it; 1000 when no
	/// "usageCredits" price is loaded.
	/// </summary>
	static int unitCents
	{
		get
		{
			var price = Observers.appStore.billingPrices.GetValueOrDefault("usageCredits");
			return price?.amount ?? 1000;
		}
	}

	/// <summary>
	/// Upper-cased currency of the same price, or USD when none is loaded; it sets the fields'
	/// symbol and the money formatting.
	/// </summary>
	static string currencyCode
	{
		get
		{
			var price = Observers.appStore.billingPrices.GetValueOrDefault("usageCredits");
			return price?.currency.ToUpperInvariant() ?? "USD";
		}
	}

	/// <summary>
	/// Inverse of priceText: with unitCents 1000, 5000 cents give round(500000 / 1000) = 500
	/// credits.
	/// </summary>
	static int creditsFor(int cents) => (int)Math.Round(cents * 100.0 / unitCents);

	/// The amount fields use your own currency, so a credit amount starts out as what it costs.
	static string moneyValue(int credits) => ((decimal)unitCents * credits / 10_000).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

	/// Whole amounts show no decimals, anything else keeps two.
	static string moneyText(int cents) => BillingPrice.formatted((decimal)cents / 100, currencyCode, cents % 100 == 0 ? 0 : 2);

	/// <summary>
	/// Integer division drops any fraction of a cent: with unitCents 1000, 500 credits cost 1000 *
	/// 500 / 100 = 5000 cents.
	/// </summary>
	static string priceText(int credits) => moneyText(unitCents * credits / 100);

	/// <summary>
	/// The count shown comes from StripeBilling.creditsAdded, as Buy Credits shows it.
	/// </summary>
	string creditsText(int credits) => creditsText(StripeBilling.creditsAdded(credits));

	/// <summary>
	/// Used directly for balances and through the int overload for amounts; shows up to two
	/// decimals, grouped in the app locale.
	/// </summary>
	static string creditsText(double credits) => Acheron.StringAcheron.format("%@ credits".localized, credits.ToString("#,##0.##", Daltalia.appLocale));

	/// `null` for text that isn't a usable amount of money.
	static int? cents(string text)
	{
		// Commas are dropped as thousands separators, so "1,234.567" parses to 1234.567 and rounds
		// to 123457 cents.
		var t = text.Trim().Replace(",", "");
		// NaN and infinities fail the IsFinite check and negatives are rejected; zero passes here
		// and is left to the range checks.
		if(t.Length == 0 || !double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) || v < 0 || !double.IsFinite(v)) return null;
		return (int)Math.Round(v * 100);
	}

	bool chatOn => chatSwitch.isOn;

	/// What'd be saved for reload chat; the amount picked, or the amount you typed rounded to the nearest 100; `null` while what's typed isn't a usable amount.
	int? credits
	{
		get
		{
			// Example with unitCents 1000: "12.34" gives 1234 cents, creditsFor gives 123, and
			// round(1.23) * 100 = 100. Math.Round sends halves to even, so 250 credits become 200
			// and 350 become 400.
			if(choice is { } amount) return amount;
			if(cents(otherField.text) is not { } c) return null;
			return (int)Math.Round(creditsFor(c) / 100.0) * 100;
		}
	}

	bool creditsValid
	{
		get
		{
			// With the switch off the amount isn't saved from the fields, so it never blocks
			// saving.
			if(!chatOn) return true;
			if(credits is not { } c) return false;
			return c >= minCredits && c <= maxCredits;
		}
	}

	/// <summary>
	/// Unlike the reload amount, the minimum balance isn't rounded to a multiple of 100.
	/// </summary>
	int? belowCredits => cents(belowField.text) is { } c ? creditsFor(c) : null;

	bool belowValid
	{
		get
		{
			if(!chatOn) return true;
			if(belowCredits is not { } c) return false;
			return c >= 1 && c <= maxCredits;
		}
	}

	/// <summary>
	/// An empty or blank cap means no limit and saves as a null monthlyCents.
	/// </summary>
	bool capEmpty => capField.text.Trim().Length == 0;

	int? capCents => cents(capField.text);

	bool capValid
	{
		get
		{
			if(capEmpty) return true;
			if(capCents is not { } c) return false;
			// The range is in cents, so the cap runs from 0.01 to 1,000,000.00.
			if(c < 1 || c > 100_000_000) return false;
			// The cap must pay for at least one reload: 500 credits at unitCents 1000 cost 5000
			// cents, so a cap of 40.00 (4000 cents) fails.
			if(chatOn && credits is { } n) return c >= unitCents * n / 100;
			return true;
		}
	}

	/// <summary>
	/// With the switch off, the stored amounts are kept, so turning it back on restores them. Hours
	/// callBelow and calls are always copied from the stored setting.
	/// </summary>
	AutoReload settings => new(
		chat: chatOn,
		calls: stored.calls,
		credits: chatOn ? credits ?? stored.credits : stored.credits,
		below: chatOn ? belowCredits ?? stored.below : stored.below,
		hours: stored.hours,
		callBelow: stored.callBelow,
		monthlyCents: capEmpty ? null : capCents
	);

	/// <summary>
	/// A new setup always counts as changed; when editing, Save stays disabled until the built
	/// setting compares unequal to stored with !=.
	/// </summary>
	bool changed => !editing || settings != stored;

	/// <summary>
	/// Only the first failing check is shown, in this order. An empty amount or minimum-balance
	/// field blocks Save without a message, because those checks need text to be present.
	/// </summary>
	string? errorText
	{
		get
		{
			// The range is shown in money through priceText, so the bounds follow the loaded
			// price.
			if(chatOn && choice is null && otherField.text.Length > 0 && !creditsValid) return Acheron.StringAcheron.format("Enter an amount from %@ to %@.".localized, priceText(minCredits), priceText(maxCredits));
			if(chatOn && belowField.text.Length > 0 && !belowValid) return "Enter a minimum balance above zero.".localized;
			if(!capValid) return "The monthly limit has to cover at least one reload.".localized;
			return null;
		}
	}

	void choose(int? amount)
	{
		choice = amount;
		// Picking a row takes keyboard focus away from "Other amount". choose(null) comes from
		// that field's own focus handler, so it leaves focus alone.
		if(amount is not null) otherField.resignFirstResponder();
		sync();
	}

	void showInfo(string text)
	{
		// Anchored above the info button when shown as a popover.
		var bubble = new InfoBubbleViewController(text)
		{
			modalPresentationStyle = ModalPresentationStyle.pageSheet,
			popoverSourceView = belowInfoButton,
			popoverPlacement = FlyoutPlacementMode.Top,
		};
		present(bubble, true, null);
	}

	void onSaveTapped()
	{
		// Repeats the Save button's checks, except editing || chatOn, which is enforced only
		// through the button's enabled state.
		if(!creditsValid || !belowValid || !capValid || !changed) return;
		var updated = settings;
		// A setting that isn't on goes to onTurnOff after the dismissal finishes, instead of to
		// onSave.
		if(!updated.isOn)
		{
			dismiss(true, () =>
			{
				onTurnOff?.Invoke();
			});
			return;
		}
		dismiss(true, null);
		onSave?.Invoke(updated);
	}

	/// <summary>
	/// Recomputes every derived view state from the fields and choice; setup, edits, row picks, the
	/// switch and price updates all end here.
	/// </summary>
	void sync()
	{
		foreach(var row in amountRows) row.isSelected = choice == row.credits;
		// Hiding amountsView also hides otherField, which is its subview.
		foreach(var hidden in new AEView[] { amountsView, belowLabel, belowField, belowInfoButton }) hidden.isHidden = !chatOn;
		otherField.isSelected = choice is null;
		// The hint appears only for a valid typed amount; c is an int, so creditsText applies
		// creditsAdded.
		otherField.credits = chatOn && choice is null && creditsValid && credits is { } c ? creditsText(c) : null;
		belowField.credits = chatOn && belowValid && belowCredits is { } b ? creditsText(b) : null;
		var symbol = BillingPrice.symbol(currencyCode);
		// Symbols are reapplied here so a price update in another currency reaches all three
		// fields.
		foreach(var field in new MoneyField[] { otherField, belowField, capField }) field.symbol = symbol;
		errorLabel.text = errorText;
		// A new setup also needs the switch on, so it can't be saved in the off state.
		saveButton.isEnabled = creditsValid && belowValid && capValid && changed && (editing || chatOn);
		// Layout depends on chatOn and on the error text's height.
		view.setNeedsLayout();
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		view.addSubview(scrollView);
		var content = scrollView.contentView;

		titleLabel.text = editing ? "Manage automatic reload".localized : "Automatic reload".localized;
		content.addSubview(titleLabel);

		closeButton.image = ImageDaltalia.daltalia("xmark");
		closeButton.imageSize = Units.s(12);
		AutomationProperties.SetName(closeButton, "Close".localized);
		closeButton.addAction(() => dismiss(true, null));
		content.addSubview(closeButton);

		subtitleLabel.text = "Buy credits automatically when you’re running low".localized;
		content.addSubview(subtitleLabel);

		chatLabel.text = "Credits".localized;
		content.addSubview(chatLabel);
		chatSwitch.onTintColor = ColorMitra.mitraSwitch;
		chatSwitch.thumbTintColor = ColorAcheron.white;
		// Set without animation, so the sheet opens in the stored state.
		chatSwitch.setOn(stored.chat, false);
		AutomationProperties.SetName(chatSwitch, chatLabel.text);
		chatSwitch.onValueChanged = _ => sync();
		content.addSubview(chatSwitch);

		content.addSubview(amountsView);
		// Inside this loop `credits` is the loop variable, which shadows the credits property.
		foreach(var credits in StripeBilling.reloadAmounts)
		{
			// Row prices and credit counts are computed once here from the price loaded at setup.
			var row = new AmountRow(credits, priceText(credits), creditsText(credits));
			row.addAction(() => choose(row.credits));
			// The click's release goes no further: the sheet's scroll view would take it and move
			// focus into its first field, "Other amount", whose onFocus deselects the row.
			row.PointerReleased += (_, e) => e.Handled = true;
			amountsView.addSubview(row);
			amountRows.Add(row);
		}
		// Filled only for a stored amount that isn't a preset, which is exactly when choice is
		// null.
		otherField.text = choice is null ? moneyValue(stored.credits) : "";
		// Focusing the field selects it and deselects every row.
		otherField.onFocus = () => choose(null);
		otherField.onChange = () =>
		{
			// Typing always makes the field the source of the amount.
			choice = null;
			sync();
		};
		amountsView.addSubview(otherField);

		belowLabel.text = "Minimum balance".localized;
		content.addSubview(belowLabel);
		// moneyValue writes invariant "0.00" text, which cents() parses back.
		belowField.text = moneyValue(stored.below);
		belowField.onChange = sync;
		content.addSubview(belowField);
		var belowInfo = "When your credits fall below this, a reload is charged. With automatic credit resets on, a credit reset is used first.".localized;
		belowInfoButton.image = ImageDaltalia.daltalia("info.circle");
		belowInfoButton.imageSize = Units.s(14);
		ToolTipService.SetToolTip(belowInfoButton, belowInfo);
		AutomationProperties.SetName(belowInfoButton, belowInfo);
		belowInfoButton.addAction(() => showInfo(belowInfo));
		content.addSubview(belowInfoButton);

		capLabel.text = "Maximum monthly spend (optional)".localized;
		content.addSubview(capLabel);
		// Uses the same invariant two-decimal form, so cents() reads the stored cap back
		// unchanged.
		capField.text = stored.monthlyCents is { } c ? ((decimal)c / 100).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : "";
		capField.onChange = sync;
		content.addSubview(capField);
		content.addSubview(errorLabel);

		balanceLabel.text = "Current balance".localized;
		content.addSubview(balanceLabel);
		// A double balance picks the static overload, so no creditsAdded conversion is applied.
		balanceValueLabel.text = balance is { } b ? creditsText(b) : "–";
		content.addSubview(balanceValueLabel);
		cardLabel.text = "You’ll add a card next".localized;
		cardLabel.isHidden = card is not null;
		content.addSubview(cardLabel);

		turnOffButton.title = "Turn off automatic reload".localized;
		turnOffButton.isHidden = !editing;
		// Dismisses and then calls onTurnOff; no confirmation is asked here.
		turnOffButton.addAction(() => dismiss(true, () => onTurnOff?.Invoke()));
		content.addSubview(turnOffButton);

		cancelButton.title = "Back".localized;
		cancelButton.addAction(() => dismiss(true, null));
		content.addSubview(cancelButton);

		saveButton.title = editing ? "Save".localized : "Turn on automatic reload".localized;
		saveButton.addAction(onSaveTapped);
		content.addSubview(saveButton);

		// Resyncs whenever prices load or change, because unitCents, currencyCode and every money
		// check read them on each call.
		Observers.appStore.billingPricesFlow.sink(scope, _ => sync());
		// The first sync sets selection, hidden state, hints and Save before the first layout.
		sync();
	}

	public override void colorSubviews()
	{
		base.colorSubviews();
		this.view.backgroundColor = Theme.backPopup;
		amountsView.backgroundColor = Theme.backControl;
		foreach(var row in amountRows) row.colorSubviews();
		foreach(var field in new MoneyField[] { otherField, belowField, capField }) field.colorSubviews();
		otherField.backgroundColor = Theme.backPopup;
		cancelButton.fillColor = Theme.backControl;
		turnOffButton.fillColor = Theme.backControl;
		closeButton.fillColor = ColorAcheron.clear;
		closeButton.tintColor = Theme.textSubtle;
		belowInfoButton.fillColor = ColorAcheron.clear;
		belowInfoButton.tintColor = Theme.textSubtle;
		saveButton.fillColor = ColorMitra.mitraAccent;
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		// Pens are rebuilt on every layout pass.
		titleLabel.pen = new(FontDaltalia.medium(20 * Units.S), Theme.textTitle);
		subtitleLabel.pen = new(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
		chatLabel.pen = new(FontDaltalia.medium(15 * Units.S), Theme.textTitle);
		belowLabel.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
		capLabel.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
		errorLabel.pen = new(FontDaltalia.regular(12 * Units.S), ColorAcheron.rgb(0xFF3B30));
		balanceLabel.pen = new(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		balanceValueLabel.pen = new(FontDaltalia.medium(12 * Units.S), Theme.textTitle);
		cardLabel.pen = new(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		cancelButton.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle, alignment: Alignment.center);
		turnOffButton.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle, alignment: Alignment.center);
		saveButton.pen = new(FontDaltalia.medium(13 * Units.S), ColorAcheron.white, alignment: Alignment.center);

		scrollView.topLeft(0, safeAreaInsets.top, view.width, view.height - safeAreaInsets.top);

		var pad = Units.s(24);
		var width = view.width - pad * 2;
		double y = pad;
		// Stacks rows 34 high with 2 between them, starting 6 inside the group, in group
		// coordinates. The group gets 6 of padding below the last row plus `extra`. With two rows,
		// the rows end at 40 and 76, the function returns 78, and the group is 82 + extra high.
		double rows(AEView group, List<AmountRow> rows, double extra = 0)
		{
			var bottom = Units.s(6);
			foreach(var row in rows)
			{
				row.topLeft(Units.s(6), bottom, width - Units.s(12), Units.s(34));
				bottom = row.bottomEdge + Units.s(2);
			}
			var last = bottom - Units.s(2) + Units.s(6) + extra;
			// Uses the outer y as it stands when called.
			group.topLeft(pad, y, width, last);
			group.cornerRadius = Units.s(14);
			return bottom;
		}

		titleLabel.topLeft(pad, y, width - Units.s(36), Units.s(26));
		closeButton.topLeft(pad + width - Units.s(24), y - Units.s(1), Units.s(28), Units.s(28));
		closeButton.radius = Units.s(8);
		y = titleLabel.bottomEdge + Units.s(4);
		var subtitleHeight = Math.Ceiling(subtitleLabel.textHeight(width));
		subtitleLabel.topLeft(pad, y, width, subtitleHeight);
		y = subtitleLabel.bottomEdge + Units.s(18);

		void toggleRow(Label label, DaltaliaSwitch toggle)
		{
			var toggleSize = DaltaliaSwitch.size;
			toggle.topLeft(pad + width - toggleSize.Width, y, toggleSize.Width, toggleSize.Height);
			// Centers a 20-high label against the switch's height.
			label.topLeft(pad, y + (toggleSize.Height - Units.s(20)) / 2, width - toggleSize.Width - Units.s(12), Units.s(20));
			y = toggle.bottomEdge + Units.s(10);
		}
		toggleRow(chatLabel, chatSwitch);

		// With the switch off, these views are hidden by sync and not placed, and y doesn't
		// advance past them.
		if(chatOn)
		{
			// extra reserves 6 + 38 for otherField. It sits 4 below rowsBottom, which is 6 below
			// the last row, and leaves 6 under its 38 height.
			var rowsBottom = rows(amountsView, amountRows, Units.s(6) + Units.s(38));
			otherField.topLeft(Units.s(6), rowsBottom + Units.s(4), width - Units.s(12), Units.s(38));
			y = amountsView.bottomEdge + Units.s(16);

			// The info button follows the label's measured text width.
			var belowWidth = Math.Ceiling(belowLabel.pen.size(belowLabel.text ?? "").Width);
			belowLabel.topLeft(pad, y, belowWidth, Units.s(18));
			belowInfoButton.topLeft(pad + belowWidth + Units.s(2), y - Units.s(3), Units.s(24), Units.s(24));
			belowField.topLeft(pad, belowLabel.bottomEdge + Units.s(6), width, Units.s(38));
			y = belowField.bottomEdge + Units.s(8);
		}

		y += Units.s(10);
		capLabel.topLeft(pad, y, width, Units.s(18));
		capField.topLeft(pad, capLabel.bottomEdge + Units.s(6), width, Units.s(38));
		// Reserves 16 even when there's no error; longer messages grow to their wrapped height.
		var errorHeight = (errorLabel.text is { Length: > 0 } ? Math.Max(Units.s(16), Math.Ceiling(errorLabel.textHeight(width))) : Units.s(16));
		errorLabel.topLeft(pad, capField.bottomEdge + Units.s(8), width, errorHeight);
		y = errorLabel.bottomEdge + Units.s(12);

		var saveWidth = Math.Max(Units.s(80), Math.Ceiling(saveButton.pen.size(saveButton.title ?? "").Width) + Units.s(28));
		var backWidth = Math.Max(Units.s(72), Math.Ceiling(cancelButton.pen.size(cancelButton.title ?? "").Width) + Units.s(28));
		var turnOffWidth = editing ? Math.Ceiling(turnOffButton.pen.size(turnOffButton.title ?? "").Width) + Units.s(28) : 0;
		var buttonsWidth = saveWidth + Units.s(8) + backWidth + (editing ? Units.s(8) + turnOffWidth : 0);
		Label[] statusLines = cardLabel.isHidden ? [balanceLabel, balanceValueLabel] : [balanceLabel, balanceValueLabel, cardLabel];
		var statusWidth = statusLines.Max(line => Math.Ceiling(line.pen.size(line.text ?? "").Width));
		var lineCount = (double)statusLines.Length;
		// When the status text doesn't fit beside the buttons with a 12 gap, it moves above them
		// on its own rows, and the buttons drop by its height plus 12.
		var stacked = width - buttonsWidth - Units.s(12) < statusWidth;
		var infoWidth = stacked ? width : width - buttonsWidth - Units.s(12);
		// Otherwise the status lines are centered on the 32-high button row: two lines start (32 -
		// 36) / 2 = -2 from its top, three lines start at -11.
		var infoTop = stacked ? y : y + (Units.s(32) - lineCount * Units.s(18)) / 2;
		if(stacked) y += lineCount * Units.s(18) + Units.s(12);
		// Buttons are placed right to left: Save, then Back 8 before it, then the turn-off button
		// when editing.
		saveButton.topLeft(pad + width - saveWidth, y, saveWidth, Units.s(32));
		saveButton.radius = Units.s(8);
		cancelButton.topLeft(pad + width - saveWidth - Units.s(8) - backWidth, y, backWidth, Units.s(32));
		cancelButton.radius = Units.s(8);
		if(editing)
		{
			turnOffButton.topLeft(pad + width - saveWidth - Units.s(8) - backWidth - Units.s(8) - turnOffWidth, y, turnOffWidth, Units.s(32));
			turnOffButton.radius = Units.s(8);
		}
		balanceLabel.topLeft(pad, infoTop, infoWidth, Units.s(18));
		balanceValueLabel.topLeft(pad, balanceLabel.bottomEdge, infoWidth, Units.s(18));
		// Placed even while hidden.
		cardLabel.topLeft(pad, balanceValueLabel.bottomEdge, infoWidth, Units.s(18));
		var contentEnd = saveButton.bottomEdge + pad;
		scrollView.contentHeight = contentEnd;
		// The 0.5 tolerance keeps sub-pixel differences from resetting the size on every pass; the
		// height adds back the top safe area that the scroll view starts below.
		if(Math.Abs(preferredContentSize.Height - (contentEnd + safeAreaInsets.top)) > 0.5)
			preferredContentSize = new(preferredContentSize.Width, contentEnd + safeAreaInsets.top);
	}

	/// <summary>
	/// Plain text popup whose size is measured once, in the constructor, from its text.
	/// </summary>
	class InfoBubbleViewController : DMViewController
	{
		readonly Label label = new() { numberOfLines = 0 };

		public InfoBubbleViewController(string text)
		{
			label.text = text;
			label.pen = new(FontDaltalia.regular(12 * Units.S), Theme.textTitle);
			// Width 236 is 260 minus the 12 side insets used in layoutSubviews, and + 20 matches
			// the 10 top and bottom insets, so the label fits exactly.
			preferredContentSize = new(Units.s(260), Math.Ceiling(label.textHeight(Units.s(236))) + Units.s(20));
		}

		public override void setupSubviews()
		{
			base.setupSubviews();
			view.addSubview(label);
		}

		public override void colorSubviews()
		{
			base.colorSubviews();
			this.view.backgroundColor = Theme.backPopup;
			// Rebuilt here so a theme change reaches the text color.
			label.pen = new(FontDaltalia.regular(12 * Units.S), Theme.textTitle);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			label.topLeft(Units.s(12), Units.s(10), view.width - Units.s(24), view.height - Units.s(20));
		}
	}

	/// <summary>
	/// One selectable line showing the price, then " · " and the credit detail; with a null price
	/// the detail stands alone in a medium font, centered if asked.
	/// </summary>
	internal class AmountRow : AEView
	{
		public readonly int credits;

		readonly string detail;
		readonly bool centered;
		readonly Label priceLabel = new();
		readonly Label creditsLabel = new();
		bool selected;
		/// <summary>
		/// Setting it recolors at once, which is how sync's selection changes become visible.
		/// </summary>
		public bool isSelected { get => selected; set { selected = value; colorSubviews(); } }
		public string? price { get => priceLabel.text; set { priceLabel.text = value; creditsLabel.text = value == null ? detail : " · " + detail; setNeedsLayout(); } }

		public AmountRow(int credits, string price, string detail, bool centered = false)
		{
			this.credits = credits;
			this.detail = detail;
			this.centered = centered;
			this.addSubview(priceLabel);
			this.addSubview(creditsLabel);
			// Assigned through the setter so the credits label gets its " · " prefix.
			this.price = price;
		}

		public void colorSubviews()
		{
			this.backgroundColor = isSelected ? Theme.textTitle.alpha(0.1) : ColorAcheron.clear;
			priceLabel.pen = new(FontDaltalia.medium(14 * Units.S), Theme.textTitle);
			creditsLabel.pen = price == null
				? new(FontDaltalia.medium(14 * Units.S), isSelected ? Theme.textTitle : Theme.textSubtle, alignment: centered ? Alignment.center : Alignment.natural)
				: new(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			this.cornerRadius = Units.s(8);
			if(centered) { creditsLabel.left(0, 0, this.width, this.height); return; }
			// A null price takes no width, so the detail starts at the 12 inset.
			var priceWidth = price == null ? 0.0 : Math.Ceiling(priceLabel.pen.size(priceLabel.text ?? "").Width);
			priceLabel.left(Units.s(12), 0, priceWidth, this.height);
			// 24 is the 12 inset on each side; the width is clamped at zero for narrow rows.
			creditsLabel.left(Units.s(12) + priceWidth, 0, Math.Max(0, this.width - priceWidth - Units.s(24)), this.height);
		}
	}

	/// A number typed in this currency's own money, with the unit it stands for on the trailing edge; the displayed symbol lives on the leading edge
	class MoneyField : AEView
	{
		string? creditsValue;
		bool selected;
		public Action onChange = () => { };
		public Action onFocus = () => { };
		/// <summary>
		/// Placeholder until sync sets the price's symbol.
		/// </summary>
		readonly Label symbolLabel = new() { text = "$" };
		readonly TextField input = new(false) { keyboardType = TextField.KeyboardType.@decimal, autocorrection = false };
		readonly Label creditsLabel = new();

		public MoneyField(string? placeholder)
		{
			input.placeholder = placeholder;
			input.onChange = _ => onChange();
			// Only gaining focus triggers onFocus; losing it is ignored.
			input.onFocus = focused => { if(focused) onFocus(); };
			this.addSubview(symbolLabel);
			this.addSubview(input);
			this.addSubview(creditsLabel);
		}

		public string text { get => input.text; set => input.text = value; }

		public string symbol { get => symbolLabel.text ?? ""; set { symbolLabel.text = value; setNeedsLayout(); } }

		/// <summary>
		/// The trailing hint; null clears its text and frees its width in layout.
		/// </summary>
		public string? credits { get => creditsValue; set { creditsValue = value; creditsLabel.text = value; setNeedsLayout(); } }

		/// <summary>
		/// Selection shows only as a 2-wide border.
		/// </summary>
		public bool isSelected { get => selected; set { selected = value; this.borderWidth = value ? 2 : 0; } }

		public void resignFirstResponder() => input.resignFirstResponder();

		public void colorSubviews()
		{
			this.backgroundColor = Theme.backControl;
			this.borderColor = ColorMitra.mitraAccent.alpha(0.5);
			symbolLabel.pen = new(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
			// Right-aligned in left-to-right layouts and left-aligned in right-to-left ones.
			creditsLabel.pen = new(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, alignment: Screen.layoutIsRTL ? Alignment.left : Alignment.right);
			input.pen = new(FontDaltalia.regular(14 * Units.S), Theme.textBold);
			input.placeholderColor = Theme.textSubtle.alpha(0.6);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			this.cornerRadius = Units.s(10);
			var inset = Units.s(12);
			var symbolWidth = Math.Ceiling(symbolLabel.pen.size(symbolLabel.text ?? "").Width);
			var unitWidth = creditsLabel.text is { } text ? Math.Ceiling(creditsLabel.pen.size(text).Width) : 0;
			symbolLabel.left(inset, 0, symbolWidth, this.height);
			creditsLabel.right(-inset, 0, unitWidth, this.height);
			var lead = inset + symbolWidth + Units.s(6);
			// The input fills what's left: width 400 with a 9-wide symbol and an 80-wide hint
			// gives lead 27 and 400 - 27 - 80 - 24 = 269.
			input.left(lead, 0, Math.Max(0, this.width - lead - unitWidth - inset * 2), this.height);
		}
	}
}
