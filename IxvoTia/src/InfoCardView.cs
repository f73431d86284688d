/*
 * A card that stacks an image, a title of at most two lines and a wrapping message, each 48 units
 * narrower than the view. The static height uses the tallest of several messages, so cards of one
 * width can share one height whatever message each holds.
 */
using System;
using System.Linq;
using Acheron;

namespace IxvoTia
{
	class InfoCardView : AEView
	{

		readonly ImageView imageView;
		readonly Label titleLabel;
		readonly Label messageLabel;

		public InfoCardView(InfoCard card)
		{
			titleLabel = new Label() { numberOfLines = 2 };
			messageLabel = new Label() { numberOfLines = 0 };

			imageView = new ImageView(Image.named(card.image)) { contentMode = ImageView.ContentMode.scaleAspectFit };
			imageView.cornerRadius = Units.s(20.0);
			this.addSubview(imageView);

			titleLabel.text = card.title;
			this.addSubview(titleLabel);

			messageLabel.text = card.message;
			this.addSubview(messageLabel);

			// Screen readers get the title and message as one name, joined by ". ".
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, card.title + ". " + card.message);

			colorSubviews();
		}

		public static double height(double width, System.Collections.Generic.IEnumerable<string> messages)
		{
			// The sum is the image, a 20-unit gap, the 56-unit title slot, an 8-unit gap and the
			// tallest wrapped message. An empty message list counts as 0 through DefaultIfEmpty,
			// so Max does not throw.
			return imageHeight(width) + Units.s(20.0) + Units.s(56.0) + Units.s(8.0) + messages.Select(message => Math.Ceiling(messagePen.size(message, width - Units.s(48.0)).Height)).DefaultIfEmpty(0.0).Max();
		}

		static Pen messagePen => new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle);

		static double imageHeight(double width)
		{
			// The image is three quarters as tall as the text width; for example, a text width of
			// 400 gives 300.
			return Math.Round((width - Units.s(48.0)) * 0.75);
		}

		/// <summary>
		/// Pens are read from Theme each time, so calling this again applies the current colours.
		/// </summary>
		public void colorSubviews()
		{
			titleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle);
			messageLabel.pen = messagePen;
		}

		public override void layoutSubviews()
		{
			var textWidth = this.width - Units.s(48.0);

			imageView.top(0, 0, textWidth, imageHeight(this.width));
			// The title height is capped at 56 units, the same slot that height reserves for it.
			titleLabel.top(0, imageView.bottomEdge + Units.s(20.0), textWidth, Math.Min(Units.s(56.0), Math.Ceiling(titleLabel.textHeight(textWidth))));
			messageLabel.top(0, titleLabel.bottomEdge + Units.s(8.0), textWidth, Math.Ceiling(messageLabel.textHeight(textWidth)));
		}
	}
}
