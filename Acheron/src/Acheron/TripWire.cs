/*
 * Invisible view that calls onTrip when a press lands inside its bounds but not on one of its
 * visible children other than overlay. A blocking wire listens on itself and marks the press
 * handled. A non-blocking wire listens on the window root while loaded, with handled events
 * included, so presses that reach other views still trip it. The overlay can tint the area without
 * taking hits.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Acheron;

public class TripWire : AEView
{
	readonly bool blocking;
	readonly Action onTrip;

	public TripWire(Action onTrip) : this(false, onTrip) {}

	readonly ColorView overlay = new ColorView(ColorAcheron.clear) { IsHitTestVisible = false };
	public TripWire(bool blocking, Action onTrip)
	{
		this.blocking = blocking;
		this.onTrip = onTrip;
		// Kept in a field so the same delegate instance can be removed from the root on Unloaded.
		handler = pressed;
		addSubview(overlay);
		if (blocking) {
			AddHandler(PointerPressedEvent, handler, true);
		} else {
			Background = null;
			Loaded += (_, _) => {
				// XamlRoot is read on Loaded, when the view is attached to a window.
				root = XamlRoot.Content;
				root.AddHandler(PointerPressedEvent, handler, true);
			};
			Unloaded += (_, _) => root?.RemoveHandler(PointerPressedEvent, handler);
		}
	}

	public void paint(Windows.UI.Color? color = null)
	{
		overlay.backgroundColor = color ?? ColorAcheron.clear;
	}

	readonly PointerEventHandler handler;
	UIElement root;

	void pressed(object sender, PointerRoutedEventArgs e)
	{
		// Position is relative to this view, so the bounds test starts at 0,0.
		var point = e.GetCurrentPoint(this).Position;
		if (isHidden || !new Windows.Foundation.Rect(0, 0, width, height).Contains(point)) return;
		// A press landing on a view drawn over the wire is part of the page ABOVE it
		// (a picker, a field) -- not a dismissal.
		if (Children.Any((child) => !ReferenceEquals(child, overlay) && !child.isHidden && child.frame.Contains(point))) return;
		onTrip();
		// Only a blocking wire consumes the press, so a non-blocking one leaves it for the views
		// it landed on.
		if (blocking) e.Handled = true;
	}

	public override void layoutSubviews()
	{
		overlay.topLeft(0, 0, width, height);
	}
}
