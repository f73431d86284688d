/*
 * Draws a usage breakdown: a bar split into colored segments in proportion to each share's
 * percent, then one legend row per share with a dot, a localized title and a percentage. load
 * replaces the shares and rebuilds four parallel view lists, one entry per share in the same
 * order, and layoutSubviews positions them by index. height gives the cell height needed for a
 * given number of shares, using the same row metrics as the layout.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia
{
	sealed class UsageBreakdownCell : DMTableViewCell
	{
		/// <summary>
		/// layoutSubviews indexes shares and all four view lists by the same index, so they must
		/// always have equal counts. load keeps them in step.
		/// </summary>
		List<UsageShare> shares = new();
		readonly Acheron.AEView bar = new();
		List<Acheron.ColorView> segments = new();
		List<Acheron.ColorView> dots = new();
		List<Acheron.Label> titleLabels = new();
		List<Acheron.Label> percentLabels = new();

		public UsageBreakdownCell() : base(Acheron.AETableViewCell.Style.@default)
		{
			Acheron.ViewAcheron.addSubview(this, bar);
		}

		public void load(List<UsageShare> shares)
		{
			this.shares = shares;
			// Old views are removed before new ones are created, so reloading does not stack extra
			// legend rows or segments.
			foreach (var view in segments.Concat<Acheron.AEView>(dots).Concat(titleLabels).Concat(percentLabels))
				Acheron.ViewAcheron.removeFromSuperview(view);
			segments = shares.Select(share => new Acheron.ColorView(color(share.kind))).ToList();
			dots = shares.Select(share => new Acheron.ColorView(color(share.kind))).ToList();
			titleLabels = shares.Select(share => new Acheron.Label(null)
			{
				text = title(share.kind)
			}).ToList();
			// percent is a whole number, so dividing it by 100 suits the "P0" format: 37 becomes
			// 0.37 and is formatted as a percentage in the app locale.
			percentLabels = shares.Select(share => new Acheron.Label(null)
			{
				text = (share.percent / 100.0).ToString("P0", Daltalia.appLocale)
			}).ToList();
			for (var index = 0; index < shares.Count; index++)
			{
				Acheron.ViewAcheron.addSubview(bar, segments[index]);
				Acheron.ViewAcheron.addSubview(this, dots[index]);
				Acheron.ViewAcheron.addSubview(this, titleLabels[index]);
				Acheron.ViewAcheron.addSubview(this, percentLabels[index]);
			}
			setNeedsLayout();
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			bar.topLeft(ScreenSettings.rowInset, Acheron.Units.s(16), Acheron.ViewAcheron.width(this) - 2 * ScreenSettings.rowInset, Acheron.Units.s(10));
			bar.cornerRadius = Acheron.Units.s(5);
			for (var index = 0; index < shares.Count; index++)
			{
				// The offset is the sum of the earlier percents. For shares of 50, 30 and 20, the
				// third segment starts at 0.8 of the bar width.
				var offset = shares.Take(index).Sum(share => share.percent) / 100.0;
				// Every segment except the last is shortened by 2 units, which leaves gaps between
				// segments while the last one reaches its full end.
				var gap = index == shares.Count - 1 ? 0.0 : Acheron.Units.s(2);
				segments[index].topLeft(Acheron.ViewAcheron.width(bar) * offset, 0, Acheron.ViewAcheron.width(bar) * shares[index].percent / 100.0 - gap, Acheron.ViewAcheron.height(bar));
				// Legend rows start at 42 units and are 28 apart. The 10-unit dot is offset by 9
				// units to center it in its row.
				dots[index].topLeft(ScreenSettings.rowInset, Acheron.Units.s(42) + index * Acheron.Units.s(28) + Acheron.Units.s(9), Acheron.Units.s(10), Acheron.Units.s(10));
				dots[index].cornerRadius = Acheron.Units.s(5);
				titleLabels[index].pen = new Acheron.Pen(FontDaltalia.regular(13 * Acheron.Units.S), Theme.textTitle, Acheron.Alignment.natural);
				titleLabels[index].topLeft(ScreenSettings.rowInset + Acheron.Units.s(20), Acheron.Units.s(42) + index * Acheron.Units.s(28), Acheron.ViewAcheron.width(this) - 2 * ScreenSettings.rowInset - Acheron.Units.s(100), Acheron.Units.s(28));
				percentLabels[index].pen = new Acheron.Pen(FontDaltalia.medium(13 * Acheron.Units.S), Theme.textBold, Acheron.Screen.layoutIsRTL ? Acheron.Alignment.left : Acheron.Alignment.right);
				percentLabels[index].topRight(-ScreenSettings.rowInset, Acheron.Units.s(42) + index * Acheron.Units.s(28), Acheron.Units.s(72), Acheron.Units.s(28));
			}
		}

		/// <summary>
		/// Height is 42 units above the legend, 28 per row and an 8-unit bottom margin, so three
		/// shares give 134 units.
		/// </summary>
		public static double height(List<UsageShare> shares) => Acheron.Units.s(42) + shares.Count * Acheron.Units.s(28) + Acheron.Units.s(8);

		/// <summary>
		/// Kinds that are not listed fall back to "Other" here and to a fallback color in the color
		/// switch, so both switches should list the same kinds.
		/// </summary>
		static string title(string kind) => kind switch
		{
			"messages" => Acheron.StringAcheron.localized("Your messages"),
			"calls" => Acheron.StringAcheron.localized("During calls"),
			"connectors" => Acheron.StringAcheron.localized("Connectors"),
			"background" => Acheron.StringAcheron.localized("Background work"),
			"scheduled" => Acheron.StringAcheron.localized("Scheduled tasks"),
			"computer" => Acheron.StringAcheron.localized("Cloud computer"),
			_ => Acheron.StringAcheron.localized("Other")
		};

		static Windows.UI.Color color(string kind) => kind switch
		{
			"messages" => ColorMitra.mitraAccent,
			"calls" => Acheron.ColorAcheron.rgb(0x34c759),
			"connectors" => Acheron.ColorAcheron.rgb(0xff9500),
			"background" => Acheron.ColorAcheron.rgb(0xaf52de),
			"scheduled" => Acheron.ColorAcheron.rgb(0x30b0c7),
			"computer" => Acheron.ColorAcheron.rgb(0x5856d6),
			_ => Acheron.ColorAcheron.rgb(0x8e8e93)
		};
	}
}
