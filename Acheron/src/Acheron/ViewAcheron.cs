/*
 * Extension members that give XAML elements frame-based geometry, border and corner drawing,
 * animation and view-hierarchy helpers. Per-element state lives in a ConditionalWeakTable, so it
 * lasts only as long as the element. setFrame snaps a rect to device pixels and stores it. On a
 * size change it marks AEViews for layout and reshapes the clip and border, then asks the parent
 * to measure again. The placement helpers work out a rect from the parent's size and mirror x
 * under right-to-left layout before calling setFrame. addSubview records each child's parent in a
 * second weak table, which superview consults first.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using Windows.UI;
using Windows.Foundation;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.Interactions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Acheron
{
	public static class ViewAcheron
	{
		private static readonly ConditionalWeakTable<UIElement, ViewState> states = new();
		/// <summary>
		/// Creates state on first use; read-only getters use TryGetValue instead, so reading never
		/// allocates state.
		/// </summary>
		internal static ViewState state(this UIElement view) => states.GetValue(view, _ => new ViewState());

		/// <summary>
		/// Does nothing unless a border with a color brush exists; the existing brush's color is
		/// changed in place.
		/// </summary>
		internal static void recolorBorder(UIElement view, Func<Color, Color> resolve)
		{
			if (states.TryGetValue(view, out ViewState state) && state.borderShape?.StrokeBrush is CompositionColorBrush brush)
				brush.Color = resolve(brush.Color);
		}

		/// <summary>
		/// Null when no corner radius has created a clip.
		/// </summary>
		internal static Vector2? clipSize(UIElement view) => states.TryGetValue(view, out ViewState state) ? state.clip?.Size : null;
		private static readonly ConditionalWeakTable<UIElement, Panel> parents = new();

		extension(UIElement view)
		{
			// Prefers the Panel recorded by addSubview, falling back to FrameworkElement.Parent.
			public UIElement superview => parents.TryGetValue(view, out Panel parent) ? parent : (view as FrameworkElement)?.Parent as UIElement;

			public Rect frame
			{
				get
				{
					// Never-framed views report an empty rect at the origin.
					return states.TryGetValue(view, out ViewState state) ? state.frame : default;
				}
				set
				{
					view.setFrame(value.X, value.Y, value.Width, value.Height);
				}
			}

			public double width
			{
				get
				{
					// Resolution order: stored frame, then a positive AEView bounds width, then
					// XAML's ActualSize.
					return states.TryGetValue(view, out ViewState state) && state.hasFrame ? state.frame.Width
						: view is AEView equality && equality.bounds.Width > 0 ? equality.bounds.Width : view.ActualSize.X;
				}
			}
			public double height
			{
				get
				{
					return states.TryGetValue(view, out ViewState state) && state.hasFrame ? state.frame.Height
						: view is AEView equality && equality.bounds.Height > 0 ? equality.bounds.Height : view.ActualSize.Y;
				}
			}
			public Size bounds => new(view.width, view.height);
		}

		/// <summary>
		/// Both origins are sums of frames up the superview chain. Example: view origin (10,20),
		/// target (5,5), rect (1,1,4,4) gives (6,16,4,4).
		/// </summary>
		public static Rect convert(this UIElement view, Rect rect, UIElement to)
		{
			Point origin = view.windowOrigin;
			Point target = to.windowOrigin;
			return new Rect(rect.X + origin.X - target.X, rect.Y + origin.Y - target.Y, rect.Width, rect.Height);
		}

		extension(UIElement view)
		{
			private Point windowOrigin
			{
				get
				{
					double x = 0;
					double y = 0;
					// Elements without stored state add 0; a ScrollViewer's scroll offset is
					// subtracted because its content is shifted by that amount.
					for (UIElement element = view; element is not null; element = element.superview)
					{
						x += element.frame.X;
						y += element.frame.Y;
						if (element is ScrollViewer scroll)
						{
							x -= scroll.HorizontalOffset;
							y -= scroll.VerticalOffset;
						}
					}
					return new Point(x, y);
				}
			}
			internal Rect presentationFrame
				=> states.TryGetValue(view, out ViewState state) ? state.presentation ?? state.frame : default;
		}

		public static void setFrame(this UIElement view, double x, double y, double width, double height)
		{
			double scale = Screen.rasterScale;
			// Edges are rounded rather than origin and size, so views that share an edge stay
			// flush. Example: scale 1.5, x 0.5, width 1 gives left 1/1.5 ≈ 0.667, right 2/1.5 ≈
			// 1.333.
			double left = Math.Floor(x * scale + .5) / scale;
			double top = Math.Floor(y * scale + .5) / scale;
			double right = Math.Floor((x + width) * scale + .5) / scale;
			double bottom = Math.Floor((y + height) * scale + .5) / scale;
			// A positive width that rounds to nothing keeps one device pixel.
			if (right == left && width > 0) right = left + 1 / scale;
			if (bottom == top && height > 0) bottom = top + 1 / scale;
			// NaN coordinates become 0; NaN or negative sizes become 0, because the > 0 test fails
			// for them.
			Rect value = new(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top,
				right - left > 0 ? right - left : 0, bottom - top > 0 ? bottom - top : 0);
			ViewState state = ViewAcheron.state(view);
			if (state.hasFrame && state.frame == value) return;   // UIKit diffs already-set values
			// Moves alone skip relayout and reshaping; only a size change or the first frame
			// triggers them.
			bool size = !state.hasFrame || state.frame.Width != value.Width || state.frame.Height != value.Height;
			state.frame = value;
			state.hasFrame = true;
			if (size)
			{
				if (view is AEView element)
				{
					element.needsLayout = true;
					element.didResize();
				}
				// presented geometry follows frame; an in-flight animation owns it until it settles.
				if (state.presentation is null) state.shape(value.Width, value.Height, state.cornerRadius);
			}
			// Invalidation is skipped while the parent reports isLayingOut, since that pass is
			// already placing its children.
			if (view.superview is AEView parent && !parent.isLayingOut)
				parent.InvalidateMeasure();
		}
		private static void place(this UIElement view, double x, double y, double width, double height, bool overrideLTR)
		{
			// In right-to-left layout, x counts from the parent's right. Example: parent 300,
			// width 50, x 10 gives a left of 240.
			if (!Screen.layoutIsRTL | overrideLTR) view.setFrame(x, y, width, height);
			else view.setFrame(view.parentWidth - width - x, y, width, height);
		}

		extension(UIElement view)
		{
			// Views without a superview measure against the screen.
			private double parentWidth => view.superview is UIElement parent ? parent.width : Screen.width;
			private double parentHeight => view.superview is UIElement parent ? parent.height : Screen.height;
		}

		/// <summary>
		/// -1 means keep the current size on that axis.
		/// </summary>
		private static double w(this UIElement view, double width) => width == -1 ? view.width : width;
		private static double h(this UIElement view, double height) => height == -1 ? view.height : height;
		public static void center(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double width_ = view.w(width), height_ = view.h(height);
			// Example: parent 200×100, view 50×20, dx 0 gives (75,40).
			place(view, (view.parentWidth - width_) / 2 + dx, (view.parentHeight - height_) / 2 + dy, width_, height_, overrideLTR);
		}
		public static void right(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double width_ = view.w(width), height_ = view.h(height);
			place(view, view.parentWidth - width_ + dx, (view.parentHeight - height_) / 2 + dy, width_, height_, overrideLTR);
		}
		public static void left(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double height_ = view.h(height);
			// dx offsets from the leading edge, and the view is centered vertically.
			place(view, dx, (view.parentHeight - height_) / 2 + dy, view.w(width), height_, overrideLTR);
		}
		public static void top(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double width_ = view.w(width);
			place(view, (view.parentWidth - width_) / 2 + dx, dy, width_, view.h(height), overrideLTR);
		}
		public static void bottom(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double width_ = view.w(width), height_ = view.h(height);
			place(view, (view.parentWidth - width_) / 2 + dx, view.parentHeight - height_ + dy, width_, height_, overrideLTR);
		}
		public static void topLeft(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			place(view, dx, dy, view.w(width), view.h(height), overrideLTR);
		}
		public static void topRight(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double width_ = view.w(width);
			place(view, view.parentWidth - width_ + dx, dy, width_, view.h(height), overrideLTR);
		}
		public static void bottomLeft(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double height_ = view.h(height);
			place(view, dx, view.parentHeight - height_ + dy, view.w(width), height_, overrideLTR);
		}
		public static void bottomRight(this UIElement view, double dx = 0, double dy = 0, double width = -1, double height = -1, bool overrideLTR = false)
		{
			double width_ = view.w(width), height_ = view.h(height);
			place(view, view.parentWidth - width_ + dx, view.parentHeight - height_ + dy, width_, height_, overrideLTR);
		}

		extension(UIElement view)
		{
			// Under right-to-left layout, the leading edge is the distance from the parent's right
			// side.
			public double leadingEdge => Screen.layoutIsRTL ? view.parentWidth - view.frame.Right : view.frame.Left;
			public double trailingEdge => Screen.layoutIsRTL ? view.parentWidth - view.frame.Left : view.frame.Right;
			public double topEdge => view.frame.Top;
			public double bottomEdge => view.frame.Bottom;
			public bool isHidden
			{
				get => view.Visibility != Visibility.Visible;
				// Collapsed, so XAML gives the element no layout space.
				set => view.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
			}
			public double alpha
			{
				// When the state holds its own alpha, reads and writes go there and Opacity is
				// left alone.
				get => states.TryGetValue(view, out ViewState state) && state.alpha is double alpha ? alpha : view.Opacity;
				set
				{
					if (states.TryGetValue(view, out ViewState state) && state.alpha.HasValue)
						state.alpha = value;
					else view.Opacity = value;
				}
			}
			public bool isUserInteractionEnabled
			{
				get => view.IsHitTestVisible;
				set => view.IsHitTestVisible = value;
			}
			public Color? backgroundColor
			{
				get
				{
					// Only solid brushes on panels, controls and borders report a color;
					// everything else gives null.
					return (view is Panel panel ? panel.Background
						: view is Control control ? control.Background
						: view is Border border ? border.Background
						: null) is SolidColorBrush solid ? solid.Color : null;
				}
				set
				{
					// Null is stored as a Transparent brush, so the getter then returns
					// Transparent, not null.
					Brush brush = new SolidColorBrush(value ?? Microsoft.UI.Colors.Transparent);
					if (view is Panel panel) panel.Background = brush;
					else if (view is Control control) control.Background = brush;
					else if (view is Border border) border.Background = brush;
				}
			}
			public double cornerRadius
			{
				get
				{
					return states.TryGetValue(view, out ViewState state) ? state.cornerRadius : 0;
				}
				set
				{
					ViewState state = ViewAcheron.state(view);
					state.cornerRadius = value;
					Visual visual = ElementCompositionPreview.GetElementVisual(view);
					// Zero or negative removes the rounded clip entirely; a positive value builds
					// it once and then reuses it.
					if (value <= 0)
					{
						visual.Clip = null;
						state.clip = null;
					}
					else if (state.clip is null) // composition shapes replace the corners, but hit testing stays rectangular.
					{
						state.clip = visual.Compositor.CreateRoundedRectangleGeometry();
						visual.Clip = visual.Compositor.CreateGeometricClip(state.clip);
					}
					// Reshaping is deferred while an animation owns the presentation.
					if (state.presentation is null) state.shape(view.width, view.height, value);
				}
			}
			public double borderWidth
			{
				get
				{
					return states.TryGetValue(view, out ViewState state) ? state.borderWidth : 0;
				}
				set
				{
					ViewState state = view.borderState;
					state.borderWidth = value;
					// Composition takes float thickness.
					state.borderShape.StrokeThickness = (float)value;
					if (state.presentation is null) state.shape(view.width, view.height, state.cornerRadius);
				}
			}
			public Color borderColor
			{
				get
				{
					return states.TryGetValue(view, out ViewState state) && state.borderShape?.StrokeBrush is CompositionColorBrush brush
						? brush.Color : ColorAcheron.clear;
				}
				set
				{
					ViewState state = view.borderState;
					// Each set creates a new composition brush.
					state.borderShape.StrokeBrush = state.borderVisual.Compositor.CreateColorBrush(value);
				}
			}
			private ViewState borderState
			{
				get
				{
					ViewState state = ViewAcheron.state(view);
					// The border visual is built once, on first border access, and reused
					// afterwards.
					if (state.borderVisual is not null) return state;
					Compositor compositor = ElementCompositionPreview.GetElementVisual(view).Compositor;
					state.border = compositor.CreateRoundedRectangleGeometry();
					state.borderShape = compositor.CreateSpriteShape(state.border);
					state.borderVisual = compositor.CreateShapeVisual();
					state.borderVisual.Shapes.Add(state.borderShape);
					// Attached as the element's composition child visual, drawn with the element.
					ElementCompositionPreview.SetElementChildVisual(view, state.borderVisual);
					return state;
				}
			}
		}

		public static void removeFromSuperview(this UIElement view)
		{
			// The recorded parent is forgotten even when the superview is not a Panel.
			if (view.superview is Panel parent) parent.Children.Remove(view);
			parents.Remove(view);
		}

		private static readonly ConditionalWeakTable<UIElement, Dictionary<string, CompositionAnimation>> offscreenAnimations = new();
		public static void startAnimation(this UIElement view, string property, CompositionAnimation animation)
		{
			Visual visual = ElementCompositionPreview.GetElementVisual(view);
			visual.StartAnimation(property, animation);
			// Loaded FrameworkElements and other element types need no retry.
			if (view is not FrameworkElement element || element.IsLoaded) return;
			Dictionary<string, CompositionAnimation> started = offscreenAnimations.GetOrCreateValue(view);
			// A later call for the same property overwrites this entry, so the earlier retry sees
			// a different reference and does nothing.
			started[property] = animation;
			RoutedEventHandler onLoaded = null;
			onLoaded = (_, _) =>
			{
				// Unhooks itself so the retry runs at most once.
				element.Loaded -= onLoaded;
				if (!started.TryGetValue(property, out CompositionAnimation current) || !ReferenceEquals(current, animation)) return;
				started.Remove(property);
				// Restarts only if nothing is already animating that property.
				if (visual.TryGetAnimationController(property) is null) visual.StartAnimation(property, animation);
			};
			element.Loaded += onLoaded;
		}
		public static void addAction(this UIElement view, Action action)
		{
			// Marked handled so ancestors' Tapped handlers do not also run.
			view.Tapped += (_, args) => { args.Handled = true; action(); };
		}
		public static void addAction(this UIElement view, Action<Point> action)
		{
			// The point is relative to the view itself.
			view.Tapped += (_, args) => { args.Handled = true; action(args.GetPosition(view)); };
		}

		extension(Panel panel)
		{
			public IList<UIElement> subviews => panel.Children;
		}

		public static void addSubview(this Panel panel, UIElement view)
		{
			// Detaching first matters because a XAML element can have only one parent.
			view.removeFromSuperview();
			panel.Children.Add(view);
			parents.AddOrUpdate(view, panel);
		}
		public static void insertSubview(this Panel panel, UIElement view, int at)
		{
			view.removeFromSuperview();
			// at is an index into Children, which also sets z-order; later children draw on top.
			panel.Children.Insert(at, view);
			parents.AddOrUpdate(view, panel);
		}
		public static void bringSubviewToFront(this Panel panel, UIElement view)
		{
			int index = panel.Children.IndexOf(view);
			// Absent views and views already last are left untouched.
			if (index >= 0 && index != panel.Children.Count - 1)
				panel.Children.Move((uint)index, (uint)(panel.Children.Count - 1));
		}
		public static void sendSubviewToBack(this Panel panel, UIElement view)
		{
			int index = panel.Children.IndexOf(view);
			// index > 0 skips both absent (-1) and already-first views.
			if (index > 0) panel.Children.Move((uint)index, 0);
		}
	}
}
