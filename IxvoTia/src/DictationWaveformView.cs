/*
 * Draws a bar waveform of audio levels that moves with each display-link frame. startAnimating
 * creates the DisplayLink whose tick runs the intro cascade, the exit cascade or a smoothing step
 * that moves displayedLevels toward the most recent audioLevels. renderPath then turns the levels
 * into centered rectangles shaped by a Gaussian envelope, laid out inside an area that
 * setCollapsed animates down to a small trailing region. When system animations are off, the
 * cascades are skipped and the collapse jumps to its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Path = Microsoft.UI.Xaml.Shapes.Path;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.ViewManagement;

namespace IxvoTia;

public class DictationWaveformView: AEView
{
    public List<double> audioLevels {
        get => audioLevelsValue;
        set
        {
            audioLevelsValue = value;
            // The first real levels end the intro cascade at once, even if it is only part done.
            if (isLoading) isLoading = false;
            targetLevels = value;
        }
    }
    public Color barColor {
        get => barColorValue;
        set
        {
            barColorValue = value;
            updateColors();
        }
    }

    List<double> audioLevelsValue = [];
    Color barColorValue = Theme.textAssistant;
    readonly Path bars = new Path();
    bool isLoading = true;
    bool isExiting;
    double cascadeProgress;
    List<double> targetLevels = [];
    List<double> displayedLevels = Enumerable.Repeat(noiseFloor, defaultBarCount).ToList();
    DisplayLink? displayLink;
    bool isCollapsed;
    double collapseFrom, collapseStart;

    const double riseSpeed = 0.35;
    const double fallSpeed = 0.1;
    const double noiseFloor = 0.03;
    const double collapseDuration = 0.35;
    const int defaultBarCount = 50;

    public DictationWaveformView()
    {
        // Decorative only: hidden from the accessibility tree and ignores hit testing.
        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
        IsHitTestVisible = false;
        addSubview(bars);
        updateColors();
    }

    void updateColors()
    {
        // A vertical gradient, faint at top and bottom and solid in the middle; it is rebuilt each
        // time barColor is set.
        bars.Fill = new LinearGradientBrush
        {
            StartPoint = new Point(0.5, 0),
            EndPoint = new Point(0.5, 1),
            MappingMode = BrushMappingMode.RelativeToBoundingBox,
            GradientStops =
            {
                new GradientStop { Color = barColor.alpha(0.2), Offset = 0 },
                new GradientStop { Color = barColor.alpha(0.85), Offset = 0.3 },
                new GradientStop { Color = barColor, Offset = 0.5 },
                new GradientStop { Color = barColor.alpha(0.85), Offset = 0.7 },
                new GradientStop { Color = barColor.alpha(0.2), Offset = 1 },
            },
        };
    }

    /// <summary>
    /// Reads the system animation setting on every access, so a change takes effect at once.
    /// </summary>
    static bool reduceMotion => !new UISettings().AnimationsEnabled;

    public void startAnimating()
    {
        var reduce = reduceMotion;
        isLoading = !reduce;
        isExiting = false;
        cascadeProgress = reduce ? 1 : 0;
        isCollapsed = false;
        // With collapseStart at zero, elapsed time is the whole timestamp, which normally exceeds
        // collapseDuration, so progress reads as settled.
        collapseStart = 0;
        displayedLevels = Enumerable.Repeat(noiseFloor, defaultBarCount).ToList();
        targetLevels = displayedLevels;
        displayLink?.invalidate();
        displayLink = new DisplayLink(tick);
    }

    public void stopAnimating()
    {
        displayLink?.invalidate();
        displayLink = null;
        isExiting = false;
    }

    public void animateOut()
    {
        isLoading = false;
        isExiting = !reduceMotion;
        cascadeProgress = 0;
    }

    public void setCollapsed(bool collapsed)
    {
        if (collapsed == isCollapsed) return;
        // Starting from the current progress lets a reversal midway carry on from where the bars
        // are instead of jumping.
        collapseFrom = collapseProgress;
        collapseStart = DisplayLink.timestamp;
        isCollapsed = collapsed;
    }

    double collapseProgress
    {
        get
        {
            var target = isCollapsed ? 1.0 : 0.0;
            var elapsed = DisplayLink.timestamp - collapseStart;
            if (reduceMotion || elapsed >= collapseDuration) return target;
            var t = elapsed / collapseDuration;
            // Cubic ease-out: halfway through, t = 0.5 gives 1 - 0.5³ = 0.875 of the distance.
            return collapseFrom + (target - collapseFrom) * (1 - Math.Pow(1 - t, 3));
        }
    }

    void tick()
    {
        if (isLoading)
        {
            // At 0.065 per frame the intro takes 16 ticks; the exit below, at 0.05, takes 20.
            cascadeProgress = Math.Min(cascadeProgress + 0.065, 1);
            if (cascadeProgress >= 1) isLoading = false;
            renderPath();
            return;
        }
        if (isExiting)
        {
            cascadeProgress = Math.Min(cascadeProgress + 0.05, 1);
            renderPath();
            return;
        }

        // Indexes missing from either list count as noiseFloor, so extra displayed bars sink to
        // the floor while the list never shrinks.
        var count = Math.Max(displayedLevels.Count, targetLevels.Count);
        var next = new List<double>(count);
        for (var i = 0; i < count; i++)
        {
            var target = i < targetLevels.Count ? targetLevels[i] : noiseFloor;
            var current = i < displayedLevels.Count ? displayedLevels[i] : noiseFloor;
            var speed = target > current ? riseSpeed : fallSpeed;
            // Rises cover 35% of the gap per frame and falls 10%: from 0.03 toward 0.5 the next
            // value is 0.03 + 0.47 × 0.35 = 0.1945.
            next.Add(current + (target - current) * speed);
        }
        displayedLevels = next;
        renderPath();
    }

    void renderPath()
    {
        var w = width;
        var h = height;
        if (w <= 0 || h <= 0 || displayedLevels.Count == 0) return;

        var barWidth = 3.s();
        var gap = 3.5.s();

        var progress = collapseProgress;
        // At progress 0 the area runs from 0 to w - 30 units; at 1 it is the last 44 units of the
        // width. In right-to-left layout the area is mirrored.
        var left = (w - 44.s()) * progress;
        var right = w - 30.s() * (1 - progress);
        var centerX = Screen.layoutIsRTL ? w - right : left;
        var drawW = right - left;

        var pitch = barWidth + gap;
        // An expanded area 270 units wide fits (int)(270 / 6.5) = 41 bars, drawn from the newest
        // 41 levels; if none fit, levels is empty and nothing is drawn.
        var barCount = (int)(drawW / pitch);
        var levels = displayedLevels.Skip(Math.Max(0, displayedLevels.Count - barCount)).ToList();
        var count = levels.Count;
        // Keeps the cascade divisions finite when there is only one bar.
        var loopDenom = Math.Max(count - 1, 1);
        var contentW = count * pitch - gap;
        var startX = centerX + (drawW - contentW) / 2;
        var center = (count - 1) / 2.0;
        // Sigma of a third of the bar count scales the outermost bars to about exp(-1.125) ≈ 0.32
        // of the middle bars.
        var sigma = count / 3.0;

        var group = new GeometryGroup();
        for (var i = 0; i < count; i++)
        {
            // During the intro, bars appear from the trailing end toward the leading end; during
            // the exit, they vanish from the leading end first.
            if (isLoading && cascadeProgress < (count - 1 - i) / (double)loopDenom) continue;
            if (isExiting && cascadeProgress > i / (double)loopDenom) continue;

            var d = i - center;
            var envelope = Math.Exp(-(d * d) / (2 * sigma * sigma));
            var shaped = Math.Pow(Math.Max(levels[i] - noiseFloor, 0), 0.7);
            // The 0.7 power lifts quiet levels, and the barWidth minimum keeps silent bars visible
            // as small squares.
            var barHeight = Math.Max(barWidth, shaped * envelope * h);
            group.Children.Add(new RectangleGeometry
            {
                Rect = new Rect(startX + i * pitch, (h - barHeight) / 2, barWidth, barHeight)
            });
        }
        bars.Data = group;
    }

    public override void layoutSubviews()
    {
        bars.topLeft(0, 0, width, height);
        renderPath();
    }
}
