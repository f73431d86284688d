/*
 * Runs the pop-up for buying extra call time, where a stepper picks a multiplier that selects the
 * store pack to show and buy. setupSubviews wires the buttons to the shared controller and
 * subscribes to the products-loaded notification. It then asks the store observer to load
 * products, so sync() runs again once prices arrive. sync() is the single place that turns the
 * multiplier, the chosen pack and the in-progress flag into label text and button states. adjust()
 * and setPurchaseLoading() change that state and then call it.
 */
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// <summary>
/// Pop-up that sells call time as a multiple of the base pack; the multiplier runs from 1 to
/// CreditPackAppStoreObserver.maxMultiplier and picks the store pack shown and bought.
/// </summary>
public class CreditTopUpPopupViewController : DMViewController
{
    public readonly CreditTopUpPopupController controller = new CreditTopUpPopupController();

    readonly AEButton dismissButton = AEButtonMitra.mitraCustom();
    readonly ImageView daltaliaIconView = new ImageView(Daltalia.appIconImage)
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };
    readonly Label headerLabel = new Label();
    readonly Label subtitleLabel = new Label();
    readonly Label totalLabel = new Label();
    readonly Label captionLabel = new Label();
    readonly GlassView multiplierGlassView = new GlassView();
    readonly AEButton minusButton = AEButtonMitra.mitraCustom();
    readonly Label multiplierLabel = new Label();
    readonly AEButton plusButton = AEButtonMitra.mitraCustom();
    readonly AEButton purchaseButton = AEButtonMitra.mitraSystem();
    readonly Label finePrintLabel = new Label();
    readonly LinkControl termsOfUseButton = new LinkControl("Terms of Use".localized);
    readonly LinkControl privacyPolicyButton = new LinkControl("Privacy Policy".localized);
    readonly ColorView dotView = new ColorView(Theme.textSubtle);

    /// <summary>
    /// Read only once, in setupSubviews, to hide or show the subtitle, so it has to be set before
    /// the view is set up; changing it later leaves the subtitle as it was.
    /// </summary>
    public bool outOfCredits = false;

    public static Windows.Foundation.Size desktopSize => new Windows.Foundation.Size(Screen.s(520), Screen.s(520));

    int multiplier = 1;
    bool isPurchasing = false;

    /// <summary>
    /// Uses the pack for the current multiplier and falls back to the base pack when none exists
    /// for it; the result can still be null if the base pack is null.
    /// </summary>
    public CreditPack? selectedPack => CreditPackAppStoreObserver.pack(multiplier) ?? CreditPackAppStoreObserver.@base;

    public void showAlert(string title, string message) =>
        new Alert(title, message, Alert.Style.alert)
            .addAction("OK".localized, Alert.ActionStyle.@default)
            .present(this);

    public override void setupSubviews()
    {
        base.setupSubviews();

        // Gives the controller a back-reference before any tap handler is wired, so its handlers
        // can call back into this view.
        controller.vc = this;

        dismissButton.image = ImageDaltalia.daltalia("pwClose")?.withRenderingMode(true);
        AutomationProperties.SetName(dismissButton, "Close".localized);
        view.addSubview(dismissButton);
        dismissButton.addAction(() => dismiss());

        view.addSubview(daltaliaIconView);

        headerLabel.text = "Buy Extra Hours".localized;
        headerLabel.numberOfLines = 0;
        view.addSubview(headerLabel);

        subtitleLabel.text = "You're out of call time.\nTop up to keep Daltalia making calls for you.".localized;
        subtitleLabel.numberOfLines = 0;
        subtitleLabel.isHidden = !outOfCredits;
        view.addSubview(subtitleLabel);

        view.addSubview(totalLabel);

        captionLabel.text = "of call time".localized;
        captionLabel.numberOfLines = 0;
        view.addSubview(captionLabel);

        view.addSubview(multiplierGlassView);

        minusButton.title = "−";
        multiplierGlassView.contentView.addSubview(minusButton);
        minusButton.addAction(() => adjust(-1));

        multiplierGlassView.contentView.addSubview(multiplierLabel);

        plusButton.title = "+";
        multiplierGlassView.contentView.addSubview(plusButton);
        plusButton.addAction(() => adjust(+1));

        // The subscription is made before ensureProductsLoaded, so a load that finishes during
        // that call still triggers a resync; it lives as long as scope.
        NotificationCenter.publisher(NotificationAppStoreObserver.productsDidLoad).sink(scope, _ => sync());
        Observers.appStore.ensureProductsLoaded();

        view.addSubview(purchaseButton);
        purchaseButton.addAction(() => controller.onPurchaseTapped());

        finePrintLabel.text = $"{CallTime.topUpValidityText}\n{"One-time purchase. Taxes applied at checkout.".localized}";
        finePrintLabel.numberOfLines = 0;
        view.addSubview(finePrintLabel);

        AutomationProperties.SetName(termsOfUseButton, "Terms of Use".localized);
        view.addSubview(termsOfUseButton);
        termsOfUseButton.addAction(() => controller.onTermsOfUseTapped());

        AutomationProperties.SetName(privacyPolicyButton, "Privacy Policy".localized);
        view.addSubview(privacyPolicyButton);
        privacyPolicyButton.addAction(() => controller.onPrivacyPolicyTapped());

        view.addSubview(dotView);

        // First fill of the labels and buttons; until products load, the pack has no displayPrice
        // and the purchase button stays disabled.
        sync();
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        view.backgroundColor = Theme.backPopup;
        dismissButton.tintColor = Theme.textBold;
        dotView.backgroundColor = Theme.textSubtle;
        purchaseButton.fillColor = ColorMitra.mitraAccent;
        purchaseButton.tintColor = ColorAcheron.white;
        multiplierGlassView.applyGlass(Theme.glassStyle);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        headerLabel.pen = new Pen(FontDaltalia.medium(20 * Units.S), Theme.textTitle, Alignment.center);
        subtitleLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
        totalLabel.pen = new Pen(FontDaltalia.medium(36 * Units.S), Theme.textTitle, Alignment.center);
        captionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
        multiplierLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.center);

        minusButton.pen = new Pen(FontDaltalia.regular(20 * Units.S), Theme.textMonochrome, Alignment.center);
        plusButton.pen = new Pen(FontDaltalia.regular(20 * Units.S), Theme.textMonochrome, Alignment.center);
        purchaseButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), ColorAcheron.white, Alignment.center);
        finePrintLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), Theme.textSubtle, Alignment.center);

        dismissButton.topLeft(Units.s(12), Units.s(12), Units.s(28), Units.s(28));
        daltaliaIconView.top(0, Units.s(28), Units.s(36), Units.s(36));
        daltaliaIconView.cornerRadius = Units.s(18);
        headerLabel.top(0, Units.s(76), view.width - Units.s(48), Units.s(28));
        subtitleLabel.top(0, Units.s(112), view.width - Units.s(48), Units.s(40));
        totalLabel.top(0, Units.s(172), view.width - Units.s(48), Units.s(44));
        captionLabel.top(0, totalLabel.bottomEdge + Units.s(4), view.width - Units.s(48), Units.s(20));
        multiplierGlassView.top(0, captionLabel.bottomEdge + Units.s(20), Units.s(140), Units.s(40));
        // Runs after top() has set the frame, so the rounding works on the new size.
        multiplierGlassView.updateCapsuleCornerRadius();
        // These frames are relative to the glass view's content: 36 + 68 + 36 fills its 140-point
        // width, with the label centred between the two buttons.
        minusButton.left(0, 0, Units.s(36), Units.s(40));
        multiplierLabel.center(0, 0, Units.s(68), Units.s(40));
        plusButton.right(0, 0, Units.s(36), Units.s(40));
        purchaseButton.radius = Units.s(8);
        // The width is the view width minus margins, capped at 300 scaled; for a 520-wide view,
        // 520 − 48 = 472 is capped to 300.
        purchaseButton.top(0, multiplierGlassView.bottomEdge + Units.s(24), Math.Min(view.width - Units.s(48), Units.s(300)), Units.s(44));
        finePrintLabel.top(0, purchaseButton.bottomEdge + Units.s(12), view.width - Units.s(48), Units.s(40));
        termsOfUseButton.sizeToFit();
        privacyPolicyButton.sizeToFit();
        // The first argument offsets from the horizontal centre, so the Terms link ends 8 points
        // left of centre and the Privacy link starts 8 points right of it, leaving a gap for the
        // 2-point dot at the centre.
        termsOfUseButton.top(-termsOfUseButton.width / 2 - Units.s(8), finePrintLabel.bottomEdge + Units.s(12));
        privacyPolicyButton.top(privacyPolicyButton.width / 2 + Units.s(8), finePrintLabel.bottomEdge + Units.s(12));
        // At 18 below the fine print, against 12 for the links, the dot sits roughly level with
        // the middle of the link text.
        dotView.top(0, finePrintLabel.bottomEdge + Units.s(18), Units.s(2), Units.s(2));
    }

    /// <summary>
    /// Public switch for the purchase-in-progress state; the resync locks the stepper and the
    /// purchase button while it is true.
    /// </summary>
    public void setPurchaseLoading(bool loading)
    {
        isPurchasing = loading;
        sync();
    }

    /// <summary>
    /// Clamps the result to 1…maxMultiplier and resyncs only on a real change; with maxMultiplier 5
    /// at multiplier 5, +1 gives min(5, 6) = 5, so nothing happens.
    /// </summary>
    void adjust(int delta)
    {
        int value = Math.Max(1, Math.Min(CreditPackAppStoreObserver.maxMultiplier, multiplier + delta));
        if (value == multiplier) return;
        multiplier = value;
        sync(true);
    }

    void sync(bool animated = false)
    {
        var pack = selectedPack ?? CreditPackAppStoreObserver.@base;
        string totalCredits = pack.creditsValueTitle;
        multiplierLabel.text = $"{multiplier}×";
        // The stepper buttons are disabled during a purchase and at each bound.
        minusButton.isEnabled = !isPurchasing && multiplier > 1;
        plusButton.isEnabled = !isPurchasing && multiplier < CreditPackAppStoreObserver.maxMultiplier;
        // Only stepper changes animate the total, with a 0.18-second transition; the initial sync
        // and the sync from loading or purchasing set the text directly.
        if (animated)
        {
            ViewAnimation.transition(totalLabel, 0.18, () => totalLabel.text = totalCredits, null);
        }
        else
        {
            totalLabel.text = totalCredits;
        }
        purchaseButton.title = isPurchasing
            ? "Purchasing...".localized
            : "Purchase".localized + " " + pack.creditsTitle + (pack.displayPrice is { } priceText ? " · " + priceText : "");
        // Buying needs both no purchase in flight and a known store price for the pack.
        purchaseButton.isEnabled = !isPurchasing && pack.displayPrice != null;
    }
}
