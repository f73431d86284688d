/*
 * Keeps a stack of child view controllers, shows the last one, and overlays a navigation bar on
 * it. Push and pop follow the same sequence: add the incoming view, raise the bar, reload it,
 * place the top child, forward the starting appearance calls, then slide. The slide's completion
 * removes the outgoing view and forwards the finishing calls, and a pop also detaches and releases
 * the popped controller there. While an animated slide runs, the transitioning flag makes push and
 * pop return early. Layout puts the bar at barOffset and places each child either below the bar or
 * under it, passing adjusted safe-area insets down to the child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;

namespace Acheron;

public class AENavigationController : AEViewController
{
    public IReadOnlyList<AEViewController> viewControllers => stack;
    public AEViewController topViewController => stack.LastOrDefault();
    /// <summary>
    /// Invoked with a controller just before it becomes visible, after its view has been forced to
    /// load.
    /// </summary>
    public Action<AEViewController> willShow;
    NavigationBar _navigationBar;
    public NavigationBar navigationBar => _navigationBar ??= new NavigationBar(this);
    public bool isNavigationBarHidden { get; private set; }

    double _barOffset;
    public double barOffset
    {
        get => _barOffset;
        set
        {
            // Relayout is requested only when the value actually changes.
            if (_barOffset == value)
                return; _barOffset = value;
            view.setNeedsLayout();
        }
    }
    void showing(AEViewController controller)
    {
        // Reading view forces it to load, so willShow observers always see a loaded controller.
        _ = controller.view;
        willShow?.Invoke(controller);
    }
    readonly List<AEViewController> stack = new();

    /// <summary>
    /// A null root leaves the stack empty, so topViewController is null and popViewController
    /// returns null.
    /// </summary>
    public AENavigationController(AEViewController root = null)
    {
        if (root != null) push(root);
    }
    /// <summary>
    /// Only registers the child and appends it; callers do the view work and the appearance
    /// forwarding.
    /// </summary>
    void push(AEViewController controller)
    {
        controller.assertAlive();
        addChild(controller);
        stack.Add(controller);
    }
    /// <summary>
    /// animated is ignored; the new bar visibility takes effect at the next layout pass.
    /// </summary>
    public void setNavigationBarHidden(bool hidden, bool animated = false)
    {
        isNavigationBarHidden = hidden;
        navigationBar.isHidden = hidden;
        view.setNeedsLayout();
    }

    /// <summary>
    /// Set only for the length of an animated slide; a push or pop arriving meanwhile is dropped
    /// silently.
    /// </summary>
    bool transitioning;
    public void pushViewController(AEViewController controller, bool animated = true)
    {
        if (transitioning) return;
        var from = topViewController;
        push(controller);
        showing(controller);
        view.addSubview(controller.view);
        view.bringSubviewToFront(navigationBar);
        navigationBar.reload();
        layoutTop();
        // The second argument is false here and true in the completion, so each side gets a start
        // call and a finish call around the slide.
        from?.forwardAppearance(false, false, animated);
        controller.forwardAppearance(true, false, animated);
        slide(from, controller, forward: true, animated, () =>
        {
            from?.view.removeFromSuperview();
            from?.forwardAppearance(false, true, animated);
            controller.forwardAppearance(true, true, animated);
        });
    }
    public AEViewController popViewController(bool animated = true)
    {
        // The root can never be popped; with fewer than two entries nothing changes.
        if (transitioning || stack.Count < 2) return null;
        var from = stack[^1];
        stack.RemoveAt(stack.Count - 1);
        var to = stack[^1];
        from.isMovingFromParent = true;
        showing(to);
        view.addSubview(to.view);
        // The outgoing view stays above the revealed one so it slides off on top, and the bar
        // stays above both.
        view.bringSubviewToFront(from.view);
        view.bringSubviewToFront(navigationBar);
        navigationBar.reload();
        layoutTop();
        from.forwardAppearance(false, false, animated);
        to.forwardAppearance(true, false, animated);
        slide(from, to, forward: false, animated, () =>
        {
            from.view.removeFromSuperview();
            from.forwardAppearance(false, true, animated);
            to.forwardAppearance(true, true, animated);
            // Detaching and releasing wait until the slide ends, so the outgoing view stays alive
            // while it animates.
            from.removeFromParent();
            from.release();
        });
        return from;
    }
    /// <summary>
    /// Example: with A,B,C,D, dropMiddle removes C and then B, leaving A,D, and the pop animates
    /// back to A.
    /// </summary>
    public void popToRootViewController(bool animated = true)
    {
        while (stack.Count > 2) dropMiddle();
        popViewController(animated);
    }
    public void popToViewController(AEViewController controller, bool animated = true)
    {
        int i = stack.IndexOf(controller);
        // The controller is unknown or already on top, so nothing happens.
        if (i < 0 || i == stack.Count - 1) return;
        while (stack.Count > i + 2) dropMiddle();
        popViewController(animated);
    }
    /// <summary>
    /// Detaches and releases the entry just below the top, with no animation and no appearance
    /// calls.
    /// </summary>
    void dropMiddle()
    {
        var middle = stack[^2]; stack.RemoveAt(stack.Count - 2);
        middle.removeFromParent(); middle.release();
    }
    /// <summary>
    /// Controllers missing from the new list are removed and released; kept ones are re-pushed.
    /// Appearance is forwarded only when the view is in a XAML tree and the top controller changes.
    /// The transitioning flag is not checked here.
    /// </summary>
    public void setViewControllers(IReadOnlyList<AEViewController> controllers, bool animated = false)
    {
        var from = topViewController;
        var to = controllers.LastOrDefault();
        bool visible = view.XamlRoot != null && from != to;
        if (visible) from?.forwardAppearance(false, false, animated);
        foreach (var victim in stack.Where(c => !controllers.Contains(c)).ToList())
        {
            victim.view.removeFromSuperview();
            if (visible && victim == from) victim.forwardAppearance(false, true, animated);
            victim.removeFromParent(); victim.release();
        }
        // Every kept controller goes through addChild again when it is re-pushed.
        stack.Clear();
        foreach (var controller in controllers) push(controller);
        if (topViewController is { } shown) showing(shown);
        if (visible) to?.forwardAppearance(true, false, animated);
        if (topViewController is { } top && top.view.superview != view) view.addSubview(top.view);
        foreach (var buried in stack.SkipLast(1))
            if (buried.view.superview != null)
            {
                buried.view.removeFromSuperview();
                // An old top that survives into the buried part of the stack gets its finishing
                // disappear call here, because the victim loop skipped it.
                if (visible && buried == from) buried.forwardAppearance(false, true, animated);
            }
        view.bringSubviewToFront(navigationBar);
        navigationBar.reload();
        view.setNeedsLayout();
        if (visible) to?.forwardAppearance(true, true, animated);
    }

    void slide(AEViewController from, AEViewController to, bool forward, bool animated, Action completion)
    {
        // With no animation, or no previous controller, the completion runs synchronously.
        if (!animated || from == null) { completion(); return; }
        transitioning = true;
        // Example: if Units.s(60) is 60, forward in LTR moves the incoming view from +60 to 0 and
        // the outgoing view from 0 to -60; RTL or a backward move flips the sign.
        float distance = (float)Units.s(60) * (Screen.layoutIsRTL ? -1 : 1) * (forward ? 1 : -1);
        var incoming = translatable(to.view);
        var outgoing = translatable(from.view);
        var compositor = incoming.Compositor;
        var curve = compositor.CreateCubicBezierEasingFunction(new(0.2f, 0), new(0, 1));
        // The scoped batch groups the animations started before End, so Completed fires after both
        // have finished.
        var batch = compositor.CreateScopedBatch(CompositionBatchTypes.Animation);
        animate(incoming, distance, 0, 0, 1, curve);
        animate(outgoing, 0, -distance, 1, 0, curve);
        batch.End();
        batch.Completed += (_, _) =>
        {
            foreach (var visual in new Visual[] { incoming, outgoing })
            {
                visual.StopAnimation("Translation");
                visual.StopAnimation("Opacity");
                // Translation and opacity are reset so the views are left at rest for later reuse.
                visual.Properties.InsertVector3("Translation", System.Numerics.Vector3.Zero);
                visual.Opacity = 1;
            }
            transitioning = false;
            completion();
        };
    }

    static Visual translatable(UIElement element)
    {
        // Translation must be enabled on the element for the "Translation" animation to have a
        // target.
        ElementCompositionPreview.SetIsTranslationEnabled(element, true);
        return ElementCompositionPreview.GetElementVisual(element);
    }
    static void animate(Visual visual, float fromX, float toX, float fromAlpha, float toAlpha, CompositionEasingFunction curve)
    {
        var position = visual.Compositor.CreateVector3KeyFrameAnimation();
        position.InsertKeyFrame(0, new(fromX, 0, 0));
        position.InsertKeyFrame(1, new(toX, 0, 0), curve);
        position.Duration = TimeSpan.FromMilliseconds(300);
        visual.StartAnimation("Translation", position);
        var opacity = visual.Compositor.CreateScalarKeyFrameAnimation();
        opacity.InsertKeyFrame(0, fromAlpha);
        opacity.InsertKeyFrame(1, toAlpha, curve);
        opacity.Duration = TimeSpan.FromMilliseconds(300);
        visual.StartAnimation("Opacity", opacity);
    }
    void layoutTop()
    {
        if (topViewController is { } top) place(top);
    }
    void place(AEViewController child)
    {
        bool bleeds = !isNavigationBarHidden && child.extendsUnderNavigationBar;
        double top = isNavigationBarHidden || bleeds ? 0 : barOffset + safeAreaInsets.top + navigationBar.barHeight;
        child.view.topLeft(0, top, view.width, view.height - top);
        double childTop = isNavigationBarHidden ? safeAreaInsets.top
            : bleeds ? barOffset + safeAreaInsets.top + navigationBar.barHeight : 0;
        child.safeAreaInsets = new(childTop, safeAreaInsets.left, safeAreaInsets.bottom, safeAreaInsets.right);
    }
    public override void viewDidLoad()
    {
        base.viewDidLoad();
        if (topViewController is { } top) view.addSubview(top.view);
        view.addSubview(navigationBar);
        navigationBar.reload();
    }
    public override void viewWillLayoutSubviews()
    {
        base.viewWillLayoutSubviews();
        // The bar's frame includes the safe-area top, so its background also covers that area.
        navigationBar.topLeft(0, barOffset, view.width, safeAreaInsets.top + navigationBar.barHeight);
        // Every view currently attached here is placed, so during a slide both the incoming and
        // the outgoing child are laid out.
        foreach (var controller in stack.Where(c => c.isViewLoaded && c.view.superview == view))
            place(controller);
    }

    internal override IEnumerable<AEViewController> appearanceChildren
        => topViewController is { } top ? new[] { top } : Array.Empty<AEViewController>();

    /// <summary>
    /// A root pushed by the constructor never went through showing, so willShow fires for it once,
    /// on first appearance.
    /// </summary>
    bool announcedRoot;
    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);
        if (!announcedRoot && topViewController is { } root)
        {
            announcedRoot = true;
            showing(root);
        }
    }

    public override bool handleBack()
    {
        // The top child handles back first; otherwise a visible back button means back pops.
        if (topViewController?.handleBack() == true) return true;
        if (!isNavigationBarHidden && navigationBar.showsBackButton)
        {
            popViewController();
            return true;
        }
        return false;
    }

    public override void teardown()
    {
        base.teardown();
        // References are dropped without releasing the children here.
        stack.Clear();
    }
}
