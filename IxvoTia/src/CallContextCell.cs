/*
 * Renders a table cell that summarises call context. It shows the total token count and the
 * credits per minute as two label rows, then a thin bar split into one coloured segment per
 * context part, with a legend row for each part below it. The fixed parts array orders the
 * segments, dots, titles and values, which the constructor builds with matching indices. load
 * turns a summary into per-part fractions and gap flags and requests layout. layoutSubviews then
 * positions everything from those arrays, so the bar shows the last loaded summary, or stays empty
 * before any load.
 */
using System.Linq;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// Shows the call context size, its split by source, and the credits charged per minute.
    /// </summary>
    internal sealed class CallContextCell : DMTableViewCell
    {
        /// <summary>
        /// This order sets the left-to-right order of the bar segments and the top-to-bottom order
        /// of the legend rows, and every per-part array below is indexed in step with it.
        /// </summary>
        private static readonly string[] parts = { "memory", "diary", "assistants", "callsAndContacts" };
        private readonly Label contextTitle = new Label() { text = "Your context, in tokens".localized };
        private readonly Label contextValue = new Label();
        private readonly Label rateTitle = new Label() { text = "Credits a minute".localized };
        private readonly Label rateValue = new Label();
        private readonly AEView bar = new AEView();
        private readonly ColorView[] segments;
        private readonly ColorView[] dots;
        private readonly Label[] partTitles;
        private readonly Label[] partValues;
        /// <summary>
        /// Each part's share of the total, from 0 to 1. It stays all zeros until load runs with a
        /// positive total, which leaves every segment zero-width.
        /// </summary>
        private double[] fractions;
        /// <summary>
        /// 1.0 where a segment should end with a small gap before the next one, and 0 otherwise;
        /// layoutSubviews multiplies it by s(2) and trims that from the segment width.
        /// </summary>
        private double[] gaps;

        public CallContextCell() : base()
        {
            // Segments and dots are separate views with the same colour for each part: one sits
            // inside the bar and one beside the legend row.
            segments = parts.Select(
                part => new ColorView(color(part))
                ).ToArray();
            dots = parts.Select(
                part => new ColorView(color(part))
                ).ToArray();
            partTitles = parts.Select(
                part => new Label() { text = title(part) }
                ).ToArray();
            partValues = parts.Select(
                part => new Label()
                ).ToArray();
            fractions = parts.Select(
                part => 0.0
                ).ToArray();
            gaps = parts.Select(
                part => 0.0
                ).ToArray();
            // The bar is added as a subview of the cell, and the segments are added inside it, so
            // each segment is positioned in bar coordinates.
            foreach (AEView view in new AEView[] { contextTitle, contextValue, rateTitle, rateValue, bar })
            {
                addSubview(view);
            }
            for (int i = 0; i < parts.Length; i++)
            {
                bar.addSubview(segments[i]);
                addSubview(dots[i]);
                addSubview(partTitles[i]);
                addSubview(partValues[i]);
            }
        }

        public void load(CallContextSummary context)
        {
            // A null summary is ignored, and the cell keeps showing whatever was loaded before.
            if (context == null)
            {
                return;
            }
            contextValue.text = tokens(context.contextTokens);
            rateValue.text = rate(context.tierCreditsPerMinute);
            // A part key missing from contextParts reads as zero through GetValueOrDefault, so it
            // takes no bar space but still gets a legend row showing zero.
            double[] values = parts.Select(
                part => context.contextParts.GetValueOrDefault(part)
                ).ToArray();
            double total = values.Sum();
            // Fractions are taken against the sum of the parts, not contextTokens, so the bar
            // always fills its full width when any part is positive. A zero total gives all zeros
            // instead of dividing by zero.
            fractions = values.Select(
                value => total > 0 ? value / total : 0
                ).ToArray();
            // Example: values 300, 100, 0, 100 give fractions 0.6, 0.2, 0, 0.2 and gaps 1, 1, 0,
            // 0. An empty part gets no gap, and the last part never gets one, so the bar's
            // trailing edge stays flush.
            gaps = values.Select(
                (value, i) => value > 0 && i < values.Length - 1 ? 1.0 : 0
                ).ToArray();
            for (int i = 0; i < values.Length; i++)
            {
                partValues[i].text = tokens(values[i]);
            }
            // Positions depend on the new fractions, so layout is requested here instead of
            // waiting for some unrelated pass.
            setNeedsLayout();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            // When the cell shows an accessory, trailing content moves in by an extra s(24).
            double inset = ScreenSettings.rowInset + (accessoryType == AETableViewCell.Accessory.none ? 0 : Units.s(24));
            // Usable width between the leading row inset and the trailing inset computed above.
            double width = this.width - ScreenSettings.rowInset - inset;
            contextTitle.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle);
            contextTitle.topLeft(ScreenSettings.rowInset, Units.s(10), width - Units.s(100), Units.s(28));
            // Values hug the trailing side, which is the left side when the layout is
            // right-to-left.
            contextValue.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
            contextValue.topRight(-inset, Units.s(10), Units.s(96), Units.s(28));
            rateTitle.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle);
            rateTitle.topLeft(ScreenSettings.rowInset, Units.s(38), width - Units.s(100), Units.s(28));
            rateValue.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
            rateValue.topRight(-inset, Units.s(38), Units.s(96), Units.s(28));
            bar.topLeft(ScreenSettings.rowInset, Units.s(76), width, Units.s(10));
            bar.cornerRadius = Units.s(5);
            for (int i = 0; i < parts.Length; i++)
            {
                // Each segment starts where the earlier ones end. With fractions 0.6, 0.2, 0, 0.2,
                // the fourth segment starts at 0.8 of the bar width.
                double previous = fractions.Take(i).Sum();
                segments[i].topLeft(
                    bar.width * previous,
                    0,
                    bar.width * fractions[i] - Units.s(2) * gaps[i],
                    bar.height
                    );
                // Legend rows start at s(98) and step by s(28), and the dot is offset by s(9)
                // inside its 28-tall row. With four parts the last row starts at s(98) + 3 ×
                // s(28), which the fixed height below has to leave room for.
                dots[i].topLeft(ScreenSettings.rowInset, Units.s(98) + i * Units.s(28) + Units.s(9), Units.s(10), Units.s(10));
                dots[i].cornerRadius = Units.s(5);
                partTitles[i].pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle);
                partTitles[i].topLeft(ScreenSettings.rowInset + Units.s(20), Units.s(98) + i * Units.s(28), width - Units.s(120), Units.s(28));
                partValues[i].pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
                partValues[i].topRight(-inset, Units.s(98) + i * Units.s(28), Units.s(96), Units.s(28));
            }
        }

        /// <summary>
        /// Fixed row height used for table sizing. It covers the two header rows, the bar and the
        /// four legend rows laid out above, so it would need changing if parts grows.
        /// </summary>
        public static double height { get { return Units.s(218); } }

        private static string tokens(double value)
        {
            return NumberFormatter.compact(value, Daltalia.appLocale);
        }

        private static string rate(double value)
        {
            // Groups thousands per the app locale and shows at most two decimals, dropping
            // trailing zeros: 1234.5 shows as 1,234.5 in an English locale, and 2 shows as 2.
            return value.ToString("#,##0.##", Daltalia.appLocale);
        }

        private static string title(string part)
        {
            switch (part)
            {
                case "memory":
                    return "Memories".localized;
                case "diary":
                    return "Diary".localized;
                case "assistants":
                    return "Assistants".localized;
                // Any key other than the three named above falls to this label, including
                // callsAndContacts.
                default:
                    return "Calls & contacts".localized;
            }
        }

        private static Windows.UI.Color color(string part)
        {
            switch (part)
            {
                case "memory":
                    return Theme.linkTint;
                case "diary":
                    return ColorAcheron.rgb(0xaf52de);
                case "assistants":
                    return ColorAcheron.rgb(0xff9500);
                // Same fallback as title, so an unknown part shares the calls-and-contacts colour.
                default:
                    return ColorAcheron.rgb(0x34c759);
            }
        }
    }
}
