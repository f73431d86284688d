/*
 * A table cell that shows a title above a stack of subtitle/value pairs called windows, where an
 * empty subtitle or value takes zero height. load reuses a growing pool of label pairs and hides
 * the extras. layoutSubviews and the static rowHeight both get per-window heights from rows and
 * use the same spacing, so the height the table reserves matches the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
	public class ContactDetailCell : DMTableViewCell
	{

		public void load(string title, IReadOnlyList<Window> windows)
		{
			nameLabel.text = title;
			this.windows = windows;
			// Labels are only ever added, never removed, so a reused cell keeps its largest pool
			// and hides what it does not need.
			ensureWindowLabels(windows.Count);

			// The loop runs over every pooled label, not only the current windows, so labels left
			// from an earlier, longer load are hidden and cleared.
			for (int i = 0; i < subtitleLabels.Count; i++)
			{
				var visible = i < windows.Count;
				subtitleLabels[i].isHidden = !visible;
				valueLabels[i].isHidden = !visible;
				subtitleLabels[i].text = visible ? windows[i].subtitle : null;
				valueLabels[i].text = visible ? windows[i].value : null;
			}

			setNeedsLayout();
		}

		void ensureWindowLabels(int count)
		{
			while (subtitleLabels.Count < count)
			{
				var subtitleLabel = new Label();
				this.addSubview(subtitleLabel);
				subtitleLabels.Add(subtitleLabel);

				var valueLabel = new Label() { numberOfLines = 0 };
				this.addSubview(valueLabel);
				valueLabels.Add(valueLabel);
			}
		}

		readonly Label nameLabel = new Label();
		readonly List<Label> subtitleLabels = new List<Label>();
		readonly List<Label> valueLabels = new List<Label>();
		IReadOnlyList<Window> windows = Array.Empty<Window>();

		public ContactDetailCell() : base(default(AETableViewCell.Style))
		{
			this.addSubview(nameLabel);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();

			var textWidth = this.width - 2.0 * ScreenSettings.rowInset;
			nameLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left);
			nameLabel.topLeft(ScreenSettings.rowInset, Units.s(14.0), textWidth, Units.s(18.0));

			// windowRows has one entry per window, and load has already made at least that many
			// label pairs; before any load, windows is empty and the loop does nothing.
			var windowRows = rows(windows, textWidth);
			for (int i = 0; i < windowRows.Count; i++)
			{
				subtitleLabels[i].pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left);
				valueLabels[i].pen = valuePen;
				// The first subtitle sits 2 units under the title, and each later one sits 8 units
				// under the previous value, matching the sums in rowHeight.
				subtitleLabels[i].topLeft(ScreenSettings.rowInset, i == 0 ? nameLabel.bottomEdge + Units.s(2.0) : valueLabels[i - 1].bottomEdge + Units.s(8.0), textWidth, windowRows[i].subtitleHeight);
				// The 4-unit gap appears only when both subtitle and value have height, so a pair
				// with one empty side does not leave a stray gap.
				valueLabels[i].topLeft(ScreenSettings.rowInset, subtitleLabels[i].bottomEdge + (windowRows[i].subtitleHeight > 0.0 && windowRows[i].valueHeight > 0.0 ? Units.s(4.0) : 0.0), textWidth, windowRows[i].valueHeight);
			}
		}

		static Pen valuePen => new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, Alignment.left);

		public static double rowHeight(IReadOnlyList<Window> windows, double width)
		{
			var windowRows = rows(windows, width - 2.0 * ScreenSettings.rowInset);
			// Example in unscaled units: one window with a subtitle and a one-line value gives 14
			// + 18 + 2, then 16 + 4 + 22, then 14 at the bottom, for 90 in total.
			var height = Units.s(14.0) + Units.s(18.0) + Units.s(2.0);
			for (int i = 0; i < windowRows.Count; i++)
			{
				height += windowRows[i].subtitleHeight;
				if (windowRows[i].subtitleHeight > 0.0 && windowRows[i].valueHeight > 0.0)
					height += Units.s(4.0);
				height += windowRows[i].valueHeight;
				if (i < windowRows.Count - 1)
					height += Units.s(8.0);
			}
			return height + Units.s(14.0);
		}

		static IReadOnlyList<(double subtitleHeight, double valueHeight)> rows(IReadOnlyList<Window> windows, double textWidth)
		{
			// An empty subtitle or value gets height 0. Otherwise a subtitle is 16 units, and a
			// value is its wrapped text height rounded up, with a minimum of 22 units.
			return windows
				.Select(window => (
					subtitleHeight: window.subtitle.Length == 0 ? 0.0 : Units.s(16.0),
					valueHeight: window.value.Length == 0 ? 0.0 : Math.Max(Units.s(22.0), Math.Ceiling(valuePen.size(window.value, textWidth).Height))))
				.ToList();
		}

		public sealed record Window(string subtitle, string value);
	}
}
