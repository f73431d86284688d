/*
 * Runs a sheet that asks how the user heard about the app and reports the answer through
 * DaltaliaAPI.setAcquisitionSource. The sources are shuffled once in the constructor, with "other"
 * kept last. Choosing one enables Done, which sends the source's raw value. Not Now, or any
 * disappearance without an answer, sends "dismissed", and hasResponded limits each sheet to one
 * report. presentIfUnanswered decides whether to show the sheet from a static per-process flag and
 * the user's stored source. preferredHeight repeats the layout arithmetic to size a fixed sheet
 * detent.
 */
using Acheron;

namespace IxvoTia;

public class HeardAboutSheetViewController : DMViewController
{
    readonly List<HeardAboutOptionView> optionViews;
    Label titleLabel = new Label();
    Label noteLabel = new Label();
    AEButton doneButton = AEButtonMitra.mitraGlass();
    AEButton notNowButton = AEButtonMitra.mitraSystem();

    HeardAboutO3ViewController.Source? chosen;
    /// <summary>
    /// Per-instance guard that lets only the first of Done, Not Now or disappearance report.
    /// </summary>
    bool hasResponded;
    /// <summary>
    /// Static, so it holds across sheet instances for the life of the process; only Done and
    /// markAnswered set it.
    /// </summary>
    static bool answeredThisSession;

    public HeardAboutSheetViewController()
    {
        // OrderBy with random keys shuffles the order; "other" is filtered out and appended, so it
        // always ends up last.
        var sources = Enum.GetValues<HeardAboutO3ViewController.Source>()
            .Where(source => source != HeardAboutO3ViewController.Source.other)
            .OrderBy(_ => Random.Shared.Next())
            .Append(HeardAboutO3ViewController.Source.other);

        optionViews = sources.Select(source => new HeardAboutOptionView(source)).ToList();
    }


    static double rowHeight => Screen.s(44);

    public static double preferredHeight
    {
        get
        {
            // Text width is estimated from the modal's default width, because this static getter
            // has no view to measure.
            double contentWidth = MacModalAffordance.defaultWidth - Units.s(24 + 20 + 18);
            double titleHeight = Math.Ceiling(
                new Pen(FontDaltalia.book(
                            22 * Units.S), Theme.textTitle,
                        Alignment.center)
                    .size(
                        "How did you hear about us?".localized,
                        contentWidth,
                        0)
                    .Height);
            double noteHeight = Math.Ceiling(
                new Pen(FontDaltalia.regular(
                            14 * Units.S), Theme.textSubtle,
                        Alignment.center)
                    .size(
                        "This helps us find more people like you.".localized,
                        contentWidth,
                        0)
                    .Height);
            var optionPen = new Pen(
                    FontDaltalia.medium(
                        17 * Units.S),
                    Theme.textTitle,
                    Alignment.left);
            // Sums a row for every Source value, "other" included; each row is at least 44 scaled,
            // or the wrapped title height plus 12 when that is taller, with 56 scaled kept beside
            // the text.
            double optionsStackHeight = Enum.GetValues<HeardAboutO3ViewController.Source>()
                .Sum(source => Math.Max(rowHeight,
                    Math.Ceiling(optionPen.size(
                                source.title, contentWidth - Units.s(56), 0)
                            .Height) +
                        Units.s(12)));

            // Mirrors layoutSubviews from top to bottom: 24 top margin, title, 6, note, 16, option
            // rows, 16, Done at 50, 4, Not Now at 40, plus 8 at the bottom.
            return Units.s(24)
                   + titleHeight
                   + Units.s(6)
                   + noteHeight
                   + Units.s(16)
                   + optionsStackHeight
                   + Units.s(16)
                   + Units.s(50)
                   + Units.s(4)
                   + Units.s(40)
                   + Units.s(8);
        }
    }

    public static bool isUnanswered
    {
        get
        {
            if (answeredThisSession) return false;
            string? source = Observers.user.acquisitionSource;
            // "skipped" and "dismissed" count as unanswered, so a user who tapped Not Now is asked
            // again unless answeredThisSession is set.
            return source == null || source == "skipped" || source == "dismissed";
        }
    }

    public static void presentIfUnanswered(AEViewController presenter)
    {
        // Does nothing when the presenter is already showing another controller.
        if (!isUnanswered || presenter.presentedViewController != null) return;
        HeardAboutSheetViewController sheet = new HeardAboutSheetViewController()
        {
            modalPresentationStyle = ModalPresentationStyle.pageSheet,
            sheetDetents = [SheetDetent.@fixed(preferredHeight)]
        };
        presenter.present(sheet, animated: true, completion: null);
    }

    public static void markAnswered() => answeredThisSession = true;

    void onOptionTapped(HeardAboutOptionView tapped)
    {
        chosen = tapped.source;
        foreach (HeardAboutOptionView optionView in optionViews)
        {
            // Keeps a single selection by clearing every other row.
            optionView.isChosen = optionView == tapped;
        }
        doneButton.isEnabled = true;
    }

    void onDoneTapped()
    {
        // Done starts disabled, but this guard still rejects a tap with no choice or one after a
        // response has been sent.
        if (!chosen.HasValue || hasResponded) return;
        // hasResponded is set before dismiss, so respondDismissed in viewDidDisappear returns
        // early and does not overwrite the answer with "dismissed".
        hasResponded = true;
        answeredThisSession = true;
        DaltaliaAPI.setAcquisitionSource(chosen.Value.rawValue);
        dismiss();
    }

    void onNotNowTapped()
    {
        respondDismissed();
        dismiss();
    }

    void respondDismissed()
    {
        if (hasResponded) return;
        hasResponded = true;
        DaltaliaAPI.setAcquisitionSource("dismissed");
    }

    public override void setupSubviews()
    {
        base.setupSubviews();

        titleLabel.text = "How did you hear about us?".localized;
        titleLabel.numberOfLines = 0;
        view.addSubview(titleLabel);

        noteLabel.text = "This helps us find more people like you.".localized;
        noteLabel.numberOfLines = 0;
        view.addSubview(noteLabel);

        foreach (HeardAboutOptionView optionView in optionViews)
        {
            view.addSubview(optionView);
            optionView.addAction(() => onOptionTapped(optionView));
        }

        doneButton.title = "Done".localized;
        doneButton.disabledAlpha = 0.4;
        doneButton.isEnabled = false;
        view.addSubview(doneButton);
        doneButton.addAction(onDoneTapped);

        notNowButton.title = "Not Now".localized;
        view.addSubview(notNowButton);
        notNowButton.addAction(onNotNowTapped);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        double contentWidth = view.width - Units.s(48);

        titleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
        noteLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
        doneButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
        notNowButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle, Alignment.center);

        titleLabel.top(0, Units.s(24), contentWidth, Math.Ceiling(titleLabel.textHeight(contentWidth)));
        noteLabel.top(0, titleLabel.bottomEdge + Units.s(6), contentWidth,
            Math.Ceiling(noteLabel.textHeight(contentWidth)));

        // Rows are stacked with no gap, and the first sits 16 below the note.
        for (int i = 0; i < optionViews.Count; i++)
        {
            optionViews[i].top(0, i == 0 ? noteLabel.bottomEdge + Units.s(16) : optionViews[i - 1].bottomEdge, contentWidth,
                optionViews[i].preferredHeight(contentWidth));
        }

        doneButton.top(0, optionViews.Last().bottomEdge + Units.s(16), contentWidth, Units.s(50));
        notNowButton.top(0, doneButton.bottomEdge + Units.s(4), contentWidth, Units.s(40));
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        foreach (HeardAboutOptionView optionView in optionViews)
        {
            optionView.colorSubviews();
        }
    }

    public override void viewDidDisappear(bool animated)
    {
        base.viewDidDisappear(animated);
        // Covers dismissals that skip both buttons, such as a swipe down; after Done or Not Now it
        // does nothing.
        respondDismissed();
    }
}
