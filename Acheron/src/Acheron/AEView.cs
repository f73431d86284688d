using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace Acheron
{
	/// <summary>
	/// Base view: a grid whose children are measured and arranged at their own frames.
	///
	/// `setNeedsLayout` marks layout stale and invalidates measure, so `layoutSubviews` runs on
	/// the next layout pass or whenever the view's size changes; `layoutIfNeeded` runs it at once.
	/// </summary>
	public class AEView: Grid
	{
		internal Size bounds;
		/// <summary>
		/// needsLayout starts true so the first pass with a frame always runs layoutSubviews.
		/// </summary>
		internal bool isLayingOut, needsLayout = true, drawnDark = Screen.isDark;

		public virtual double contentHeight {
			get;
			set;
		}

		// The toolkit's UIElement extension members, callable bare inside a view's own code.
		public double width => ((UIElement)this).width;
		public double height => ((UIElement)this).height;
		public bool isHidden { get => ((UIElement)this).isHidden; set => ((UIElement)this).isHidden = value; }
		public double alpha { get => ((UIElement)this).alpha; set => ((UIElement)this).alpha = value; }
		public Color? backgroundColor { get => ((UIElement)this).backgroundColor; set => ((UIElement)this).backgroundColor = value; }
		public double cornerRadius { get => ((UIElement)this).cornerRadius; set => ((UIElement)this).cornerRadius = value; }
		public double borderWidth { get => ((UIElement)this).borderWidth; set => ((UIElement)this).borderWidth = value; }
		public Color borderColor { get => ((UIElement)this).borderColor; set => ((UIElement)this).borderColor = value; }
		public ViewTransform transform { get => ((UIElement)this).transform; set => ((UIElement)this).transform = value; }
		public void addSubview(UIElement view) => ((Panel)this).addSubview(view);
		public void insertSubview(UIElement view, int at) => ((Panel)this).insertSubview(view, at);
		public void bringSubviewToFront(UIElement view) => ((Panel)this).bringSubviewToFront(view);
		public void addAction(Action action) => ((UIElement)this).addAction(action);

		public AEView()
		{
			Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
			UseLayoutRounding = false;
			Loaded += (_, _) => {
				// A view that was off screen when the appearance changed catches up its colors
				// once it is loaded again.
				if (drawnDark != Screen.isDark) // the device's appearance changed while this was elsewhere
					DynamicColor.catchUp(this);
			};
		}

		public virtual void layoutSubviews()
		{
		}

		protected internal virtual void didResize()
		{
		}

		public virtual void recolor(Func<Color, Color> resolve)
		{
		}

		/// <summary>
		/// Marks layout stale and invalidates measure, so `layoutSubviews` runs on the next pass.
		/// A no-op while a layout pass is already running, which is what stops layout from
		/// feeding back into itself.
		/// </summary>
		public void setNeedsLayout()
		{
			if (isLayingOut) {
				return;
			}
			needsLayout = true;
			InvalidateMeasure();
		}

		/// <summary>
		/// Runs `layoutSubviews` now, for a reading that cannot wait for the next tick.
		/// </summary>
		public void layoutIfNeeded()
		{
			// Without a frame there is no size to lay out at, so only the framework pass runs.
			if (this.state().hasFrame) {
				layout(new Size(this.width, this.height));
			}
			UpdateLayout();
		}

		internal void layoutPending()
		{
			if (needsLayout && this.state().hasFrame) {
				layout(new Size(this.width, this.height));
			}
		}

		private void layout(Size size)
		{
			// A change in size forces layout even if nothing marked it stale.
			if (size != bounds) {
				bounds = size;
				needsLayout = true;
			}
			if (!needsLayout) {
				return;
			}
			needsLayout = false;
			// isLayingOut stays set for the whole pass so setNeedsLayout calls from layoutSubviews
			// are dropped; finally clears it even if layoutSubviews throws.
			isLayingOut = true;
			try {
				layoutSubviews();
			} finally {
				isLayingOut = false;
			}
		}

		Size? measuredAt;

		protected override Size MeasureOverride(Size availableSize)
		{
			// Layout runs at measure time only when both dimensions are bounded; an unbounded
			// measure reports zero width and contentHeight in place of the infinite side.
			var bounded = !double.IsInfinity(availableSize.Width) && !double.IsInfinity(availableSize.Height);
			measuredAt = bounded ? availableSize : null;
			if (bounded) {
				layout(availableSize);
			}
			foreach (UIElement child in Children) {
				var frame = child.presentationFrame;
				// Children are measured at their own frames, not at the space the parent was
				// given.
				child.Measure(new Size(frame.Width, frame.Height));
			}
			return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
				double.IsInfinity(availableSize.Height) ? contentHeight : availableSize.Height);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// A final size within one raster pixel of the measured size is taken as the
			// measured size, so rounding does not cause a second layout pass.
			var tolerance = 1.0 / Screen.rasterScale + 0.001;
			// Measured and arranged sizes a fraction of a pixel apart would otherwise look like a
			// resize; e.g. at raster scale 2 the tolerance is 0.501.
			layout(measuredAt is Size measured
				&& Math.Abs(finalSize.Width - measured.Width) <= tolerance
				&& Math.Abs(finalSize.Height - measured.Height) <= tolerance
				? measured : finalSize);
			foreach (UIElement child in Children) {
				var frame = child.presentationFrame;
				// Each child is measured again at its frame, since layoutSubviews may have just
				// moved it.
				child.Measure(new Size(frame.Width, frame.Height));
				child.Arrange(frame);
			}
			return finalSize;
		}
	}

	/// <summary>
	/// A view filled with a flat background `color`.
	/// </summary>
	public class ColorView: AEView
	{
		public ColorView(Color color)
		{
			this.backgroundColor = color;
		}
	}
}
