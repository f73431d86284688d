namespace IxvoTia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acheron;

/// <summary>
/// Loads the caller's entitlements from the server (StripeBilling.status) and
/// manages ordering a paid plan through Stripe Payment Element.
/// </summary>
public class AppStoreObserver {
    public readonly Published<BillingStatus> billingStatusFlow = new(null);
    private bool billingRefreshing;
    private Date? externalCheckoutUntil;
    public readonly Published<Dictionary<string, BillingPrice>> billingPricesFlow =
        new(new Dictionary<string, BillingPrice>());
    public readonly Published<Date?> currentSubscriptionExpirationDateFlow =
        new(null);

    private readonly Scope scope = new();

    public BillingStatus billingStatus {
        get => billingStatusFlow.value;
        private set => billingStatusFlow.value = value;
    }

    public Dictionary<string, BillingPrice> billingPrices {
        get => billingPricesFlow.value;
        private set => billingPricesFlow.value = value;
    }

    /// <summary>The Stripe subscription's renewal date, from the entitlement bundle.</summary>
    public Date? currentSubscriptionExpirationDate {
        get => currentSubscriptionExpirationDateFlow.value;
        private set => currentSubscriptionExpirationDateFlow.value = value;
    }

    public bool productsLoaded { get; private set; }
    public bool hadPaidSubscription => billingStatus?.provider == "stripe";

    public AppStoreObserver() {
        NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive)
            .sink(scope, _ => handleWillEnterForeground());
    }

    public void teardown() { scope.cancel(); }

    private async void handleWillEnterForeground() {
        await loadEntitlements();
        // Only resumes polling inside the window set by refreshAfterExternalCheckout; after 900s a
        // foreground return just reloads once.
        if (externalCheckoutUntil is { } until && until > new Date())
            refreshAfterExternalCheckout();
    }

    /// <summary>
    /// Re-reads entitlements repeatedly after an external Stripe checkout, so a
    /// checkout that resolves asynchronously shows up without guessing a single
    /// delay. Keeps a 900s window in which returning to the foreground starts
    /// this again, and polls at most 8 times, 2s apart. A change of
    /// `Observers.generation` (an account reset) stops an in-flight loop.
    /// </summary>
    public void refreshAfterExternalCheckout() {
        // The window is extended on every call, even when a poll is already running, so a second
        // checkout restarts the 900s foreground window.
        externalCheckoutUntil = new Date().addingTimeInterval(900);
        // Only one poll loop runs at a time; the flag is cleared in the finally block whether the
        // loop finishes, returns early or throws.
        if (billingRefreshing) return;
        billingRefreshing = true;
        var generation = Observers.generation;
        pollEntitlements();

        async void pollEntitlements() {
            try {
                for (var attempt = 1; attempt <= 8; attempt++) {
                    await Task.Delay(2000);
                    // Stops without another fetch once the account has been reset; the finally
                    // block still clears billingRefreshing.
                    if (generation != Observers.generation) return;
                    await loadEntitlements();
                }
            } finally {
                billingRefreshing = false;
            }
        }
    }

    public async Task loadEntitlements() {
        var generation = Observers.generation;
        BillingStatus info;
        // The caught exception is swallowed so the loop in refreshAfterExternalCheckout keeps
        // polling; a null result leaves billingStatus and the expiration date as they were.
        try { info = await StripeBilling.status(); }
        catch (Exception) { info = null; }   // offline or server error → keep the cached bundle

        // The generation is rechecked after the await so a bundle fetched for an account that was
        // reset meanwhile is never written over the new account's state.
        if (info != null && generation == Observers.generation) {
            billingStatus = info;
            if (info.provider == "stripe") {
                // periodEnd is passed to Date as given; when it is null the stored expiration date
                // is cleared rather than kept.
                Date? expiration = info.periodEnd is { } periodEnd
                    ? new Date(periodEnd)
                    : null;
                currentSubscriptionExpirationDate = expiration;
            }
            // The user refresh runs only when a fresh bundle was stored, so an offline attempt
            // does not also hit the user endpoint.
            await Observers.user.refreshUser();
        }
        // Checked again after refreshUser, because that await is another point where the account
        // can change before the loaded flag and the App Group mirror are set.
        if (generation != Observers.generation) return;
        // Set even when the fetch failed, so callers waiting in awaitEntitlementsLoaded stop
        // waiting and read the cached bundle instead of timing out.
        entitlementsLoaded = true;
        mirrorSubscriptionToAppGroup();
        NotificationCenter.post(NotificationAppStoreObserver.subscriptionStateDidChange);
    }

    /// <summary>
    /// The active subscription tier from the entitlement bundle (`prime` |
    /// `ultimate` | `pro`), or null when there is no active paid subscription
    /// (or it has lapsed).
    /// </summary>
    private string activeBillingTier {
        get {
            var s = billingStatus;
            if (s == null) return null;
            // A Stripe bundle with no periodEnd counts as 0 and is therefore treated as lapsed;
            // Apple and Google bundles are not date-checked here.
            if (s.provider == "stripe" && (s.periodEnd ?? 0) <= new Date().timeIntervalSince1970)
                return null;   // the Stripe subscription has lapsed
            return s.tier;
        }
    }

    private bool isStripeBilled => billingStatus?.provider == "stripe";
    private bool isAppleBilled => billingStatus?.provider == "apple";
    private bool isGoogleBilled => billingStatus?.provider == "google";

    /// <summary>
    /// Whether the signed-in account's paid subscription is billed through
    /// Stripe on this account, so the in-app management sheet (update card,
    /// cancel) can drive it. False for a plan billed through Apple's App
    /// Store or Google Play, which must be managed there instead.
    /// </summary>
    public bool canManageSubscription => isPaidSubscriber && isStripeBilled;

    /// <summary>
    /// Whether the signed-in account is on a non-Stripe paid plan, which the
    /// settings screen surfaces as a read-only "Billed through Apple or
    /// Google" row instead of the in-app Subscription action.
    /// </summary>
    public bool isBilledOnOtherPlatform =>
        isPaidSubscriber && !isStripeBilled && (isAppleBilled || isGoogleBilled);

    /// <summary>
    /// Text for the read-only "Billed through Apple or Google" row on the
    /// settings screen.
    /// </summary>
    public string billedElsewhereMessage => isGoogleBilled
        ? "Billed through Google Play. Manage it on your Android phone.".localized
        : "Billed through Apple. Manage it on your Apple device.".localized;

    /// <summary>
    /// Whether subscription management happens on an external provider's own
    /// screen (Stripe Payment Element here) rather than an in-plan sheet, so
    /// the tier sheet opens the card sheet first and the user returns to
    /// change plans from settings.
    /// </summary>
    public bool usesExternalBillingManagement => canManageSubscription;

    /// <summary>
    /// Opens the Stripe management sheet (update card / cancel). Does nothing
    /// unless <see cref="canManageSubscription"/>: an Apple App Store
    /// subscription can't be changed from here.
    /// </summary>
    public async Task manageSubscription() {
        if (!canManageSubscription) return;
        await StripeBilling.open(manage: true);
    }

    // MARK: - Filters & status

    /// <summary>Whether the caller has an active paid Pro subscription.</summary>
    public bool hasUnlockedPro => activeBillingTier == "pro";
    /// <summary>Whether the caller has an active paid Premier subscription.</summary>
    public bool hasUnlockedPremier => activeBillingTier == "ultimate";
    /// <summary>Whether the caller has an active paid Prime subscription.</summary>
    public bool hasUnlockedPrime => activeBillingTier == "prime";

    /// <summary>Whether the caller currently has an active paid subscription.</summary>
    public bool isPaidSubscriber => hasUnlockedPro || hasUnlockedPremier || hasUnlockedPrime;

    /// <summary>
    /// Whether the account has the features of a subscriber: an active paid
    /// subscription, an active referral perk (a passing bonus Pro month), or a
    /// complimentary Pro membership. Use this — not <see cref="isPaidSubscriber"/>
    /// alone — anywhere a plan's features should open up.
    /// </summary>
    public bool isSubscribed =>
        isPaidSubscriber || Observers.user.referralProActive || Observers.user.complimentaryProActive;

    /// <summary>A free account with no complimentary Pro and no message credits:
    /// transcripts disabled until they subscribe. Only trustworthy once
    /// <see cref="entitlementsLoaded"/> reports the server's answer.</summary>
    public bool isAccessPaused =>
        entitlementsLoaded && !isSubscribed && Observers.user.creditsLeft <= 0;

    /// <summary>
    /// True once the caller's entitlement bundle has been fetched. Before
    /// that, a false <see cref="isSubscribed"/> is "unknown", not "free", so
    /// gating must wait on this.
    /// </summary>
    public bool entitlementsLoaded { get; private set; }

    /// <summary>
    /// Waits (polling, for up to `timeout` seconds) until entitlements have
    /// been loaded. Gate decisions in features on this.
    /// </summary>
    public async Task<bool> awaitEntitlementsLoaded(double timeout = 10) {
        var deadline = new Date().addingTimeInterval(timeout);
        while (!entitlementsLoaded && new Date() < deadline) await Task.Delay(100);
        return entitlementsLoaded;
    }

    /// <summary>
    /// Writes the current subscription state to the App Group so extensions
    /// (keyboard) can read it. Signed-out forces it off: extensions share the
    /// device, not the account, so entitlements from another login must not
    /// linger. Skipped while entitlements are unloaded, so the transient false
    /// before the first fetch doesn't downgrade them.
    /// </summary>
    public void mirrorSubscriptionToAppGroup() {
        if (!entitlementsLoaded) return;
        // Checked before isSubscribed so a signed-out device never keeps a previous login's
        // subscribed flag in the shared store.
        if (!Firebase.isSignedIn) {
            SharedConstants.setSubscribed(false);
            return;
        }
        SharedConstants.setSubscribed(isSubscribed);
    }

    /// <summary>
    /// The caller's plan, by the highest tier any source grants: a paid tier,
    /// else a Pro perk (referral / complimentary), else Free.
    /// </summary>
    public string currentTierName {
        get {
            // Checked from the largest allotment down, so a bundle tier always wins over a
            // referral or complimentary Pro perk.
            if (hasUnlockedPrime) return "Prime";
            if (hasUnlockedPremier) return "Premier";
            if (hasUnlockedPro) return "Pro";
            if (Observers.user.referralProActive) return "Pro";
            if (Observers.user.complimentaryProActive) return "Pro";
            return "Free".localized;
        }
    }

    /// <summary>The per-billing-period word allotment for the caller's plan (0
    /// on Free). Pro mirrors the server's 300-credit monthly tier.</summary>
    public int monthlyAllotment {
        get {
            // These numbers must stay in step with the server's per-tier grants; perks give the
            // Pro amount of 300.
            if (hasUnlockedPrime) return 4800;
            if (hasUnlockedPremier) return 1200;
            if (hasUnlockedPro) return 300;
            if (Observers.user.referralProActive) return 300;
            if (Observers.user.complimentaryProActive) return 300;
            return 0;
        }
    }

    /// <summary>
    /// The effective cost per message credit: the caller's subscription price
    /// divided by the plan's allotment, or 0 without an allotment or a known
    /// price.
    /// </summary>
    public decimal perCreditPrice {
        get {
            // For example a 12.00 price on Pro gives 12.00 / 300 = 0.04 per credit; Free returns 0
            // instead of dividing by zero.
            if (monthlyAllotment <= 0 || currentSubscriptionPrice is not { } price) return 0;
            return price / monthlyAllotment;
        }
    }

    /// <summary>
    /// The product id of the plan whose Stripe key matches the caller's
    /// billing plan, or null when there is no such plan. Used to keep the
    /// in-app subscription screen reflecting the caller's own plan.
    /// </summary>
    public string currentSubscriptionProductID {
        get {
            var key = billingStatus?.plan;   // pro_monthly | premier_yearly | …
            if (key == null) return null;
            return SubscriptionPlan.allCases.FirstOrDefault(plan => plan.stripeKey == key)?.rawValue;
        }
    }

    /// <summary>
    /// The caller's own charged subscription amount, in its billing period's
    /// currency, ignoring the referral discount — the basis for the effective
    /// cost per message credit. Null without a plan or a fetched price.
    /// </summary>
    public decimal? currentSubscriptionPrice {
        get {
            if (billingStatus?.plan is not { } plan) return null;
            // Looks up by the billing plan key, so the price reflects the caller's actual period
            // (monthly or yearly) and ignores the referral half price.
            return billingPrices.GetValueOrDefault(plan) is { } price ? price.price : null;
        }
    }

    /// <summary>
    /// The ISO 4217 currency of <see cref="currentSubscriptionPrice"/>, so a
    /// CHF or CAD plan's effective cost per credit is shown in the right
    /// currency instead of assuming the account's own.
    /// </summary>
    public string currentSubscriptionCurrencyCode {
        get {
            if (billingStatus?.plan is not { } plan) return null;
            return billingPrices.GetValueOrDefault(plan) is { } price ? price.currency.ToUpperInvariant() : null;
        }
    }

    /// <summary>Loads the Stripe catalog for subscription and credit-pack displays.</summary>
    public async Task loadProducts() {
        if (productsLoaded) return;
        var generation = Observers.generation;
        var prices = await StripeBilling.catalog();
        // The whole catalog is rejected unless every monthly plan is present; the thrown error is
        // what makes ensureProductsLoaded retry.
        if (!SubscriptionPlan.allCases.Where(plan => plan.period == SubscriptionPlan.Period.monthly)
            .All(plan => prices.ContainsKey(plan.stripeKey)))
            throw new FormatException("billing/catalog lacks a monthly plan");
        // A catalog fetched for an account reset meanwhile is dropped and productsLoaded stays
        // false, so the next call fetches again.
        if (generation != Observers.generation) return;
        billingPrices = prices;
        productsLoaded = true;
        NotificationCenter.post(NotificationAppStoreObserver.productsDidLoad);
    }

    /// <summary>
    /// Loads the catalog, retrying a few times so a transient failure (cold
    /// start, network hiccup) doesn't leave the plan rows empty. Returns once
    /// loaded or after the retries are exhausted.
    /// </summary>
    public async Task ensureProductsLoaded() {
        if (productsLoaded) return;
        // Three attempts with 1s then 2s pauses; after the third failure it returns quietly with
        // productsLoaded still false.
        for (var attempt = 1; attempt <= 3; attempt++) {
            try {
                await loadProducts();
                break;
            } catch (Exception e) {
                Log.print($"Product load attempt {attempt} failed: {e.Message}");
                if (attempt < 3) await Task.Delay(attempt * 1000);
            }
        }
    }

    /// <summary>
    /// The credit and top-up prices come with the catalog, so they load with it.
    /// </summary>
    public Task ensureBillingPrices() => ensureProductsLoaded();

    /// <summary>
    /// Whether this purchase of `to` would be charged half: the caller is
    /// eligible for the referral discount, has no active paid subscription,
    /// and `to` is a monthly plan.
    /// </summary>
    public bool referralDiscountApplies(SubscriptionPlan to) =>
        billingStatus?.referralDiscountEligible == true && !isPaidSubscriber && to.period == SubscriptionPlan.Period.monthly;

    /// <summary>
    /// The catalog price to display for a plan — with a halved price only when
    /// it would actually be charged at the halved rate (see
    /// <see cref="referralDiscountApplies"/>).
    /// </summary>
    public SubscriptionPrice subscriptionPrice(SubscriptionPlan @for) {
        if (billingPrices.GetValueOrDefault(@for.stripeKey) is not { } price) return null;
        // For example a 9.99 monthly price displays a halved 4.995 formatted in the plan's
        // currency; yearly plans never get the halved text.
        var halved = referralDiscountApplies(@for)
            ? BillingPrice.formatted(price.price / 2, price.currency.ToUpperInvariant())
            : null;
        return new SubscriptionPrice(price.displayPrice, halved);
    }

    /// <summary>The displayed price from <see cref="subscriptionPrice"/>.</summary>
    public string displayedPrice(SubscriptionPlan @for) => subscriptionPrice(@for)?.displayed;

    /// <summary>
    /// Opens Stripe Payment Element to order `plan`. A subscriber is sent to
    /// the Stripe management screen instead when the plan can be managed here,
    /// rather than being offered a second purchase.
    /// </summary>
    public async Task<PurchaseResult> subscribeTo(SubscriptionPlan plan) {
        // An Apple or Google subscriber gets cancelled without any sheet, since a second Stripe
        // purchase would double-bill them.
        if (isPaidSubscriber && !canManageSubscription) return PurchaseResult.cancelled;
        try {
            if (isPaidSubscriber) {
                await manageSubscription();
                return PurchaseResult.cancelled;
            }
            // Ensure the product is loaded (callers usually pre-load).
            if (!billingPrices.ContainsKey(plan.stripeKey)) {
                await ensureProductsLoaded();
            }
            // Checked a second time because ensureProductsLoaded can finish without loading the
            // catalog.
            if (!billingPrices.ContainsKey(plan.stripeKey)) return PurchaseResult.failed("Unable to load subscription details. Please check your connection and try again.".localized);
            await StripeBilling.open(plan: plan.stripeKey);
            // Cancelled is returned even after the sheet opens; the real outcome arrives later
            // through loadEntitlements and refreshAfterExternalCheckout.
            return PurchaseResult.cancelled;
        } catch (Exception) {
            return PurchaseResult.failed("Unable to load subscription details. Please check your connection and try again.".localized);
        }
    }

    /// <summary>
    /// Opens Stripe Payment Element to buy an additional message-credit pack.
    /// The credits are granted once the server confirms the payment.
    /// </summary>
    public async Task<PurchaseResult> purchaseCredits(CreditPack pack) {
        try {
            await StripeBilling.open(credits: pack.creditsAmount);
            // As with plans, cancelled only means the sheet was shown; credits appear once a later
            // entitlement load sees them.
            return PurchaseResult.cancelled;
        } catch (Exception) {
            return PurchaseResult.failed("Unable to load product details. Please check your connection and try again.".localized);
        }
    }

    /// <summary>
    /// Server entitlements are authoritative; restoring just refetches the
    /// caller's bundle.
    /// </summary>
    public async Task restore() {
        await loadEntitlements();
    }

    /// <summary>Outcome of an in-app purchase attempt.</summary>
    public abstract record PurchaseResult {
        public static readonly PurchaseResult success = new Success();
        public static readonly PurchaseResult cancelled = new Cancelled();
        public static PurchaseResult failed(string message) => new Failed(message);
        public sealed record Success: PurchaseResult;
        public sealed record Cancelled: PurchaseResult;
        public sealed record Failed(string message): PurchaseResult;
    }
}
