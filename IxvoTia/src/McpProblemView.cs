using Acheron;
using System;

namespace IxvoTia
{
	/// <summary>
	/// A note of a problem, on a tinted card with a warning icon.
	/// </summary>
	public class McpProblemView : AEView
    {
        readonly ImageView iconView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
        readonly Label label = new Label { numberOfLines = 0, verticalAlignment = Label.VerticalPlacement.top };
        readonly AEView card = new AEView();

        readonly double noteWidth;

        public McpProblemView(string note, double width)
        {
            noteWidth = width;

            card.backgroundColor = ColorAcheron.alpha(ColorAcheron.rgb(0xFF9500), 0.12);
            card.borderColor = ColorAcheron.alpha(ColorAcheron.rgb(0xFF9500), 0.45);
            addSubview(card);

            iconView.image = ImageDaltalia.daltalia("exclamationmark.triangle.fill");
            iconView.tintColor = ColorAcheron.rgb(0xFF9500);
            card.addSubview(iconView);

            label.text = note;
            card.addSubview(label);
        }

        public override void layoutSubviews()
        {
            double h = this.height;

            label.pen = pen;
            card.cornerRadius = Units.s(10);
            card.borderWidth = Units.s(0.5);
            // The card leaves 8 units above and below inside the view's height.
            card.top(0, Units.s(8), noteWidth - 2 * ScreenSettings.rowInset + Units.s(16), h - Units.s(16));

            iconView.topLeft(Units.s(12), Units.s(12), Units.s(16), Units.s(16));
            label.topLeft(Units.s(38), Units.s(10), card.width - Units.s(50), card.height - Units.s(20));
        }

        public static Pen pen => new Pen(FontDaltalia.regular(13 * Units.S), Theme.textBold);

        /// <summary>
        /// How tall the view needs to be, for its width, so the table sizes the row.
        /// </summary>
        public static double heightFor(string note, double width)
        {
            // Text width is width − 2·inset − 34. The card is 16 wider than width − 2·inset, and
            // the label takes the card width minus 50, so 16 − 50 = −34.
            var inWidth = width - 2 * ScreenSettings.rowInset - Units.s(34);
            // Rounded up so a fractional text height cannot clip the last line.
            double height = Math.Ceiling(pen.size(note, inWidth, 0).Height);

            // The card's padding above and below the text.
            return height + Units.s(36);
        }
    }
}
