/*
 * Draws a pill-shaped glass background filling the view, with the arrow button laid over it at the
 * same size. colorSubviews reapplies the glass style and requests layout, because layoutSubviews
 * is what sets the border and tint colours from the theme.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{
	/// <summary>Floating glass button that scrolls a chat to its bottom.</summary>
	public class ScrollToBottomButton : AEView
	{
		public readonly AEButton button;
		private readonly GlassView glass;
		
		public ScrollToBottomButton() : base()
		{
			button = AEButtonMitra.mitraSystem();
			glass = GlassView.glass(Theme.glassStyle);
			Background = null;
			this.addSubview(glass);
			button.image = ImageDaltalia.daltalia("arrow.down");
			AutomationProperties.SetName(button, "Scroll to bottom".localized);
			// The button goes inside the glass content view so it draws above the glass effect.
			glass.contentView.addSubview(button);
		}

		public void colorSubviews()
		{
			glass.applyGlass(Theme.glassStyle);
			setNeedsLayout();
		}

		public override void layoutSubviews()
		{
			glass.topLeft(0, 0, this.width, this.height);
			// The radius is half the height, so the ends are fully round: a height of 40 gives 20.
			ViewMitraTheme.applyFixedCorners(glass, this.height * 0.5);
			glass.CornerRadius = new CornerRadius(this.height * 0.5);
			glass.BorderThickness = new Thickness(Units.s(0.5));
			// The border and tint are re-read from the theme on every layout, so a colorSubviews
			// call refreshes them.
			glass.BorderBrush = new SolidColorBrush(Theme.separator);
			button.topLeft(0, 0, this.width, this.height);
			button.tintColor = Theme.textTitle;
			button.imageSize = Units.s(14);
		}
	}
}
