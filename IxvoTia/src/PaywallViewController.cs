/*
 * Builds a subscription paywall screen as one scrolling column of labels, a three-tier plan
 * toggle, monthly and annual plan cards and a subscribe button, and keeps them in step with
 * app-store subscription state. The tier toggle's onSelectionChanged handler is the main refresh
 * path: it swaps the plans shown on the cards, restores the remembered billing period, then calls
 * updateManageModeState. updateManageModeState decides which card is marked current and whether
 * the subscribe button is shown, enabled and titled. Taps are routed to the PaywallController,
 * which gets a back-reference in setupSubviews. Product-load and subscription-change notifications
 * re-run the toggle handler or refreshSubscriptionState.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class PaywallViewController : DMViewController
{
    /// <summary>
    /// One controller per screen; its vc back-reference is assigned in setupSubviews before any
    /// button action is wired to it.
    /// </summary>
    public readonly PaywallController controller = new PaywallController();
    /// <summary>
    /// Must be set before setupSubviews, which reads it to hide the close button; layout and
    /// colouring also read it for the title offset and background.
    /// </summary>
    public bool isDesktopSettingsPage;
    readonly AEScrollView desktopScrollView = new AEScrollView();
    readonly AEView desktopContentView = new AEView();
    /// <summary>
    /// Only the value at setupSubviews decides whether applyManageMode runs;
    /// refreshSubscriptionState later overwrites it from isPaidSubscriber.
    /// </summary>
    public bool manageMode;
    public bool outOfCredits;
    public bool accessPaused;
    /// <summary>
    /// Invoked once at most, guarded by didReportDismissed in viewDidDisappear.
    /// </summary>
    public System.Action? onDismissed;
    bool didReportDismissed;
    /// <summary>
    /// Null for non-paying users. For paying users the tier of the current product wins; otherwise
    /// the unlock flags are tried from highest to lowest. Example: paid, no product ID, premier and
    /// pro both unlocked gives premier.
    /// </summary>
    private SubscriptionPlan.Tier? currentDesktopTier =>
        Observers.appStore.isPaidSubscriber ? (currentPlan?.tier ??
            (Observers.appStore.hasUnlockedPrime ? (SubscriptionPlan.Tier?)SubscriptionPlan.Tier.prime :
                Observers.appStore.hasUnlockedPremier ? (SubscriptionPlan.Tier?)SubscriptionPlan.Tier.premier :
                Observers.appStore.hasUnlockedPro ? (SubscriptionPlan.Tier?)SubscriptionPlan.Tier.pro : null)) : null;

    // refuse-and-present: if access is paused, show the paywall instead of doing the work
    public static bool refuseIfAccessPaused(AEViewController presenter)
    {
        // Returns false without presenting anything, so the caller goes ahead with its work.
        if (!Observers.appStore.isAccessPaused) return false;

        presentAccessPaused(presenter);
        return true;
    }

    public static void presentAccessPaused(AEViewController presenter)
    {
        // outOfCredits is also true when the credit count is negative, not only at zero.
        new PaywallViewController { outOfCredits = Observers.user.creditsLeft <= 0, accessPaused = true, modalPresentationStyle = ModalPresentationStyle.overFullScreen }.show(presenter);
    }

    // show the paywall either inline on the dashboard or as an overlay
    public void show(AEViewController presenter)
    {
        var dashboard = Daltalia.dashboardController;

        // Inline only when a dashboard exists and has nothing presented over it; otherwise modal
        // on presenter, and a null presenter shows nothing.
        if (dashboard != null && dashboard.presentedViewController == null)
            dashboard.showSubscription(this);
        else
            presenter?.present(this);
    }

    public readonly Label titleLabel = new Label();
    public readonly Label referralTrialLabel = new Label();
    public readonly Label outOfCreditsLabel = new Label();
    public readonly AEButton dismissButton = AEButtonMitra.mitraCustom();

    /// <summary>
    /// selectedTier compares against these same localized strings, so the option labels and those
    /// comparisons have to stay identical.
    /// </summary>
    public readonly RadioControl planToggle = new RadioControl(["Pro".localized, "Premier".localized, "Prime".localized]);
    public readonly CreditsAmountView creditsView = new CreditsAmountView();
    public readonly Label drawNoteLabel = new Label() { numberOfLines = 0 };

    public readonly PlanSelect monthlySelect = new PlanSelect(SubscriptionPlan.proMonthly, true);
    public readonly PlanSelect annualSelect = new PlanSelect(SubscriptionPlan.proAnnual, false);
    public readonly AEButton subscribeButton = AEButtonMitra.mitraSystem();

    public readonly Label finePrintLabel = new Label();
    public readonly LinkControl termsOfUseButton = new LinkControl("Terms of Use".localized);
    public readonly LinkControl privacyPolicyButton = new LinkControl("Privacy Policy".localized);
    public readonly ColorView dotView = new ColorView(Theme.textSubtle);

    /// <summary>
    /// Remembers the last period picked, so switching tiers restores it. Only card taps and
    /// applyManageMode change it.
    /// </summary>
    private SubscriptionPlan.Period savedPeriod;
    /// <summary>
    /// While true, updateManageModeState stops before it touches the subscribe button, so the
    /// loading title and disabled state stay in place.
    /// </summary>
    bool subscribeLoading;

    /// <summary>
    /// Runs on subscriptionStateDidChange. It does not re-run applyManageMode, so the user's tier
    /// selection is left as it is.
    /// </summary>
    public void refreshSubscriptionState()
    {
        manageMode = Observers.appStore.isPaidSubscriber;
        title = manageMode ? "Manage Subscription".localized : "Upgrade to Pro".localized;
        monthlySelect.colorSubviews();
        annualSelect.colorSubviews();
        updateManageModeState();
        view.setNeedsLayout();
    }

    /// <summary>
    /// Null when the store reports no product ID; otherwise whatever SubscriptionPlan.from returns
    /// for that ID.
    /// </summary>
    public SubscriptionPlan? currentPlan =>
        Observers.appStore.currentSubscriptionProductID is string productId
            ? SubscriptionPlan.from(productId) : null;

    public SubscriptionPlan.Tier selectedTier
    {
        get
        {
            if (planToggle.selectedOption == "Pro".localized)
                return SubscriptionPlan.Tier.pro;
            if (planToggle.selectedOption == "Premier".localized)
                return SubscriptionPlan.Tier.premier;

            // Any option other than the first two, including an unexpected label, resolves to
            // prime.
            return SubscriptionPlan.Tier.prime;
        }
    }

    string subscribeTitle =>
        manageMode
            ? "Change Plan".localized
            : StringAcheron.format("Get %@".localized, selectedTier.name);

    private void reloadCompare()
    {
        // The yearly figure is shown only when the tier offers annual billing and annual is the
        // saved period. If monthlyCredits were 1,000, annual shows 12,000 per year.
        bool showAnnual = selectedTier.hasAnnual && savedPeriod == SubscriptionPlan.Period.annual;
        creditsView.load(selectedTier.monthlyCredits * (showAnnual ? 12 : 1),
            showAnnual ? CreditsAmountView.Per.year : CreditsAmountView.Per.month);
        view.setNeedsLayout();
    }

    public void showAlert(string title, string message)
    {
        new Alert(title, message)
            .addAction("OK".localized)
            .present(this);
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        // Set before subscribe, terms and privacy actions are wired, so the controller can reach
        // this screen from any of them.
        controller.vc = this;
        title = manageMode ? "Manage Subscription".localized : "Upgrade to Pro".localized;

        dismissButton.image = ImageDaltalia.daltalia("pwClose")?.withRenderingMode(true);
        AutomationProperties.SetName(dismissButton, "Close".localized);
        dismissButton.addAction(() => dismiss(true));
        dismissButton.isHidden = isDesktopSettingsPage;

        // When access is paused the headline depends on whether the user ever paid and, if not, on
        // whether a free trial is marked unavailable.
        titleLabel.text = accessPaused
            ? (Observers.appStore.hadPaidSubscription
                ? "Your subscription has ended".localized
                : (Observers.appStore.billingStatus?.freeTrial == "unavailable"
                    ? "Subscribe to use Mitra".localized
                    : "Your free trial has ended".localized))
            : "Have Mitra handle hours of your calls".localized;
        titleLabel.numberOfLines = 0;

        // referral Pro trial: free Mitra Pro days, measured in days (not months)
        bool freeProActive = Observers.user.referralProActive || Observers.user.complimentaryProActive;
        // When both are active, the referral day count takes precedence over the complimentary
        // one.
        int freeProDays = Observers.user.referralProActive ? Observers.user.referralProDaysRemaining : Observers.user.complimentaryProDaysRemaining;
        referralTrialLabel.text = StringAcheron.format("%d days of free Pro remaining".localized, freeProDays)
            + "\n" + "Plan credits are added to your remaining free-trial credits.".localized;
        referralTrialLabel.numberOfLines = 0;
        referralTrialLabel.isHidden = !freeProActive;

        outOfCreditsLabel.text = accessPaused
            ? "Subscribe to keep chatting, calling, and working with Mitra.".localized
            : "You’re out of credits.\nUpgrade to keep Mitra working for you.".localized;
        outOfCreditsLabel.numberOfLines = 0;
        // Shown if either flag is set; hidden only when neither is.
        outOfCreditsLabel.isHidden = !outOfCredits && !accessPaused;

        // The handler is still unset here, so this first selection runs none of the card setup
        // below.
        planToggle.setSelectedOption("Pro".localized);
        planToggle.onSelectionChanged = option =>
        {
            reloadCompare();

            // Pro and premier share one branch: swap in that tier's plans, then restore the
            // selection from savedPeriod.
            switch (selectedTier)
            {
                case SubscriptionPlan.Tier.pro:
                case SubscriptionPlan.Tier.premier:
                    {
                        bool pro = selectedTier == SubscriptionPlan.Tier.pro;
                        monthlySelect.set(pro ? SubscriptionPlan.proMonthly : SubscriptionPlan.premierMonthly);
                        annualSelect.set(pro ? SubscriptionPlan.proAnnual : SubscriptionPlan.premierAnnual);
                        monthlySelect.set(savedPeriod == SubscriptionPlan.Period.monthly);
                        annualSelect.set(savedPeriod == SubscriptionPlan.Period.annual);
                        // If the tier has no annual plan, the annual card is hidden and monthly is
                        // forced on, so some card stays selected.
                        annualSelect.isHidden = !selectedTier.hasAnnual;
                        if (annualSelect.isHidden)
                        {
                            monthlySelect.set(true);
                            annualSelect.set(false);
                        }
                        break;
                    }
                // Prime has only a monthly plan, so the annual card is always hidden and monthly
                // forced on.
                case SubscriptionPlan.Tier.prime:
                    {
                        monthlySelect.set(SubscriptionPlan.primeMonthly);
                        monthlySelect.set(true);
                        annualSelect.set(false);
                        annualSelect.isHidden = true;
                        break;
                    }
            }

            subscribeButton.title = subscribeTitle;
            updateManageModeState();
            view.setNeedsLayout();
        };
        // Matches the annual card's visibility to the initial pro tier, since the handler has not
        // run yet.
        annualSelect.isHidden = !selectedTier.hasAnnual;

        drawNoteLabel.text = "Calls, messages, connectors and the cloud computer all draw from these credits.".localized;

        reloadCompare();

        // Card taps are the normal way savedPeriod changes; the credit figure and button state are
        // refreshed right after.
        monthlySelect.addAction(() =>
        {
            monthlySelect.set(true);
            annualSelect.set(false);
            savedPeriod = SubscriptionPlan.Period.monthly;
            reloadCompare();
            updateManageModeState();
        });

        annualSelect.addAction(() =>
        {
            monthlySelect.set(false);
            annualSelect.set(true);
            savedPeriod = SubscriptionPlan.Period.annual;
            reloadCompare();
            updateManageModeState();
        });

        subscribeButton.title = subscribeTitle;
        subscribeButton.addAction(controller.onSubscribeTapped);

        // Preselects the tier the user can change to; it runs before the views are added and laid
        // out.
        if (manageMode)
            applyManageMode();

        updateReferralFinePrint();

        finePrintLabel.numberOfLines = 0;

        AutomationProperties.SetName(termsOfUseButton, "Terms of Use".localized);
        termsOfUseButton.addAction(controller.onTermsOfUseTapped);
        AutomationProperties.SetName(privacyPolicyButton, "Privacy Policy".localized);
        privacyPolicyButton.addAction(controller.onPrivacyPolicyTapped);

        view.addSubview(desktopScrollView);
        desktopScrollView.contentView.addSubview(desktopContentView);
        // All controls live in one content view inside the scroll view; layoutSubviews sizes that
        // view to fit them.
        foreach (var subview in new AEView[] { dismissButton, titleLabel, referralTrialLabel, outOfCreditsLabel, planToggle, creditsView, drawNoteLabel, monthlySelect, annualSelect, subscribeButton, finePrintLabel, termsOfUseButton, privacyPolicyButton, dotView })
            desktopContentView.addSubview(subview);
        updateManageModeState();

        // Prices may arrive after setup, so the cards are recoloured and the toggle handler re-run
        // for the current tier. The handler ignores its argument and reads selectedTier.
        NotificationCenter.publisher(NotificationAppStoreObserver.productsDidLoad).sink(scope, _ =>
        {
            monthlySelect.colorSubviews();
            annualSelect.colorSubviews();
            planToggle.onSelectionChanged?.Invoke(selectedTier.name);
        });
        NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ => refreshSubscriptionState());
    }

    public override void colorSubviews()
    {
        base.colorSubviews();

        view.backgroundColor = isDesktopSettingsPage ? Theme.backMain : Theme.backPopup;
        dismissButton.tintColor = Theme.textBold;

        subscribeButton.fillColor = ColorMitra.mitraAccent;
        subscribeButton.tintColor = ColorAcheron.white;
        dotView.backgroundColor = Theme.textSubtle;

        creditsView.colorSubviews();
        monthlySelect.colorSubviews();
        annualSelect.colorSubviews();
    }

    /// <summary>
    /// async void: price loading starts first, then usage is fetched. On failure the method returns
    /// before reloadCompare, so existing figures stay on screen.
    /// </summary>
    public async override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);
        controller.loadPrices();
        try
        {
            await DaltaliaAPI.fetchUsage();
        }
        catch (Exception)
        {
            return; // keep showing the last known figures rather than all zero
        }
        reloadCompare();
        view.setNeedsLayout();
    }

    public override void viewDidDisappear(bool animated)
    {
        base.viewDidDisappear(animated);
        // Counts only a real dismissal, and only the first one. Disappearing for any other reason
        // does not fire onDismissed.
        if (!isBeingDismissed || didReportDismissed) return;
        didReportDismissed = true;
        onDismissed?.Invoke();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        // Column width is the view width less a 32 margin, capped at 560 (both scaled). A 400-wide
        // view gives 368.
        double width = Math.Min(view.width - 32.s(), 560.s());

        desktopScrollView.topLeft(0, safeAreaInsets.top, view.width, view.height - safeAreaInsets.top);
        desktopContentView.top(0, 0, width, desktopScrollView.height);

        dismissButton.topLeft(0, 12.s(), 24.s(), 24.s());

        titleLabel.pen = new Pen(FontDaltalia.book(26 * Units.S), Theme.textTitle, Alignment.natural);
        titleLabel.top(0, isDesktopSettingsPage ? 24.s() : 52.s(), width, Math.Ceiling(titleLabel.textHeight(width)));

        referralTrialLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textTitle, Alignment.natural);
        // The extra 12 gap and the label's height apply only when the referral label is visible;
        // hidden, it takes no vertical space.
        referralTrialLabel.top(0, titleLabel.bottomEdge + 12.s() + (referralTrialLabel.isHidden ? 0 : 12.s()), width, referralTrialLabel.isHidden ? 0 : Math.Ceiling(referralTrialLabel.textHeight(width)));

        outOfCreditsLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.natural);
        outOfCreditsLabel.top(0, referralTrialLabel.bottomEdge, width, outOfCreditsLabel.isHidden ? 0 : Math.Ceiling(outOfCreditsLabel.textHeight(width)));

        planToggle.top(0, outOfCreditsLabel.bottomEdge + 24.s(), width, 44.s());

        creditsView.top(0, planToggle.bottomEdge + 20.s(), width, creditsView.requiredHeight(width));

        // Monthly takes the full width when annual is hidden; otherwise each card gets half of the
        // width minus a 16 gap. At 560 that is 272 each.
        monthlySelect.topLeft(0, creditsView.bottomEdge + 24.s(), annualSelect.isHidden ? width : (width - 16.s()) / 2, 112.s());
        annualSelect.topRight(0, monthlySelect.topEdge, (width - 16.s()) / 2, 112.s());

        drawNoteLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.natural);
        drawNoteLabel.top(0, monthlySelect.bottomEdge + 12.s(), width, Math.Ceiling(drawNoteLabel.textHeight(width)));

        subscribeButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), ColorAcheron.white);
        subscribeButton.radius = 8.s();
        subscribeButton.top(0, drawNoteLabel.bottomEdge + 24.s(), width, 48.s());

        finePrintLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), Theme.textSubtle, Alignment.natural);
        finePrintLabel.top(0, subscribeButton.bottomEdge + 16.s(), width, Math.Ceiling(finePrintLabel.textHeight(width)));

        termsOfUseButton.sizeToFit();
        privacyPolicyButton.sizeToFit();

        // Mirrored x offsets put the two links on either side of the dot at offset 0, each 8 away
        // plus half its own width.
        termsOfUseButton.top((-termsOfUseButton.width / 2) - 8.s(), finePrintLabel.bottomEdge + 12.s(), -1, -1);
        privacyPolicyButton.top((privacyPolicyButton.width / 2) + 8.s(), finePrintLabel.bottomEdge + 12.s(), -1, -1);
        dotView.top(0, finePrintLabel.bottomEdge + 12.s() + termsOfUseButton.height / 2 - 1.s(), 2.s(), 2.s());
        // Content height runs to the lower of the two links plus 24; the scroll view uses that as
        // its scrollable height.
        desktopContentView.top(0, 0, width, Math.Max(termsOfUseButton.bottomEdge, privacyPolicyButton.bottomEdge) + 24.s());
        desktopScrollView.contentHeight = desktopContentView.height;
    }

    private SubscriptionPlan? selectedPlan
    {
        get
        {
            // Null when neither card is selected, which happens after updateManageModeState
            // deselects the card for the current plan.
            var period = monthlySelect.isSelected ? SubscriptionPlan.Period.monthly :
                         annualSelect.isSelected ? SubscriptionPlan.Period.annual :
                         (SubscriptionPlan.Period?)null;

            return period.HasValue ? SubscriptionPlan.plan(selectedTier, period.Value) : null;
        }
    }

    private void applyManageMode()
    {
        // Does nothing for non-paying users, leaving the default pro selection.
        if (currentDesktopTier is not SubscriptionPlan.Tier currentTier)
            return;

        var currentPeriod = currentPlan?.period ?? SubscriptionPlan.Period.monthly;
        // Offers the next tier up; from prime, the highest, it falls back to premier.
        var changeTier = currentTier == SubscriptionPlan.Tier.prime ? SubscriptionPlan.Tier.premier : currentTier.next;
        // Keeps the current period only if the target tier has annual billing, otherwise monthly.
        savedPeriod = changeTier.hasAnnual ? currentPeriod : SubscriptionPlan.Period.monthly;
        planToggle.setSelectedOption(changeTier.name);
        // Calling the handler directly rebuilds the cards for the new tier, whether or not
        // setSelectedOption fires it.
        planToggle.onSelectionChanged?.Invoke(changeTier.name);
        updateManageModeState();
    }

    // referral trial is shown as its own block now, so there's nothing to add here
    private void updateReferralFinePrint()
    {
        finePrintLabel.text = "";
    }

    private void updateManageModeState()
    {
        updateReferralFinePrint();
        // While access is paused the headline set in setupSubviews is kept.
        if (!accessPaused)
            titleLabel.text = Observers.appStore.isPaidSubscriber
                ? "Manage Subscription".localized
                : "Have Mitra handle hours of your calls".localized;

        // A card counts as current when the selected tier's plan for that period equals the active
        // plan.
        bool isMonthlyCurrent = Observers.appStore.isPaidSubscriber &&
                                currentPlan != null &&
                                SubscriptionPlan.plan(selectedTier, SubscriptionPlan.Period.monthly) == currentPlan;
        bool isAnnualCurrent = Observers.appStore.isPaidSubscriber &&
                               currentPlan != null &&
                               SubscriptionPlan.plan(selectedTier, SubscriptionPlan.Period.annual) == currentPlan;

        monthlySelect.setCurrentPlan(isMonthlyCurrent);
        annualSelect.setCurrentPlan(isAnnualCurrent);

        // The current plan's card is deselected so it cannot be bought again; selectedPlan may
        // then be null, which disables the button below.
        if (isMonthlyCurrent)
            monthlySelect.set(false);
        if (isAnnualCurrent)
            annualSelect.set(false);

        if (subscribeLoading)
            return;

        // Paying users who cannot manage their subscription here get no button at all.
        subscribeButton.isHidden = Observers.appStore.isPaidSubscriber && !Observers.appStore.canManageSubscription;
        if (subscribeButton.isHidden) {
            subscribeButton.isEnabled = false;
            return;
        }

        // With external billing management the button always reads Manage Subscription and stays
        // enabled, whatever is selected.
        if (Observers.appStore.usesExternalBillingManagement)
        {
            subscribeButton.title = "Manage Subscription".localized;
            subscribeButton.isEnabled = true;
            return;
        }

        bool isSelectedCurrentPlan = Observers.appStore.isPaidSubscriber && currentPlan != null && selectedPlan == currentPlan;
        // Enabled when some plan is selected and it is not the one already active. Example: a
        // current pro monthly subscriber on the pro tier has monthly deselected, so selecting
        // nothing leaves it disabled.
        subscribeButton.isEnabled = selectedPlan != null && (!Observers.appStore.isPaidSubscriber || !isSelectedCurrentPlan);
        subscribeButton.title = subscribeTitle;
    }

    /// <summary>
    /// Passing false clears the lock and rebuilds the button through updateManageModeState; passing
    /// true disables it and animates the loading title.
    /// </summary>
    public void setSubscribeLoading(bool loading)
    {
        subscribeLoading = loading;
        if (!loading)
        {
            updateManageModeState();
            return;
        }

        subscribeButton.isEnabled = false;
        string loadingTitle = manageMode
            ? "Changing...".localized
            : "Subscribing...".localized;
        ViewAnimation.transition(subscribeButton, 0.25, () => subscribeButton.title = loadingTitle);
    }
}
