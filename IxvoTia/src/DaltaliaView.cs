/*
 * Builds a header row with an assistant avatar circle, a glass pill showing the assistant's name
 * and a chevron, and a pill-shaped "Live" button that shows up to three caller thumbnails while
 * calls are active. State comes in three ways: load(Assistant) sets the name and avatar id, the
 * active-calls flow feeds the private load, and the avatar-loaded notification redraws custom
 * avatars. Each state change runs through refreshContent, which sets visibility, accessibility
 * names and thumbnails, then recolors and requests layout. layoutSubviews then sizes everything
 * from the current text and thumbnail count. Taps on the circle and on the pill both reach
 * onNameTapped.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Notification = Acheron.Notification;

namespace IxvoTia;

// Top-of-page header for the Daltalia tab.
public class DaltaliaView : AEView {
  public readonly MitraCircle daltaliaCircle;
  public readonly GlassView namePill; // container around the label + chevron
  public readonly Label label;        // avatar name, e.g. "Daltalia"
  private readonly AEButton assistantButton;    // circle tap target
  private readonly AEButton nameButton;         // name pill tap target
  private readonly ImageView chevronView;       // right-chevron next to the name
  private readonly Label liveLabel;             // "Live" inside the call button
  private readonly ColorView liveDot;           // dot next to "Live"
  private readonly AEButton liveCallButton;
  /// <summary>
  /// Thumbnails currently inserted into liveCallButton, kept so the next refresh can remove them
  /// before building new ones.
  /// </summary>
  private readonly List<ImageView> callAvatarViews;
  /// <summary>
  /// Replaced whole on each flow emission and starts empty, so Count and indexing never meet null.
  /// </summary>
  private List<Call> activeCalls;
  /// <summary>
  /// Holds the two subscriptions made in the constructor.
  /// </summary>
  private readonly Scope scope;

  // Most recently loaded assistant.
  private string loadedAvatarId;
  private string loadedAvatarName;

  public bool showsNameChevron {
    get => _showsNameChevron;
    set {
      // Equal values return early, so repeated sets don't trigger a full refresh.
      if (_showsNameChevron == value) return;
      _showsNameChevron = value;
      refreshContent();
    }
  }
  private bool _showsNameChevron = true;

  // Picker layout: name hidden.
  public bool pickerOnly {
    get => _pickerOnly;
    set {
      if (_pickerOnly == value) return;
      _pickerOnly = value;
      refreshContent();
    }
  }
  private bool _pickerOnly;

  private bool showsLabel => !pickerOnly;
  /// <summary>
  /// True only with the label shown, the chevron shown and at least one call; setting pickerOnly
  /// makes it false whatever the calls.
  /// </summary>
  public bool isPresentingActiveCall => showsLabel && showsNameChevron && !pickerOnly && activeCalls.Count > 0;

  /// <summary>
  /// Same scaled 36 as the pill and live-button heights set in layoutSubviews; it does not change
  /// with presentation.
  /// </summary>
  public double headerBottomOffset => Units.s(36);

  // Fired when the live-call presentation toggles.
  public Action? onHeaderHeightChanged;

  public Action? onNameTapped;
  /// <summary>
  /// The live button discards the returned bool.
  /// </summary>
  public Func<bool>? onActiveCallTapped;

  public DaltaliaView() : base() {
    daltaliaCircle = new MitraCircle();
    namePill = GlassView.glass(Theme.glassStyle, false);
    label = new Label();
    assistantButton = AEButtonMitra.mitraCustom();
    nameButton = AEButtonMitra.mitraCustom();
    chevronView = new ImageView(ImageDaltalia.daltalia("chevron.right")) {
      contentMode = ImageView.ContentMode.scaleAspectFit
    };
    liveLabel = new Label();
    liveDot = new ColorView(ColorMitra.mitraLive) { IsHitTestVisible = false };
    liveCallButton = AEButtonMitra.mitraCustom();
    callAvatarViews = [];
    activeCalls = [];
    scope = new Scope();
    // Defaults let the closing refreshContent draw a complete header before any assistant is
    // loaded.
    loadedAvatarId = AssistantAvatar.defaultId;
    loadedAvatarName = "Daltalia".localized;
    Background = null;
    namePill.addSubview(label);
    namePill.addSubview(chevronView);
    nameButton.addAction(onNamePillTapped);
    namePill.addSubview(nameButton);
    addSubview(namePill);
    // Raw view keeps the decorative circle out of the control and content views of the automation
    // tree.
    AutomationProperties.SetAccessibilityView(daltaliaCircle,
        Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
    assistantButton.addAction(onNamePillTapped);
    daltaliaCircle.addSubview(assistantButton);
    addSubview(daltaliaCircle);
    liveCallButton.addSubview(liveLabel);
    liveCallButton.addSubview(liveDot);
    // Stays hidden until refreshContent finds the view presenting.
    liveCallButton.isHidden = true;
    AutomationProperties.SetHelpText(liveCallButton, "Tap to manage call".localized);
    liveCallButton.addAction(() => onActiveCallTapped?.Invoke());
    addSubview(liveCallButton);
    NotificationCenter.publisher(AssistantAvatar.avatarDidLoad)
    .sink<DaltaliaView>(scope, this, (daltalia, _) => daltalia.onAvatarDidLoad());
    Observers.calls.activeCallsFlow.sink(
        scope,
        this,
        (daltalia, calls) => daltalia.load(calls));
    refreshContent();
  }

  public void load(Assistant? assistant) {
    // A null assistant or an empty name falls back to the localized default name, and a missing
    // avatar falls back to the default id.
    loadedAvatarName = assistant?.name is { Length: > 0 } n ? n : "Daltalia".localized;
    loadedAvatarId = assistant?.avatar ?? AssistantAvatar.defaultId;
    refreshContent();
  }

  public void setNormalLayout(bool animated) {
    refreshContent();
    daltaliaCircle.alpha = 1;
    // The circle stays fully visible, and the pill is fully transparent in picker layout.
    namePill.alpha = showsLabel ? 1 : 0;
  }

  public void colorSubviews() {
    namePill.applyGlass(
        Theme.glassStyle,
        isPresentingActiveCall);
    namePill.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Theme.separator);
    chevronView.tintColor = Theme.textSubtle;
    liveCallButton.fillColor = Theme.backControl;
    liveCallButton.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(
        Theme.textSubtle.alpha(0.35));
    setNeedsLayout();
  }

  private void load(List<Call> calls) {
    // Comparing before and after fires onHeaderHeightChanged only on a toggle: going from one call
    // to two keeps presenting true and fires nothing.
    var wasPresenting = isPresentingActiveCall;
    activeCalls = calls;
    refreshContent();
    if (wasPresenting != isPresentingActiveCall)
      onHeaderHeightChanged?.Invoke();
  }

  // Rebuilds content that depends on state.
  private void refreshContent() {
    var presenting = isPresentingActiveCall;
    label.text = loadedAvatarName;
    liveLabel.text = "Live".localized;
    liveLabel.isHidden = !presenting;
    liveDot.isHidden = !presenting;
    liveCallButton.isHidden = !presenting;
    // One call gives "Live, <resolved name>". Several calls while presenting give e.g. "Live, 3
    // Calls". Otherwise the name is empty.
    AutomationProperties.SetName(liveCallButton, activeCalls.Count == 1
        ? "Live".localized + ", " + activeCalls[0].resolvedName
        : presenting
        ? "Live".localized + ", " + activeCalls.Count + " " + "Calls".localized
        : "");
    chevronView.isHidden = !showsNameChevron;
    // Unlike nameButton, the circle's button is also disabled in picker layout.
    assistantButton.isEnabled = showsNameChevron && !pickerOnly;
    AutomationProperties.SetName(assistantButton,
        "Edit".localized + " " + loadedAvatarName);
    nameButton.isEnabled = showsNameChevron;
    AutomationProperties.SetName(nameButton, loadedAvatarName);
    // Clearing first keeps thumbnails from piling up across refreshes.
    clearCallAvatars();
    if (presenting)
      renderCallAvatars();
    renderAssistantAvatar();
    colorSubviews();
    setNeedsLayout();
  }

  // Drives the circle image off the id.
  private void renderAssistantAvatar() {
    var img = AssistantAvatar.image(loadedAvatarId, loadedAvatarName, Units.s(62));
    daltaliaCircle.loadAvatar(loadedAvatarId, img);
  }

  private void renderCallAvatars() {
    // Caps thumbnails at three. Inserting at index 0 puts each one behind the label and dot, and
    // each later thumbnail behind the earlier ones.
    foreach (var call in activeCalls.Take(3)) {
      var av = new ImageView(null) {
        contentMode = ImageView.ContentMode.scaleAspectFill
      };
      av.IsHitTestVisible = false;
      liveCallButton.insertSubview(av, 0);
      callAvatarViews.Add(av);
      Contact.setProfileImage(call, av);
    }
  }

  private void clearCallAvatars() {
    foreach (var av in callAvatarViews)
      av.removeFromSuperview();
    callAvatarViews.Clear();
  }

  private void onNamePillTapped() {
    onNameTapped?.Invoke();
  }

  // A custom avatar's thumb lands after this tab has already drawn
  // the fallback — redraw once it arrives. Built-ins skip it.
  private void onAvatarDidLoad() {
    // Built-in ids return early because only custom avatars arrive after the first draw.
    if (!AssistantAvatar.isCustom(loadedAvatarId)) return;
    renderAssistantAvatar();
  }

  public override void layoutSubviews() {
    label.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.left);
    // With a scale of 1 and a width of 400, a 100-wide name gives min(100, 260) = 100, then a pill
    // width of min(172, 328) = 172.
    var namePillWidth = Math.Min(label.pen.size(label.text ?? "").Width, width - Units.s(140));
    namePill.topLeft(
        Units.s(12),
        Units.s(2),
        Math.Min(namePillWidth + Units.s(72), width - Units.s(72)),
        Units.s(36));
    namePill.applyFixedCorners(Units.s(10));
    namePill.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(Units.s(10));
    namePill.BorderThickness = new Microsoft.UI.Xaml.Thickness(Units.s(0.5));
    daltaliaCircle.topLeft(Units.s(18), Units.s(7), Units.s(26), Units.s(26));
    assistantButton.topLeft(0, 0, daltaliaCircle.width, daltaliaCircle.height);
    label.left(
        Units.s(40),
        0,
        namePill.width - Units.s(64),
        Units.s(24));
    chevronView.right(
        -Units.s(10),
        0,
        Units.s(12),
        Units.s(14));
    nameButton.topLeft(0, 0, namePill.width, namePill.height);
    liveLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
    // The first thumbnail is 27 wide, each further one adds 19, and 8 is padding; three calls give
    // 27 + 38 + 8 = 73, and none gives 0.
    var avatarWidth = callAvatarViews.Count == 0
        ? 0
        : Units.s(27) + (callAvatarViews.Count - 1) * Units.s(19) + Units.s(8);
    // The button width is the "Live" text width plus 42 plus the thumbnail strip, so it grows with
    // the call count.
    liveCallButton.top(
        0,
        Units.s(2),
        liveLabel.pen.size(liveLabel.text ?? "").Width + Units.s(42) + avatarWidth,
        Units.s(36));
    // The 19 step on 27-wide images overlaps them by 8, placing them at 7, 26 and 45.
    for (var i = 0; i < callAvatarViews.Count; i++) {
      callAvatarViews[i].left(
          Units.s(7) + i * Units.s(19),
          0,
          Units.s(27),
          Units.s(27));
      callAvatarViews[i].cornerRadius = Units.s(13.5);
    }
    // A radius of half the height gives fully rounded ends.
    liveCallButton.radius = liveCallButton.height / 2;
    liveCallButton.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(liveCallButton.height / 2);
    liveCallButton.BorderThickness = new Microsoft.UI.Xaml.Thickness(Units.s(0.5));
    // The dot and the label shift right by avatarWidth so they follow the thumbnails, and the
    // label's width subtracts the same amount.
    liveDot.left(avatarWidth + Units.s(12), 0, Units.s(6), Units.s(6));
    liveDot.cornerRadius = Units.s(3);
    liveLabel.left(
        avatarWidth + Units.s(26),
        0,
        liveCallButton.width - avatarWidth - Units.s(38),
        Units.s(24));
  }
}
