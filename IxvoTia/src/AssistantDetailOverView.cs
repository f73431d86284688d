/*
 * Builds a detail header with a fading fringe backdrop, a round avatar, a centered name and a row
 * of tabs, and defines that tab control. The header places the tab control it is given and lays
 * itself out again whenever the tabs report a metrics change, which they do after theme changes.
 * Tabs size themselves to their text, with a minimum width the header sets. They sit left to right
 * with a small gap, and a glass capsule follows the selected one. Taps change the selection and
 * notify onSelectionChanged.
 */
using Microsoft.UI.Xaml.Automation;
using Acheron;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

internal sealed class AssistantDetailOverView : AEView {
  private readonly AssistantDetailTabControl tabs;
  private readonly FringeView fringeView = new(0, 0.7);
  private readonly ImageView imageView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
  private readonly Label nameLabel = new() { numberOfLines = 2 };

  public AssistantDetailOverView(AssistantDetailTabControl tabs) {
    this.tabs = tabs;
    base.Background = null;
    fringeView.IsHitTestVisible = false;
    imageView.IsHitTestVisible = false;
    nameLabel.IsHitTestVisible = false;
    AutomationProperties.SetHeadingLevel(nameLabel, AutomationHeadingLevel.Level1);
    ViewAcheron.addSubview(this, fringeView);
    ViewAcheron.addSubview(this, imageView);
    ViewAcheron.addSubview(this, nameLabel);
    ViewAcheron.addSubview(this, tabs);
    // The header positions the tabs by their contentWidth, so the tab row needs a way to request a
    // new header layout.
    tabs.onMetricsChanged = setNeedsLayout;
  }

  public void load(string name, string avatar) {
    nameLabel.text = name;
    imageView.image = AssistantAvatar.image(avatar, name, Units.s(160));
    setNeedsLayout();
  }

  /// <summary>
  /// Progress drives only the fringe's opacity and leaves the avatar, name and tabs as they are.
  /// </summary>
  public void morph(double progress) {
    ViewAcheron.set_alpha(fringeView, progress);
  }

  public void colorSubviews() {
    tabs.colorSubviews();
    setNeedsLayout();
  }

  public override void layoutSubviews() {
    ViewAcheron.top(fringeView, 0, 0, ViewAcheron.get_width(this), Units.s(200));
    fringeView.fadeHeight = Units.s(36);
    ViewAcheron.top(imageView, 0, Units.s(52), Units.s(64), Units.s(64));
    ViewAcheron.set_cornerRadius(imageView, Units.s(32));
    // The name pen is refitted on every layout for a width 128 scaled units narrower than the
    // view. An empty string is measured when no name has been loaded.
    nameLabel.pen = PenFitting.fitting(new Pen(FontDaltalia.book(23 * Units.S), Theme.textTitle, Alignment.center), nameLabel.text ?? "", ViewAcheron.get_width(this) - Units.s(128), 0.5);
    double nameHeight = nameLabel.textHeight(ViewAcheron.get_width(this) - Units.s(128));
    ViewAcheron.bottom(nameLabel, 0, -Units.s(64) + nameHeight / 2, ViewAcheron.get_width(this) - Units.s(128), nameHeight);
    // Caps the minimum tab width at 76 scaled units but shrinks it so four minimum tabs fit the
    // inset width with a little spare. At scale 1 and width 400, (400-32)/4.15 ≈ 88.7, so 76 wins.
    // At width 300, (300-32)/4.15 ≈ 64.6 is used.
    tabs.minimumTabWidth = Math.Min(Units.s(76), (ViewAcheron.get_width(this) - Units.s(32)) / 4.15);
    ViewAcheron.bottom(tabs, 0, -Units.s(7), tabs.contentWidth, Units.s(40));
  }
}

public sealed class AssistantDetailTabControl : AEView {
  public readonly List<string> options;
  public Action<int>? onSelectionChanged;
  public Action? onMetricsChanged;
  private double _minimumTabWidth;

  public int selectedIndex { get; private set; }

  public double minimumTabWidth {
    get => _minimumTabWidth;
    set {
      // Changes within half a scaled unit are ignored, so repeated header layouts with nearly
      // equal widths don't trigger another tab layout.
      if (Math.Abs(_minimumTabWidth - value) <= Units.s(0.5)) { return; }
      _minimumTabWidth = value;
      setNeedsLayout();
    }
  }

  /// <summary>
  /// Sums every tab width plus a 2-unit gap between neighbours. At scale 1, three 80-unit tabs give
  /// 80*3 + 2*2 = 244.
  /// </summary>
  public double contentWidth => options.Count == 0 ? 0 :
    options.Sum<string>(tabWidth) + Units.s(2) * (options.Count - 1);

  private static Font tabFont => FontDaltalia.medium(14 * Units.S);

  private readonly List<AEButton> buttons;
  private readonly GlassView selectionView = GlassView.glass(
    DaltaliaGlassStyle.regular,
    false,
    ColorAcheron.clear
  );

  public AssistantDetailTabControl(List<string> options) {
    this.options = options;
    base.Background = null;
    selectionView.IsHitTestVisible = false;
    ViewAcheron.addSubview(this, selectionView);
    buttons = options.Select((option, index) => {
      AEButton button = AEButtonMitra.mitraCustom();
      button.title = option;
      AutomationProperties.SetName(button, option);
      AutomationProperties.SetAutomationId(
        button,
        $"assistant-detail-tab-{index}"
      );
      // Each closure captures its own index from Select, so a tap selects the matching option.
      button.addAction(() => tabTapped(index));
      ViewAcheron.addSubview(this, button);
      return button;
    }).ToList();
    updateButtonStates();
    // After a theme change the glass and button colours are reapplied and the owner is asked to
    // lay out again.
    ActualThemeChanged += (_, _) => {
      colorSubviews();
      onMetricsChanged?.Invoke();
    };
  }

  public void setSelectedIndex(int index, bool animated) {
    // Out-of-range indices and reselecting the current tab do nothing. selectedIndex starts at 0,
    // so the first tab is selected initially.
    if (index < 0 || index >= buttons.Count || selectedIndex == index) { return; }
    selectedIndex = index;
    updateButtonStates();
    if (animated) {
      // Layout runs inside the animation block so the selection capsule slides to the new tab over
      // 0.28 seconds.
      ViewAnimation.animate(0.28, () => {
        setNeedsLayout();
        layoutIfNeeded();
      }, null);
    } else {
      setNeedsLayout();
    }
  }

  public void colorSubviews() {
    selectionView.applyGlass(
      DaltaliaGlassStyle.regular,
      false,
      ColorAcheron.clear
    );
    updateButtonStates();
  }

  private void tabTapped(int index) {
    if (index == selectedIndex) { return; }
    setSelectedIndex(index, true);
    // Only taps notify onSelectionChanged. Calling setSelectedIndex directly changes the selection
    // silently.
    onSelectionChanged?.Invoke(index);
  }

  private void updateButtonStates() {
    for (int index = 0; index < buttons.Count; index++) {
      bool selected = index == selectedIndex;
      buttons[index].pen = new Pen(tabFont, selected ? Theme.textTitle : Theme.textSubtle, Alignment.center);
    }
  }

  private double tabWidth(string title) {
    double textWidth = new Pen(tabFont).size(title).Width;
    // Text width is rounded up and padded by 24 scaled units, but never falls below
    // minimumTabWidth. A 50.3-unit title at scale 1 gives 75, which becomes 76 when that is the
    // minimum.
    return Math.Max(minimumTabWidth, Math.Ceiling(textWidth) + Units.s(24));
  }

  public override void layoutSubviews() {
    double x = 0;
    for (int index = 0; index < buttons.Count; index++) {
      double width = tabWidth(options[index]);
      ViewAcheron.topLeft(buttons[index], x, 0, width, ViewAcheron.get_height(this));
      if (index == selectedIndex) {
        // The capsule spans the selected tab's width and is inset 3 units at top and bottom.
        ViewAcheron.topLeft(
          selectionView,
          x,
          Units.s(3),
          width,
          ViewAcheron.get_height(this) - Units.s(6)
        );
        ViewMitraTheme.applyCapsuleCorners(selectionView);
      }
      x += width + Units.s(2);
    }
  }
}
