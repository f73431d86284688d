using System;
using Acheron;

namespace IxvoTia {
	/// One line of the device O3 screen's card, a check mark and its label.
	public class O3CardItemView : AEView {
		public readonly ImageView imageView = new ImageView(ImageDaltalia.daltalia("CheckMark")?.withRenderingMode(true));
		public readonly Label label = new Label { numberOfLines = 0 };
		
		public O3CardItemView(string text) {
			addSubview(imageView);
			label.text = text;
			addSubview(label);
		}
		
		/// The height the label needs for its text, at least one line.
		public double textHeight {
			get {
				// The width 274 must match the label's width in layoutSubviews; the height is
				// never less than 20.
				return Math.Max(Math.Ceiling(new Pen(FontDaltalia.regular(14 * Units.S), Theme.textBold, Alignment.natural).size(label.text ?? "", Units.s(274), 0).Height), Units.s(20));
			}
		}
		
		public override void layoutSubviews() {
			// The icon sits 2 down to line up with the first text line. The label starts 32 in,
			// after the 16 icon and a 16 gap.
			imageView.topLeft(0, Units.s(2), Units.s(16), Units.s(16));
			label.topLeft(Units.s(32), 0, Units.s(274), height);
		}
	}
}
