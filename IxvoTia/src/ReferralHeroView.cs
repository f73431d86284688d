/*
 * Builds the invite hero: a glass card holding a headline, a subline, a rounded code field with a
 * Copy button and a six-tile artwork strip, with a share button below the card. The constructor
 * creates and nests every view once, then applies colours; colorSubviews can be called again to
 * reapply them. height(width) predicts the total from the same spacing constants layoutSubviews
 * uses, so the two must change together. codeLabel, copyButton and shareButton are public so the
 * owner can set the code and attach actions.
 */
using Acheron;
using Windows.UI;
using DMColor = Acheron.ColorAcheron;

namespace IxvoTia;

/// <summary>
/// The hero at the top of the Invite Friends screen: a Glass card with
/// the big "Know someone…" headline and subline, a code field with a
/// Copy glass pill, a campaign-artwork strip (<c>InviteJitter1…6</c>),
/// and a "Send Invite" share pill underneath the card.
/// </summary>
internal class ReferralHeroView : AEView {
    private readonly GlassView heroCard;
    private readonly Label heroHeadline;
    private readonly Label heroSubline;
    private readonly AEView codeField;
    /// <summary>
    /// The owner fills in the code here; layoutSubviews refits the pen to the current text, so set
    /// the text before the next layout.
    /// </summary>
    public readonly Label codeLabel;
    public readonly AEButton copyButton;
    private readonly AEView jitterStrip;
    private readonly ImageView[] tiles;
    public readonly AEButton shareButton;

    public ReferralHeroView() {
        heroCard = GlassView.glass(Theme.glassStyle, false);
        heroHeadline = new Label { numberOfLines = 0 };
        heroSubline = new Label { numberOfLines = 0 };
        codeField = new AEView();
        codeLabel = new Label();
        copyButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        jitterStrip = new AEView();
        // The tiles load InviteJitter1 through InviteJitter6 in order, which is also their
        // left-to-right order in the strip.
        tiles = Enumerable.Range(1, 6)
            .Select(i => new ImageView(Image.named("InviteJitter" + i))
                { contentMode = ImageView.ContentMode.scaleAspectFill })
            .ToArray();
        shareButton = AEButtonMitra.mitraCustom();
        heroCard.applyFixedCorners(Units.s(24));
        this.addSubview(heroCard);
        heroHeadline.text = "Know someone who'd like Mitra?".localized;
        heroCard.addSubview(heroHeadline);
        heroSubline.text = ("When a friend you invite subscribes, you get " +
            "a free chat usage reset. Your Mitras can also talk to each " +
            "other with Mitra Link.").localized;
        heroCard.addSubview(heroSubline);
        heroCard.addSubview(codeField);
        codeField.addSubview(codeLabel);
        copyButton.title = "Copy".localized;
        copyButton.image = ImageDaltalia.daltalia("doc.on.doc");
        copyButton.spacing = Units.s(5);
        codeField.addSubview(copyButton);
        heroCard.addSubview(jitterStrip);
        foreach (var tile in tiles)
            jitterStrip.addSubview(tile);
        shareButton.title = "Send Invite".localized;
        shareButton.image = ImageDaltalia.daltalia("square.and.arrow.up");
        shareButton.spacing = Units.s(8);
        this.addSubview(shareButton);
        colorSubviews();
    }

    public void colorSubviews() {
        heroCard.applyGlass(Theme.glassStyle, false);
        codeField.backgroundColor = Theme.backControl;
        copyButton.tintColor = Theme.textTitle;
        shareButton.fillColor = ColorMitra.mitraAccent;
        shareButton.tintColor = DMColor.white;
    }

    private static Pen headlinePen => new(
        FontDaltalia.book(20 * Units.S), Theme.textTitle);
    private static Pen sublinePen => new(
        FontDaltalia.regular(13 * Units.S), Theme.textSubtle);

    /// <summary>
    /// Mirrors layoutSubviews: cardWidth removes the 16pt card inset and the 18pt content inset on
    /// each side, so at scale 1 a 375 width gives 307. Only the headline and subline are measured;
    /// every other row is a fixed constant.
    /// </summary>
    public double height(double width) {
        double cardWidth = width - Units.s(32) - Units.s(36);
        return Units.s(8)    /* margin above card */
            + Units.s(18) + Math.Ceiling(headlinePen.size(heroHeadline.text ?? "",
                cardWidth).Height)
            + Units.s(8) + Math.Ceiling(sublinePen.size(heroSubline.text ?? "",
                cardWidth).Height)
            + Units.s(16) + Units.s(56)   /* code field */
            + Units.s(18) + Units.s(54)   /* jitter strip */
            + Units.s(14) + Units.s(44)   /* share button */
            + Units.s(12);
    }

    public override void layoutSubviews() {
        double w = this.width - Units.s(32);    // hero inset 16pt per side
        double cw = w - Units.s(36);       // content inset 18pt per side

        heroHeadline.pen = headlinePen;
        heroSubline.pen = sublinePen;
        // The pen starts at 18pt and is fitted to the width left after 28 points of padding and a
        // fixed 100 points reserved for Copy, while the label frame below uses Copy's measured
        // width.
        codeLabel.pen = PenFitting.fitting(new Pen(
                FontDaltalia.book(18 * Units.S), Theme.textTitle),
            codeLabel.text ?? "", cw - Units.s(28) - Units.s(100), 0.6);
        copyButton.pen = new(FontDaltalia.medium(14 * Units.S), Theme.textTitle);
        shareButton.pen = new(FontDaltalia.medium(14 * Units.S), DMColor.white);
        copyButton.imageSize = Units.s(14);
        shareButton.imageSize = Units.s(14);

        heroHeadline.topLeft(Units.s(18), Units.s(18), cw,
            Math.Ceiling(heroHeadline.textHeight(cw)));
        heroSubline.topLeft(Units.s(18),
            heroHeadline.bottomEdge + Units.s(8), cw,
            Math.Ceiling(heroSubline.textHeight(cw)));
        codeField.topLeft(Units.s(18), heroSubline.bottomEdge + Units.s(16),
            cw, Units.s(56));
        codeField.cornerRadius = Units.s(16);
        /// Copy button: its own natural width (icon + title + padding),
        /// at most half the field. The code label beside it takes the
        /// rest and its pen shrinks to fit.
        copyButton.right(-Units.s(8), 0,
            Math.Min(copyButton.pen.size(copyButton.title ?? "").Width +
                Units.s(14) + Units.s(5) + Units.s(20), cw / 2), Units.s(40));
        copyButton.applyFixedCorners(Units.s(8));
        // The label fills what Copy leaves: the field width minus the button width and 28 points,
        // covering the 12pt leading gap, the 8pt gap Copy keeps from the trailing edge and 8 more
        // before the button.
        codeLabel.left(Units.s(12), 0,
            cw - copyButton.width - Units.s(28), Units.s(56));

        // The strip spans the full card width w rather than cw, so the artwork runs edge to edge
        // inside the card while the text keeps its 18pt inset.
        jitterStrip.topLeft(0, codeField.bottomEdge + Units.s(18), w,
            Units.s(54));
        // Each tile gets one sixth of w; with w = 300, tile i starts at 50·i and is 50 wide.
        for (int i = 0; i < tiles.Length; i++)
            tiles[i].topLeft(i * w / 6, 0, w / 6, Units.s(54));

        // The card is framed last because its height is the strip's bottom edge: the children are
        // placed in card coordinates first, so the card ends exactly at the strip with no bottom
        // padding.
        heroCard.topLeft(Units.s(16), Units.s(8), w, jitterStrip.bottomEdge);
        // The share button sits 14 points below the card, as wide as the view less 32 but at most
        // 320 scaled points.
        shareButton.top(0,
            heroCard.bottomEdge + Units.s(14),
            Math.Min(this.width - Units.s(32), Units.s(320)), Units.s(44));
        shareButton.radius = -1;
    }
}
