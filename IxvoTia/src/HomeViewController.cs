/*
 * Builds the home screen as a one-section table of cards under a header that holds a title and a
 * calls button. setupSubviews creates six fixed cards once, subscribes to the observer flows, and
 * builds the first card list. Most later changes go through setNeedsReloadCards, which folds them
 * into one reloadCards per main-queue turn. reloadCards adds per-assistant and server cards to the
 * fixed ones, loads and wires every face, filters them, and orders them by CardZone before
 * reloading the table. Checklist steps lead to sheets, pushed screens, a hidden Phone host or a
 * setup chat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class HomeViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
{
    /// <summary>
    /// Invoked at the end of every reloadCards that gets as far as reloading the table, after the
    /// new card list is in place.
    /// </summary>
    public Action onVisibleCardsChanged;
    public readonly AETableView tableView = new AETableView(AETableView.Style.plain);

    private readonly AEButton callsButton = AEButtonMitra.mitraCustom();
    private readonly Label callsLabel = new Label();
    private readonly ImageView callsIcon = new ImageView(ImageDaltalia.daltalia("chevron.navigation.right")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };
    private readonly AEView headerView = new AEView();
    private readonly Label titleLabel = new Label();

    /// <summary>
    /// usesDesktopSummary sets whether callsButton is hidden only inside setupSubviews, so it must
    /// be set before the view loads. It is also read at layout time for the title font size and by
    /// heightForHeader.
    /// </summary>
    public bool usesDesktopSummary, showsSetupChecklist = true;
    double _desktopHeaderTop;
    /// <summary>
    /// Equal values are ignored; a change requests layout so layoutSubviews moves the table down by
    /// this offset and shortens it to match.
    /// </summary>
    public double desktopHeaderTop { get => _desktopHeaderTop; set { if (_desktopHeaderTop == value) return; _desktopHeaderTop = value; view.setNeedsLayout(); } }
    /// <summary>
    /// Created once in setupSubviews and reused by every reload; reloadCards does nothing until all
    /// six exist.
    /// </summary>
    Card docketCard, minutesCard, setupCard, desktopCard, referralCard, reviewCard;
    /// <summary>
    /// Ordered visible cards that back the table data source; reloadCards replaces the whole list
    /// instead of editing it.
    /// </summary>
    List<Card> cards = new List<Card>();
    /// <summary>
    /// Last table width pushed into the card faces, so viewDidLayoutSubviews reloads only when the
    /// width really changes.
    /// </summary>
    double measuredTableWidth;
    bool reloadCardsScheduled;

    public override void setupSubviews()
    {
        base.setupSubviews();
        tableView.dataSource = this;
        tableView.@delegate = this;
        tableView.Background = null;
        tableView.separatorColor = ColorAcheron.clear;
        tableView.selectionColor = ColorAcheron.clear;
        ViewAcheron.addSubview(view, tableView);
        titleLabel.text = "Home".localized;
        ViewAcheron.addSubview(headerView, titleLabel);
        callsButton.isHidden = !usesDesktopSummary;
        AutomationProperties.SetName(callsButton, "View Calls".localized);
        callsButton.addAction(() => Daltalia.rootShell?.activate(ShellSection.activity));
        callsLabel.text = "View Calls".localized;
        ViewAcheron.addSubview(callsButton, callsIcon);
        ViewAcheron.addSubview(callsButton, callsLabel);
        ViewAcheron.addSubview(headerView, callsButton);
        docketCard = new Card(new DocketFace());
        minutesCard = new Card(new MinutesFace(presentCreditTopUp));
        setupCard = new Card(new SetupChecklistFace(handleSetupStep, reloadCards, confirmMarkSetupDone, skipSetupStep));
        reviewCard = new Card(new ReviewFace(requestReview));
        referralCard = new Card(new ReferralFace(() => push(new ReferralViewController())));
        desktopCard = new Card(new DesktopFace(openDesktopDownload));
        Observers.serverCards.cardsFlow.dropFirst().sink(scope, _ => setNeedsReloadCards());
        Observers.user.userFlow.dropFirst().sink(scope, _ => setNeedsReloadCards());
        Observers.notifications.statusFlow.dropFirst().sink(scope, _ => setNeedsReloadCards());
        Observers.userTodos.todosFlow.dropFirst().sink(scope, _ => refreshDocket());
        Observers.schedules.schedulesFlow.dropFirst().sink(scope, _ => setNeedsReloadCards());
        NotificationCenter.publisher(NotificationUserObserver.creditsDidChange).sink(scope, _ => minutesCard?.face.load());
        NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ => setNeedsReloadCards());
        reloadCards();
    }

    void push(AEViewController controller) => navigationController?.pushViewController(controller, true);

    void handleSetupStep(ChecklistStep step)
    {
        switch (step)
        {
            case ChecklistStep.notifications:
                Observers.notifications.toggle(true);
                break;
            case ChecklistStep.outbound:
                // After verification the card list is rebuilt before the phone permissions sheet
                // is presented.
                presentVerifyCallerId(() => { reloadCards(); PhonePermissionsSheetViewController.present(this); });
                break;
            case ChecklistStep.callAnswering:
                presentCallAnsweringSetup();
                break;
            case ChecklistStep.introduceDaltalia:
                push(new IntroduceMitraViewController());
                break;
            case ChecklistStep.pronunciation:
            case ChecklistStep.people:
                openSetupConversation(step);
                break;
            case ChecklistStep.connectors:
                push(new ConnectorsViewController(false));
                break;
            case ChecklistStep.email:
                // Any presented controller is dismissed without animation first, and the email
                // sheet is shown in its completion.
                if (presentedViewController != null) dismiss(false, show); else show();
                void show() => EmailVerificationSheetViewController.presentFromSetup(this, reloadCards);
                break;
        }
    }

    /// <summary>Opens the verify-your-number sheet; <c>onVerified</c> runs once the caller ID checks out.</summary>
    void presentVerifyCallerId(Action onVerified)
    {
        var controller = VerifyCallerIdViewController.sheet(this);
        controller.onVerified = onVerified;
        presentOverHome(controller);
    }

    /// <summary>Opens the call-answering guide in a hidden Phone host attached to this screen.</summary>
    void presentCallAnsweringSetup()
    {
        if (presentedViewController != null) dismiss(false, show);
        else show();

        void show()
        {
            // Any earlier host is removed first, so at most one hidden Phone host is attached. Its
            // view is fully transparent and takes no hits, so the setup guide runs without the
            // Phone screen being seen or touched.
            detachCallAnsweringHost();
            var phone = new PhoneViewController { hostsMissedSetup = true };
            phone.onSetupFinished = () =>
            {
                detachCallAnsweringHost();
                reloadCards();
            };
            addChild(phone);
            phone.view.alpha = 0;
            phone.view.IsHitTestVisible = false;
            ViewAcheron.addSubview(view, phone.view);
            phone.beginMissedSetup();
        }
    }

    /// <summary>Removes any Phone host that was attached for the call-answering guide.</summary>
    void detachCallAnsweringHost()
    {
        // ToList copies the matches, so removing children inside the loop does not change the
        // sequence being enumerated.
        foreach (var phone in children.OfType<PhoneViewController>().ToList())
        {
            ViewAcheron.removeFromSuperview(phone.view);
            phone.removeFromParent();
        }
    }

    /// <summary>Presents a sheet, first dismissing whatever is already presented.</summary>
    void presentOverHome(AEViewController controller, Action completion = null)
    {
        if (presentedViewController != null) dismiss(false, () => present(controller, true, completion));
        else present(controller, true, completion);
    }

    void confirmMarkSetupDone(ChecklistStep step)
    {
        // Only conversational steps that are still incomplete and have a setup key get the action
        // sheet, which is anchored on the setup card.
        if (!step.isConversational || step.isComplete || step.setupKey is not {} key) return;
        new Alert(null, null, Alert.Style.actionSheet) { sourceView = setupCard }
            .addAction("Mark as Done".localized, Alert.ActionStyle.@default, () => markSetup(key))
            .addAction("Cancel".localized, Alert.ActionStyle.cancel)
            .present(this);
    }

    void skipSetupStep(ChecklistStep step)
    {
        if (!step.isSkippable || step.isComplete || step.setupKey is not {} key) return;
        markSetup(key);
    }

    /// <summary>
    /// Errors from the server write are swallowed, and the user is refreshed whether or not the
    /// write succeeded.
    /// </summary>
    static async void markSetup(string key)
    {
        try { await DaltaliaAPI.userBodySet(["setup", key], true); } catch (Exception) { }
        Observers.user.refreshUser(() => { });
    }

    void openSetupConversation(ChecklistStep step)
    {
        // Needs both a root shell and an assistant id, the current one or else the receptionist;
        // without either, nothing happens. The paywall check can still stop it before the
        // conversation starts.
        if (Daltalia.rootShell is { } shell && (Daltalia.currentAssistantId ?? Observers.user.receptionistAssistantId) is { } assistantId)
        {
            if (PaywallViewController.refuseIfAccessPaused(this)) return;
            DaltaliaAPI.startSetupConversation(step.rawValue, assistantId);
            shell.chatViewController?.slide(false);
            shell.activate(ShellSection.chat);
        }
    }

    void presentCreditTopUp()
    {
        // Users without a paid subscription get the full-screen paywall instead of the top-up
        // popup.
        if (!Observers.appStore.isPaidSubscriber)
        {
            new PaywallViewController { modalPresentationStyle = ModalPresentationStyle.fullScreen }.show(this);
            return;
        }
        // outOfCredits is true when creditsLeft is zero or negative.
        var controller = new CreditTopUpPopupViewController { outOfCredits = Observers.user.creditsLeft <= 0, preferredContentSize = CreditTopUpPopupViewController.desktopSize };
        present(controller, true);
    }

    void openChat(string assistantId)
    {
        // Returns quietly unless both the shell and its chat controller exist. After that it
        // switches to the chat section, then sets the assistant and updates the chat before
        // marking that assistant as read.
        if (Daltalia.rootShell is not { } shell || shell.chatViewController is not { } chat) return;
        shell.activate(ShellSection.chat);
        chat.slide(false);
        Daltalia.currentAssistantId = assistantId;
        chat.chatSpace.apply([ChatCommand.setAssistant(assistantId)]);
        chat.refreshAssistantHeader();
        chat.hideWelcomeState();
        Observers.assistants.markAsRead(assistantId, true);
    }

    void requestReview()
    {
        (reviewCard?.face as ReviewFace)?.dismissed();
        reloadCards();
        ApplicationDaltalia.openDaltalia(new Uri(Observers.user.phoneIsAndroid ? "https://play.google.com/store/apps/details?id=com.example.assistant" : "https://apps.apple.com/app/id0000000000?platform=iphone"));
    }

    void openDesktopDownload() => ApplicationDaltalia.openDaltalia(DesktopFace.downloadURL);

    void refreshDocket()
    {
        // Reloads only the docket face and the table rows; the card list is not rebuilt.
        if (!isViewLoaded || docketCard == null) return;
        docketCard.face.load();
        docketCard.colorSubviews();
        tableView.reloadData();
    }

    /// <summary>
    /// Returns a copy of the identities, in the same order as the visible cards.
    /// </summary>
    public IReadOnlyList<string> visibleCardIdentities => cards.Select(card => card.face.identity).ToList();

    public void setNeedsReloadCards()
    {
        // Three flow emissions in one main-queue turn schedule a single reload. The flag is
        // cleared before reloadCards runs, so a change during that reload schedules another one.
        if (reloadCardsScheduled) return;
        reloadCardsScheduled = true;
        DispatchQueue.main.async(() => { reloadCardsScheduled = false; reloadCards(); });
    }

    public void reloadCards()
    {
        if (!isViewLoaded || docketCard == null || minutesCard == null || setupCard == null || desktopCard == null || referralCard == null || reviewCard == null) return;
        // Assistant and server cards are new Card objects on every reload; only the six fixed
        // cards keep their identity.
        var assistantCards = Observers.assistants.assistants.Select(assistant => new Card(new AssistantFace(assistant.id, openChat))).ToList();
        var serverCards = Observers.serverCards.cards.Select(card => new Card(new ServerCardFace(card))).ToList();
        // Candidate order is docket, assistants, minutes, setup, server cards, desktop, referral,
        // review. This order holds within each zone after sorting.
        var all = new List<Card> { docketCard }; all.AddRange(assistantCards); all.Add(minutesCard); all.Add(setupCard); all.AddRange(serverCards); all.Add(desktopCard); all.Add(referralCard); all.Add(reviewCard);
        foreach (var card in all)
        {
            card.face.load();
            // onDismiss is reassigned on every reload and captures its own card. Owned server
            // cards are removed locally and deleted on the server. Referral, review and desktop
            // faces record dismissal themselves. Everything else, including server cards that are
            // not owned, adds its identity to dismissedHomeCardIds. Every dismissal ends in a
            // reload.
            card.onDismiss = () =>
            {
                switch (card.face)
                {
                    case ServerCardFace server when server.isOwned:
                        Observers.serverCards.remove(server.cardId);
                        DaltaliaAPI.deleteCard(server.cardId);
                        break;
                    case ReferralFace referral:
                        referral.dismissed();
                        break;
                    case ReviewFace review:
                        review.dismissed();
                        break;
                    case DesktopFace desktop:
                        desktop.dismissed();
                        break;
                    default:
                        Observers.userDefaults.dismissedHomeCardIds = Observers.userDefaults.dismissedHomeCardIds.Append(card.face.identity).ToList();
                        break;
                }
                reloadCards();
            };
        }
        var dismissed = Observers.userDefaults.dismissedHomeCardIds.ToHashSet();
        // A card stays only if its face is relevant, it is not the setup card while the checklist
        // is hidden, and its zone is either not dismissible, scheduled, or its identity is not in
        // the dismissed set. For example, a relevant card in a dismissible, unscheduled zone whose
        // identity was dismissed is dropped.
        var live = all.Where(card => card.face.isRelevant
            && (card != setupCard || showsSetupChecklist)
            && (!card.face.zone.isDismissible || card.face.zone.isScheduled || !dismissed.Contains(card.face.identity)))
            .ToList();
        // Cards are grouped by zone in the enum's declaration order, and cards in the same zone
        // keep their candidate order.
        cards = Enum.GetValues<CardZone>()
            .SelectMany(zone => live.Where(card => card.face.zone == zone))
            .ToList();
        tableView.reloadData();
        onVisibleCardsChanged?.Invoke();
    }

    /// <summary>
    /// Pushes the width into every visible face before reading heights, because card height depends
    /// on width. For example, cards of height 120 and 80 give Units.s(60) + 200.
    /// </summary>
    public double desktopHeight(double width)
    {
        foreach (var card in cards) card.face.cardWidth = width;
        return Units.s(60) + cards.Sum(card => card.cardHeight);
    }

    public override void colorSubviews()
    {
        // Only the six fixed cards are recolored here; assistant and server cards are rebuilt on
        // each reload.
        foreach (var card in new[] { docketCard, minutesCard, setupCard, desktopCard, referralCard, reviewCard }) card?.colorSubviews();
        callsIcon.tintColor = Theme.textTitle;
    }

    public override void layoutSubviews()
    {
        // The table starts below desktopHeaderTop and loses that much height, so it ends at the
        // bottom of the view.
        ViewAcheron.top(tableView, 0, desktopHeaderTop, view.width, view.height - desktopHeaderTop);
        tableView.contentInsetBottom = Units.s(12);
        titleLabel.pen = new Pen(FontDaltalia.medium((usesDesktopSummary ? 18 : 30) * Units.S), Theme.textTitle);
        callsLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textButton);
        // The button is as wide as the label text plus 24 scaled units. The 16-unit icon sits at
        // its right edge, and the label gets the width left after those 24 units.
        ViewAcheron.topRight(callsButton, -Units.s(18), Units.s(1), callsLabel.pen.size(callsLabel.text ?? "").Width + Units.s(24), Units.s(38));
        ViewAcheron.right(callsIcon, 0, 0, Units.s(16), Units.s(16));
        ViewAcheron.left(callsLabel, 0, 0, callsButton.width - Units.s(24), Units.s(24));
        // The title gets the header width minus the button width and another 52 scaled units.
        ViewAcheron.topLeft(titleLabel, Units.s(18), Units.s(1), headerView.width - callsButton.width - Units.s(52), Units.s(38));
    }

    public override void viewDidLayoutSubviews()
    {
        base.viewDidLayoutSubviews();
        // Zero or negative widths and unchanged widths are skipped, so layout passes that keep the
        // width do not reload the table again.
        if (tableView.width <= 0 || measuredTableWidth == tableView.width) return;
        measuredTableWidth = tableView.width;
        foreach (var card in cards) card.face.cardWidth = tableView.width;
        tableView.reloadData();
    }

    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);
        Observers.notifications.checkStatus();
        // A successful catalog fetch rebuilds the cards, and a failure is ignored. The immediate
        // reload is skipped while something is presented over this screen.
        ConnectorAPI.catalog(_ => reloadCards(), _ => { });
        if (presentedViewController != null) return;
        reloadCards();
    }

    public int numberOfRows(AETableView tableView, int section) => cards.Count;
    public UIElement cell(AETableView tableView, IndexPath indexPath) => cards[indexPath.row];
    public UIElement viewForHeader(AETableView tableView, int section) => headerView;
    public double heightForHeader(AETableView tableView, int section) => usesDesktopSummary ? Units.s(40) : Units.s(74);
    /// <summary>
    /// The width is set before the height is read, because the card measures itself at the current
    /// table width.
    /// </summary>
    public double heightForRow(AETableView tableView, IndexPath indexPath) { cards[indexPath.row].face.cardWidth = tableView.width; return cards[indexPath.row].cardHeight; }
    public bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;
}
