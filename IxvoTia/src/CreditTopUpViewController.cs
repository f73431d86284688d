/*
 * Builds a screen where the user steps a pack multiplier with minus and plus buttons and buys the
 * matching credit pack through Observers.appStore. Every state change goes through sync, which
 * redraws the multiplier and total labels, enables the stepper buttons and calls
 * applyPurchaseConfig to set the buy button's title and enablement from selectedPack. The
 * isPurchasing flag is shared by these methods: setPurchaseLoading sets it around the store call
 * and re-syncs, which disables all three buttons while a purchase runs. Prices may arrive after
 * setup, so both the billing price flow and loadProducts call sync again.
 */
using Microsoft.UI.Xaml.Hosting;

namespace IxvoTia;

/// <summary>
/// Lets the user buy one credit pack multiplied 1 to CreditPackAppStoreObserver.maxMultiplier times, showing the
/// total and price and closing after a successful purchase.
/// </summary>
public class CreditTopUpViewController : DMViewController
{
    readonly Label totalLabel = new(null);
    readonly Label captionLabel = new(null);
    readonly GlassView multiplierGlassView = new();
    readonly AEButton minusButton = AEButtonMitra.mitraCustom();
    readonly Label multiplierLabel = new(null);
    readonly AEButton plusButton = AEButtonMitra.mitraCustom();
    readonly AEButton purchaseButton = AEButtonMitra.mitraCustom();
    readonly Label finePrintLabel = new(null) { numberOfLines = 0 };

    /// <summary>
    /// Starts at 1 and changes only through adjust, which keeps it within 1 to maxMultiplier.
    /// </summary>
    int multiplier = 1;
    bool isPurchasing;

    /// <summary>
    /// Falls back to the base pack when pack(multiplier) returns null, so callers always get a pack
    /// to read titles and prices from.
    /// </summary>
    CreditPack selectedPack => CreditPackAppStoreObserver.pack (multiplier) ?? CreditPackAppStoreObserver.@base;

    void adjust (int delta)
    {
        // Keeps the multiplier between 1 and CreditPackAppStoreObserver.maxMultiplier. With a max of 5, pressing
        // plus at 5 gives 5 again, so nothing animates or re-syncs.
        var clamped = System.Math.Max (1, System.Math.Min (CreditPackAppStoreObserver.maxMultiplier, multiplier + delta));
        if (clamped == multiplier)
            return;
        multiplier = clamped;
        animateMultiplierChange();
        sync (true);
    }

    async void onPurchaseTapped()
    {
        // Returns early while a purchase is in flight, so a second tap cannot start another store
        // call.
        if (isPurchasing)
            return;
        // The pack is read once before the await, so the success message names the same pack that
        // was bought.
        var pack = selectedPack;
        // Must come before the await: it sets isPurchasing and re-syncs, which disables the
        // stepper and buy buttons for the whole store call.
        setPurchaseLoading (true);
        var result = await Observers.appStore.purchaseCredits (pack);
        // Cleared before the result is inspected, so the buttons are re-enabled for every outcome,
        // including cancellation.
        setPurchaseLoading (false);
        switch (result)
        {
            case AppStoreObserver.PurchaseResult.Success _:
                var message = pack.creditsTitle + " " + "added to your account.".localized
                    + " " + CallTime.topUpValidityText;
                new Alert ("Purchase complete".localized, message)
                    .addAction ("OK".localized, Alert.ActionStyle.@default, () => { navigationController?.popViewController (true); })
                    .present (this);
                break;
            case AppStoreObserver.PurchaseResult.Cancelled _:
                break; // user backed out — stay
            // Matches only a failure that carries a non-null message; a Failed result whose
            // message is null fits no case and shows no alert.
            case AppStoreObserver.PurchaseResult.Failed { message: { } failureMessage }:
                new Alert ("Purchase Failed".localized, failureMessage)
                    .addAction ("OK".localized, Alert.ActionStyle.@default, null)
                    .present (this);
                break;
        }
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        title = "Buy Extra Hours".localized;

        view.addSubview (totalLabel);
        captionLabel.text = "of call time".localized;
        view.addSubview (captionLabel);

        view.addSubview (multiplierGlassView);
        minusButton.title = "−";
        multiplierGlassView.contentView.addSubview (minusButton);
        minusButton.addAction (() => adjust (-1));
        multiplierGlassView.contentView.addSubview (multiplierLabel);
        plusButton.title = "+";
        multiplierGlassView.contentView.addSubview (plusButton);
        plusButton.addAction (() => adjust (1));

        view.addSubview (purchaseButton);
        purchaseButton.addAction (onPurchaseTapped);

        finePrintLabel.text = CallTime.topUpValidityText + "\n" + "One-time purchase. Taxes applied at checkout.".localized;
        view.addSubview (finePrintLabel);

        // The subscription is held in scope, so price updates re-sync the labels and buy button
        // while that scope is active.
        Observers.appStore.billingPricesFlow.sink (scope, _ => sync());
        // Not awaited: setup goes on at once, and the sync below renders whatever prices are
        // already known.
        loadProducts();
        sync();
    }

    async System.Threading.Tasks.Task loadProducts()
    {
        await Observers.appStore.ensureProductsLoaded();
        // Skips the sync if the scope was cancelled while products were loading, so a closed
        // screen is not updated.
        if (!scope.isCancelled)
            sync();
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        applyMultiplierGlass();
        applyPurchaseConfig();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        totalLabel.pen = new Pen (FontDaltalia.medium (36 * Units.S), Theme.textTitle, Alignment.center);
        captionLabel.pen = new Pen (FontDaltalia.regular (15 * Units.S), Theme.textSubtle, Alignment.center);
        multiplierLabel.pen = new Pen (FontDaltalia.medium (14 * Units.S), Theme.textTitle, Alignment.center);
        minusButton.pen = new Pen (FontDaltalia.regular (20 * Units.S), Theme.textMonochrome, Alignment.center);
        plusButton.pen = new Pen (FontDaltalia.regular (20 * Units.S), Theme.textMonochrome, Alignment.center);
        purchaseButton.pen = new Pen (FontDaltalia.medium (13 * Units.S), ColorAcheron.white, Alignment.center);
        finePrintLabel.pen = new Pen (FontDaltalia.regular (11 * Units.S), Theme.textSubtle, Alignment.center);

        totalLabel.top (0, safeAreaInsets.top + Units.s (48), view.width - Units.s (48), Units.s (44));
        captionLabel.top (0, totalLabel.bottomEdge + Units.s (4), view.width - Units.s (48), Units.s (20));

        // The capsule is 140 units wide, which is 36 for minus plus 68 for the label plus 36 for
        // plus, so the three controls fill it edge to edge.
        multiplierGlassView.top (0, captionLabel.bottomEdge + Units.s (20), Units.s (140), Units.s (40));
        ViewMitraTheme.updateCapsuleCornerRadius (multiplierGlassView);
        minusButton.left (0, 0, Units.s (36), Units.s (40));
        // A radius of 0 keeps the button square-edged inside the capsule.
        minusButton.radius = 0;
        multiplierLabel.center (0, 0, Units.s (68), Units.s (40));
        plusButton.right (0, 0, Units.s (36), Units.s (40));
        plusButton.radius = 0;

        // Width is the smaller of the view width less 48 units and 300 units; taking Units.s as
        // the identity, a 390-wide view gives min(342, 300), so the button is 300 wide.
        purchaseButton.top (0, multiplierGlassView.bottomEdge + Units.s (24), System.Math.Min (view.width - Units.s (48), Units.s (300)), Units.s (44));
        purchaseButton.radius = Units.s (8);
        finePrintLabel.top (0, purchaseButton.bottomEdge + Units.s (12), view.width - Units.s (48), Units.s (40));
    }

    // Totals + multiplier label + buy enablement for the current multiplier. Animated only on user
    // taps (animated=true).
    void sync (bool animated = false)
    {
        var pack = selectedPack;
        var totalCredits = creditsText (pack);
        multiplierLabel.text = multiplier + "×";
        // At multiplier 1 minus is disabled, at maxMultiplier plus is disabled, and both are
        // disabled while purchasing.
        minusButton.isEnabled = !isPurchasing && multiplier > 1;
        plusButton.isEnabled = !isPurchasing && multiplier < CreditPackAppStoreObserver.maxMultiplier;
        captionLabel.isHidden = false;
        if (animated)
            ViewAnimation.transition (totalLabel, 0.18, () => totalLabel.text = totalCredits);
        else
            totalLabel.text = totalCredits;
        applyPurchaseConfig();
    }

    void applyPurchaseConfig()
    {
        var pack = selectedPack;
        // Shows "Purchase", the credits title and " · " with the price, leaving the price part out
        // while displayPrice is null.
        var title = isPurchasing
                    ? "Purchasing...".localized
                    : "Purchase".localized + " " + pack.creditsTitle
                      + (pack.displayPrice is { } price ? " · " + price : "");
        // Buying stays disabled until the store has supplied a display price for the selected
        // pack.
        purchaseButton.isEnabled = !isPurchasing && pack.displayPrice != null;
        purchaseButton.title = title;
        purchaseButton.fillColor = ColorMitra.mitraAccent;
    }

    void applyMultiplierGlass()
        => multiplierGlassView.applyGlass (Theme.glassStyle);

    void animateMultiplierChange()
    {
        var visual = ElementCompositionPreview.GetElementVisual (multiplierLabel);
        // Sets the pivot to the label's centre so it shrinks to 92% and grows back to full size in
        // place over 0.18 s, rather than around its corner.
        visual.CenterPoint = new System.Numerics.Vector3 ((float) multiplierLabel.width / 2, (float) multiplierLabel.height / 2, 0);
        var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
        animation.InsertKeyFrame (0, new System.Numerics.Vector3 (0.92f, 0.92f, 1));
        animation.InsertKeyFrame (1, System.Numerics.Vector3.One);
        animation.Duration = System.TimeSpan.FromSeconds (0.18);
        visual.StartAnimation ("Scale", animation);
    }

    string creditsText (CreditPack pack)
        => pack.creditsValueTitle;

    void setPurchaseLoading (bool loading)
    {
        // Every loading change goes through sync so button enablement and the buy title reflect
        // isPurchasing at once.
        isPurchasing = loading;
        sync();
    }
}
