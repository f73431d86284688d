/*
 * Draws the rows of a check list: McpCheckCell shows one check's title, an optional detail and a
 * State, and McpCheckMark draws the round status mark inside it. load stores the state and texts,
 * shows either the mark or the spinner, and asks for layout. layoutSubviews then picks text colors
 * and positions from the stored state. The mark rebuilds its circle and glyph in its own layout
 * whenever its status is set, so a running check shows the spinner in the mark's place and a
 * waiting check shows the mark with the skipped status.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using System.Linq;

namespace IxvoTia
{
	/// <summary>
	/// One check, with a spinner while it is running, then a circle with a check mark,
	/// an exclamation, or a dash for a check that was not done.
	/// </summary>
	public class McpCheckCell : DMTableViewCell
    {
        readonly McpCheckMark mark = new McpCheckMark();
        readonly SpinnerView spinner = new SpinnerView(SpinnerView.Size.small);
        readonly Label titleLabel = new Label();
        readonly Label detailLabel = new Label();

        /// <summary>
        /// Read by layoutSubviews for the text colors; load sets it before asking for layout.
        /// </summary>
        State state = State.waiting;

        public McpCheckCell() : base(AETableViewCell.Style.@default)
        {
            addSubview(mark);
            addSubview(spinner);
            addSubview(titleLabel);
            addSubview(detailLabel);
        }

        public void load(string title, string detail, State state)
        {
            this.state = state;
            titleLabel.text = title;
            detailLabel.text = detail;
            // An empty detail hides its label, and layoutSubviews then centers the title over the
            // full row height.
            detailLabel.isHidden = detail.Length == 0;
            // The mark and the spinner share the same 22-unit spot at the left, so only one shows:
            // the spinner while running, the mark otherwise.
            mark.isHidden = state == State.running;
            mark.status = state.status;

            spinner.color = Theme.textSubtle;
            if (state == State.running) spinner.startAnimating();
            else spinner.stopAnimating();

            // Screen readers get the title and detail as one name, joined as "title, detail", or
            // the title alone when there is no detail.
            AutomationProperties.SetName(this, detail.Length == 0 ? title : $"{title}, {detail}");
            setNeedsLayout();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();

            // Waiting and skipped checks get subtle text; State is a record, so these == tests
            // compare kind and status by value, and State.done(skipped) matches any
            // done-and-skipped state.
            bool muted = state == State.waiting || state == State.done(McpCheckStatus.skipped);
            titleLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), muted ? Theme.textSubtle : Theme.textBold);
            // Only a warning colors the detail orange.
            detailLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), state == State.done(McpCheckStatus.warning) ? ColorAcheron.rgb(0xFF9500) : Theme.textSubtle);

            mark.left(ScreenSettings.rowInset, 0, Units.s(22), Units.s(22));
            spinner.left(ScreenSettings.rowInset, 0, Units.s(22), Units.s(22));

            double left = ScreenSettings.rowInset + Units.s(36);
            double width = this.width - ScreenSettings.rowInset * 2 - Units.s(36);

            // With a detail, the title sits at 7 units and the detail at 27 (7 + 18 + 2), two
            // units under the 18-unit title.
            if (detailLabel.isHidden)
                titleLabel.topLeft(left, 0, width, this.height);
            else
                titleLabel.topLeft(left, Units.s(7), width, Units.s(18));
            detailLabel.topLeft(left, Units.s(7) + Units.s(18) + Units.s(2), width, Units.s(16));
        }

        /// <summary>
        /// What the cell is showing: a running check, a waiting one, or one that is done
        /// with a status.
        /// </summary>
        public sealed record State(int kind, McpCheckStatus status)
        {
            /// <summary>
            /// Kind 0 is running, 1 is waiting and 2 is done; running and waiting carry skipped as
            /// their status, which is what load passes on to the mark.
            /// </summary>
            public static State done(McpCheckStatus status) => new State(2, status);
            public static readonly State running = new State(0, McpCheckStatus.skipped);
            public static readonly State waiting = new State(1, McpCheckStatus.skipped);
        }
    }

    /// <summary>
    /// A circle with a check mark, an exclamation point, or a dash in it: the mark of a
    /// check that is done and fine, that is done and has found a problem, or that was
    /// not done at all.
    /// </summary>
    public class McpCheckMark : AEView
    {
        readonly Microsoft.UI.Xaml.Shapes.Ellipse circle;
        readonly Microsoft.UI.Xaml.Shapes.Path glyph;

        McpCheckStatus _status = McpCheckStatus.skipped;
        /// <summary>
        /// Setting a status only asks for layout; the circle and glyph are rebuilt in
        /// layoutSubviews.
        /// </summary>
        public McpCheckStatus status
        {
            get => _status;
            set { _status = value; setNeedsLayout(); }
        }

        public McpCheckMark()
        {
            circle = new Microsoft.UI.Xaml.Shapes.Ellipse { IsHitTestVisible = false };
            glyph = new Microsoft.UI.Xaml.Shapes.Path
            {
                IsHitTestVisible = false,
                StrokeStartLineCap = Microsoft.UI.Xaml.Media.PenLineCap.Round,
                StrokeEndLineCap = Microsoft.UI.Xaml.Media.PenLineCap.Round,
                StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round
            };

            addSubview(circle);
            addSubview(glyph);
        }

        /// <summary>
        /// A line through points given as fractions of the width w.
        /// </summary>
        static Microsoft.UI.Xaml.Media.PathFigure line(double w, params (double x, double y)[] points)
        {
            // Scales each fractional point by w: with w = 22, (0.30, 0.52) becomes (6.6, 11.44).
            // points needs at least one entry, as the first one is read as the start point.
            var figure = new Microsoft.UI.Xaml.Media.PathFigure
            {
                StartPoint = new Windows.Foundation.Point(w * points[0].x, w * points[0].y),
                IsClosed = false
            };

            // The remaining points become straight segments in order; the figure stays open, so no
            // line runs from the last point back to the first.
            foreach (var point in points.Skip(1))
                figure.Segments.Add(new Microsoft.UI.Xaml.Media.LineSegment { Point = new Windows.Foundation.Point(w * point.x, w * point.y) });

            return figure;
        }

        public override void layoutSubviews()
        {
            double w = this.width;

            // ok and warning get a solid green or orange circle with a white glyph; every other
            // status, notNeeded included, gets a faint circle with a subtle glyph.
            var (fill, stroke) = status switch
            {
                McpCheckStatus.ok => (ColorAcheron.rgb(0x34C759), ColorAcheron.rgb(0xFFFFFF)),
                McpCheckStatus.warning => (ColorAcheron.rgb(0xFF9500), ColorAcheron.rgb(0xFFFFFF)),
                _ => (ColorAcheron.alpha(Theme.textSubtle, 0.2), Theme.textSubtle)
            };

            circle.Fill = new Microsoft.UI.Xaml.Media.SolidColorBrush(fill);
            // The circle is w by w, taken from the width alone, so the mark is drawn square
            // whatever its height.
            circle.topLeft(0, 0, w, w);

            var geometry = new Microsoft.UI.Xaml.Media.PathGeometry();

            switch (status)
            {
                case McpCheckStatus.ok:
                case McpCheckStatus.notNeeded:
                    // notNeeded shares the check shape with ok, but the colors chosen above draw
                    // it muted.
                    geometry.Figures.Add(line(w, (0.30, 0.52), (0.44, 0.66), (0.70, 0.38)));
                    break;

                case McpCheckStatus.warning:
                    geometry.Figures.Add(line(w, (0.5, 0.29), (0.5, 0.55)));
                    // A segment only 0.005 of w long, with round caps, shows as a dot under the
                    // bar, which makes the exclamation point.
                    geometry.Figures.Add(line(w, (0.5, 0.71), (0.5, 0.715)));
                    break;

                default:
                    // Any other status, such as skipped, draws a horizontal dash across the
                    // middle.
                    geometry.Figures.Add(line(w, (0.33, 0.50), (0.67, 0.50)));
                    break;
            }

            glyph.Data = geometry;
            glyph.Stroke = new Microsoft.UI.Xaml.Media.SolidColorBrush(stroke);
            // The stroke is a tenth of the width, 2.2 units for a 22-unit mark.
            glyph.StrokeThickness = w * 0.10;
            glyph.topLeft(0, 0, w, w);
        }
    }
}
