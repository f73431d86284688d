/*
 * Builds an account popover menu with the user's avatar, name and tier above a divider and three
 * action rows. Each action dismisses the popover and hands its callback to dismiss. Profile text,
 * image and preferred size are recomputed whenever the user flow emits or subscription state
 * changes. DesktopProfileAction draws a row with either an image or a font glyph at the same spot.
 * The notification settings controller renders a single toggle row bound to notification status.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// Account menu with the user's profile and account actions.
class DesktopProfileViewController : DMViewController
{
    /// <summary>
    /// Width requested for the popover; layout itself uses the actual view width.
    /// </summary>
    public double menuWidth = 292.S;
    readonly ImageView avatarView = new() {
        contentMode = ImageView.ContentMode.scaleAspectFill
    };
    readonly Label nameLabel = new(null);
    readonly Label tierLabel = new(null);
    readonly ColorView divider = new(ColorAcheron.clear);
    readonly DesktopProfileAction inviteButton = new(
        StringAcheron.localized("Invite a friend"), Image.named("ProfileInvite"), null);
    readonly DesktopProfileAction settingsButton = new(
        StringAcheron.localized("Settings"), Image.named("ProfileSettings"), null);
    readonly DesktopProfileAction signOutButton = new(
        StringAcheron.localized("Sign Out"), null, "\uF3B1");
    /// <summary>
    /// Callbacks default to no-ops so dismiss always receives a callable.
    /// </summary>
    public System.Action onSettings = () => { };
    public System.Action onInvite = () => { };
    public System.Action onSignOut = () => { };

    void refreshProfile() {
        nameLabel.text = Observers.user.name;
        tierLabel.text = StringAcheron.localized(Observers.appStore.currentTierName);
        avatarView.image = ProfileImages.userProfileImage();
        inviteButton.isHidden = false;
        // With the invite row visible the requested height is 154 + 36 = 190, scaled by .S.
        preferredContentSize = new(menuWidth, 154.S + (inviteButton.isHidden ? 0 : 36.S));
        view.setNeedsLayout();
    }
    public override void setupSubviews() {
        base.setupSubviews();
        foreach (var subview in new UIElement[] {
            avatarView, nameLabel, tierLabel, divider,
            inviteButton, settingsButton, signOutButton
        }) view.addSubview(subview);
        // Each action dismisses animated and passes its callback to dismiss.
        inviteButton.addAction(() => dismiss(true, onInvite));
        settingsButton.addAction(() => dismiss(true, onSettings));
        signOutButton.addAction(() => dismiss(true, onSignOut));

        // Both subscriptions are tied to scope; the direct call below fills the initial state.
        Observers.user.userFlow.sink(scope, _ => refreshProfile());
        NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange)
            .sink(scope, _ => refreshProfile());
        refreshProfile();
    }
    public override void colorSubviews() {
        view.backgroundColor = Theme.backMain;
        divider.backgroundColor = Theme.separator;
    }
    public override void layoutSubviews() {
        avatarView.topLeft(16.S, 22.S, 28.S, 28.S);
        avatarView.cornerRadius = 14.S;
        nameLabel.pen = new(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.left);
        nameLabel.topLeft(56.S, 13.S, view.width - 72.S, 24.S);
        tierLabel.pen = new(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.left);
        tierLabel.topLeft(56.S, 37.S, view.width - 72.S, 20.S);
        divider.topLeft(16.S, 66.S, view.width - 32.S, Units.s(0.5));
        // Rows stack from 74: invite is 36 tall (0 when hidden), and settings and sign out each
        // start at the previous bottom edge, ending at 182 of the 190 height.
        inviteButton.topLeft(8.S, 74.S, view.width - 16.S, inviteButton.isHidden ? 0 : 36.S);
        settingsButton.topLeft(8.S, inviteButton.bottomEdge, view.width - 16.S, 36.S);
        signOutButton.topLeft(8.S, settingsButton.bottomEdge, view.width - 16.S, 36.S);
    }
}

class DesktopProfileAction : AEButton
{
    readonly ImageView iconView = new() {
        contentMode = ImageView.ContentMode.scaleAspectFit,
        IsHitTestVisible = false
    };
    readonly Microsoft.UI.Xaml.Controls.FontIcon glyphView = new() {
        FontFamily = new("Segoe Fluent Icons"),
        IsHitTestVisible = false
    };
    readonly Label label = new(null);

    /// <summary>
    /// The image or the glyph is left empty; sign out uses only a glyph, the others only an image,
    /// and both views share one position.
    /// </summary>
    public DesktopProfileAction(string title, Image? image, string? glyph = null) {
        AutomationProperties.SetName(this, title);
        iconView.image = image?.withRenderingMode(true);
        glyphView.Glyph = glyph ?? "";
        label.text = title;
        addSubview(iconView);
        addSubview(glyphView);
        addSubview(label);
        highlightColor = Theme.backControl;
    }
    public override void layoutSubviews() {
        base.layoutSubviews();
        // Corner radius, theme colors and glyph size are applied on every layout pass.
        radius = 8.S;
        iconView.tintColor = Theme.textButton;
        glyphView.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Theme.textButton);
        glyphView.FontSize = 16.S;
        iconView.left(12.S, 0, 18.S, 18.S);
        glyphView.left(12.S, 0, 18.S, 18.S);
        label.pen = new(FontDaltalia.regular(14 * Units.S), Theme.textTitle, Alignment.left);
        // Label begins at 42 and its width minus 54 leaves a 12 right margin.
        label.left(42.S, 0, width - 54.S, 24.S);
    }
}

/// The settings table in notification-only mode for the desktop detail pane.
class DesktopNotificationSettingsViewController : SettingsTableViewController
{
    public DesktopNotificationSettingsViewController() : base(true) {}
    public override void setupSubviews() {
        base.setupSubviews();
        title = StringAcheron.localized("Notifications");
        tableView.rowHeight = 48.S;
        // The table reloads whenever notification status emits.
        Observers.notifications.statusFlow.sink(scope, _ => tableView.reloadData());
    }
    /// <summary>
    /// Every index path yields the same reused notifications cell. Its toggle reflects whether
    /// status is enabled, and flipping it forwards to the notifications observer.
    /// </summary>
    public override UIElement cell(AETableView tableView, IndexPath indexPath) {
        var cell = tableView.dequeue("notifications", () => new SettingsCell());
        cell.load(SettingsItem.notifications);
        cell.toggle.isOn = Observers.notifications.status == NotificationsObserver.Status.enabled;
        cell.onToggled = on => Observers.notifications.toggle(on);
        return cell;
    }
}
