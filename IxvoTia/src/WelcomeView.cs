/*
 * A view that ignores input and shows a wrapping greeting label, inset on both sides and
 * vertically centred at greetingAnchor of the view height.
 */
using Acheron;

using Microsoft.UI.Xaml.Media;

using Windows.Foundation;
using Windows.UI.Text;

namespace IxvoTia;

public class WelcomeView: AEView {
	public readonly		Acheron.Label		greetingLabel		= new(null) { numberOfLines = 0 };

	public double greetingAnchor = 0.45d;
		
	public WelcomeView() {
		Background = null; IsHitTestVisible = false;
		this.addSubview(greetingLabel);
	}

	public void configure(string greeting) {
		greetingLabel.text = greeting; setNeedsLayout();
	}

	public void colorSubviews() {
		setNeedsLayout();
	}

	public override void layoutSubviews() {
		// The pen is rebuilt on every layout, which is how colorSubviews picks up the current
		// theme colour.
		greetingLabel.pen = new Pen(FontDaltalia.book(22d * Units.S), Theme.textBold, Alignment.center);
		var greetingHeight = greetingLabel.textHeight(width - Units.s(60d));
		// For height 800, anchor 0.45 and a 60-high text, the label's top is 360 minus 30, so 330.
		greetingLabel.topLeft(Units.s(30d), height * greetingAnchor - greetingHeight / 2d, width - Units.s(60d), greetingHeight);
	}
}
