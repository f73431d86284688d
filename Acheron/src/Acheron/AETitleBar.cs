/*
 * Turns the title bar into a drag and maximize surface for the current window. A left press that
 * lands outside any title bar Button records its position in pressedAt. A move of at least
 * dragThreshold pixels on either axis then clears that position and starts a native move drag, so
 * each press starts one drag at most. A double tap outside the buttons toggles maximize. The
 * insets and captionColor pass through to the current window's caption controls and fall back to 0
 * or do nothing when there are none.
 */
using System;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Acheron {
	public partial class AETitleBar: AEView {
		/// <summary>
		/// Distance in pixels, per axis, that a held pointer must travel before a drag starts. From
		/// a press at (10,10), a move to (13,12) is ignored, but (14,10) starts the drag because 4
		/// is not below 4.
		/// </summary>
		const double dragThreshold = 4;
		/// <summary>
		/// Press position of a pending drag, or null when no drag can start.
		/// </summary>
		Windows.Foundation.Point? pressedAt;
		public double leadingInset => 0; // caption buttons occupy the north-east corner
		public double trailingInset => AEWindow.current?.captions?.preferredWidth ?? 0;
		public Windows.UI.Color captionColor { set { var captions = AEWindow.current?.captions; if(captions != null) captions.tintColor = value; } }
		void installDrag() {
			// Empty canvases receive no pointer events from the X11 host.
			Background = new SolidColorBrush(Colors.Transparent);
			PointerPressed += (_, e) => pressedAt = !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed || onButton(e.OriginalSource) ? null : (Windows.Foundation.Point?) e.GetCurrentPoint(this).Position;
			PointerMoved += (_, e) => {
				if(!pressedAt.HasValue) return;
				// Clears a stale press when the left button was let go without a release event.
				if(!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) { pressedAt = null; return; }
				var start = pressedAt.Value;
				var now = e.GetCurrentPoint(this).Position;
				if(Math.Abs(now.X - start.X) < dragThreshold && Math.Abs(now.Y - start.Y) < dragThreshold) return;
				// Cleared before beginDrag so later move events of the same press cannot start a
				// second drag.
				pressedAt = null;
				if(AEWindow.current?.native is X11.Native native) X11.beginDrag(native, X11.Drag.move, 1);
			};
			PointerReleased += (_, _) => pressedAt = null;
			DoubleTapped += (_, e) => { if(onButton(e.OriginalSource)) return; e.Handled = true; AEWindow.current?.toggleMaximized(); };
		}
		bool onButton(object source) {
			// Walks visual parents from the event source up to, but not including, the title bar.
			// Inside AETitleBar the simple name Button resolves to the nested AETitleBar.Button.
			for(var d = source as DependencyObject; d != null && d != this; d = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(d)) if(d is Button) return true;
			return false;
		}
		public AETitleBar() { installDrag(); }
	}
}
