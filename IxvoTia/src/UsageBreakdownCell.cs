/*
 * Builds a table cell showing credit use. A stacked horizontal bar gives each kind's share of the
 * total, and below it come rows of a colored dot, a title and an amount, with indented item rows
 * under each kind. The public load turns CreditSpend lines into parallel lists and either keeps
 * the top kinds or all of them. The private load then rebuilds every subview and precomputes row
 * indices, which layoutSubviews turns into positions: 28-unit rows under a 42-unit header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Acheron;
using SkiaSharp;
using static Acheron.Units;
using static System.Linq.Enumerable;

namespace IxvoTia {
	/// <summary>
	/// Credit-use breakdown: a stacked bar of each kind's share of the credits,
	/// followed by a row per shown kind and, optionally, item rows under each.
	/// </summary>
internal sealed class UsageBreakdownCell : DMTableViewCell {
        /// <summary>
        /// Each kind's share of the summed credits, in the original kind order.
        /// </summary>
        List<double> fractions = new List<double>();
        /// <summary>
        /// 1 where a segment should be narrowed by 2 units to leave a gap after it, else 0.
        /// </summary>
        List<double> gaps = new List<double>();
        readonly AEView bar = new AEView();
        List<ColorView> segments = new List<ColorView>();
        List<ColorView> dots = new List<ColorView>();
        List<Label> titleLabels = new List<Label>();
        List<Label> percentLabels = new List<Label>();
		List<Label> itemTitles = new List<Label>();
		List<Label> itemValues = new List<Label>();
		/// <summary>
		/// Row index of each shown kind, counting the item rows above it. itemRows holds the row
		/// index of each item.
		/// </summary>
		List<int> lineRows = new List<int>();
		List<int> itemRows = new List<int>();

		public UsageBreakdownCell() : base() {
            this.addSubview(bar);
        }

        public void load(List<CreditSpend> spent, int? top = null) {
            // With top, keeps only kinds with positive credits, ranked by credits descending and
            // capped at top, as indices into spent. Without top, shown stays null and every kind
            // is shown in order.
            var shown = top.HasValue ? (from i in Range(0, spent.Count) where spent[i].credits > 0 orderby spent[i].credits descending select i).Take(top.Value).ToList() : null;
            // With top set, each kind gets an empty item list, so the top view has no item rows.
            load(spent.Select(line => line.kind).ToList(), spent.Select(line => line.credits).ToList(), spent.Select(line => credits(line.credits)).ToList(), spent.Select(line => top.HasValue ? new List<CreditSpend.Item>() : line.items ?? new List<CreditSpend.Item>()).ToList(), shown);
        }

        void load(List<string> kinds, List<double> amounts, List<string> values, List<List<CreditSpend.Item>> items, List<int> shown = null) {
            var total = amounts.Sum();
            // A zero total makes every fraction 0 instead of dividing by zero.
            fractions = amounts.Select(amount => total > 0 ? amount / total : 0).ToList();
            // The last kind and any zero amount get no gap. For example, amounts [5, 0, 3] give
            // gaps [1, 0, 0].
            gaps = amounts.Select((amount, i) => amount > 0 && i < amounts.Count - 1 ? 1.0 : 0).ToList();
            // Views from an earlier load are detached first so repeated loads do not pile up. The
            // bar itself is kept.
            foreach (var view in segments.Concat<AEView>(dots).Concat(titleLabels).Concat(percentLabels).Concat(itemTitles).Concat(itemValues)) view.removeFromSuperview();
            var rows = shown ?? Range(0, kinds.Count).ToList();
            // A shown index past the end of items falls back to an empty list.
            var shownItems = rows.Select(i => i < items.Count ? items[i] : new List<CreditSpend.Item>()).ToList();
            var treeItems = shownItems.SelectMany(line => line).ToList();
            // Each line has one label/count row, followed by its item rows.
			lineRows = rows.Select((line, i) => i + shownItems.Take(i).Sum(lineItems => lineItems.Count)).ToList();
			itemRows = shownItems.SelectMany((line, i) => line.Select((item, j) => lineRows[i] + 1 + j)).ToList();
			itemTitles = treeItems.Select(item => new Label { text = item.name ?? "Removed connector".localized }).ToList();
			itemValues = treeItems.Select(item => new Label { text = credits(item.credits) }).ToList();
			for (int i = 0; i < treeItems.Count; i++) {
				this.addSubview(itemTitles[i]); this.addSubview(itemValues[i]);
			}
            // Segments cover every kind, shown or not, so the bar matches fractions by index,
            // while dots and labels follow rows.
            segments = kinds.Select(kind => new ColorView(color(kind))).ToList();
            foreach (var segment in segments) bar.addSubview(segment);
            dots = rows.Select(i => new ColorView(color(kinds[i]))).ToList();
            titleLabels = rows.Select(i => new Label { text = title(kinds[i]) }).ToList();
            percentLabels = rows.Select(i => new Label { text = values[i] }).ToList();
            for (int i = 0; i < rows.Count; i++) { this.addSubview(dots[i]); this.addSubview(titleLabels[i]); this.addSubview(percentLabels[i]); }
            setNeedsLayout();
        }

        public override void layoutSubviews() {
            base.layoutSubviews();
            bar.topLeft(ScreenSettings.rowInset, s(16), this.width - 2 * ScreenSettings.rowInset, s(10));
            bar.cornerRadius = s(5);
            // Each segment starts at the earlier fractions' sum times the bar width. With a width
            // of 300, fractions [0.5, 0.5] and gaps [1, 0], the segments are (0, width 148) and
            // (150, width 150).
            for (int i = 0; i < fractions.Count; i++) segments[i].topLeft(bar.width * fractions.Take(i).Sum(), 0, bar.width * fractions[i] - s(2) * gaps[i], bar.height);
            for (int i = 0; i < dots.Count; i++) {
                // The offset of 9 centers the 10-unit dot in its 28-unit row.
                dots[i].topLeft(ScreenSettings.rowInset, s(42) + lineRows[i] * s(28) + s(9), s(10), s(10));
                dots[i].cornerRadius = s(5);
                titleLabels[i].pen = new Pen(FontDaltalia.regular(13 * S), Theme.textTitle);
				titleLabels[i].topLeft(ScreenSettings.rowInset + s(20), s(42) + lineRows[i] * s(28), this.width - 2 * ScreenSettings.rowInset - s(100), s(28));
                // The amount aligns to the trailing edge, which is left in right-to-left layouts.
                percentLabels[i].pen = new Pen(FontDaltalia.medium(13 * S), Theme.textBold, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
                percentLabels[i].topRight(-ScreenSettings.rowInset, s(42) + lineRows[i] * s(28), s(72), s(28));
            }
			for (int i = 0; i < itemTitles.Count; i++) {
				itemTitles[i].pen = new Pen(FontDaltalia.regular(12 * S), Theme.textSubtle);
				itemTitles[i].topLeft(ScreenSettings.rowInset + s(36), s(42) + itemRows[i] * s(28), this.width - 2 * ScreenSettings.rowInset - s(116), s(28));
				itemValues[i].pen = new Pen(FontDaltalia.regular(12 * S), Theme.textSubtle, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
				itemValues[i].topRight(-ScreenSettings.rowInset, s(42) + itemRows[i] * s(28), s(72), s(28));
			}
        }

        /// <summary>
        /// lines must count kind rows plus item rows. For example, 3 rows give s(42) + 3·s(28) +
        /// s(8).
        /// </summary>
        public static double height(int lines) => s(42) + lines * s(28) + s(8);
        /// <summary>
        /// Groups thousands and keeps up to two decimals in the app locale.
        /// </summary>
        static string credits(double value) => value.ToString("#,##0.##", Daltalia.appLocale);
        /// <summary>
        /// Any unrecognized kind gets the final fallback title, just as color below gives it the
        /// final fallback color.
        /// </summary>
        public static string title(string kind) => kind == "messages" ? "Your messages".localized : kind == "calls" ? "Calls".localized : kind == "computer" ? "Cloud computer".localized : kind == "connectors" ? "Connectors".localized : kind == "background" ? "Background work".localized : kind == "scheduled" ? "Scheduled tasks".localized : kind == "context" ? "Context compaction".localized : "Coding & research tasks".localized;
        public static Color color(string kind) => kind == "messages" ? Theme.linkTint : kind == "calls" ? ColorAcheron.rgb(0x34C759) : kind == "computer" ? ColorAcheron.rgb(0x5856D6) : kind == "connectors" ? ColorAcheron.rgb(0xFF9500) : kind == "background" ? ColorAcheron.rgb(0xAF52DE) : kind == "scheduled" ? ColorAcheron.rgb(0x30B0C7) : kind == "context" ? ColorAcheron.rgb(0xFFCC00) : ColorAcheron.rgb(0xFF2D55);
    }
}
