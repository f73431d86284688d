/*
 * Draws a chat bubble as a Border sized to the view, with a content view of the same size laid
 * over it. BubblePositionHelper turns a bubble's place in a run and its side into a CornerRadius,
 * mirrored in right-to-left layouts, and assigns it through corners, which writes straight to the
 * Border.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace IxvoTia;

/// A chat bubble: a rounded-rect shape with independently settable corners,
/// behind a content area of the same size

public class BubbleView : AEView
{
    private readonly Border shape = new();

    // The area message content goes into.
    public readonly AEView contentView = new AEView { Background = null };

    public BubbleView()
    {
        Background = null;
        // Added first so the shape draws behind contentView.
        addSubview(shape);
        addSubview(contentView);
    }

    // Background fill / border stroke, both carried by the shape Border (which also drives corners).
    public Color? fillColor
    {
        get => (shape.Background as SolidColorBrush)?.Color;
        set => shape.Background = value is { } c ? new SolidColorBrush(c) : null;
    }
    public Color? borderColor
    {
        get => (shape.BorderBrush as SolidColorBrush)?.Color;
        set => shape.BorderBrush = value is { } c ? new SolidColorBrush(c) : null;
    }
    public double borderWidth
    {
        // Reads only the left edge; the setter always writes the same width to all four edges.
        get => shape.BorderThickness.Left;
        set => shape.BorderThickness = new Thickness(value);
    }

    public CornerRadius corners
    {
        get => shape.CornerRadius;
        set => shape.CornerRadius = value;
    }

    /// <summary>
    /// Relayout on every resize keeps the shape and content matching the view's bounds.
    /// </summary>
    protected override void didResize() => layoutSubviews();

    public override void layoutSubviews()
    {
        shape.topLeft(0, 0, width, height);
        contentView.topLeft(0, 0, width, height);
    }
}

public static class BubblePositionHelper
{
    public static void apply(BubblePosition position, BubbleView bubble, Side side, double? cornerRadius = null)
    {
        // Without an explicit radius the corner size falls back to Units.s(18).
        bubble.corners = corners(position, side, cornerRadius ?? Units.s(18));
    }

    public static CornerRadius corners(BubblePosition position, Side side, double r)
    {
        // CornerRadius order is top-left, top-right, bottom-right, bottom-left, so a trailing
        // first bubble gets (r, r, 0, r) and squares only its bottom-right corner. Any other
        // position is rounded on all four corners.
        var corners = (position, side) switch
        {
            (BubblePosition.first, Side.trailing) => new CornerRadius(r, r, 0, r),
            (BubblePosition.middle, Side.trailing) => new CornerRadius(r, 0, 0, r),
            (BubblePosition.last, Side.trailing) => new CornerRadius(r, 0, r, r),
            (BubblePosition.first, Side.leading) => new CornerRadius(r, r, r, 0),
            (BubblePosition.middle, Side.leading) => new CornerRadius(0, r, r, 0),
            (BubblePosition.last, Side.leading) => new CornerRadius(0, r, r, r),
            _ => new CornerRadius(r, r, r, r),
        };
        return Screen.layoutIsRTL ? corners.mirroredHorizontally : corners;
    }

    public enum Side { leading, trailing }
}
