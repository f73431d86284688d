/*
 * Shows a single round dot that can breathe, scaling between 0.92 and 1.08 on a DisplayLink, and
 * the whole view can be rotated through rotationRadians. startBreathing and stopAnimating create
 * and release the link. freezeBreathingScale stops it while keeping and returning the current
 * scale.
 */
using System;

namespace IxvoTia;

public sealed class ThinkingDotView : AEView
{
    readonly double logoSize = Units.s(13);
    const double breatheMin = 0.92;
    const double breatheMax = 1.08;
    const double breatheDuration = 1.8;

    readonly ColorView dot = new ColorView(ColorAcheron.clear) { IsHitTestVisible = false };
    DisplayLink? breathing;
    public bool isAnimating { get; private set; }
    double breathingStart;
    double dotScale;

    public double rotationRadians
    {
        get;
        // Only the rotation component of the view's transform is replaced.
        set { field = value; transform = transform with { rotation = value }; }
    }

    public ThinkingDotView(double? logoSize = null)
    {
        if (logoSize is double s) this.logoSize = s;
        IsHitTestVisible = false;
        addSubview(dot);
        colorSubviews();
        dotScale = 1;
    }

    public void colorSubviews()
    {
        dot.backgroundColor = Theme.textAssistant;
    }

    public void startBreathing()
    {
        if (isAnimating) return;
        isAnimating = true;
        // Backdates the start so the wave begins at a phase proportional to where the current
        // scale lies in the range. A scale of 1.0 gives t0 = 0.5, which is 0.9 s into the rising
        // half.
        var t0 = (Math.Clamp(dotScale, breatheMin, breatheMax) - breatheMin) / (breatheMax - breatheMin);
        breathingStart = DisplayLink.timestamp - t0 * breatheDuration;
        breathing = new DisplayLink(breathe);
    }

    void breathe()
    {
        var phase = (DisplayLink.timestamp - breathingStart) % (breatheDuration * 2);
        // A triangle wave that rises for 1.8 s and falls for 1.8 s, then is eased.
        var t = phase < breatheDuration ? phase / breatheDuration : 2.0 - phase / breatheDuration;
        setDotScale(breatheMin + (breatheMax - breatheMin) * Tween.easeInOut(t));
    }

    void setDotScale(double scale)
    {
        dotScale = scale;
        dot.transform = new ViewTransform(0, 0, 0, scale, scale);
    }

    public void stopAnimating()
    {
        if (!isAnimating) return;
        isAnimating = false;
        breathing?.invalidate();
        breathing = null;
    }

    public double freezeBreathingScale()
    {
        var scale = dotScale;
        stopAnimating();
        setDotScale(scale);
        return scale;
    }

    public override void layoutSubviews()
    {
        dot.center(0, 0, logoSize, logoSize);
        dot.cornerRadius = logoSize / 2;
        // Assigning each transform to itself runs its setter again after the frame is set.
        dot.transform = dot.transform;
        transform = transform;
    }
}
