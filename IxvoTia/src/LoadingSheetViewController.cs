/*
 * Shows a popup sheet with a message and a spinning indicator below it, laid out as one block
 * centered vertically in the view.
 */
using System;
using Windows.UI;
using Acheron;
using WinPoint = Windows.Foundation.Point;
using WinSize = Windows.Foundation.Size;

namespace IxvoTia {
	public class LoadingSheetViewController : DMViewController {
		readonly string message;
		public static double preferredHeight => Units.s(200);

		readonly Label messageLabel = new(null, null) { numberOfLines = 0 };
		readonly SpinnerView spinner = new(SpinnerView.Size.large);

		public LoadingSheetViewController(string message) {
			this.message = message;
			preferredContentSize = new(Units.s(340), Units.s(160));
		}

		public override void setupSubviews() {
			base.setupSubviews();
			messageLabel.text = message;
			view.addSubview(messageLabel);
			spinner.startAnimating();
			view.addSubview(spinner);
		}

		public override void colorSubviews() {
			base.colorSubviews();
			view.backgroundColor = Theme.backPopup;
			spinner.color = ColorMitra.mitraAccentText;
		}

		public override void layoutSubviews() {
			base.layoutSubviews();
			messageLabel.pen = new(FontDaltalia.medium(15 * Units.S), Theme.textBold);
			// The height is rounded up so that wrapped text is not clipped. With a view height of
			// 200, a message height of 40, a gap of 20 and a spinner of 36 (at unit scale),
			// messageY = (200 - 40 - 20 - 36) / 2 = 52.
			double messageHeight = Math.Ceiling(messageLabel.textHeight(view.width - Units.s(48)));
			double spinnerSize = Units.s(36);
			double spinnerGap = Units.s(20);
			double messageY = (view.height - messageHeight - spinnerGap - spinnerSize) / 2;
			messageLabel.top(0, messageY, view.width - Units.s(48), messageHeight);
			spinner.top(0, messageLabel.bottomEdge + spinnerGap, spinnerSize, spinnerSize);
		}
	}
}
