using Acheron;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace IxvoTia;

// Mirroring primitives: layouts are written left-start and mirrored within
// their parent's coordinate space under RTL.
public static class ViewRTL
{
	extension(UIElement view)
	{
		// The direction is app-wide, from Screen, not from this element's own FlowDirection.
		public bool isRTL => Screen.layoutIsRTL;
	}

	// A left-start x delta, negated under RTL, so "push this inward by n" is
	// written once for both directions.
	public static double rtl(this UIElement view, double dx) => Screen.layoutIsRTL ? -dx : dx;

	extension(UIElement view)
	{
		// The frame in left-start coordinates, mirrored within the superview's
		// (or the screen's) width under RTL.
		public Rect frameRTL
		{
			get
			{
				if (!Screen.layoutIsRTL) return ViewAcheron.get_frame(view);
				var rect = ViewAcheron.get_frame(view);
				double containerWidth = ViewAcheron.get_superview(view) is { } superview ? ViewAcheron.get_width(superview) : Screen.width;
				// The container is the superview's width, or the screen's when it has none; the
				// getter and setter use the same width so they stay inverse.
				return rect.mirrored(containerWidth);
			}
			set => ViewAcheron.set_frame(view, Screen.layoutIsRTL ? value.mirrored(ViewAcheron.get_superview(view) is { } superview ? ViewAcheron.get_width(superview) : Screen.width) : value);
		}
	}

	// Mirror a left-start Rect in its parent's coordinate space
	public static Rect mirrored(this Rect rect, double containerWidth)
	{
		// For example, x=10 and width=30 in a 100-wide container give x=60; mirroring twice
		// returns the original.
		return new Rect(
			containerWidth - rect.X - rect.Width,
			rect.Y,
			rect.Width,
			rect.Height);
	}

	extension(CornerRadius corners)
	{
		// WinUI's corner properties are physical, so left and right corners swap.
		public CornerRadius mirroredHorizontally
		{
			get
			{
				// Bottom corners use the opposite argument order from the constructor, (topLeft,
				// topRight, bottomRight, bottomLeft).
				return new CornerRadius(corners.TopRight, corners.TopLeft, corners.BottomLeft, corners.BottomRight);
			}
		}
	}

	extension(FrameworkElement)
	{
		public static bool isRTL => Screen.layoutIsRTL;
	}
}
