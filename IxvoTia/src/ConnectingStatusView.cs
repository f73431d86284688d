/*
 * Shows a centered single-line localized "Connecting" label whose letters can shimmer. While
 * animating, a display link recomputes a highlight band position each frame and rebuilds the
 * attributed text, tinting each grapheme cluster by its distance from the band. With no band, or
 * with system animations off, every cluster gets zero highlight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Windows.UI;
using Windows.UI.ViewManagement;

namespace IxvoTia;

public class ConnectingStatusView : AEView {
    readonly AttributedLabel label;

    /// <summary>
    /// sweep is non-null only while a display link runs, which stops updateShimmerAnimation from
    /// starting a second one.
    /// </summary>
    bool isAnimating;
    DisplayLink? sweep;
    double sweepStart;

    public ConnectingStatusView() {
        label = new AttributedLabel { numberOfLines = 1 };
        AutomationProperties.SetName(this, StringAcheron.localized("Connecting"));
        this.addSubview(label);
        colorSubviews();
    }

    public void colorSubviews() {
        label.attributedText = shimmered(null);
        setNeedsLayout();
    }

    public void startAnimating() {
        isAnimating = true;
        updateShimmerAnimation();
    }

    public void stopAnimating() {
        if (!isAnimating) return;
        isAnimating = false;
        sweep?.invalidate();
        sweep = null;
        label.attributedText = shimmered(null);
    }

    void updateShimmerAnimation() {
        if (!isAnimating || (sweep != null)) return;
        // Leaves the label static when system animations are off, though isAnimating stays true.
        if (!new UISettings().AnimationsEnabled) return;
        sweepStart = DisplayLink.timestamp;
        sweep = new DisplayLink(() => {
            // Skips frames while the view is detached from a XAML tree.
            if (XamlRoot == null) return;
            double cycle = 2.25;
            // phase runs 0 to 1 over each 2.25-second cycle; the band sweeps during the first 72%
            // and then holds at 1.0 (center 1.5, past the text's end), giving a pause. Example:
            // phase 0.36 gives easeInOut(0.5) = 0.5, so the center is -0.5 + 2 * 0.5 = 0.5,
            // mid-text.
            double phase = ((DisplayLink.timestamp - sweepStart) % cycle) / cycle;
            double sweepEnd = 0.72;
            double band = phase < sweepEnd ? easeInOut(phase / sweepEnd) : 1.0;
            label.attributedText = shimmered(-0.5 + 2.0 * band);
        });
    }

    static double easeInOut(double t) {
        return t * t * (3 - 2 * t);
    }

    AttributedString shimmered(double? band) {
        string text = StringAcheron.localized("Connecting");
        Font font = FontDaltalia.medium(16 * Units.S);
        Color baseColor = Theme.isDark ? ColorMitra.mitraBeige : ColorMitra.mitraPeach;
        AttributedString output = new AttributedString();
        Pen measure = new Pen(font, null, Alignment.natural);
        // The floor of 1 avoids dividing by zero for empty text.
        double fullWidth = Math.Max(1, measure.size(text).Width);
        double x = 0;
        foreach (string cluster in StringInfo.GetTextElementEnumerator(text).AsEnumerable()) {
            double cw = measure.size(cluster).Width;
            double pos = (x + cw / 2) / fullWidth;
            // Highlight falls linearly from 0.9 at the band center to 0 at 0.36 away; e.g. pos
            // 0.68 with band 0.5 gives (1 - 0.5) * 0.9 = 0.45.
            double h = (band is double b) ? Math.Max(0.0, 1.0 - Math.Abs(pos - b) / 0.36) * 0.9 : 0.0;
            output.append(cluster, new TextAttributes { font = font, color = ColorAcheron.blend(Theme.textSubtle, baseColor, h) });
            x += cw;
        }
        return output;
    }

    public override void layoutSubviews() {
        double labelWidth = Math.Ceiling(label.sizeThatFits(double.PositiveInfinity).Width);
        label.left((this.width - labelWidth) / 2.0, 0, labelWidth, Units.s(20));
    }
}

/// <summary>
/// Yields whole grapheme clusters, so surrogate pairs and combining sequences get one color and
/// width.
/// </summary>
static class TextElementExtensions {
    public static IEnumerable<string> AsEnumerable(this System.Globalization.TextElementEnumerator enumerator) {
        while (enumerator.MoveNext()) yield return enumerator.GetTextElement();
    }
}
