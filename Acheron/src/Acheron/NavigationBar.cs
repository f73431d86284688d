/*
 * Draws the bar for an AENavigationController from its top controller's navigationItem. reload
 * rebuilds the title or custom title view, the back button's visibility and the left and right
 * buttons, and layoutSubviews puts them in the bottom barHeight strip of the frame. The nested
 * BarButton renders a glyph, image or text label for an item, tracks hover and press for its
 * highlight, and calls the item's actions. Setting tintColor or barColor triggers a full reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Uno.UI;
using Windows.UI;

namespace Acheron;

public class NavigationBar: AEView
{
    readonly AENavigationController controller;
    public Pen titlePen { get => titleLabel.pen; set => titleLabel.pen = value; }
    readonly Label titleLabel = new(new(Font.boldSystem((15 * Units.S)), alignment: Alignment.center, lineSpacing: 1));
    readonly BarButton backButton;
    /// <summary>
    /// Rebuilt on each reload after the previous instances are removed.
    /// </summary>
    List<BarButton> leftButtons = new(), rightButtons = new();
    UIElement titleView;

    Color _tintColor = Color.black;
    public Color tintColor { get => _tintColor; set { _tintColor = value; reload(); } }
    Color _barColor = Color.white;
    public Color barColor { get => _barColor;
        set { _barColor = value; reload(); }
    }

    /// <summary>
    /// Backing fields are written directly, so no reload runs; the new tint and bar color appear
    /// only at the next reload.
    /// </summary>
    public override void recolor(Func<Color, Color> resolve)
    {
        _tintColor = resolve(_tintColor);
        _barColor = resolve(_barColor);
        titlePen = titlePen.clone(color: resolve(titlePen.color));
    }
    /// <summary>
    /// The controller's handleBack uses this to decide whether back pops.
    /// </summary>
    internal bool showsBackButton => !backButton.isHidden;
    internal NavigationBar(AENavigationController controller)
    {
        this.controller = controller;
        backButton = new(new(null, null, "\uE72B", BarButtonItem.Style.plain, () => controller.popViewController())
            { accessibilityLabel = "Back".localized }, this, mirrorsInRTL: true);
        addSubview(titleLabel);
        addSubview(backButton);
    }
    public void reload()
    {
        var controller = this.controller.topViewController;
        // With an empty stack the bar keeps its current contents.
        if (controller == null) return;
        var item = controller.navigationItem;
        // A clear bar lets content that extends underneath show through.
        backgroundColor = controller.extendsUnderNavigationBar ? Color.clear : barColor;
        titleLabel.text = item.title ?? controller.title ?? "";
        titleView?.removeFromSuperview();
        titleView = item.titleView;
        if (titleView != null) addSubview(titleView);
        titleLabel.isHidden = titleView != null;
        backButton.tint(tintColor);
        // Hidden at the root, when the item hides it, or when left items take its place.
        backButton.isHidden = this.controller.viewControllers.Count < 2 || item.hidesBackButton
            || item.leftBarButtonItems.Count > 0;
        foreach (var barButton in leftButtons.Concat(rightButtons)) barButton.removeFromSuperview();
        // Each new BarButton stores itself in item.button, so the item always points to the latest
        // instance.
        leftButtons = item.leftBarButtonItems.Select(i => new BarButton(i, this)).ToList();
        rightButtons = item.rightBarButtonItems.Select(i => new BarButton(i, this)).ToList();
        foreach (var barButton in leftButtons.Concat(rightButtons)) addSubview(barButton);
        setNeedsLayout();
    }
    public double barHeight = Units.s(52);
    public override void layoutSubviews()
    {
        // Example: if height is 72, barHeight 52 and Units.s values equal their arguments, the
        // strip starts at 20 and 36-tall buttons sit at 28.
        double top = height - barHeight;
        backButton.topLeft(Units.s(6), top + (barHeight - Units.s(36)) / 2, Units.s(40), Units.s(36));
        double leftFilled = Units.s(6), rightFilled = Units.s(6);
        foreach (var button in leftButtons)
        {
            button.topLeft(leftFilled, top + (barHeight - Units.s(36)) / 2, button.fitWidth, Units.s(36));
            leftFilled += button.fitWidth + Units.s(4);
        }
        // Placed from the right edge inward, so the last item is outermost.
        foreach (var button in rightButtons.AsEnumerable().Reverse())
        {
            button.topRight(-rightFilled, top + (barHeight - Units.s(36)) / 2, button.fitWidth, Units.s(36));
            rightFilled += button.fitWidth + Units.s(4);
        }
        // The title is inset equally on both sides by the wider side, at least 56, so it stays
        // centered; the minimum also clears the back button at 6+40.
        double sideInset = Math.Max(Math.Max(leftFilled, rightFilled), Units.s(56));
        titleLabel.topLeft(sideInset, top, width - sideInset * 2, barHeight);
        titleView?.topLeft(sideInset, top, width - sideInset * 2, barHeight);
    }

    class BarButton: AEView
    {
        readonly BarButtonItem item;
        readonly NavigationBar bar;
        readonly UIElement content;
        Color color;
        bool hovered, pressed;

        public BarButton(BarButtonItem item, NavigationBar bar, bool mirrorsInRTL = false)
        {
            this.item = item;
            this.bar = bar;
            content = item.glyph != null
                ? new FontIcon { Glyph = item.glyph, FontFamily = new("Segoe Fluent Icons") }
                : item.image != null
                    ? new ImageView(item.image) { contentMode = ImageView.ContentMode.scaleAspectFit }
                    : new Label(null, item.title ?? "");
            // Content ignores hits so pointer events reach the button itself.
            content.IsHitTestVisible = false;
            if (mirrorsInRTL && Screen.layoutIsRTL)
            {
                content.RenderTransformOrigin = new(0.5, 0.5);
                content.RenderTransform = new ScaleTransform { ScaleX = -1 };
            }
            addSubview(content);
            tint(bar.tintColor);
            item.button = this;
            IsHitTestVisible = item.isEnabled;
            // Disabled items take no input and show at 35% opacity.
            alpha = item.isEnabled ? 1 : 0.35;
            if (item.accessibilityLabel != null)
            {
                AutomationProperties.SetName(this, item.accessibilityLabel);
                ToolTipService.SetToolTip(this, item.accessibilityLabel);
            }
            // A brush instance is required because paint changes its Color in place.
            Background = new SolidColorBrush(Color.clear);
            PointerEntered += (_, _) => { hovered = true; paint(); };
            PointerExited += (_, _) => { hovered = false; pressed = false; paint(); };
            // Capture keeps release and capture-lost events coming if the pointer leaves while
            // held.
            PointerPressed += (_, e) => { pressed = true; paint(); CapturePointer(e.Pointer); };
            PointerReleased += (_, e) => { pressed = false; paint(); ReleasePointerCapture(e.Pointer); };
            PointerCaptureLost += (_, _) => { pressed = false; paint(); };
            Tapped += (_, _) => { if (item.isEnabled) item.action(); };
            RightTapped += (_, _) => { if (item.isEnabled) item.longPressAction?.Invoke(); };
        }

        public void tint(Color barTint)
        {
            // The item's own tint overrides the bar tint.
            color = item.tintColor ?? barTint;
            if (content is FontIcon icon) icon.Foreground = new SolidColorBrush(color);
            if (content is ImageView image) image.tintColor = color;
            setNeedsLayout();
        }
        Pen pen => bar.titlePen.clone(
            font: item.style == BarButtonItem.Style.done ? Font.boldSystem((14 * Units.S)) : bar.titlePen.font.withSize((14 * Units.S)),
            color: color);
        /// <summary>
        /// Text buttons measure their label and add 24 of padding; glyph and image buttons are a
        /// fixed 40.
        /// </summary>
        public double fitWidth => (content is Label label)
            ? pen.size(label.text ?? "").Width + Units.s(24)
            : Units.s(40);
        /// <summary>
        /// The highlight is 12% of the tint color when pressed, 6% when hovered, otherwise clear.
        /// </summary>
        void paint() => ((SolidColorBrush)Background).Color = pressed ? color.alpha(0.12)
            : hovered ? color.alpha(0.06) : Color.clear;
        public override void layoutSubviews()
        {
            cornerRadius = Units.s(6);
            if (content is Label label) label.pen = pen;
            if (content is FontIcon icon) icon.FontSize = Units.s(16);
            // Labels fill the button, while icons and images get a 20-unit square.
            content.center(0, 0, content is Label ? width : Units.s(20), content is Label ? height : Units.s(20));
        }
    }
}
