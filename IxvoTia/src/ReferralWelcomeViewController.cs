using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using Windows.UI;
using DMColor = Acheron.ColorAcheron;

namespace IxvoTia;

/// <summary>
/// The one-time Welcome screen shown when a referral code is redeemed
/// (credits or a complimentary Pro upgrade).
/// </summary>
public class ReferralWelcomeViewController : DMViewController {
    /// <summary>
    /// These should be set before the view is set up; `messageText` and `titleText` are read only
    /// once, in `setupSubviews`.
    /// </summary>
    public string? promotionPartner;
    public string? promotionPartnerName;
    public bool isComplimentaryPro;
    /// Created on first use: `rewardText`/`secondaryRewardText` read
    /// `isComplimentaryPro`, and the rows aren't set until `setupSubviews()`
    /// runs.
    private RewardRow? _creditsRow;
    private RewardRow? _proRow;
    /// <summary>
    /// Each row is created on first access, so `isComplimentaryPro` has to be final by then;
    /// changing it later does not update the row's text.
    /// </summary>
    private RewardRow creditsRow => _creditsRow ??= new(rewardText);
    private RewardRow proRow => _proRow ??= new(secondaryRewardText);
    private readonly ImageView heroView = new(Image.named("ReferralWelcomeHero")) {
        contentMode = ImageView.ContentMode.scaleAspectFill
    };
    /// Below the hero; the Continue button is pinned below this scroll
    /// view, not inside it.
    private readonly AEScrollView scrollView = new();
    private readonly Label titleLabel = new() { numberOfLines = 0 };
    private readonly Label messageLabel = new() { numberOfLines = 0 };
    private readonly AEButton continueButton = AEButtonMitra.mitraGlass(Theme.glassStyle);

    private string titleText => isComplimentaryPro ?
        "2 months of Pro".localized :
        "30 minutes, on us".localized;

    private string rewardText => isComplimentaryPro ?
        $"{CallTime.callHours(SubscriptionPlan.Tier.pro.monthlyCredits)} {
            SubscriptionPlan.Period.monthly.per}" :
        "30 minutes of call time added to your account".localized;

    private string secondaryRewardText => isComplimentaryPro ?
        "Pro features unlocked for 60 days".localized :
        "Referral hours unlock on a paid plan.".localized;

    /// <summary>
    /// Partner name wins over a bare partner code; with neither, it falls back to the generic
    /// message. Complimentary Pro always uses the generic message.
    /// </summary>
    private string messageText => isComplimentaryPro ?
        "Your code was applied.".localized :
        (promotionPartnerName is string name ?
            "Your %@ partner code was applied at sign-up. It's all set, nothing to activate.".localized.format(name) :
            promotionPartner != null ?
                "Your partner promo code was applied at sign-up. It's all set, nothing to activate.".localized :
                "Your code was applied.".localized);

    private void applyContinueConfig() {
        continueButton.title = "Let's Go".localized;
        continueButton.pen = new(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
    }

    /// Text first, then the two reward rows, then Continue; `viewWillAppear`
    /// hides them so `rise` can stagger them back in over `viewDidAppear`.
    private UIElement[] reveals => new UIElement[] {
        titleLabel, messageLabel, creditsRow, proRow, continueButton
    };

    /// Rise 16pt into place while fading in, on the content only so the
    /// hero image stays still.
    private static void rise(UIElement view, double delay) {
        ElementCompositionPreview.SetIsTranslationEnabled(view, true);
        var visual = ElementCompositionPreview.GetElementVisual(view);
        var from = new System.Numerics.Vector3(0,
            (float)Units.s(16), 0);
        var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
        animation.InsertKeyFrame(0, from);
        // An extra keyframe holds the start offset until delay/(delay+0.5), which keeps the 0.5s
        // rise at the end; for example delay 0.16 gives 0.24 of 0.66s.
        if (delay > 0)
            animation.InsertKeyFrame((float)(delay / (delay + 0.5)), from);
        animation.InsertKeyFrame(1,
            System.Numerics.Vector3.Zero,
            visual.Compositor.CreateCubicBezierEasingFunction(
                new System.Numerics.Vector2(0.2f, 0.9f),
                new System.Numerics.Vector2(0.3f, 1)));
        // Total length includes the delay, because the stagger is built into the keyframes rather
        // than a start delay.
        animation.Duration = TimeSpan.FromSeconds(delay + 0.5);
        view.startAnimation("Translation", animation);
    }

    public override void setupSubviews() {
        base.setupSubviews();
        view.addSubview(heroView);
        view.addSubview(scrollView);
        titleLabel.text = titleText;
        scrollView.contentView.addSubview(titleLabel);
        messageLabel.text = messageText;
        scrollView.contentView.addSubview(messageLabel);
        scrollView.contentView.addSubview(creditsRow);
        scrollView.contentView.addSubview(proRow);
        view.addSubview(continueButton);
        continueButton.addAction(() => dismiss(true));
    }

    public override void colorSubviews() {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        creditsRow.colorSubviews();
        proRow.colorSubviews();
        applyContinueConfig();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        double inset = Units.s(32), w = view.width - inset * 2;
        titleLabel.pen = new Pen(
            FontDaltalia.book(26 * Units.S), Theme.textTitle);
        messageLabel.pen = new Pen(
            FontDaltalia.regular(15 * Units.S), Theme.textSubtle);
        // Mirrors the gaps and heights of the four rows below; it sets the scroll content height
        // and the centring pad, so it must match them.
        double contentHeight = Math.Ceiling(titleLabel.textHeight(w)) +
            Units.s(12) + Math.Ceiling(messageLabel.textHeight(w)) +
            Units.s(32) + creditsRow.requiredHeight(w) + Units.s(16) +
            proRow.requiredHeight(w);

        // The hero takes 36% of the screen height, rounded to whole points.
        heroView.top(0, 0, view.width, (double)Math.Round(view.height * 0.36));
        continueButton.bottom(0, -safeAreaInsets.bottom - Units.s(24),
            w, Units.s(72));
        /// from the hero's bottom down to just above Continue, so long
        /// content scrolls instead of running under the hero or the button
        scrollView.topLeft(0, heroView.bottomEdge, view.width,
            continueButton.topEdge - heroView.bottomEdge - Units.s(16));
        /// Complimentary Pro anchors the text just under the hero; the
        /// other welcome centres it in the space left.
        double pad = isComplimentaryPro ? Units.s(24) :
            Math.Max(Units.s(24),
                (scrollView.height - contentHeight) / 2);
        // Padding is applied top and bottom, so centred content fills the scroll view exactly when
        // it fits, and scrolls with 24pt margins when it does not.
        scrollView.contentHeight = contentHeight + pad * 2;

        titleLabel.topLeft(inset, pad, w,
            Math.Ceiling(titleLabel.textHeight(w)));
        messageLabel.topLeft(inset, titleLabel.bottomEdge + Units.s(12), w,
            Math.Ceiling(messageLabel.textHeight(w)));
        creditsRow.topLeft(inset, messageLabel.bottomEdge +
            Units.s(32), w, creditsRow.requiredHeight(w));
        proRow.topLeft(inset, creditsRow.bottomEdge + Units.s(16),
            w, proRow.requiredHeight(w));
    }

    public override void viewWillAppear(bool animated) {
        base.viewWillAppear(animated);
        if (hasAnimatedIn) return;
        /// Hidden only before the first entrance, so a revisit never
        /// leaves the content stuck invisible.
        foreach (var reveal in reveals)
            reveal.alpha = 0;
    }

    /// Rise and fade the content in, staggered 0.08s apart.
    public override void viewDidAppear(bool animated) {
        base.viewDidAppear(animated);
        if (hasAnimatedIn) return;
        /// A revisit re-runs `viewDidAppear`, so guard against replaying
        /// the stagger animation on return
        hasAnimatedIn = true;
        var r = reveals;
        for (int i = 0; i < r.Length; i++) {
            var reveal = r[i];
            // Index i delays 0.08·i seconds, so the fifth element, Continue, starts at 0.32s; the
            // translation and alpha animations share the same delay and duration.
            rise(reveal, 0.08 * i);
            ViewAnimation.animate(0.5, () => reveal.alpha = 1, null,
                0.08 * i);
        }
    }

    private class RewardRow : AEView {
        private readonly ImageView checkView = new() {
            contentMode = ImageView.ContentMode.scaleAspectFit
        };
        private readonly Label label = new() { numberOfLines = 0 };

        public RewardRow(string text) {
            checkView.image = Image.named("pwCheckmark")?.
                withRenderingMode(true);
            this.addSubview(checkView);
            label.text = text;
            this.addSubview(label);
            colorSubviews();
        }

        public void colorSubviews() {
            checkView.tintColor = Theme.checkmarkTint;
            label.pen = new(FontDaltalia.regular(16 * Units.S), Theme.textTitle);
        }

        /// <summary>
        /// At least the 20pt check height, so a one-line label still centres the check; the text
        /// width excludes the icon and the 14pt gap.
        /// </summary>
        public double requiredHeight(double width) =>
            Math.Max(Units.s(20), Math.Ceiling(label.textHeight(width -
                Units.s(20) - Units.s(14))));

        public override void layoutSubviews() {
            // Check is centred vertically on the row's height, whether that height comes from one
            // line or several.
            checkView.topLeft(0, (this.height - Units.s(20)) / 2,
                Units.s(20), Units.s(20));
            label.topLeft(checkView.trailingEdge + Units.s(14), 0,
                this.width - checkView.trailingEdge - Units.s(14), this.height);
        }
    }

    private bool hasAnimatedIn;
}
