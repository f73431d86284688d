/*
 * A table cell that lists each tier as a token range with its credits per minute, rebuilding its
 * labels on every load. Each range is made from the bound of the previous tier and the bound of
 * the current one. Layout stacks the rows 28 scaled units apart below an 8-unit margin, and height
 * gives the matching total.
 */
using Acheron;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia
{
	/// <summary>One line per availability: its range and the credits a minute that costs.</summary>
	internal sealed class TierTableCell : DMTableViewCell
	{
		private List<Label> titles = new List<Label> ();
		private List<Label> values = new List<Label> ();

		/// <summary>A new instance of the cell.</summary>
		public TierTableCell () : base (AETableViewCell.Style.@default)
		{
		}

		/// <summary>Shows a caller's availabilities.</summary>
		public void load (List<CallContextSummary.Tier> tiers)
		{
			// A dequeued cell may already hold labels from an earlier load, and without this step
			// the old rows would stay on screen under the new ones.
			foreach (Label label in this.titles.Concat (this.values))
				label.removeFromSuperview ();

			// With bounds 8000, 32000 and null, the titles read as up to 8000, 8000 to 32000, and
			// over 32000.
			this.titles = tiers.Select ((tier, i) => new Label { text = title (i == 0 ? null : tiers [i - 1].upTo, tier.upTo) }).ToList ();
			this.values = tiers.Select (tier => new Label { text = tier.creditsPerMinute.ToString ("#,##0.##", Daltalia.appLocale) }).ToList ();

			for (int i = 0; i < tiers.Count; i++)
			{
				this.addSubview (this.titles [i]);
				this.addSubview (this.values [i]);
			}

			this.setNeedsLayout ();
		}

		/// <inheritdoc/>
		public override void layoutSubviews ()
		{
			base.layoutSubviews ();

			double contentWidth = this.width - 2 * ScreenSettings.rowInset;

			for (int i = 0; i < this.titles.Count; i++)
			{
				this.titles [i].pen = new Pen (FontDaltalia.regular (13 * Units.S), Theme.textSubtle, Alignment.natural);
				this.titles [i].topLeft (ScreenSettings.rowInset, Units.s (8) + i * Units.s (28), contentWidth - Units.s (100), Units.s (28));
				// Values sit against the trailing edge, which is the left edge in right-to-left
				// layouts.
				this.values [i].pen = new Pen (FontDaltalia.regular (13 * Units.S), Theme.textSubtle, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
				this.values [i].topRight (-ScreenSettings.rowInset, Units.s (8) + i * Units.s (28), Units.s (96), Units.s (28));
			}
		}

		/// <summary>How tall the cell is for a number of availabilities.</summary>
		public static double height (int tiers)
		{
			// With 3 tiers this is 16 + 3 × 28 = 100 scaled units: 8 above the rows and 8 below
			// them.
			return Units.s (16) + tiers * Units.s (28);
		}

		#region Text

		private static string tokens (double value)
		{
			return NumberFormatter.compact (value, Daltalia.appLocale);
		}

		private static string title (double? lower, double? upper)
		{
			// The first tier has no lower bound; if it also has no upper bound, it reads as up to
			// 0.
			if (!(lower is double from))
				return StringAcheron.format ("Up to %@".localized, tokens (upper.GetValueOrDefault ()));

			if (!(upper is double to))
				return StringAcheron.format ("Over %@".localized, tokens (from));

			return tokens (from) + "–" + tokens (to);
		}
		#endregion
	}
}
