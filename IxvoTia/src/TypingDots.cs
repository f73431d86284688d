/*
 * Pulses three dots in a staggered wave on each DisplayLink tick between start and stop, and lays
 * them out evenly across the view.
 */
using Windows.UI;

namespace IxvoTia;

/// Animated three-dot "composing" indicator.
public sealed class TypingDots : AEView
{
    public Color color
    {
        get => _color;
        set
        {
            _color = value;
            foreach (var dot in dots) dot.backgroundColor = value;
        }
    }

    readonly List<ColorView> dots = Enumerable.Range(0, 3)
        .Select(_ => new ColorView(Theme.textSubtle))
        .ToList();

    Color _color = Theme.textSubtle;
    DisplayLink speaking;
    double started;

    public TypingDots()
    {
        IsHitTestVisible = false;
        foreach (var dot in dots) addSubview(dot);
    }

    public void start()
    {
        // Repeated calls keep the running link and its start time.
        if (speaking is not null) return;
        started = DisplayLink.timestamp;
        speaking = new DisplayLink(pulse);
    }

    void pulse()
    {
        var t = DisplayLink.timestamp - started;
        for (var i = 0; i < dots.Count; i++)
        {
            // Each dot lags 0.15 behind the previous one and holds full alpha until its delay
            // passes; within each 0.9 cycle x rises from 0 to 1 and falls back, so alpha eases
            // between 0.25 and 1.
            var d = t - i * 0.15;
            if (d < 0) { dots[i].alpha = 1; continue; }
            var c = d % 0.9;
            var x = c < 0.45 ? c / 0.45 : 2 - c / 0.45;
            dots[i].alpha = 0.25 + 0.75 * Tween.easeInOut(x);
        }
    }

    public void stop()
    {
        speaking?.invalidate();
        speaking = null;
        foreach (var d in dots) d.alpha = 1;
    }

    public override void layoutSubviews()
    {
        // With the 26 × 6 size CollaborationCell uses, dot = 26 / 4.5 ≈ 5.78 and gap ≈ 4.33.
        var dot = Math.Min(height, width / 4.5);
        var gap = (width - dot * 3) / 2;
        for (var i = 0; i < dots.Count; i++)
        {
            dots[i].left(i * (dot + gap), 0, dot, dot);
            dots[i].cornerRadius = dot / 2;
        }
    }
}
