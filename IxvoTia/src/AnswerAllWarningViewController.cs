/*
 * Shows a scrollable warning sheet that lists four consequences of answering all calls, each row
 * pairing an icon with a wrapped label, above a Nevermind button and a Continue button.
 * setupSubviews creates and wires the views, colorSubviews applies theme colors and button text,
 * and layoutSubviews measures text and stacks the rows. Both buttons dismiss the sheet, but only
 * Continue passes the stored onContinue callback into dismiss.
 */
using System;
using Windows.UI;
using Acheron;

namespace IxvoTia {
	internal class AnswerAllWarningViewController : DMViewController {
		readonly Action? onContinue;
		/// <summary>
		/// Takes 54% of the screen height, capped at Units.s(470); with a screen height of 1000 and
		/// Units.s(470) at 470, 540 is capped to 470. Layout places the buttons from this value
		/// rather than from the view's height.
		/// </summary>
		public static double preferredHeight => Math.Min(Screen.height * 0.54, Units.s(470));

		readonly AEScrollView scrollView = new(null);
		readonly Label titleLabel = new(null, null) { numberOfLines = 0 };
		readonly Label subtitleLabel = new(null, null) { numberOfLines = 0 };
		/// <summary>
		/// The icons and labels arrays are paired by index, and layoutSubviews uses icons[i] for
		/// each labels[i], so both must keep the same length.
		/// </summary>
		readonly ImageView[] icons = { new(null), new(null), new(null), new(null) };
		readonly Label[] labels = { new(null, null) { numberOfLines = 0 }, new(null, null) { numberOfLines = 0 }, new(null, null) { numberOfLines = 0 }, new(null, null) { numberOfLines = 0 } };
		readonly AEButton nevermindButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		readonly AEButton continueButton = AEButtonMitra.mitraSystem();

		public AnswerAllWarningViewController(Action? onContinue) {
			this.onContinue = onContinue;
		}

		/// <summary>
		/// This runs from both setupSubviews and colorSubviews, so a theme change refreshes the
		/// Nevermind fill and text color as well as its title.
		/// </summary>
		void applyNevermindStyle() {
			nevermindButton.title = "Nevermind".localized;
			nevermindButton.fillColor = Theme.backControl;
			nevermindButton.pen = new(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
		}

		public override void setupSubviews() {
			base.setupSubviews();
			view.addSubview(scrollView);
			titleLabel.text = "Warning".localized;
			scrollView.contentView.addSubview(titleLabel);
			subtitleLabel.text = "Answering all calls means:".localized;
			scrollView.contentView.addSubview(subtitleLabel);
			for (int i = 0; i < icons.Length; ++i) {
				// Rows 0–2 get an X mark and row 3 gets a checkmark; colorSubviews and
				// layoutSubviews use the same i < 3 split for tint and text color.
				icons[i].image = ImageDaltalia.daltalia(i < 3 ? "xmark.circle.fill" : "checkmark.circle.fill");
				icons[i].contentMode = ImageView.ContentMode.scaleAspectFit;
				scrollView.contentView.addSubview(icons[i]);
			}
			labels[0].text = "All calls go straight to Mitra — you won't ring first.".localized;
			labels[1].text = "Mitra can't add you to calls or transfer to you.".localized;
			labels[2].text = "Mitra can't call you back during a call.".localized;
			// Android users get the shorter hint; others also get the sentence about pairing with
			// Focus Mode.
			labels[3].text = Observers.user.phoneIsAndroid
				? "Use \"Answer Missed Calls\" if you still want to be looped in.".localized
				: "Use \"Answer Missed Calls\" if you still want to be looped in. Pair with Focus Mode to let Mitra auto-answer calls from specific people.".localized;
			foreach (var label in labels) {
				scrollView.contentView.addSubview(label);
			}
			applyNevermindStyle();
			nevermindButton.addAction(() => dismiss(true));
			view.addSubview(nevermindButton);
			continueButton.addAction(() => dismiss(true, onContinue));
			view.addSubview(continueButton);
		}

		public override void colorSubviews() {
			base.colorSubviews();
			view.backgroundColor = Theme.backMain;
			for (int i = 0; i < icons.Length; ++i) {
				icons[i].tintColor = i < 3 ? ColorMitra.mitraSwipeDelete : ColorMitra.mitraSwipeArchive;
			}
			applyNevermindStyle();
			continueButton.title = "Continue".localized;
			continueButton.pen = new(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
		}

		public override void layoutSubviews() {
			base.layoutSubviews();
			double fullWidth = view.width - Units.s(48);
			double iconSize = Units.s(22);
			// Labels start after a 24 margin, the 22 icon and a 12 gap, and their width leaves a
			// 24 right margin inside view.width.
			double labelX = Units.s(24) + iconSize + Units.s(12);
			double labelWidth = fullWidth - iconSize - Units.s(12);
			titleLabel.pen = new(FontDaltalia.medium(24 * Units.S), Theme.textBold);
			subtitleLabel.pen = new(FontDaltalia.medium(16 * Units.S), Theme.textSubtle, Alignment.left);
			for (int i = 0; i < labels.Length; ++i) {
				labels[i].pen = new(FontDaltalia.regular(16 * Units.S), i < 3 ? Theme.textBold : Theme.textTitle, Alignment.left);
			}
			// Continue sits 48 above preferredHeight, and Nevermind ends 12 above Continue's top
			// (its top is 60 up and it is 48 tall); the scroll view fills the space from 18 down
			// to 30 above Nevermind.
			continueButton.top(0, preferredHeight - Units.s(48), fullWidth, Units.s(40));
			nevermindButton.top(0, continueButton.topEdge - Units.s(60), fullWidth, Units.s(48));
			nevermindButton.radius = Units.s(24);
			scrollView.top(0, Units.s(18), view.width, nevermindButton.topEdge - Units.s(30));
			titleLabel.top(0, 0, fullWidth, titleLabel.textHeight(fullWidth));
			subtitleLabel.top(0, titleLabel.bottomEdge + Units.s(18), fullWidth, subtitleLabel.textHeight(fullWidth));
			for (int i = 0; i < labels.Length; ++i) {
				// The row height is at least the icon size, so one-line rows still fit the icon,
				// which is then centered vertically; a 40-high row puts a 22 icon (40 - 22) / 2 =
				// 9 below the label's top.
				double height = Math.Max(iconSize, labels[i].textHeight(labelWidth));
				labels[i].topLeft(labelX, i == 0 ? subtitleLabel.bottomEdge + Units.s(12) : labels[i - 1].bottomEdge + Units.s(16), labelWidth, height);
				icons[i].topLeft(Units.s(24), labels[i].topEdge + (height - iconSize) / 2, iconSize, iconSize);
			}
			// The content height ends 18 below the last row so scrolling can reach it.
			scrollView.contentHeight = labels[^1].bottomEdge + Units.s(18);
		}
	}
}
