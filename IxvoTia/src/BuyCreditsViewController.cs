/*
 * Shows a sheet for buying credits: a credits summary, a grid of packs made from
 * StripeBilling.reloadAmounts, a buy button that shows the price, and the current balance. The
 * chosen amount lives in `choice`. Tapping a pack changes it and calls sync, which pushes it into
 * the credits view, every pack and the buy button title. sync also runs on each recolor and each
 * time billing prices arrive. Buying dismisses the sheet first and then runs the purchase apart
 * from the controller. Layout measures its own content and feeds the height back into
 * preferredContentSize. PartialFormatter re-feeds a digit string into a new as-you-type formatter
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using global::Windows.UI;

namespace IxvoTia {
	/// <summary>
	/// Buys a bundle of Daltalia credits.
	/// </summary>
	public class BuyCreditsViewController : DMViewController {
		private readonly AEScrollView scrollView = new AEScrollView();
		private readonly Label titleLabel = new Label { numberOfLines = 0 };
		private readonly AEButton closeButton = AEButtonMitra.mitraCustom();
		private readonly Label outLabel = new Label { numberOfLines = 0 };
		private readonly CreditsAmountView creditsView = new CreditsAmountView();
		/// <summary>
		/// One pack per reload amount, kept in the same order, which fixes grid positions. The buy
		/// button is placed under the last pack, so the list is expected to be non-empty.
		/// </summary>
		private readonly List<PackControl> packs = StripeBilling.reloadAmounts.Select(amount => new PackControl(amount)).ToList();
		private readonly AEButton buyButton = AEButtonMitra.mitraGlass();
		private readonly Label noteLabel = new Label { numberOfLines = 0 };
		private readonly ColorView balanceSeparator = new ColorView(Theme.separator);
		private readonly Label balanceLabel = new Label();
		private readonly Label balanceValueLabel = new Label();

		/// <summary>
		/// If 500 is not one of the reload amounts, no pack is highlighted until one is tapped,
		/// though the credits view and button title still use 500.
		/// </summary>
		private int choice = 500;

		/// <summary>
		/// Called when the purchase fails.
		/// </summary>
		public Action onFailure;

		/// <summary>
		/// Set when the balance is empty; shows the out-of-credits line.
		/// </summary>
		public bool @out;

		public BuyCreditsViewController() {
			preferredContentSize = new global::Windows.Foundation.Size(
			    Units.s(520), Units.s(600)
			);
		}

		/// <summary>
		/// Reads choice and onFailure into locals before dismissing. buy is static and gets only
		/// these values, so the running purchase holds no reference to the controller.
		/// </summary>
		private void onBuy() {
			int amount = choice;
			Action failure = onFailure;
			dismiss(animated: true);
			buy(amount, failure);
		}

		/// <summary>
		/// Runs the credit purchase on its own, after the sheet has dismissed.
		/// </summary>
		private static async void buy(int amount, Action failure) {
			// Because buy is async void, an exception escaping here would not reach any caller.
			// Any exception from opening billing becomes a call to the failure callback, and a
			// null callback is skipped.
			try {
				await StripeBilling.open(usage: amount);
			} catch (Exception) {
				failure?.Invoke();
			}
		}

		public override void setupSubviews() {
			base.setupSubviews();

			titleLabel.text = StringAcheron.get_localized("Buy Credits");

			closeButton.image = ImageDaltalia.daltalia("xmark");
			AutomationProperties.SetName(closeButton, StringAcheron.get_localized("Close"));
			closeButton.addAction(
			    () => dismiss(animated: true)
			);

			outLabel.text = StringAcheron.get_localized(
			    "You’re out of credits.\nBuy credits to keep Daltalia working for you."
			);
			// @out is read only here, so it must be set before the view loads. Later changes do
			// not show or hide the line.
			outLabel.isHidden = !this.@out;

			noteLabel.text = StringAcheron.get_localized(
			    "Bought credits are used once the month’s credits run out. They never expire."
			);

			foreach (PackControl pack in packs) {
				// Each closure captures its own pack, so tapping a pack selects that pack's
				// amount.
				pack.addAction(
				    () => {
					    choice = pack.amount;
					    sync();
				    }
				);
			}

			balanceLabel.text = StringAcheron.get_localized("Current balance");
			CreditBalance? balance = UsageSummary.latest?.balance;
			// Floors the balance and clamps it at zero. For example, 12.7 shows 12 and -3.2 shows
			// 0. With no summary or no balance, a dash is shown.
			double? left = balance == null
				? (double?)null
				: Math.Max(0, Math.Floor(balance.left));
			balanceValueLabel.text = left == null
				? "–"
				: StringAcheron.format(
				      StringAcheron.get_localized("%@ credits"),
				      left.Value.ToString("#,##0.##", Daltalia.appLocale)
				  );

			buyButton.radius = -1;
			buyButton.addAction(onBuy);

			view.addSubview(scrollView);
			foreach (AEView subview in new AEView[] {
				titleLabel, closeButton, outLabel, creditsView, buyButton,
				noteLabel, balanceSeparator, balanceLabel, balanceValueLabel
			}.Concat(packs)) {
				scrollView.contentView.addSubview(subview);
			}

			// Subscribes before asking for prices, so prices that arrive later re-run sync and
			// update the button title and pack labels. The subscription lives as long as scope.
			Observers.appStore
				.billingPricesFlow
				.sink(scope, _ => sync());
			Observers.appStore.ensureBillingPrices();
		}

		/// <summary>
		/// Pushes the current selection into every control that mirrors it.
		/// </summary>
		private void sync() {
			// Returns early until the view is loaded, so nothing writes into subviews that are not
			// set up yet.
			if (!isViewLoaded) {
				return;
			}
			creditsView.load(StripeBilling.creditsAdded(choice));
			foreach (PackControl pack in packs) {
				pack.load(pack.amount == choice);
			}
			buyButton.title = StringAcheron.format(
			    StringAcheron.get_localized("Buy %@"),
			    StripeBilling.price(choice)
			);
		}

		public override void colorSubviews() {
			base.colorSubviews();
			view.backgroundColor = Theme.backMain;

			closeButton.fillColor = Theme.backControl;
			closeButton.tintColor = Theme.textSubtle;

			buyButton.fillColor = Theme.backControl;

			balanceSeparator.backgroundColor = Theme.separator;

			creditsView.colorSubviews();
			// Pack colors come from Theme inside PackControl.load, so sync must run again after a
			// theme change.
			sync();
		}

		public override void layoutSubviews() {
			base.layoutSubviews();
			scrollView.topLeft(0, 0, view.width, view.height);

			double padding = Units.s(24);
			double width = view.width - padding * 2;
			// Size a label to its text so a long heading can wrap.
			double fit(Label label) => label.isHidden ? 0 :
				Math.Ceiling(label.textHeight(width));
			// Adds the gap only for a visible label, so a hidden outLabel takes no space and the
			// credits view moves up by that gap as well.
			double block(Label label, double gap) => label.isHidden ? 0 : gap + fit(label);

			closeButton.imageSize = Units.s(13);
			closeButton.radius = Units.s(15);
			closeButton.topRight(-Units.s(14), Units.s(14), Units.s(30), Units.s(30));

			titleLabel.pen = new Pen(FontDaltalia.book(26 * Units.S), Theme.textTitle, Alignment.center);
			titleLabel.topLeft(padding, Units.s(32), width, fit(titleLabel));

			outLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
			outLabel.topLeft(padding, titleLabel.bottomEdge + Units.s(10), width, fit(outLabel));

			creditsView.topLeft(padding, titleLabel.bottomEdge + block(outLabel, Units.s(10)) + Units.s(20), width, creditsView.requiredHeight(width));

			// Uses a single row for all packs when the inner width is at least s(440), otherwise
			// three per row. At the initial width of s(520), the inner width is s(472), so all
			// packs share one row.
			int perRow = width >= Units.s(440) ? packs.Count : 3;
			double gap = Units.s(10);
			// Cells split the width after the gaps. For a width of 300 with 3 per row and a gap of
			// 10, each cell is (300 - 20) / 3 ≈ 93.3.
			double cellWidth = (width - gap * (perRow - 1)) / perRow;
			double rowHeight = Units.s(72);
			for (int index = 0; index < packs.Count; index++) {
				// Fills row by row. For example, with 3 per row, index 4 sits at column 1 of row
				// 1.
				int column = index % perRow;
				int row = index / perRow;
				packs[index].topLeft(
				    padding + column * (cellWidth + gap),
				    creditsView.bottomEdge + Units.s(24) + row * (rowHeight + gap),
				    cellWidth,
				    rowHeight
				);
			}

			buyButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
			buyButton.topLeft(
			    padding,
			    packs[packs.Count - 1].bottomEdge + Units.s(24), width, Units.s(56)
			);

			noteLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.center);
			noteLabel.topLeft(padding, buyButton.bottomEdge + Units.s(14), width, fit(noteLabel));

			balanceSeparator.topLeft(
			    padding,
			    noteLabel.bottomEdge + Units.s(16), width, Units.s(0.5)
			);
			balanceLabel.pen = new Pen(
			    FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.natural
			);
			balanceLabel.topLeft(
			    padding,
			    balanceSeparator.bottomEdge + Units.s(12), width / 2, Units.s(18)
			);
			// Aligns the value to the outer edge, which is left in right-to-left layouts.
			balanceValueLabel.pen = new Pen(
			    FontDaltalia.medium(13 * Units.S), Theme.textTitle,
			    Screen.layoutIsRTL ? Alignment.left : Alignment.right
			);
			balanceValueLabel.topRight(
			    -padding, balanceLabel.topEdge, width / 2, Units.s(18)
			);

			// Measure the real content height and tell the parent sheet, so it stops
			// over-growing. Width stays at the intrinsic value.
			double contentHeight = balanceLabel.bottomEdge + Units.s(24);
			scrollView.contentHeight = contentHeight;
			// Changes of one unit or less leave preferredContentSize alone, so a measured height
			// that matches does not resize the sheet again.
			if (Math.Abs(contentHeight - preferredContentSize.Height) > 1.0) {
				preferredContentSize = new global::Windows.Foundation.Size(
			    preferredContentSize.Width, contentHeight
			);
			}
		}
	}

	/// <summary>
	/// A selectable pack: one price and the credits it buys. Tapping it is handled by the
	/// caller, which also passes `selected` to show which one is chosen.
	/// </summary>
	sealed class PackControl : AEView {
		public readonly int amount;
		private readonly Label priceLabel = new Label();
		private readonly Label creditsLabel = new Label();
		private bool selectedPack;

		public PackControl(int amount) {
			this.amount = amount;
			addSubview(priceLabel);
			addSubview(creditsLabel);
		}

		/// <summary>
		/// Stores the selection for layout, because the border width depends on it, and then
		/// requests a new layout. Price and credits text are read again each time, so new billing
		/// prices show up on the next call.
		/// </summary>
		public void load(bool selected) {
			selectedPack = selected;
			priceLabel.text = StripeBilling.price(amount);
			creditsLabel.text = StringAcheron.format(
			    StringAcheron.get_localized("%@ credits"),
			    StripeBilling.creditsAdded(amount).ToString("#,##0.##", Daltalia.appLocale)
			);
			// Screen readers hear price and credits together, and get a Selected status only on
			// the chosen pack.
			AutomationProperties.SetName(this, priceLabel.text + ", " + creditsLabel.text);
			AutomationProperties.SetItemStatus(
			    this, selected ? StringAcheron.get_localized("Selected") : ""
			);
			backgroundColor =
				selected ? Theme.backSelect.alpha(0.12) : Theme.backControl;
			borderColor = selected ? Theme.backSelect : Theme.separator;
			setNeedsLayout();
		}

		public override void layoutSubviews() {
			base.layoutSubviews();
			cornerRadius = Units.s(14);
			borderWidth = Units.s(selectedPack ? 2 : 1);
			// Leaves s(6) of inset on each side. The labels sit just above and just below the
			// vertical center.
			double innerWidth = width - Units.s(12);
			var pricePen = new Pen(FontDaltalia.medium(18 * Units.S), Theme.textBold, Alignment.center);
			priceLabel.pen = PenFitting.fitting(pricePen, priceLabel.text ?? "", innerWidth, 0.7);
			var creditsPen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.center);
			creditsLabel.pen = PenFitting.fitting(creditsPen, creditsLabel.text ?? "", innerWidth, 0.7);
			priceLabel.topLeft(Units.s(6), height / 2 - Units.s(22), innerWidth, Units.s(22));
			creditsLabel.topLeft(Units.s(6), height / 2 + Units.s(3), innerWidth, Units.s(16));
		}
	}

	/// <summary>
	/// Formats a phone number as the user types it, using libphonenumber's as-you-type
	/// formatter so the display groups digits the way that country writes them, with
	/// [defaultRegion] as the region to format for.
	/// </summary>
	public class PartialFormatter {
		private readonly string? defaultRegion;

		public PartialFormatter(string? defaultRegion) {
			this.defaultRegion = defaultRegion;
		}

		public string formatPartial(string digits) {
			// A new formatter is made on every call, so no state carries over. The whole string is
			// typed in again, and the output of the last digit is the result. An empty input
			// returns an empty string.
			var formatter = Daltalia.phoneNumberKit.GetAsYouTypeFormatter(defaultRegion);
			string result = "";
			foreach (char character in digits) {
				result = formatter.InputDigit(character);
			}
			return result;
		}
	}
}
