/*
 * Draws a title bar caption button with an icon glyph, an accessible name and a tooltip, and runs
 * its action on tap. The hovered and pressed flags drive paint. Pressed gives the tint at alpha
 * 0.16, hover gives 0.08, and otherwise the background is transparent. The pointer is captured on
 * press, and leaving the button or losing capture clears the pressed look.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Acheron {
	public partial class AETitleBar {
		public class Button: AEView {
			readonly FontIcon icon;
			Windows.UI.Color color = Colors.Black;
			bool hovered;
			bool pressed;
			public Button(string glyph, string label, Action action) {
				// The icon is kept out of hit testing so pointer events reach the button itself.
				icon = new FontIcon { Glyph = glyph, FontFamily = new FontFamily("Segoe Fluent Icons"), IsHitTestVisible = false };
				this.addSubview(icon);
				// paint casts Background to SolidColorBrush, so this must stay a solid brush.
				Background = new SolidColorBrush(Colors.Transparent);
				AutomationProperties.SetName(this, label);
				ToolTipService.SetToolTip(this, label);
				PointerEntered += (_, _) => { hovered = true; paint(); };
				PointerExited += (_, _) => { hovered = false; pressed = false; paint(); };
				PointerPressed += (_, e) => { pressed = true; paint(); CapturePointer(e.Pointer); };
				PointerReleased += (_, e) => { pressed = false; paint(); ReleasePointerCapture(e.Pointer); };
				PointerCaptureLost += (_, _) => { pressed = false; paint(); };
				Tapped += (_, _) => action();
			}
			public Windows.UI.Color tintColor {
				get => color;
				set { color = value; icon.Foreground = new SolidColorBrush(value); paint(); }
			}
			void paint() => ((SolidColorBrush) Background).Color = pressed ? color.alpha(0.16) : hovered ? color.alpha(0.08) : Colors.Transparent;
			public override void layoutSubviews() {
				this.cornerRadius = Units.s(6);
				icon.FontSize = Units.s(16);
				// Centers the icon in a scaled 20 by 20 box.
				icon.center(0, 0, Units.s(20), Units.s(20));
			}
		}
	}
}
