/*
 * Shows a screen listing the extra setup steps call answering needs, choosing the steps from flags
 * on the current user. setupSubviews builds an icon, a title, a subtitle, one numbered
 * AdditionalSetupItemView per step that applies, and a button that dismisses the screen. Each item
 * view reports its own size through fittingSize, and the view controller's layoutSubviews stacks
 * the items vertically using that size. The small controller class only holds a back-reference to
 * the view controller, which is set during setup.
 */
using Microsoft.UI.Xaml;
using System.Collections.Generic;

namespace IxvoTia;

public class AdditionalSetupRequiredController
{
    /// <summary>
    /// Back-reference assigned in setupSubviews; it stays null until then.
    /// </summary>
    public AdditionalSetupRequiredViewController? vc;
    public AdditionalSetupRequiredController() { }
}

public class AdditionalSetupItemView : AEView
{
    public readonly int no;
    public readonly bool highlight;
    public readonly string title;
    public readonly string subtitle;
    public readonly Label badgeLabel;
    public readonly Label titleLabel;
    public readonly Label subtitleLabel;

    public AdditionalSetupItemView(int no, bool highlight, string title, string subtitle)
    {
        this.no = no;
        this.highlight = highlight;
        this.title = title;
        this.subtitle = subtitle;

        // The badge shows the step number. Highlighted steps use the accent color for the text and
        // a 15% tint of it for the background, while other steps use the subtle theme color with a
        // 12% background.
        badgeLabel = new Label { text = $"{no}", pen = new Pen(font: FontDaltalia.book(14 * Units.S), color: highlight ? ColorAcheron.rgb(0xFF9500) : Theme.textSubtle, alignment: Alignment.center), backgroundColor = highlight ? ColorAcheron.alpha(ColorAcheron.rgb(0xFF9500), 0.15) : ColorAcheron.alpha(Theme.textSubtle, 0.12) };
        addSubview(badgeLabel);

        titleLabel = new Label { text = title, pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, Alignment.natural), numberOfLines = 0 };
        addSubview(titleLabel);

        subtitleLabel = new Label { text = subtitle, pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.natural), numberOfLines = 0 };
        addSubview(subtitleLabel);
    }


    /// <summary>
    /// Width is the badge (24) plus the gap (6) plus the text column (270), all scaled. Height adds
    /// the wrapped title and subtitle heights at the 270 width, the 8 gap between them and 4 of
    /// bottom padding. It must match the spacing in layoutSubviews, or the stacked items overlap or
    /// leave gaps.
    /// </summary>
    public Windows.Foundation.Size fittingSize => new Windows.Foundation.Size(Units.s(24) + Units.s(6) + Units.s(270), titleLabel.textHeight(Units.s(270)) + Units.s(8) + subtitleLabel.textHeight(Units.s(270)) + Units.s(4));

    public override void layoutSubviews()
    {
        badgeLabel.topLeft(0, 0, Units.s(24), Units.s(24));
        // A radius of half the 24 side makes the badge a circle.
        badgeLabel.cornerRadius = Units.s(12);

        // The text column starts 6 after the badge. The subtitle is placed below the measured
        // title height, so a title that wraps onto several lines pushes it down.
        titleLabel.topLeft(badgeLabel.trailingEdge + Units.s(6), 0, Units.s(270), titleLabel.textHeight(Units.s(270)));
        subtitleLabel.topLeft(badgeLabel.trailingEdge + Units.s(6), titleLabel.bottomEdge + Units.s(8), Units.s(270), subtitleLabel.textHeight(Units.s(270)));
    }
}

public class AdditionalSetupRequiredViewController : DMViewController
{
    public readonly AdditionalSetupRequiredController controller = new();

    public readonly ImageView iconView = new() { contentMode = ImageView.ContentMode.scaleAspectFit };
    public readonly Label titleLabel = new() { numberOfLines = 0 };
    public readonly Label subtitleLabel = new() { numberOfLines = 0 };
    public List<AdditionalSetupItemView> itemViews = new();
    public readonly AEButton gotItButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);

    public override void setupSubviews()
    {
        base.setupSubviews();
        controller.vc = this;

        iconView.image = ImageDaltalia.daltalia("exclamationmark.triangle.fill");
        iconView.tintColor = ColorAcheron.rgb(0xFF9500);
        view.addSubview(iconView);

        titleLabel.text = "Additional Setup Required".localized;
        view.addSubview(titleLabel);

        subtitleLabel.text = "Complete these steps to get call answering working properly".localized;
        view.addSubview(subtitleLabel);

        // Holds the next badge number and is incremented after each step that is followed by
        // another. For example, a three-code carrier on the non-Android path gives badges 1, 2 and
        // 3, and on Android gives 1 and 2.
        int no = 1;
        if (Observers.user.hasThreeCodeCarrier)
        {
            itemViews.Add(new AdditionalSetupItemView(no, true, "Make sure you dialed all 3 codes that just appeared".localized, "If not: Turn off call answering → Retry".localized));
            no++;
        }

        // One of the two branches always adds at least one item, so itemViews is never empty after
        // setup; layoutSubviews depends on this when it reads itemViews[^1].
        if (Observers.user.phoneIsAndroid)
        {
            itemViews.Add(new AdditionalSetupItemView(no, true, "Turn Off Call Screening".localized, "Some phones screen calls or send them to voicemail before Daltalia gets a chance to answer. In the Phone app's settings, turn off any call screening or automatic answering.".localized));
        }
        else
        {
            itemViews.Add(new AdditionalSetupItemView(no, true, "Turn off Live Voicemail".localized, "Settings → Phone → Live Voicemail → Off".localized));
            no++;

            // The optional step is not highlighted, and it is the last item, so no increment
            // follows it.
            itemViews.Add(new AdditionalSetupItemView(no, false, "Silence Unknown Callers (Optional)".localized, "Let Daltalia automatically answer unknown numbers without ringing you".localized));
        }

        foreach (var itemView in itemViews)
            view.addSubview(itemView);

        gotItButton.title = "Got It".localized;
        view.addSubview(gotItButton);
        gotItButton.addAction(() => dismiss());
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        gotItButton.fillColor = Theme.backControl;
        gotItButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        // Pens are rebuilt on every layout pass so the font sizes follow the current Units.S
        // scale.
        titleLabel.pen = new Pen(FontDaltalia.medium(26 * Units.S), Theme.textBold, Alignment.center);
        subtitleLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);

        // The icon is 36 from the top, and the title and subtitle each sit 16 below the previous
        // element. The text width is 300, and heights are measured from the wrapped text.
        iconView.top(0, Units.s(36), Units.s(36), Units.s(36));
        titleLabel.top(0, iconView.bottomEdge + Units.s(16), Units.s(300), titleLabel.textHeight(Units.s(300)));
        subtitleLabel.top(0, titleLabel.bottomEdge + Units.s(16), Units.s(300), subtitleLabel.textHeight(Units.s(300)));

        // All items are indented 48 and sized from their fittingSize. The first item sits 32 below
        // the subtitle, and each later item sits 24 below the one before it.
        for (int i = 0; i < itemViews.Count; i++)
        {
            var fitting = itemViews[i].fittingSize;
            itemViews[i].topLeft(Units.s(48), i == 0 ? subtitleLabel.bottomEdge + Units.s(32) : itemViews[i - 1].bottomEdge + Units.s(24), fitting.Width, fitting.Height);
        }

        // The button sits 42 (24 + 18) below the last item. A radius of 28, half its 56 height,
        // gives it a pill shape.
        gotItButton.top(0, itemViews[^1].bottomEdge + Units.s(24) + Units.s(18), Units.s(300), Units.s(56));
        gotItButton.radius = Units.s(28);
    }
}
