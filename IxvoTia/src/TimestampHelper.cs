/*
 * Formats timestamps, slides a bubble sideways by a given shift, and reveals its timestamp label
 * by a progress value.
 */
namespace IxvoTia;

using Acheron;
using Microsoft.UI.Xaml;

public static class TimestampHelper
{
    public static string format(long timestamp) => new Date(timestamp).shortTime;

    public static void configureTimestampLabel(Label label)
    {
        label.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textChatMeta, Alignment.justified);
        label.alpha = 0;
    }

    public static void applyReveal(Label label, double progress, double startingOffset = 60)
    {
        // Progress 0.5 gives 0.5^0.75 ≈ 0.59, leaving about 41% of the starting offset; any
        // positive progress shows the label fully.
        var reduced = Math.Pow(Math.Max(0, progress), 0.75); 
        var alpha = Math.Min(1, Math.Max(0, reduced));
        label.alpha = alpha > 0 ? 1 : 0;
        label.Translation = new System.Numerics.Vector3((float)label.rtl(Units.s(startingOffset) * (1 - alpha)), 0, 0);
    }

    public static void applyBubbleShift(UIElement bubbleView, double shift, double maxShift = 100, double normalization = 160)
    {
        var overslide = 2; 
        // Quadratic ease-out: shift 80 with defaults gives 100 × (1 − 0.5²) = 75 before scaling,
        // reaching maxShift at shift 160.
        var reduced = Math.Min(1, shift / Units.s(normalization));
        var offset = Units.s(maxShift) * (1 - Math.Pow((1 - reduced), overslide)); 
        bubbleView.Translation = new System.Numerics.Vector3((float)bubbleView.rtl(-offset), 0, 0);
    }

    
}
