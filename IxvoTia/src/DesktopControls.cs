/*
 * Provides shared styling and layout for the rows of a desktop account list. DesktopAccountRow
 * holds the common text height, pen and button styling. It also holds a fixed trailing action
 * column sized to the widest localized action title, and that width is cached until the localized
 * titles change. DesktopValueCell shows a label, a value and an optional action button.
 * DesktopUsageCell shows a label, a value and an Add button, plus a progress track and a renewal
 * line. Both cells right-align their values against valueTrailingInset, so values in different
 * rows line up whichever button a row shows.
 */
using System;
using System.Linq;

namespace IxvoTia
{
	/// Shared typography and sizing for the account list.
	static class DesktopAccountRow
	{
		public static double textHeight => Acheron.Units.s(18);
		public static double buttonGap => Acheron.Units.s(10);

		/// <summary>
		/// A new Pen is built on each read, so it picks up the current theme color and scale.
		/// </summary>
		public static Acheron.Pen pen => new(
			FontDaltalia.regular(13 * Acheron.Units.S),
			Theme.textTitle,
			Acheron.Alignment.center);

		/// Action labels differ in width, so the widest measured title is cached per set of localized titles.
		static (string title, double width)? cachedColumn;
		static readonly string[] textActions = {"Edit", "Add", "Add more", "Verify", "Manage", "Upgrade", "Change"};

		public static double actionColumnWidth
		{
			get
			{
				// Titles are localized on every read. Joining them with "|" gives a key that
				// changes when the language changes, which forces a remeasure.
				var titles = textActions.Select(title => Acheron.StringAcheron.localized(title)).ToArray();
				var key = string.Join("|", titles);
				if (cachedColumn is {} cached && cached.title == key)
					return cached.width;
				// Each candidate is the text width plus 16 units of padding, the same formula that
				// size uses for text buttons.
				var width = titles.Max(title => pen.size(title).Width + Acheron.Units.s(16));
				cachedColumn = (key, width);
				return width;
			}
		}

		/// Fixed right action column, so values align.
		public static double valueTrailingInset => ScreenSettings.rowInset + actionColumnWidth + buttonGap;

		/// <summary>
		/// The title is shown only when there is no symbol, but it is always set as the automation
		/// name, so icon-only buttons still have an accessible name. The fill blends 8% of the
		/// title color into the control background.
		/// </summary>
		public static void style(Acheron.AEButton button, string title, Acheron.Image symbol)
		{
			button.title = symbol == null ? title : null;
			button.image = symbol;
			button.imageSize = Acheron.Units.s(13);
			button.pen = pen;
			button.tintColor = Theme.textTitle;
			button.fillColor = Acheron.ColorAcheron.blend(Theme.backControl, Theme.textTitle, 0.08);
			button.radius = Acheron.Units.s(8);
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, title);
		}

		/// <summary>
		/// Symbol buttons are 13 + 16 units wide. Text buttons are the measured title plus 16, and
		/// a null title is measured as empty, giving 16. The height is always 24 units.
		/// </summary>
		public static Windows.Foundation.Size size(Acheron.AEButton button)
		{
			var width = button.image != null
				? Acheron.Units.s(13) + Acheron.Units.s(16)
				: pen.size(button.title ?? "").Width + Acheron.Units.s(16);
			return new(width, Acheron.Units.s(24));
		}
	}

	/// <summary>
	/// Row with a label, a trailing-aligned value and an optional button, whose handler is held in
	/// the action field.
	/// </summary>
	class DesktopValueCell : DMTableViewCell
	{
		public readonly Acheron.Label label;
		public readonly Acheron.Label valueLabel;
		public readonly Acheron.AEButton button;
		System.Action action;

		public DesktopValueCell() : base(Acheron.AETableViewCell.Style.@default)
		{
			label = new(null);
			valueLabel = new(null);
			button = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
			button.isHidden = true;
			// The button calls whatever the field holds at tap time, so setAction swaps handlers
			// on reused cells without stacking actions.
			button.addAction(() => action?.Invoke());
			Acheron.ViewAcheron.addSubview(this, label);
			Acheron.ViewAcheron.addSubview(this, valueLabel);
			Acheron.ViewAcheron.addSubview(this, button);
		}

		public void setAction(string title, Acheron.Image symbol, System.Action action)
		{
			this.action = action;
			// The button is visible only when both a title and an action are given. With a null
			// title, the previous styling stays on the hidden button.
			button.isHidden = title == null || action == null;
			if (title != null)
				DesktopAccountRow.style(button, title, symbol);
			setNeedsLayout();
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			var rowHeight = DesktopAccountRow.textHeight;
			var buttonSize = DesktopAccountRow.size(button);
			button.right(-ScreenSettings.rowInset, 0, buttonSize.Width, buttonSize.Height);
			label.pen = new Acheron.Pen(FontDaltalia.regular(13 * Acheron.Units.S), Theme.textSubtle, Acheron.Alignment.natural);
			// The label is as wide as its measured text rounded up, capped at half the cell width.
			var labelWidth = Math.Min(Math.Ceiling(label.pen.size(label.text ?? "").Width), Acheron.ViewAcheron.width(this) / 2);
			label.left(ScreenSettings.rowInset, 0, labelWidth, rowHeight);
			// Values align to the trailing edge, which is the left side in right-to-left layouts.
			valueLabel.pen = new Acheron.Pen(FontDaltalia.regular(13 * Acheron.Units.S), Theme.textTitle,
				Acheron.Screen.layoutIsRTL ? Acheron.Alignment.left : Acheron.Alignment.right);
			var trailingInset = DesktopAccountRow.valueTrailingInset;
			// The value fills the space between the label and the action column, less a 16-unit
			// gap. At scale 1 with a 400-wide cell, a rowInset of 16, a trailingInset of 100 and
			// an 80-wide label, that is 400 − 100 − 16 − 80 − 16 = 188.
			valueLabel.right(-trailingInset, 0, Acheron.ViewAcheron.width(this) - trailingInset - ScreenSettings.rowInset - labelWidth - Acheron.Units.s(16), rowHeight);
		}
	}

	/// <summary>
	/// Usage row with a title, a value and an Add button on a top line, a track whose fill shows
	/// ratio, and a renewal line below.
	/// </summary>
	class DesktopUsageCell : DMTableViewCell
	{
		public readonly Acheron.Label valueLabel;
		public readonly Acheron.Label renewalLabel;
		public readonly Acheron.AEButton addButton;
		public readonly Acheron.ColorView track;
		double ratioValue;
		bool showsGaugeValue;
		public System.Action onAdd;
		readonly Acheron.Label label;
		readonly Acheron.ColorView fill;

		/// <summary>
		/// Setting ratio schedules a layout. The fill width is ratio times the track width, used as
		/// given: 0.25 on a 300-wide track gives 75.
		/// </summary>
		public double ratio
		{
			get => ratioValue;
			set
			{
				ratioValue = value;
				setNeedsLayout();
			}
		}

		/// <summary>
		/// This flag moves only the top line. The track and the renewal label are still laid out at
		/// fixed offsets.
		/// </summary>
		public bool showsGauge
		{
			get => showsGaugeValue;
			set
			{
				showsGaugeValue = value;
				setNeedsLayout();
			}
		}

		public string title
		{
			get => label.text ?? "";
			set => label.text = value;
		}

		public DesktopUsageCell() : base(Acheron.AETableViewCell.Style.@default)
		{
			valueLabel = new(null);
			renewalLabel = new(null);
			addButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
			track = new(Acheron.ColorAcheron.clear);
			showsGaugeValue = true;
			label = new(null);
			fill = new(Acheron.ColorAcheron.clear);
			DesktopAccountRow.style(addButton, Acheron.StringAcheron.localized("Add"), null);
			addButton.addAction(() => onAdd?.Invoke());
			Acheron.ViewAcheron.addSubview(this, label);
			Acheron.ViewAcheron.addSubview(this, valueLabel);
			Acheron.ViewAcheron.addSubview(this, renewalLabel);
			Acheron.ViewAcheron.addSubview(this, track);
			Acheron.ViewAcheron.addSubview(this, addButton);
			Acheron.ViewAcheron.addSubview(track, fill);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			// Colors are set on every layout pass, so a theme change shows up at the next layout.
			Acheron.ViewAcheron.set_backgroundColor(track, Theme.backMain);
			Acheron.ViewAcheron.set_backgroundColor(fill, ColorMitra.mitraAccent);
			var rowHeight = DesktopAccountRow.textHeight;
			// With the gauge, the top line sits 15 units down. Without it, the line is centered in
			// the cell height.
			var controlY = showsGauge ? Acheron.Units.s(15) : (Acheron.ViewAcheron.height(this) - rowHeight) / 2;
			var buttonSize = DesktopAccountRow.size(addButton);
			// This centers the 24-unit button on the 18-unit text row, an offset of −3.
			addButton.topRight(-ScreenSettings.rowInset, controlY + (rowHeight - buttonSize.Height) / 2, buttonSize.Width, buttonSize.Height);
			label.pen = new Acheron.Pen(FontDaltalia.regular(13 * Acheron.Units.S), Theme.textSubtle, Acheron.Alignment.natural);
			label.topLeft(ScreenSettings.rowInset, controlY, Acheron.ViewAcheron.width(this) / 2, rowHeight);
			valueLabel.pen = new Acheron.Pen(FontDaltalia.regular(13 * Acheron.Units.S), Theme.textTitle,
				Acheron.Screen.layoutIsRTL ? Acheron.Alignment.left : Acheron.Alignment.right);
			valueLabel.topRight(-DesktopAccountRow.valueTrailingInset, controlY, Acheron.ViewAcheron.width(this) / 2, rowHeight);
			track.topLeft(ScreenSettings.rowInset, Acheron.Units.s(44), Acheron.ViewAcheron.width(this) - 2 * ScreenSettings.rowInset, Acheron.Units.s(5));
			track.cornerRadius = Acheron.Units.s(2.5);
			fill.topLeft(0, 0, Acheron.ViewAcheron.width(track) * ratio, Acheron.Units.s(5));
			fill.cornerRadius = Acheron.Units.s(2.5);
			renewalLabel.pen = new Acheron.Pen(FontDaltalia.regular(12 * Acheron.Units.S), Theme.textSubtle, Acheron.Alignment.natural);
			renewalLabel.topLeft(ScreenSettings.rowInset, Acheron.Units.s(57), Acheron.ViewAcheron.width(this) - 2 * ScreenSettings.rowInset, Acheron.Units.s(16));
		}
	}
}
