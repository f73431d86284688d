/*
 * Draws up to sixteen small dots in a centered square grid inside a squareSize frame, one per
 * worker. The first done dots are shown solid, and the rest are dimmed and pulse while animating
 * is on. configure clamps the counts, then either rebuilds the grid through transition or only
 * refreshes settled states. Each Dot keeps its geometry, alpha, scale and pulse as model values
 * that place copies onto its ColorView, and both tweens and the shared DisplayLink update those
 * values and then call place. A generation counter lets collapse or a newer transition cancel an
 * older transition's completion, and transitioning holds back pulsing until the staggered grid
 * animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using CGPoint = Windows.Foundation.Point;

namespace IxvoTia;

public sealed class FleetGridView : AEView
{
    /// <summary>
    /// Model for one dot, whose fields reach the view only when place runs. scale is the grow and
    /// shrink factor used on entry and exit, pulse is the breathing factor multiplied into it, and
    /// tween holds the running animation so it can be cancelled.
    /// </summary>
    sealed class Dot
    {
        public readonly ColorView view = new ColorView(Theme.textAssistant) { IsHitTestVisible = false };
        public CGPoint center;
        public double size, scale = 1, alpha, pulse = 1;
        public Tween? tween;
    }

    /// <summary>
    /// Ordered grid dots: index i maps to layout position i, and indexes below settled count as
    /// done.
    /// </summary>
    List<Dot> dots = new();
    /// <summary>
    /// Dots currently driven by pulseLink; once it empties, stopPulse releases the link.
    /// </summary>
    readonly HashSet<Dot> pulsing = new();
    int settled;
    bool transitioning;
    /// <summary>
    /// Bumped by each transition and collapse so that completion closures can tell they are stale.
    /// </summary>
    int generation;
    DisplayLink? pulseLink;

    public static double squareSize => Units.s(13);
    public static double textGap => Units.s(6);
    public bool isAnimating { get; private set; }

    public FleetGridView()
    {
        IsHitTestVisible = false;
    }

    public void colorSubviews()
    {
        foreach (var dot in dots) dot.view.backgroundColor = Theme.textAssistant;
    }

    public void configure(int workers, int done, bool animatedExpand)
    {
        // Worker count is capped to 0...16 and done to 0...count, so workers 20 and done 30 give
        // 16 dots, all settled.
        var count = Math.Max(0, Math.Min(workers, 16));
        settled = Math.Max(0, Math.Min(done, count));
        if (count != dots.Count)
        {
            // Only the first grow from an empty grid can skip animation; any change from a
            // nonempty grid animates.
            transition(count, animatedExpand || dots.Count > 0);
            return;
        }
        applySettledStates();
    }

    /// <summary>
    /// Fits count dots into ceil(sqrt(count)) columns, sizing each dot so the larger of columns or
    /// rows spans the frame with gaps of 0.6 dot. For 5 dots this gives 3 columns, 2 rows and dot =
    /// frame / 4.2, and the last row holds 2 dots centered horizontally. Returns dot centers in row
    /// order plus the dot diameter.
    /// </summary>
    static (List<CGPoint>, double) layout(int count)
    {
        if (count <= 0) return (new(), 0);
        var frame = squareSize;
        var columns = (int)Math.Ceiling(Math.Sqrt(count));
        var rows = (count + columns - 1) / columns;
        var cells = Math.Max(columns, rows);
        var dot = frame / (cells + 0.6 * (cells - 1));
        var gap = 0.6 * dot;
        var positions = new List<CGPoint>();
        var blockHeight = rows * dot + (rows - 1) * gap;
        var y0 = (frame - blockHeight) / 2;
        for (var r = 0; r < rows; r++)
        {
            var inRow = Math.Min(columns, count - (r * columns));
            var blockWidth = inRow * dot + (inRow - 1) * gap;
            var x0 = (frame - blockWidth) / 2;
            for (var c = 0; c < inRow; c++)
                positions.Add(new CGPoint(x0 + (c * (dot + gap)) + dot / 2, y0 + (r * (dot + gap)) + dot / 2));
        }
        return (positions, dot);
    }

    void transition(int count, bool animated)
    {
        // Reuses existing dots by index, drops the tail, and spawns new dots tiny and invisible at
        // the frame center so they grow out of the middle.
        generation++;
        var gen = generation;
        var (targets, size) = layout(count);
        var center = new CGPoint(squareSize / 2, squareSize / 2);

        var removing = dots.Skip(count).ToList();
        dots = dots.Take(count).ToList();
        while (dots.Count < count)
        {
            var dot = new Dot { center = center, size = size, scale = 0.2, alpha = 0 };
            addSubview(dot.view);
            dots.Add(dot);
            place(dot);
        }

        // The instant path snaps every dot to its target and removes dropped views at once.
        if (!animated)
        {
            for (var i = 0; i < dots.Count; i++)
            {
                var dot = dots[i];
                dot.tween?.cancel();
                dot.center = targets[i];
                dot.size = size;
                dot.scale = 1;
                dot.alpha = i < settled ? 1 : 0.7;
                place(dot);
            }
            foreach (var dot in removing) dot.view.removeFromSuperview();
            if (isAnimating) armPulses();
            return;
        }

        // Pulsing stops during the move and is rearmed only by the last dot's completion, and only
        // if no later transition or collapse has bumped generation in between.
        transitioning = dots.Count > 0;
        foreach (var dot in dots) stopPulse(dot);
        for (var i = 0; i < dots.Count; i++)
        {
            var dot = dots[i];
            var last = i == dots.Count - 1;
            // Each dot springs over 0.55 s with a 0.05 s per-index delay, so dot 3 starts 0.15 s
            // after dot 0.
            animate(dot, targets[i], size, 1, i < settled ? 1 : 0.7, 0.55, 0.05 * i, Tween.spring(0.62), () =>
            {
                if (generation != gen || !last) return;
                transitioning = false;
                if (isAnimating) armPulses();
            });
        }
        foreach (var dot in removing)
        {
            stopPulse(dot);
            // Dropped dots shrink into the center and fade out, and their view is removed only if
            // the tween finishes.
            animate(dot, center, dot.size, 0.2, 0, 0.35, 0, Tween.easeIn, () => dot.view.removeFromSuperview());
        }
    }

    /// <summary>
    /// Interpolates center, size, scale and alpha from the dot's current values, with curve shaping
    /// t. Because the previous tween is cancelled first, a new animation starts from wherever the
    /// last one left off. completion runs only when the tween finishes, not when it is cancelled.
    /// </summary>
    void animate(Dot dot, CGPoint center, double size, double scale, double alpha,
        double duration, double delay, Func<double, double> curve, Action? completion)
    {
        dot.tween?.cancel();
        var fromCenter = dot.center;
        var fromSize = dot.size;
        var fromScale = dot.scale;
        var fromAlpha = dot.alpha;
        dot.tween = Tween.run(duration, t =>
        {
            dot.center = new CGPoint(fromCenter.X + (center.X - fromCenter.X) * t,
                                    fromCenter.Y + (center.Y - fromCenter.Y) * t);
            dot.size = fromSize + (size - fromSize) * t;
            dot.scale = fromScale + (scale - fromScale) * t;
            dot.alpha = Math.Clamp(fromAlpha + (alpha - fromAlpha) * t, 0, 1);
            place(dot);
        }, finished => { if (finished) completion?.Invoke(); }, curve, delay);
    }

    /// <summary>
    /// The frame is a square around center; scale and pulse combine in the transform so that
    /// pulsing does not disturb entry and exit scaling.
    /// </summary>
    void place(Dot dot)
    {
        dot.view.topLeft(dot.center.X - dot.size / 2, dot.center.Y - dot.size / 2, dot.size, dot.size);
        dot.view.cornerRadius = dot.size / 2;
        dot.view.alpha = dot.alpha;
        dot.view.transform = new ViewTransform(0, 0, 0, dot.scale * dot.pulse, dot.scale * dot.pulse);
    }

    /// <summary>
    /// Shrinks every dot into the center, tying completion to the last dot's tween; an empty grid
    /// completes immediately.
    /// </summary>
    public void collapse(Action completion)
    {
        generation++;
        transitioning = false;
        stopAnimating();
        var center = new CGPoint(squareSize / 2, squareSize / 2);
        if (dots.Count == 0) { completion(); return; }
        for (var i = 0; i < dots.Count; i++)
        {
            var last = i == dots.Count - 1;
            animate(dots[i], center, dots[i].size, 0.2, 0, 0.35, 0, Tween.easeIn, () => { if (last) completion(); });
        }
    }

    public void startAnimating()
    {
        if (isAnimating) return;
        isAnimating = true;
        // During a transition, the last dot's completion arms the pulses instead.
        if (transitioning) return;
        armPulses();
    }

    public void stopAnimating()
    {
        if (!isAnimating) return;
        isAnimating = false;
        foreach (var dot in dots) stopPulse(dot);
    }

    void armPulses()
    {
        // Only unsettled dots pulse, and one DisplayLink serves all of them.
        for (var i = settled; i < dots.Count; i++) pulsing.Add(dots[i]);
        if (pulsing.Count > 0 && pulseLink is null) pulseLink = new DisplayLink(pulse);
    }

    void pulse()
    {
        var now = DisplayLink.timestamp;
        foreach (var dot in pulsing)
        {
            // A triangle wave with a 2.8 s period, offset by 0.21 s per grid index so the dots
            // ripple; after easing, it moves pulse between 0.82 and 1.14.
            var phase = (now + dots.IndexOf(dot) * 0.21) % 2.8;
            var t = phase < 1.4 ? phase / 1.4 : 2.0 - phase / 1.4;
            dot.pulse = 0.82 + 0.32 * Tween.easeInOut(t);
            place(dot);
        }
    }

    void stopPulse(Dot dot)
    {
        pulsing.Remove(dot);
        dot.pulse = 1;
        place(dot);
        if (pulsing.Count == 0)
        {
            pulseLink?.invalidate();
            pulseLink = null;
        }
    }

    void applySettledStates()
    {
        // Skipped mid-transition, since the transition already targets settled alphas and rearms
        // pulses itself.
        if (transitioning) return;
        for (var i = 0; i < dots.Count; i++)
        {
            var dot = dots[i];
            if (i < settled)
            {
                // Settled dots stop pulsing and fade to full opacity over 0.3 s while keeping
                // their position.
                stopPulse(dot);
                animate(dot, dot.center, dot.size, dot.scale, 1, 0.3, 0, Tween.easeInOut, null);
            }
            else
            {
                dot.alpha = 0.7;
                place(dot);
                if (isAnimating) armPulses();
            }
        }
    }
}
