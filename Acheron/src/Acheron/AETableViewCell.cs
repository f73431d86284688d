/*
 * Lays out a table row in an AEView: a title label, a detail label and a trailing accessory,
 * arranged by the style fixed at construction. Setting accessoryType or accessoryView decides
 * whether the glyph or the custom view is shown and calls setNeedsLayout. layoutSubviews then
 * reserves the accessory's width at the right edge and splits what is left between the labels
 * according to the style.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Acheron
{
	using Windows.UI;

	/// <summary>
	/// A single table row. A cell may carry an accessory view in place of its accessory glyph,
	/// and is otherwise laid out in one of the standard cell styles.
	/// </summary>
	public class AETableViewCell: AEView
	{
		public enum Style
		{
			@default, value1, subtitle
		}

		public enum Accessory
		{
			none, disclosureIndicator, checkmark, externalLink
		}

		public readonly Style cellStyle;

		public readonly Label textLabel = new Label();
		public readonly Label detailTextLabel = new Label();
		private readonly FontIcon accessoryIcon = new FontIcon {
			FontFamily = new FontFamily("Segoe Fluent Icons"), IsHitTestVisible = false };

		private Accessory _accessoryType;
		private Windows.UI.Color _accessoryTint;
		private UIElement _accessoryView;

		/// <summary>
		/// Margin between the cell's edges and its content.
		/// </summary>
		public double horizontalInset = Screen.s(16);

		/// <summary>
		/// The detail label is hidden for the default style, uses a smaller font for subtitle and
		/// is right-aligned for value1. Tint and accessory type go through their property setters
		/// so the icon's brush, glyph and visibility are set from the start.
		/// </summary>
		public AETableViewCell(Style cellStyle = Style.@default)
		{
			this.cellStyle = cellStyle;
			Background = null;
			foreach (UIElement child in new UIElement[] { textLabel, detailTextLabel, accessoryIcon })
				Children.Add(child);
			textLabel.pen = new Pen(Font.system(17 * Units.S), color: Color.black);
			detailTextLabel.pen = new Pen(Font.system(
				cellStyle == Style.subtitle ? (13) * Units.S : 17 * Units.S),
				color: Color.rgb(0x8E8E93), alignment: cellStyle == Style.value1 ?
					Alignment.right : Alignment.left);
			detailTextLabel.isHidden = cellStyle == Style.@default;
			accessoryTint = Color.rgb(0x8E8E93);
			accessoryType = Accessory.none;
		}

		public Accessory accessoryType
		{
			get => _accessoryType;
			set {
				_accessoryType = value;
				accessoryIcon.Glyph = value == Accessory.checkmark ? "\xE73E" :
					Screen.layoutIsRTL ? "\ue76b" : "\ue76c";
				// The glyph is hidden whenever a custom accessory view is set, so the view takes
				// the glyph's place.
				accessoryIcon.isHidden = value == Accessory.none || accessoryView != null;
				setNeedsLayout();
			}
		}

		public Windows.UI.Color accessoryTint
		{
			get => _accessoryTint;
			set {
				_accessoryTint = value;
				accessoryIcon.Foreground = new SolidColorBrush(value);
			}
		}

		public override void recolor(System.Func<Color, Color> resolve)
		{
			_accessoryTint = resolve(_accessoryTint);
		}

		public UIElement accessoryView
		{
			get => _accessoryView;
			set {
				// The previous view is removed before the new one is added, so the cell holds at
				// most one accessory view.
				_accessoryView?.removeFromSuperview();
				_accessoryView = value;
				if (value != null)
					this.addSubview(value);
				// Assigning the type to itself reruns its setter, which checks the icon's
				// visibility against the new view and requests layout.
				accessoryType = accessoryType;
			}
		}

		/// <summary>
		/// A custom view reserves 52 scaled units, a glyph 24 and no accessory 0.
		/// </summary>
		private double accessoryWidth => accessoryView != null ? Screen.s(52) :
			accessoryType != Accessory.none ? Screen.s(24) : 0;

		public override void layoutSubviews()
		{
			// With Screen.s(x) equal to x, a 375-wide cell with inset 16 and a glyph accessory
			// leaves 375 − 32 − 24 − 8 = 311 for the text.
			var width = this.width - horizontalInset * 2 - accessoryWidth -
				(accessoryWidth > 0 ? Screen.s(8) : 0);
			accessoryIcon.FontSize = Screen.s(accessoryType == Accessory.checkmark ? 16 : 12);
			accessoryIcon.right(-horizontalInset, 0, accessoryWidth, this.height);
			accessoryView?.right(-horizontalInset, 0, accessoryWidth, this.height);
			switch (cellStyle) {
			case Style.value1:
				// The detail text gets its measured width, capped at 60% of the text area, and the
				// title gets the rest minus an 8-unit gap. For example, with 311 available and
				// 250-wide detail text, the detail is capped at 186.6 and the title gets 116.4.
				var detailWidth = Math.Min(
					detailTextLabel.pen.size(detailTextLabel.text ?? "").Width, width * 0.6);
				textLabel.left(horizontalInset, 0, width - detailWidth - Screen.s(8), this.height);
				detailTextLabel.left(horizontalInset + width - detailWidth, 0, detailWidth, this.height);
				break;
			case Style.subtitle:
				// The two lines meet at height/2 + 1. In a 60-tall cell the title spans 9 to 31
				// and the detail spans 31 to 49.
				textLabel.topLeft(horizontalInset, this.height / 2 - Screen.s(21),
					width, Screen.s(22));
				detailTextLabel.topLeft(horizontalInset, this.height / 2 + Screen.s(1),
					width, Screen.s(18));
				break;
			default: textLabel.left(horizontalInset, 0, width, this.height); break;
			}
		}
	}
}
