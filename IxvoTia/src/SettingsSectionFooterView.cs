/*
 * Shows a multi-line grey note under a settings section. Static members measure the note with the
 * same pen and widths that layout uses, so a caller can size the view before laying it out. Its
 * width is the table width minus two card insets, and the text is narrower again by two row
 * insets.
 */
using System;
using Acheron;
using static Acheron.Units;

namespace IxvoTia
{
	public class SettingsSectionFooterView: AEView
	{
		/// <summary>
		/// Fixed at construction; layoutSubviews uses it rather than this view's current width.
		/// </summary>
		readonly double noteWidth;
		public readonly Label label = new (null, null!) { numberOfLines = 0, verticalAlignment = Label.VerticalPlacement.top };

		public SettingsSectionFooterView(string note, double width) {
			noteWidth = width;
			label.text = note;
			this.addSubview(label);
		}

		public SettingsSectionFooterView(string note, AETableView tableView)
			: this(note, width(tableView)) {}

		public override void layoutSubviews() {
			label.pen = pen;
			// Text sits 6 below the top and is measured like height(), leaving 14 of its 20 margin
			// below the text.
			label.top(0, s(6), noteWidth - 2 * ScreenSettings.rowInset, Math.Ceiling(pen.size(label.text ?? "", noteWidth - 2 * ScreenSettings.rowInset).Height));
		}

		/// <summary>
		/// A new Pen on each access, so font scale and theme are read at the time it is used.
		/// </summary>
		public static Pen pen => new (FontDaltalia.regular(13 * S), Theme.textSubtle);

		//  The height to give the view: the note's own height plus its margins.

		public static double height(string note, double width) =>
		Math.Ceiling(pen.size(note, width - 2 * ScreenSettings.rowInset).Height) + s(20);

		public static double height(string note, AETableView tableView) =>
		height(note, width(tableView));

		public static double width(AETableView tableView) =>
		tableView.width - 2 * tableView.cardInset;
	}
}
