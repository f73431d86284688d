/*
 * Shows a subscription screen where the user picks a tier (Pro, Premier or Prime) and a billing
 * period, and passes subscribe, terms and privacy taps to a PaywallController whose vc field
 * points back here. setupSubviews wires everything together. The tier toggle's onSelectionChanged
 * handler is the central routine: it loads each tier's plans into the two PlanSelect views. That
 * handler runs again when products load and from applyManageMode. updateManageModeState works out
 * which option matches the current subscription, and whether the subscribe button is shown,
 * enabled and how it is titled; it runs after nearly every state change. layoutSubviews stacks all
 * views in one centered column inside a scroll view.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Windows.UI;

namespace IxvoTia;

public class PaywallViewController : DMViewController {
    public readonly PaywallController controller = new PaywallController();
    /// <summary>
    /// Read in setupSubviews, colorSubviews and layoutSubviews, so it must be set before the view
    /// is set up: it hides the close button, picks the main background and shortens the top margin.
    /// </summary>
    public bool isDesktopSettingsPage = false;
    private readonly AEScrollView desktopScrollView = new AEScrollView(null);
    private readonly AEView desktopContentView = new AEView();
    /// <summary>
    /// Set from isPaidSubscriber by refreshSubscriptionState; when true the subscribe title becomes
    /// "Change Plan" and the loading title "Changing...".
    /// </summary>
    public bool manageMode = false;
    /// <summary>
    /// These two flags only take effect in setupSubviews, so set them at construction, as
    /// presentAccessPaused does in its object initializer.
    /// </summary>
    public bool outOfCredits = false;
    public bool accessPaused = false;
    public Action onDismissed = null;
    /// <summary>
    /// Makes sure onDismissed fires at most once, even if viewDidDisappear runs again during the
    /// same dismissal.
    /// </summary>
    private bool didReportDismissed = false;

    public readonly Label titleLabel = new Label();
    public readonly Label referralTrialLabel = new Label();
    public readonly Label outOfCreditsLabel = new Label();
    public readonly AEButton dismissButton = AEButtonMitra.mitraCustom();
    /// <summary>
    /// selectedTier maps the selection back to a tier by comparing these same localized strings, so
    /// the labels here and there must stay identical.
    /// </summary>
    public readonly RadioControl planToggle = new RadioControl([StringAcheron.get_localized("Pro"), StringAcheron.get_localized("Premier"), StringAcheron.get_localized("Prime")]);
    public readonly PaywallCompareView compareView = new PaywallCompareView();
    /// <summary>
    /// Both selectors start on Pro plans; the toggle handler swaps in another tier's plans whenever
    /// the tier changes.
    /// </summary>
    public readonly PlanSelect monthlySelect = new PlanSelect(SubscriptionPlan.proMonthly, true);
    public readonly PlanSelect annualSelect = new PlanSelect(SubscriptionPlan.proAnnual, false);
    public readonly AEButton subscribeButton = AEButtonMitra.mitraSystem();
    public readonly Label finePrintLabel = new Label();
    public readonly LinkControl termsOfUseButton = new LinkControl(StringAcheron.get_localized("Terms of Use"));
    public readonly LinkControl privacyPolicyButton = new LinkControl(StringAcheron.get_localized("Privacy Policy"));
    public readonly ColorView dotView = new ColorView(Theme.textSubtle);

    /// <summary>
    /// Remembers the last period the user tapped, so switching tiers keeps it; tiers without an
    /// annual plan force monthly on screen without overwriting this value.
    /// </summary>
    private SubscriptionPlan.Period savedPeriod = SubscriptionPlan.Period.monthly;
    /// <summary>
    /// While true, updateManageModeState returns before touching the subscribe button, so the
    /// disabled loading title is kept.
    /// </summary>
    private bool subscribeLoading = false;

    /// <summary>
    /// Null for anyone who is not a paid subscriber; otherwise it prefers the tier parsed from the
    /// current product ID and falls back to the unlock flags, checked from Prime down to Pro.
    /// </summary>
    private SubscriptionPlan.Tier? currentDesktopTier {
        get {
            if (!Observers.appStore.isPaidSubscriber) return null;
            if (currentPlan is SubscriptionPlan plan) return plan.tier;
            if (Observers.appStore.hasUnlockedPrime) return SubscriptionPlan.Tier.prime;
            if (Observers.appStore.hasUnlockedPremier) return SubscriptionPlan.Tier.premier;
            if (Observers.appStore.hasUnlockedPro) return SubscriptionPlan.Tier.pro;
            return null;
        }
    }

    /// <summary>
    /// Returns true after presenting the paused-access paywall, so a caller should abandon its
    /// action; it returns false and shows nothing when access is not paused.
    /// </summary>
    public static bool refuseIfAccessPaused(AEViewController presenter) {
        if (!Observers.appStore.isAccessPaused) return false;
        presentAccessPaused(presenter);
        return true;
    }

    public static void presentAccessPaused(AEViewController presenter) {
        new PaywallViewController {
            // Adds the out-of-credits wording when no credits are left, e.g. creditsLeft 0 or
            // below gives true.
            outOfCredits = Observers.user.creditsLeft <= 0,
            accessPaused = true,
            modalPresentationStyle = ModalPresentationStyle.overFullScreen,
        }.show(presenter);
    }

    /// <summary>
    /// Embeds the paywall in the dashboard when a dashboard exists and has nothing presented;
    /// otherwise it is presented modally, and a null presenter means nothing is shown.
    /// </summary>
    public void show(AEViewController presenter) {
        DashboardViewController dashboard = Daltalia.dashboardController;
        if (dashboard != null && dashboard.presentedViewController == null) {
            dashboard.showSubscription(this);
            return;
        }
        presenter?.present(this, true);
    }

    /// <summary>
    /// Runs on every subscriptionStateDidChange notification; it does not call applyManageMode, so
    /// the tier the user is viewing stays selected.
    /// </summary>
    public void refreshSubscriptionState() {
        manageMode = Observers.appStore.isPaidSubscriber;
        title = manageMode ? StringAcheron.get_localized("Manage Subscription") : StringAcheron.get_localized("Upgrade to Pro");
        monthlySelect.colorSubviews();
        annualSelect.colorSubviews();
        updateManageModeState();
        view.setNeedsLayout();
    }

    /// <summary>
    /// Null when no product ID is stored; otherwise whatever SubscriptionPlan.from maps that ID to.
    /// </summary>
    public SubscriptionPlan currentPlan => Observers.appStore.currentSubscriptionProductID == null ? null : SubscriptionPlan.from(Observers.appStore.currentSubscriptionProductID);

    /// <summary>
    /// Any selection other than Pro or Premier, including no selection, falls through to Prime.
    /// </summary>
    public SubscriptionPlan.Tier selectedTier {
        get {
            if (planToggle.selectedOption == StringAcheron.get_localized("Pro")) return SubscriptionPlan.Tier.pro;
            if (planToggle.selectedOption == StringAcheron.get_localized("Premier")) return SubscriptionPlan.Tier.premier;
            return SubscriptionPlan.Tier.prime;
        }
    }

    private string subscribeTitle => manageMode
        ? StringAcheron.get_localized("Change Plan")
        : StringAcheron.format(StringAcheron.get_localized("Get %@"), SubscriptionPlanTier.get_name(selectedTier));

    private void reloadCompare() {
        compareView.load(selectedTier);
    }

    public void showAlert(string title, string message) {
        new Alert(title, message)
            .addAction(StringAcheron.get_localized("OK"), Alert.ActionStyle.cancel)
            .present(this);
    }

    public override void setupSubviews() {
        base.setupSubviews();
        controller.vc = this;
        title = manageMode ? StringAcheron.get_localized("Manage Subscription") : StringAcheron.get_localized("Upgrade to Pro");
        dismissButton.image = ImageDaltalia.daltalia("pwClose")?.withRenderingMode(true);
        AutomationProperties.SetName(dismissButton, StringAcheron.get_localized("Close"));
        dismissButton.addAction(() => dismiss(true));
        dismissButton.isHidden = isDesktopSettingsPage;

        // When access is paused, a former paid subscriber sees "subscription has ended"; else a
        // free-trial status of "unavailable" gives the plain subscribe prompt; else the
        // trial-ended text.
        titleLabel.text = accessPaused
            ? (Observers.appStore.hadPaidSubscription
                ? StringAcheron.get_localized("Your subscription has ended")
                : Observers.appStore.billingStatus?.freeTrial == "unavailable"
                    ? StringAcheron.get_localized("Subscribe to use Mitra")
                    : StringAcheron.get_localized("Your free trial has ended"))
            : StringAcheron.get_localized("Have Mitra handle hours of your calls");
        titleLabel.numberOfLines = 0;
        bool complimentaryTrialActive = Observers.user.referralProActive || Observers.user.complimentaryProActive;
        // Referral days win when both the referral and the complimentary offer are active.
        int complimentaryTrialDays = Observers.user.referralProActive ? Observers.user.referralProDaysRemaining : Observers.user.complimentaryProDaysRemaining;
        referralTrialLabel.text = StringAcheron.format(StringAcheron.get_localized("%d days of free Pro remaining"), complimentaryTrialDays) + "\n" + StringAcheron.get_localized("Plan call time is added on top of your remaining free-trial call time.");
        referralTrialLabel.numberOfLines = 0;
        referralTrialLabel.isHidden = !complimentaryTrialActive;
        outOfCreditsLabel.text = accessPaused
            ? StringAcheron.get_localized("Subscribe to keep chatting, calling, and working with Mitra.")
            : StringAcheron.get_localized("You're out of call time.\nUpgrade to keep Mitra making calls for you.");
        outOfCreditsLabel.numberOfLines = 0;
        // Shown when either flag is set.
        outOfCreditsLabel.isHidden = !outOfCredits && !accessPaused;

        planToggle.setSelectedOption(StringAcheron.get_localized("Pro"));
        // The option argument is ignored; the handler reads selectedTier. For Pro or Premier it
        // loads that tier's plans and restores savedPeriod. If the tier has no annual plan, annual
        // is hidden and monthly forced. Prime always shows only monthly. The title, button state
        // and layout are then refreshed.
        planToggle.onSelectionChanged = option => {
            reloadCompare();
            switch (selectedTier) {
                case SubscriptionPlan.Tier.pro:
                case SubscriptionPlan.Tier.premier: {
                    var useP = selectedTier == SubscriptionPlan.Tier.pro;
                    monthlySelect.set(useP ? SubscriptionPlan.proMonthly : SubscriptionPlan.premierMonthly);
                    annualSelect.set(useP ? SubscriptionPlan.proAnnual : SubscriptionPlan.premierAnnual);
                    monthlySelect.set(savedPeriod == SubscriptionPlan.Period.monthly);
                    annualSelect.set(savedPeriod == SubscriptionPlan.Period.annual);
                    annualSelect.isHidden = !SubscriptionPlanTier.get_hasAnnual(selectedTier);
                    // Forcing monthly here stops selectedPlan from being null when annual was the
                    // saved period.
                    if (annualSelect.isHidden) { monthlySelect.set(true); annualSelect.set(false); }
                    break;
                }
                case SubscriptionPlan.Tier.prime:
                    monthlySelect.set(SubscriptionPlan.primeMonthly);
                    monthlySelect.set(true);
                    annualSelect.set(false);
                    annualSelect.isHidden = true;
                    break;
            }
            subscribeButton.title = subscribeTitle;
            updateManageModeState();
            view.setNeedsLayout();
        };
        // Sets the initial annual visibility for Pro directly, since the toggle handler has not
        // run yet.
        annualSelect.isHidden = !SubscriptionPlanTier.get_hasAnnual(selectedTier);
        reloadCompare();
        // Tapping a period records it in savedPeriod so later tier switches keep it, then
        // re-evaluates the button.
        monthlySelect.addAction(() => { monthlySelect.set(true); annualSelect.set(false); savedPeriod = SubscriptionPlan.Period.monthly; updateManageModeState(); });
        annualSelect.addAction(() => { monthlySelect.set(false); annualSelect.set(true); savedPeriod = SubscriptionPlan.Period.annual; updateManageModeState(); });
        subscribeButton.title = subscribeTitle;
        subscribeButton.addAction(controller.onSubscribeTapped);
        // Runs before the updateManageModeState call below, so a subscriber opens on the suggested
        // target tier.
        if (manageMode) applyManageMode();
        updateReferralFinePrint();
        finePrintLabel.numberOfLines = 0;
        AutomationProperties.SetName(termsOfUseButton, StringAcheron.get_localized("Terms of Use"));
        termsOfUseButton.addAction(controller.onTermsOfUseTapped);
        AutomationProperties.SetName(privacyPolicyButton, StringAcheron.get_localized("Privacy Policy"));
        privacyPolicyButton.addAction(controller.onPrivacyPolicyTapped);
        view.addSubview(desktopScrollView);
        desktopScrollView.contentView.addSubview(desktopContentView);
        foreach (AEView item in new AEView[] { dismissButton, titleLabel, referralTrialLabel, outOfCreditsLabel, planToggle, compareView, monthlySelect, annualSelect, subscribeButton, finePrintLabel, termsOfUseButton, privacyPolicyButton, dotView })
            desktopContentView.addSubview(item);

        updateManageModeState();
        // Once products load, the selectors are recolored and the toggle handler is re-run, so the
        // plans shown come from the loaded products.
        NotificationCenter.publisher(NotificationAppStoreObserver.get_productsDidLoad()).sink(scope, _ => {
            monthlySelect.colorSubviews();
            annualSelect.colorSubviews();
            planToggle.onSelectionChanged?.Invoke(SubscriptionPlanTier.get_name(selectedTier));
        });
        NotificationCenter.publisher(NotificationAppStoreObserver.get_subscriptionStateDidChange()).sink(scope, _ => refreshSubscriptionState());
    }

    public override void colorSubviews() {
        base.colorSubviews();
        view.backgroundColor = isDesktopSettingsPage ? Theme.backMain : Theme.backPopup;
        dismissButton.tintColor = Theme.textBold;
        subscribeButton.fillColor = ColorMitra.get_mitraAccent();
        subscribeButton.tintColor = ColorAcheron.white;
        dotView.backgroundColor = Theme.textSubtle;
        compareView.colorSubviews();
        monthlySelect.colorSubviews();
        annualSelect.colorSubviews();
    }

    public override void viewWillAppear(bool animated) {
        base.viewWillAppear(animated);
        // Prices are requested on every appearance, not just the first.
        controller.loadPrices();
    }

    public override void viewDidDisappear(bool animated) {
        base.viewDidDisappear(animated);
        // Screens merely covered by another controller also disappear; only a real dismissal
        // reports, and only once.
        if (!isBeingDismissed || didReportDismissed)
            return;
        didReportDismissed = true;
        onDismissed?.Invoke();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        // Column width is the view width minus 32 scaled units, capped at 560: a 400-wide view at
        // scale 1 gives 368, a 1000-wide view gives 560.
        var width = Math.Min(view.width - Units.s(32), Units.s(560));
        desktopScrollView.topLeft(0, safeAreaInsets.top, view.width, view.height - safeAreaInsets.top);
        // Provisional height only; it is replaced below once the stack's bottom is known.
        desktopContentView.top(0, 0, width, desktopScrollView.height);
        dismissButton.topLeft(0, Units.s(12), Units.s(24), Units.s(24));
        titleLabel.pen = new Pen(FontDaltalia.book(26 * Units.S), Theme.textTitle, Alignment.center);
        titleLabel.top(0, isDesktopSettingsPage ? Units.s(24) : Units.s(52), width, Math.Ceiling(titleLabel.textHeight(width)));
        referralTrialLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textTitle, Alignment.center);
        // A visible referral label gets an extra 12-unit gap; hidden labels get zero height, so
        // the views below close up.
        referralTrialLabel.top(0, titleLabel.bottomEdge + Units.s(12) + (referralTrialLabel.isHidden ? 0 : Units.s(12)), width, referralTrialLabel.isHidden ? 0 : Math.Ceiling(referralTrialLabel.textHeight(width)));
        outOfCreditsLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
        outOfCreditsLabel.top(0, referralTrialLabel.bottomEdge, width, outOfCreditsLabel.isHidden ? 0 : Math.Ceiling(outOfCreditsLabel.textHeight(width)));
        planToggle.top(0, outOfCreditsLabel.bottomEdge + Units.s(24), width, Units.s(44));
        compareView.top(0, planToggle.bottomEdge + Units.s(20), width, compareView.requiredHeight(width));
        // Monthly takes the full width when annual is hidden; otherwise each gets half after a
        // 16-unit gap, e.g. 368 gives 176 each.
        monthlySelect.topLeft(0, compareView.bottomEdge + Units.s(24), annualSelect.isHidden ? width : (width - Units.s(16)) / 2, Units.s(112));
        annualSelect.topRight(0, monthlySelect.topEdge, (width - Units.s(16)) / 2, Units.s(112));
        subscribeButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), ColorAcheron.white, Alignment.center);
        subscribeButton.radius = Units.s(8);
        subscribeButton.top(0, monthlySelect.bottomEdge + Units.s(24), width, Units.s(48));
        finePrintLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), Theme.textSubtle, Alignment.center);
        finePrintLabel.top(0, subscribeButton.bottomEdge + Units.s(16), width, Math.Ceiling(finePrintLabel.textHeight(width)));
        termsOfUseButton.sizeToFit();
        privacyPolicyButton.sizeToFit();
        // The two links are offset by half their own width plus 8, one to each side, so they sit
        // apart around the dot.
        termsOfUseButton.top(-termsOfUseButton.width / 2 - Units.s(8), finePrintLabel.bottomEdge + Units.s(12), -1, -1);
        privacyPolicyButton.top(privacyPolicyButton.width / 2 + Units.s(8), finePrintLabel.bottomEdge + Units.s(12), -1, -1);
        // Centers the 2-unit dot on the link row: row top plus half the link height, minus 1.
        dotView.top(0, finePrintLabel.bottomEdge + Units.s(12) + termsOfUseButton.height / 2 - Units.s(1), Units.s(2), Units.s(2));
        // Final content height is the lower link's bottom plus 24, and the scroll view's content
        // height follows it.
        desktopContentView.top(0, 0, width, Math.Max(termsOfUseButton.bottomEdge, privacyPolicyButton.bottomEdge) + Units.s(24));
        desktopScrollView.contentHeight = desktopContentView.height;
    }

    /// <summary>
    /// Null when neither period is selected, which happens when updateManageModeState deselects the
    /// current plan's option.
    /// </summary>
    private SubscriptionPlan selectedPlan {
        get {
            SubscriptionPlan.Period period;
            if (monthlySelect.isSelected) period = SubscriptionPlan.Period.monthly;
            else if (annualSelect.isSelected) period = SubscriptionPlan.Period.annual;
            else return null;
            return SubscriptionPlan.plan(selectedTier, period);
        }
    }

    /// <summary>
    /// Does nothing for non-subscribers. Otherwise it suggests the next tier up, but Prime steps
    /// down to Premier. It keeps the current period only if the target has an annual plan. The
    /// handler is invoked by hand so the selectors follow the new selection.
    /// </summary>
    private void applyManageMode() {
        if (currentDesktopTier is not SubscriptionPlan.Tier current) return;
        var period = currentPlan?.period ?? SubscriptionPlan.Period.monthly;
        var target = current == SubscriptionPlan.Tier.prime ? SubscriptionPlan.Tier.premier : SubscriptionPlanTier.get_next(current);
        savedPeriod = SubscriptionPlanTier.get_hasAnnual(target) ? period : SubscriptionPlan.Period.monthly;
        planToggle.setSelectedOption(SubscriptionPlanTier.get_name(target));
        planToggle.onSelectionChanged?.Invoke(SubscriptionPlanTier.get_name(target));
        updateManageModeState();
    }

    private void updateReferralFinePrint() {
        finePrintLabel.text = "";
    }

    private void updateManageModeState() {
        updateReferralFinePrint();
        titleLabel.text = Observers.appStore.isPaidSubscriber ? StringAcheron.get_localized("Manage Subscription") : StringAcheron.get_localized("Have Mitra handle hours of your calls");
        // Matching uses reference equality, so it relies on plan() and from() returning the same
        // instance for a given product.
        var monthlyCurrent = Observers.appStore.isPaidSubscriber && currentPlan != null && ReferenceEquals(SubscriptionPlan.plan(selectedTier, SubscriptionPlan.Period.monthly), currentPlan);
        var annualCurrent = Observers.appStore.isPaidSubscriber && currentPlan != null && ReferenceEquals(SubscriptionPlan.plan(selectedTier, SubscriptionPlan.Period.annual), currentPlan);
        monthlySelect.setCurrentPlan(monthlyCurrent);
        annualSelect.setCurrentPlan(annualCurrent);
        // Deselects the option for the plan already owned, so it cannot be bought again; this can
        // leave selectedPlan null and the button disabled.
        if (monthlyCurrent) monthlySelect.set(false);
        if (annualCurrent) annualSelect.set(false);
        if (subscribeLoading) return;
        // Hidden for paid subscribers who cannot manage their subscription here; it is also
        // disabled, so a stray tap does nothing.
        subscribeButton.isHidden = Observers.appStore.isPaidSubscriber && !Observers.appStore.canManageSubscription;
        if (subscribeButton.isHidden) { subscribeButton.isEnabled = false; return; }
        // With external billing management the button becomes a "Manage Subscription" entry and is
        // always enabled, whatever is selected.
        if (Observers.appStore.usesExternalBillingManagement) {
            subscribeButton.title = StringAcheron.get_localized("Manage Subscription");
            subscribeButton.isEnabled = true;
            return;
        }
        // Enabled only with a selected plan that either starts a new subscription or differs from
        // the current one.
        subscribeButton.isEnabled = selectedPlan != null && (!Observers.appStore.isPaidSubscriber || !ReferenceEquals(selectedPlan, currentPlan));
        subscribeButton.title = subscribeTitle;
    }

    /// <summary>
    /// Pass true when a purchase starts, which disables the button and fades in the loading title
    /// over 0.25 seconds; pass false afterwards so updateManageModeState restores the normal state.
    /// </summary>
    public void setSubscribeLoading(bool loading) {
        subscribeLoading = loading;
        if (!loading) {
            updateManageModeState();
            return;
        }
        subscribeButton.isEnabled = false;
        var loadingTitle = manageMode ? StringAcheron.get_localized("Changing...") : StringAcheron.get_localized("Subscribing...");
        ViewAnimation.transition(subscribeButton, 0.25, () => { subscribeButton.title = loadingTitle; });
    }
}
