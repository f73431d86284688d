/*
 * Lays out the settings balance card from one Hero record: load stores the record, sets colors,
 * note text and button title, then asks for layout, and layoutSubviews stacks the labels, the bar,
 * the note and the button top to bottom, each placed from the bottom edge of the one above. The
 * static height sums the same spacings and note height, so it must change together with
 * layoutSubviews. Until load runs, layout places nothing.
 */
using Acheron;

namespace IxvoTia;

/// <summary>The settings screen's balance card: credits left out of the total, what they buy in calls, a bar of what is left, an optional note, and an action button.
/// <c>onAction</c> runs when the button is tapped.</summary>
internal sealed class BalanceCell : DMTableViewCell
{
    public System.Action onAction;
    /// <summary><c>warns</c> shows the note in orange; <c>low</c> turns the bar and the button orange.</summary>
    public sealed record Hero(string left, string total, string callsLeft, string callsTotal, double ratio, string note, bool warns, string action)
    {
        /// <summary>
        /// The cutoff is strict: a ratio of 0.09 counts as low, 0.1 does not.
        /// </summary>
        public bool low => ratio < 0.1;
    }

    /// <summary>Fills <paramref name="format"/> with a mark for its first placeholder and <paramref name="rest"/> for its second,
    /// then puts <paramref name="bold"/> where the mark landed, in <paramref name="boldAttributes"/>; the rest of the text uses <paramref name="plain"/>.</summary>
    private static Acheron.AttributedString emphasized(
        string format,
        string bold,
        string rest,
        Acheron.TextAttributes plain,
        Acheron.TextAttributes boldAttributes)
    {
        // A private-use code point stands in for the bold part, so its position in the localized
        // text can be found after formatting.
        var mark = "\uE000";
        var filled = StringAcheron.format(format, mark, rest);
        var at = filled.IndexOf(mark, System.StringComparison.Ordinal);
        var text = new Acheron.AttributedString();
        // When the format has no first placeholder, the mark never appears, so the whole text goes
        // out plain and bold is dropped.
        if (at < 0)
        {
            text.append(filled, plain);
            return text;
        }

        // For "%1$@ of %2$@" with "40" and "100", filled is mark + " of 100" and at is 0, so this
        // appends "", then bold "40", then " of 100".
        text.append(filled.Substring(0, at), plain);
        text.append(bold, boldAttributes);
        text.append(filled.Substring(at + mark.Length), plain);
        return text;
    }

    private static readonly ParagraphStyle centered = new()
    {
        alignment = Alignment.center,
    };

    private static readonly Windows.UI.Color orange = ColorAcheron.rgb(0xFF9500);
    private readonly Acheron.Label titleLabel;
    private readonly Acheron.AttributedLabel valueLabel;
    private readonly Acheron.AttributedLabel callsLabel;
    private readonly Acheron.ColorView track;
    private readonly Acheron.ColorView fill;
    private readonly Acheron.Label noteLabel;
    private readonly Acheron.AEButton actionButton;
    private Hero hero;
    private Windows.UI.Color noteColor;

    public BalanceCell() : base(Acheron.AETableViewCell.Style.@default)
    {
        titleLabel = new()
        {
            text = "Credits left".localized,
        };
        valueLabel = new()
        {
            numberOfLines = 1,
        };
        callsLabel = new()
        {
            numberOfLines = 1,
        };
        track = new(Theme.separator);
        fill = new(Theme.linkTint);
        noteLabel = new()
        {
            numberOfLines = 0,                           // wraps onto as many lines as the note needs
        };
        actionButton = AEButtonMitra.mitraCustom();
        noteColor = Theme.textSubtle;
        track.addSubview(fill);
        // The closure reads onAction when tapped, so the handler can be set or replaced after
        // construction.
        actionButton.addAction(() => onAction?.Invoke());
        foreach (var child in new Acheron.AEView[] { titleLabel, valueLabel, callsLabel, track, noteLabel, actionButton })
        {
            addSubview(child);
        }
    }

    public void load(Hero hero)
    {
        this.hero = hero;
        noteLabel.text = hero.note;
        // The note's color is kept in a field rather than on a pen, because layoutSubviews
        // rebuilds the note pen from it.
        noteColor = hero.warns ? orange : Theme.textSubtle;
        fill.backgroundColor = hero.low ? orange : Theme.linkTint;
        actionButton.fillColor = hero.low ? orange : ColorMitra.mitraAccent;
        actionButton.title = hero.action;
        // Pens, attributed text and frames are all built in layoutSubviews, so the new values only
        // show after this layout.
        setNeedsLayout();
    }

    public override void recolor(System.Func<Windows.UI.Color, Windows.UI.Color> resolve)
    {
        base.recolor(resolve);
        // Runs the stored note color through the resolver, since layoutSubviews builds the note
        // pen from this field.
        noteColor = resolve(noteColor);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        // Before the first load there is nothing to lay out.
        if (hero == null)
        {
            return;
        }

        var w = width - ScreenSettings.rowInset * 2;
        titleLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.center);
        titleLabel.topLeft(ScreenSettings.rowInset, Units.s(16), w, Units.s(18));
        valueLabel.attributedText = emphasized("%1$@ of %2$@".localized, hero.left, hero.total,
            new TextAttributes
            {
                font = FontDaltalia.regular(17 * Units.S),
                color = Theme.textSubtle,
                paragraph = centered,
            },
            new TextAttributes
            {
                font = FontDaltalia.medium(40 * Units.S),
                color = Theme.textBold,
                paragraph = centered,
            });
        valueLabel.topLeft(ScreenSettings.rowInset, titleLabel.bottomEdge + Units.s(2), w, Units.s(48));
        callsLabel.attributedText = emphasized("That’s about %1$@ of calls, out of %2$@.".localized, hero.callsLeft, hero.callsTotal,
            new TextAttributes
            {
                font = FontDaltalia.regular(15 * Units.S),
                color = Theme.textTitle,
                paragraph = centered,
            },
            new TextAttributes
            {
                font = FontDaltalia.medium(15 * Units.S),
                color = Theme.textBold,
                paragraph = centered,
            });
        callsLabel.topLeft(ScreenSettings.rowInset, valueLabel.bottomEdge + Units.s(2), w, Units.s(20));
        track.topLeft(ScreenSettings.rowInset, callsLabel.bottomEdge + Units.s(14), w, Units.s(8));
        track.cornerRadius = Units.s(4);
        // The fill is the track's width scaled by ratio: a 300-wide track at 0.25 gives a 75-wide
        // fill.
        fill.topLeft(0, 0, track.width * hero.ratio, track.height);
        fill.cornerRadius = Units.s(4);
        noteLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), noteColor, Alignment.center);
        // An empty note gets zero height.
        noteLabel.topLeft(ScreenSettings.rowInset, track.bottomEdge + Units.s(10), w, BalanceCell.noteHeight(hero.note, w));
        var buttonWidth = Units.s(150);                           // not the full width
        // The title is fitted to the button width less 24 units on each side.
        actionButton.pen = PenFitting.fitting(
            new Pen(FontDaltalia.medium(15 * Units.S), ColorAcheron.white, Alignment.center),
            hero.action,
            buttonWidth - 2 * Units.s(24),
            0.7);
        actionButton.radius = Units.s(19);                                 // a pill
        // The button sits 14 units below the note block, which includes the 10-unit gap used for
        // the note label above and is zero when the note is empty.
        actionButton.top(0, track.bottomEdge + BalanceCell.noteBlock(hero.note, w) + Units.s(14), buttonWidth, Units.s(38));
    }

    private static double noteHeight(string note, double width)
    {
        // Measures the note wrapped to width with the 13-point regular font and rounds up, so the
        // label is never shorter than its text.
        return note.Length == 0 ? 0 : System.Math.Ceiling(new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle).size(note, width).Height);
    }

    private static double noteBlock(string note, double width)
    {
        // An empty note adds neither height nor the 10-unit gap above it.
        return note.Length == 0 ? 0 : Units.s(10) + BalanceCell.noteHeight(note, width);
    }

    public static double height(Hero hero, double width)
    {
        // With an empty note this is Units.s(128) + Units.s(14) + Units.s(58); the width less both
        // insets matches w in layoutSubviews, so the note wraps the same way in both.
        return Units.s(128) + BalanceCell.noteBlock(hero.note, width - 2 * ScreenSettings.rowInset) + Units.s(14) + Units.s(58);
    }
}
