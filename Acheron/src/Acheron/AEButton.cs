/*
 * A button view that centers an optional image and title side by side and shades itself with a
 * translucent overlay when the pointer hovers over it or presses it. Pointer events set the
 * hovered and highlighted flags. Every change to those flags, or to isEnabled, goes through shade,
 * which turns them into the overlay's alpha. A tap runs the registered actions unless the button
 * is disabled. Layout measures the image, gap and title, centers them as one group, and rounds the
 * corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Acheron
{
	public class AEButton : AEView
	{
		private bool hovered;
		public double imageSize;
		public readonly Label titleLabel = new Label();
		public readonly ImageView imageView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
		// darkens only while hovered or pressed; disabled buttons are dimmed by alpha.
		private readonly ColorView highlight = new ColorView(ColorAcheron.alpha(ColorAcheron.black, 0.12)) { IsHitTestVisible = false, Opacity = 0 };
		/// <summary>
		/// Runs in the order added; nothing here removes entries.
		/// </summary>
		private readonly List<Action> actions = new List<Action>();
		/// <summary>
		/// disabledAlpha is read only when isEnabled is set, so changing it later does not re-dim a
		/// button that is already disabled.
		/// </summary>
		public double spacing = Units.s(6), disabledAlpha = 0.35;
		public AEButton(string title = null, Image image = null)
		{
			titleLabel.pen = new Pen(Font.system(0));
			this.addSubview(highlight);
			this.addSubview(imageView);
			this.addSubview(titleLabel);
			this.title = title;
			this.image = image;
			PointerEntered += (_, __) => { hovered = true; shade(); };
			// Leaving also clears the pressed look, so dragging off the button un-shades it.
			PointerExited += (_, __) => { hovered = false; isHighlighted = false; };
			// Only a left-button press shows the pressed shade.
			PointerPressed += (_, e) => { if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) isHighlighted = true; };
			PointerReleased += (_, __) => isHighlighted = false;
			PointerCanceled += (_, __) => isHighlighted = false;
			PointerCaptureLost += (_, __) => isHighlighted = false;
			// Marked handled so ancestors' Tapped handlers do not also fire for this tap.
			Tapped += (_, e) => { e.Handled = true; sendActions(); };
		}
		// hidden while empty.
		public string title
		{
			get { return titleLabel.text; }
			set { titleLabel.text = value; titleLabel.isHidden = String.IsNullOrEmpty(value); setNeedsLayout(); }
		}
		public Image image
		{
			get { return imageView.image; }
			set { imageView.image = value; imageView.isHidden = value is null; setNeedsLayout(); }
		}
		public Color? tintColor { get { return imageView.tintColor; } set { imageView.tintColor = value; } }
		public Pen pen { get { return titleLabel.pen; } set { titleLabel.pen = value; setNeedsLayout(); } }
		private Color? constructedColor;
		/// <summary>
		/// Kept apart from backgroundColor because that getter reports Transparent after a null
		/// set; this keeps null as "no fill", so recolor skips such buttons.
		/// </summary>
		public Color? fillColor { get { return constructedColor; } set { constructedColor = value; this.backgroundColor = value; } }
		public override void recolor(Func<Color, Color> resolve) { if (fillColor is Color color) fillColor = resolve(color); }
		/// <summary>
		/// A negative radius, the default, makes layoutSubviews use half the height, giving a pill
		/// shape.
		/// </summary>
		private double radius_ = -1;
		public double radius { get { return radius_; } set { radius_ = value; setNeedsLayout(); } }
		public Color highlightColor
		{
			get { return highlight.backgroundColor ?? ColorAcheron.clear; }
			set { highlight.backgroundColor = value; }
		}
		private bool isEnabled_ = true, isHighlighted_;
		public bool isEnabled { get { return isEnabled_; } set { isEnabled_ = value; this.alpha = value ? 1 : disabledAlpha; shade(); } }
		public bool isHighlighted { get { return isHighlighted_; } set { isHighlighted_ = value; shade(); } }
		public void addAction(Action action) => actions.Add(action);
		public void sendActions()
		{
			if (!isEnabled) return; // UIKit suppresses sends while disabled.
			// Iterates a copy, so an action that adds another action does not break the running
			// loop.
			foreach (Action action in actions.ToList()) action();
		}
		/// <summary>
		/// Disabled always gives 0. Otherwise pressed gives 1 and hovering alone gives 0.5, which
		/// is half of the 12%-black overlay.
		/// </summary>
		private void shade() => highlight.alpha = !isEnabled ? 0 : isHighlighted ? 1 : hovered ? .5 : 0;
		public override void layoutSubviews()
		{
			// Example: width 100, no imageSize (22), spacing 6, title 40 gives x = (100-22-6-40)/2
			// = 16, so the image sits at 16 and the title at 44.
			double size = imageSize > 0 ? imageSize : Units.s(22), image = this.image is null ? 0 : size;
			double gap = this.image is not null && !string.IsNullOrEmpty(this.title) ? spacing : 0,
				title = string.IsNullOrEmpty(this.title) ? 0 : Math.Min(pen.size(this.title).Width, this.width),
				x = (this.width - image - gap - title) / 2;
			this.cornerRadius = radius < 0 ? this.height / 2 : radius;
			highlight.topLeft(width: this.width, height: this.height);
			// left() also centers each child vertically within the button's height.
			imageView.left(dx: x, width: size, height: size);
			titleLabel.left(dx: x + image + gap, width: title, height: this.height);
		}
	}
}
