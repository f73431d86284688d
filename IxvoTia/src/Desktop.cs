/*
 * Builds the desktop settings screens and a mobile download popover. DesktopSettingsViewController
 * lays out two columns: a fixed-width sidebar and a centered detail pane. The sidebar holds a back
 * button, a search field and the reused settings list. Sidebar callbacks route into one
 * DesktopSettingsNavigationController, which shows or hides its bar on each transition.
 * DesktopDetailNavigationController shifts its bar vertically so the bar's middle lines up with an
 * externally supplied center.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class DesktopDetailNavigationController : AENavigationController
{
    /// <summary>
    /// Vertical center the bar should align with; zero or less means no alignment.
    /// </summary>
    double _controlsCenterY;
    public double controlsCenterY { get => _controlsCenterY;
        set {
            // Equal values return early so repeated identical assignments do not queue layout; a
            // change marks the view for layout so viewWillLayoutSubviews recomputes barOffset.
            if (_controlsCenterY == value)
                return;
            _controlsCenterY = value;
            view.setNeedsLayout();
        }
    }
    public DesktopDetailNavigationController(AEViewController? root) : base(root) {}

    public override void viewDidLoad() {
        base.viewDidLoad();
        navigationBar.tintColor = Theme.textTitle;
    }
    /// <summary>
    /// Rebuilds the title pen only when its color or size differs, and sets the bar color only when
    /// it differs, so the call stays cheap when run after every layout pass.
    /// </summary>
    public void applyPaneTitleStyle() {
        if (navigationBar.titlePen.color != Theme.textTitle || navigationBar.titlePen.font.size != 15 * Units.S)
            navigationBar.titlePen = new(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.center);
        if (navigationBar.barColor != Theme.backPopup)
            navigationBar.barColor = Theme.backPopup;
    }
    public override void viewWillLayoutSubviews() {
        // Offset puts the middle of the inset-plus-bar block on controlsCenterY: for center 40,
        // top inset 20 and bar height 44 it is 40 - 32 = 8. A hidden bar or a non-positive center
        // gives 0.
        barOffset = isNavigationBarHidden || controlsCenterY <= 0
            ? 0
            : controlsCenterY - (safeAreaInsets.top + navigationBar.barHeight) / 2;
        base.viewWillLayoutSubviews();
    }
    public override void viewDidLayoutSubviews() {
        base.viewDidLayoutSubviews();
        // Reapplied after each layout so the pane title style persists through base layout.
        applyPaneTitleStyle();
    }
}

/// Navigation stack for the settings detail pane.
public class DesktopSettingsNavigationController : AENavigationController
{
    public override void viewDidLoad() {
        base.viewDidLoad();
        navigationBar.tintColor = Theme.textTitle;
    }
    public DesktopSettingsNavigationController() : base(null) {
        // Runs before each controller is shown: it blanks the title view and installs desktop
        // search with null unless the controller opts to keep it. It then sets bar visibility.
        willShow = viewController => {
            viewController.navigationItem.titleView = new AEView();
            if (viewController is DMViewController dmViewController && !dmViewController.keepsDesktopSearchInSettings)
                dmViewController.installDesktopSearch(null);
            bool showsDaltaliaActions = viewController.navigationItem.leftBarButtonItems.Count > 0
                || viewController.navigationItem.rightBarButtonItems.Count > 0;
            // A root page with no bar buttons hides the bar; any pushed page, or a root with left
            // or right items, shows it.
            setNavigationBarHidden(viewControllers.Count <= 1 && !showsDaltaliaActions, false);
        };
    }
}

/// Settings destination. The sidebar reuses `SettingsViewController`,
/// and the selected setting is shown in a detail pane.
class DesktopSettingsViewController : DMViewController
{
    /// <summary>
    /// Public so callers can reach the settings list that drives the detail pane.
    /// </summary>
    public readonly SettingsViewController sidebar = new();
    readonly DashboardPane sidebarPane = new(DashboardPane.Style.sidebar);
    readonly ColorView boundary = new(ColorAcheron.clear);
    readonly AEButton backButton = AEButtonMitra.mitraSystem();
    readonly Label backLabel = new(null);
    readonly ImageView backIcon = new(Image.named("ArrowLeft")?.withRenderingMode(true)) {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };
    readonly SearchBar searchBar = new();
    /// <summary>
    /// The single detail stack; sidebar selections replace its contents rather than push onto it.
    /// </summary>
    readonly DesktopSettingsNavigationController detailNavigation = new();
    /// <summary>
    /// Called by the back button and as the fallback in handleBack; when null, handleBack reports
    /// back as unhandled.
    /// </summary>
    public System.Action? onBack;

    void showDetail(AEViewController detail) {
        // Replaces the whole stack with one controller, discarding any pages pushed inside the
        // detail pane.
        detailNavigation.setViewControllers([detail], false);
    }
    public void focusSearch() {
        searchBar.textField.becomeFirstResponder();
    }
    /// <summary>
    /// Selection is changed and the table reloaded before the paywall is shown, so the sidebar row
    /// matches the detail content.
    /// </summary>
    public void showSubscription(PaywallViewController paywall) {
        paywall.isDesktopSettingsPage = true;
        sidebar.selectedItem = SettingsItem.subscription;
        sidebar.tableView.reloadData();
        showDetail(paywall);
    }
    public void showReferral() {
        sidebar.selectedItem = SettingsItem.inviteFriends;
        sidebar.tableView.reloadData();
        showDetail(new ReferralViewController());
    }
    /// <summary>
    /// Registers the child controller before inserting its view into the given container.
    /// </summary>
    void embed(AEViewController child, AEView container) {
        addChild(child);
        container.addSubview(child.view);
    }
    /// <summary>
    /// The base gets the first chance; otherwise onBack runs, and true is returned only if a
    /// handler exists.
    /// </summary>
    public override bool handleBack() {
        if (base.handleBack())
            return true;
        onBack?.Invoke();
        return onBack != null;
    }
    public override void setupSubviews() {
        base.setupSubviews();
        view.addSubview(sidebarPane);
        view.addSubview(boundary);
        sidebar.usesDesktopSidebar = true;
        sidebar.onShowDetail = showDetail;
        // Reselecting the current row pops the detail stack back to its root page, animated.
        sidebar.onReselectDetail = () => detailNavigation.popToRootViewController(true);
        sidebar.onNotificationsSelected = () =>
            showDetail(new DesktopNotificationSettingsViewController());

        embed(sidebar, sidebarPane.contentView);
        embed(detailNavigation, view);

        // The same localized text serves as the accessible name and the visible label.
        AutomationProperties.SetName(backButton, StringAcheron.localized("Back to app"));
        backButton.addAction(() => onBack?.Invoke());
        backLabel.text = StringAcheron.localized("Back to app");
        // Icon and label ignore hit testing so clicks fall through to the button.
        backLabel.IsHitTestVisible = false;
        backIcon.IsHitTestVisible = false;

        // In right-to-left layouts the arrow is mirrored horizontally about its center.
        if (Screen.layoutIsRTL) {
            backIcon.RenderTransformOrigin = new(0.5, 0.5);
            backIcon.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform() { ScaleX = -1 };
        }
        backButton.addSubview(backIcon);
        backButton.addSubview(backLabel);
        sidebarPane.contentView.addSubview(backButton);

        searchBar.placeholder = StringAcheron.localized("Search");
        searchBar.applyDesktopField();
        // Each edit is forwarded straight to the sidebar's filter text.
        searchBar.onTextChange = text => sidebar.searchText = text;
        sidebarPane.contentView.addSubview(searchBar);

        // The account page is the initial detail.
        showDetail(new AccountViewController(AccountViewController.Page.account));
    }
    public override void colorSubviews() {
        view.backgroundColor = Theme.backMain;
        boundary.backgroundColor = Theme.separator;
        backIcon.tintColor = Theme.textButton;
        searchBar.applyDesktopField();
    }
    public override void layoutSubviews() {
        // Sidebar column is 292 wide; topInset is subtracted from inner widths, so the back button
        // is 292-24-16 = 252, the search bar 260 and the list 268 wide.
        const double width = 292;
        const double topInset = 24;
        const double bottomInset = 20;
        sidebarPane.topLeft(0, 0, Units.s(width), view.height);
        boundary.topLeft(Units.s(width), 0, Units.s(0.5), view.height);
        backButton.topLeft(Units.s(8), Units.s(8), Units.s(width - topInset - 16), Units.s(36));
        backIcon.left(Units.s(8), 0, Units.s(16), Units.s(16));
        backLabel.pen = new(FontDaltalia.regular(13 * Units.S), Theme.textButton, Alignment.left);
        backLabel.left(Units.s(34), 0, backButton.width - Units.s(42), Units.s(24));
        searchBar.topLeft(Units.s(4), Units.s(48), Units.s(width - topInset - 8), Units.s(44));
        // The list starts below the search bar at 98 and stops 20 above the bottom.
        sidebar.view.topLeft(0, Units.s(98), Units.s(width - topInset), view.height
            - Units.s(bottomInset) - Units.s(98));
        // Detail width is capped at 680 and shrinks with the window; with Units.s leaving values
        // unchanged, a 1200-wide view gives min(860, 680) = 680 at x = 292 + (1200-292-680)/2 =
        // 406.
        double detailWidth = Math.Min(view.width - Units.s(340), Units.s(680));
        detailNavigation.view.topLeft(
            Units.s(width) + (view.width - Units.s(width) - detailWidth) / 2,
            safeAreaInsets.top + Units.s(16),
            detailWidth,
            view.height - safeAreaInsets.top - Units.s(32));
    }
}

/// Popover showing a code to download the mobile app.
public class DesktopMobileDownloadViewController : DMViewController
{
    /// <summary>
    /// Opened when the code image is tapped.
    /// </summary>
    public Uri destinationURL =
        new Uri(Config.joinBaseURLString + "/app");
    public string heading = StringAcheron.localized("Download for mobile");
    string _instruction = StringAcheron.localized("Scan with your camera");
    /// <summary>
    /// Updates the label immediately as well as the stored text.
    /// </summary>
    public string instruction { get => _instruction;
        set {
            _instruction = value;
            instructionLabel.text = value;
        }
    }

    readonly Label titleLabel = new() { numberOfLines = 0 };
    readonly Label instructionLabel = new() { numberOfLines = 0 };
    readonly ImageView codeView = new(Image.named("MobileDownloadQR")!) {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };

    public override void setupSubviews() {
        base.setupSubviews();
        // heading is read once here for the title, hidden title label and image's accessible name,
        // so later changes to heading are not reflected.
        title = heading;
        titleLabel.text = heading;
        titleLabel.isHidden = true;
        instructionLabel.text = instruction;
        AutomationProperties.SetName(codeView, heading);
        codeView.addAction(() => MitraWebPresenter.open(destinationURL));
        foreach (var subview in new UIElement[] { titleLabel, instructionLabel, codeView })
            view.addSubview(subview);
        // Popover asks for a 340 by 390 size.
        preferredContentSize = new(340.S, 390.S);
    }
    public override void colorSubviews() {
        view.backgroundColor = Theme.backMain;
    }
    public override void layoutSubviews() {
        titleLabel.pen = new(FontDaltalia.medium(20 * Units.S), Theme.textTitle, Alignment.center);
        titleLabel.top(0, 24.S, view.width - 64.S, 54.S);
        // The 224 square code sits 28 above center; the instruction label starts 16 below its
        // bottom edge.
        codeView.center(0, -28.S, 224.S, 224.S);
        instructionLabel.pen = new(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
        instructionLabel.top(0, codeView.bottomEdge + 16.S, view.width - 48.S, 40.S);
    }
}
