using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Acheron;

/// <summary>
/// Replaces Cocoa's view animation proxy. The scene is captured twice — once as it
/// is, once in its end state — and the difference animated as an offset back to
/// nothing.
/// </summary>
public static class ViewAnimation
{
    /// <summary>
    /// All flights share this one clock, so start times and progress are compared on the same
    /// timeline.
    /// </summary>
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    private static readonly List<Flight> flights = [];
    /// <summary>
    /// These are the views offset in the last pass. When a view drops out of every flight, it is
    /// drawn once more with no offset, which puts it back on its real frame.
    /// </summary>
    private static HashSet<UIElement> drawn = [];

    public static void animate(double duration, Action animations, Action? completion = null, double delay = 0, bool spring = false)
    {
        var window = AEWindow.current;
        // With no window, or a duration of zero or less, the change applies at once and the
        // completion runs synchronously.
        if (window is null || duration <= 0)
        {
            animations();
            completion?.Invoke();
            return;
        }

        // This runs before the first capture, so its effects belong to the before state and are
        // not animated.
        AETableView.settleAll(window);

        var before = new Dictionary<UIElement, Look>();
        capture(window, before);
        animations();
        window.UpdateLayout();
        var after = new Dictionary<UIElement, Look>();
        capture(window, after);

        // The delay only moves the start time. Progress clamps at 0 until then, so the view holds
        // its full offset, at the old place, while it waits.
        var flight = new Flight(clock.Elapsed.TotalSeconds + delay, duration, spring ? overshoot : ease, completion);
        foreach (var (view, look) in before)
        {
            // A view with no frame before, or one that is gone afterwards, gets no delta. It
            // simply jumps.
            if (look.hasFrame && after.TryGetValue(view, out var end))
            {
                // The delta is before minus end. At remaining 1 the view is drawn where it was,
                // and at 0 where it now is. A move from x 40 to 100 gives a delta of -60.
                var delta = look - end;
                if (!delta.isZero)
                {
                    flight.deltas[view] = delta;
                    // See where it has to start before it is allowed to go.
                    var state = ViewAcheron.state(view);
                    // The end alpha is set now so it is there to animate from. The offset then
                    // supplies the old value.
                    if (delta.alpha != 0 && state.alpha is null)
                        state.alpha = end.alpha;
                }
            }
        }
        flights.Add(flight);
        // The render hook is added for the first flight only, and tick removes it once the list is
        // empty again.
        if (flights.Count == 1)
            CompositionTarget.Rendering += tick;

        // This draws at once, so the first frame shows the before state instead of a flash of the
        // end state.
        present();
    }

    /// <summary>
    /// Setting the end state first dresses the intended room, but <paramref name="with"/>
    /// goes from frame to frame — it cannot be tweened. So sample the old room as it
    /// still is and let the sample do the fading: put it above everything, and it
    /// dissolves to nothing over <paramref name="animations"/>.
    /// </summary>
    public static void transition(UIElement with, double duration, Action animations, Action? completion = null)
    {
        var window = AEWindow.current;
        if (window is null || with.XamlRoot is null || ViewAcheron.get_width(with) == 0 || ViewAcheron.get_height(with) == 0)
        {
            animations();
            completion?.Invoke();
            return;
        }
        // The call is not awaited, so the completion runs later, after the snapshot and the fade.
        _ = crossDissolve(window, with, duration, animations, completion);
    }

    private static async Task crossDissolve(AEWindow window, UIElement with, double duration, Action animations, Action? completion)
    {
        // The cover sits in the window, not inside the view.
        RenderTargetBitmap bitmap = new();
        Windows.Foundation.Rect frame;
        try
        {
            await bitmap.RenderAsync(with);
            frame = with.TransformToVisual(window).TransformBounds(new(0, 0, ViewAcheron.get_width(with), ViewAcheron.get_height(with)));
        }
        catch (ArgumentException) { animations(); completion?.Invoke(); return; }   // detached mid-flight
        Microsoft.UI.Xaml.Controls.Image cover = new()
        {
            Source = bitmap, Stretch = Stretch.Fill, IsHitTestVisible = false,
        };
        // The cover is added after the render, so it is not part of its own snapshot.
        window.addSubview(cover);
        ViewAcheron.setFrame(cover, frame.X, frame.Y, frame.Width, frame.Height);
        ViewAcheron.set_cornerRadius(cover, ViewAcheron.get_cornerRadius(with));
        animations();
        window.UpdateLayout();
        // The nested animate captures the cover at alpha 1 and fades it to 0. Only then is it
        // removed.
        animate(duration, () => ViewAcheron.set_alpha(cover, 0), () => { cover.removeFromSuperview(); completion?.Invoke(); });
    }

    // Diffing by identity, not by walking both trees side by side: the two walks can disagree.
    private static void capture(UIElement view, Dictionary<UIElement, Look> into)
    {
        IEnumerable<UIElement> children = view switch
        {
            Panel panel => panel.Children,
            ScrollViewer sv when sv.Content is UIElement c => [c],
            Border b when b.Child is { } c => [c],
            ContentControl { Content: UIElement c } => [c],
            _ => [],
        };
        foreach (var child in children)
        {
            var state = ViewAcheron.state(child);
            var frame = state.frame;
            into[child] = new Look(state.hasFrame, frame.X, frame.Y, frame.Width, frame.Height, ViewAcheron.get_alpha(child), state.cornerRadius);
            capture(child, into);
        }
    }

    // Calling a completion can open another animation, which touches the list —
    // so take the finished ones out first, then run their callbacks.
    private static void tick(object? sender, object e)
    {
        var done = flights.Where(f => f.progress >= 1).ToList();
        foreach (var flight in done) flights.Remove(flight);
        if (flights.Count == 0)
            CompositionTarget.Rendering -= tick;

        // Finished flights are already out of the list, so their views are reset here before any
        // completion sees them.
        present();

        foreach (var flight in done)
            flight.completion?.Invoke();
    }

    private static void present()
    {
        var wanted = new Dictionary<UIElement, Look>();
        foreach (var flight in flights)
        {
            var left = flight.remaining;
            foreach (var (view, delta) in flight.deltas)
                wanted[view] = wanted.GetValueOrDefault(view) + delta * left;
        }
        foreach (var view in drawn)
            if (!wanted.ContainsKey(view))
                draw(view, null);
        foreach (var (view, offset) in wanted)
            draw(view, offset);
        drawn = [.. wanted.Keys];
    }

    private static void draw(UIElement view, Look? offset)
    {
        var state = ViewAcheron.state(view);
        var frame = state.frame;
        var o = offset ?? default;
        state.presentation = offset is null ? null : new(
            frame.X + o.x,
            frame.Y + o.y,
            Math.Max(0, frame.Width + o.width),
            Math.Max(0, frame.Height + o.height));
        if (state.alpha is { } alpha)
            view.Opacity = Math.Clamp(alpha + o.alpha, 0, 1);
        // Mid-flight alpha has to be forgotten the moment the flight ends, or a
        // view that reappears jumps to the value it had half a second ago.
        if (offset is null)
            state.alpha = null;
        // Drawing is backed by its owner's Width, which does not change with the
        // presentation — so during a flight it has to be done here, not by a
        // settle that has nothing to do, and after it, as the real pass.
        var present = state.presentation ?? frame;
        state.shape(present.Width, present.Height, Math.Max(0, state.cornerRadius + o.cornerRadius));
        // Nothing else marks the owner dirty when only its child's bounds have
        // changed — and a child drawn one pass ago must be drawn in this one too.
        if (ViewAcheron.get_superview(view) is AEView owner)
            owner.InvalidateArrange();
    }

    private static double ease(double t)
    {
        // Solve x(u) = t for u, then sample y — a cubic bezier by its control
        // points, without a keyframe timeline.
        var u = t;
        // This is Newton's method, capped at 8 steps. The clamp keeps u on the curve's 0..1
        // parameter.
        for (var i = 0; i < 8; i++)
        {
            var f = bezier(u, 0.25, 0.25) - t;
            if (Math.Abs(f) < 1e-6) break;
            u = Math.Clamp(u - f / slope(u, 0.25, 0.25), 0, 1);
        }
        // The control points are (0.25, 0.1) and (0.25, 1). x uses the first coordinates and y the
        // second.
        return bezier(u, 0.1, 1);
    }

    private static double bezier(double u, double p1, double p2)
        => 3 * (1 - u) * (1 - u) * u * p1 + 3 * (1 - u) * u * u * p2 + u * u * u;

    private static double slope(double u, double p1, double p2)
        => 3 * (1 - u) * (1 - u) * p1 + 6 * (1 - u) * u * (p2 - p1) + 3 * u * u * (1 - p2);

    /// <summary>
    /// This gives 0 at t=0 and 1 at t=1, with a peak of about 1.023 near t≈0.7. So remaining
    /// briefly goes negative and the view passes its end before settling.
    /// </summary>
    private static double overshoot(double t)
        => (t - 1) * (t - 1) * (1.8 * (t - 1) + 0.8) + 1;

    /// <summary>A view's frame, alpha and corner radius, or a change in them.</summary>
    private record struct Look(bool hasFrame, double x, double y, double width, double height, double alpha, double cornerRadius)
    {
        /// <summary>
        /// Every result is marked as having a frame, because it is a change rather than a captured
        /// look.
        /// </summary>
        public static Look operator -(Look a, Look b) => new(true, a.x - b.x, a.y - b.y, a.width - b.width, a.height - b.height, a.alpha - b.alpha, a.cornerRadius - b.cornerRadius);
        public static Look operator +(Look a, Look b) => new(true, a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height, a.alpha + b.alpha, a.cornerRadius + b.cornerRadius);
        public static Look operator *(Look a, double k) => new(true, a.x * k, a.y * k, a.width * k, a.height * k, a.alpha * k, a.cornerRadius * k);
        public bool isZero => x == 0 && y == 0 && width == 0 && height == 0 && alpha == 0 && cornerRadius == 0;
    }

    private class Flight(double start, double duration, Func<double, double> curve, Action? completion)
    {
        private readonly double start = start;
        private readonly double duration = duration;
        private readonly Func<double, double> curve = curve;
        public readonly Dictionary<UIElement, Look> deltas = [];
        public readonly Action? completion = completion;
        /// <summary>
        /// The duration is always above 0 here, because animate returns early otherwise.
        /// </summary>
        public double progress => Math.Clamp((clock.Elapsed.TotalSeconds - start) / duration, 0, 1);
        public double remaining => 1 - curve(progress);   // how far still to go
    }

}
