/*
 * Draws a centered row of round dots, one per page, and lights the dot whose index equals
 * currentPage. Each setter for page count, current page, hiding or either tint calls paint, which
 * recolors every dot and hides or shows them all together. Setting numberOfPages also throws away
 * and rebuilds the dot views and requests layout, where layoutSubviews sizes and centers them.
 */
using System;
using System.Collections.Generic;
using Windows.UI;

namespace Acheron;

// Cocoa's UIPageControl: dots, one lit for the page on screen. Paging stays the scroll view's job,
// so the dots accept no taps.
public class PageControl : AEView
{
    // One ColorView per dot.
    private readonly List<ColorView> dots = new();
    private int pageNumber;
    private bool hidesWhenSinglePage;

    public PageControl()
    {
        // Taps pass through to whatever lies beneath.
        IsHitTestVisible = false;
    }

    public int numberOfPages
    {
        get => dots.Count;
        set
        {
            // The dots are rebuilt from scratch even when the count does not change; new dots
            // start clear until paint colors them.
            foreach (ColorView dot in dots)
                dot.removeFromSuperview();
            dots.Clear();
            for (int index = 0; index < value; index++)
            {
                ColorView dot = new(ColorAcheron.clear);
                dots.Add(dot);
                addSubview(dot);
            }
            paint();
            setNeedsLayout();
        }
    }

    public int currentPage
    {
        get => pageNumber;
        // There is no range check, so a value outside 0 to numberOfPages-1 leaves every dot in the
        // inactive tint.
        set { pageNumber = value; paint(); }
    }

    public bool hidesForSinglePage
    {
        get => hidesWhenSinglePage;
        set { hidesWhenSinglePage = value; paint(); }
    }

    // White for the current page, dim white for the others.
    private Color currentColor = ColorAcheron.white;
    private Color inactiveColor = ColorAcheron.alpha(ColorAcheron.white, 0.30);
    public Color currentPageIndicatorTintColor { get => currentColor; set { currentColor = value; paint(); } }
    public Color pageIndicatorTintColor { get => inactiveColor; set { inactiveColor = value; paint(); } }

    // The recolor walk resolves both tints anew.
    public override void recolor(Func<Color, Color> resolve)
    {
        // Assigning through the properties repaints the dots at once.
        currentPageIndicatorTintColor = resolve(currentPageIndicatorTintColor);
        pageIndicatorTintColor = resolve(pageIndicatorTintColor);
    }

    private void paint()
    {
        for (int index = 0; index < dots.Count; index++)
            dots[index].backgroundColor = index == currentPage ? currentPageIndicatorTintColor : pageIndicatorTintColor;
        foreach (ColorView dot in dots)
            dot.isHidden = hidesForSinglePage && numberOfPages < 2;
    }

    public override void layoutSubviews()
    {
        double dot = Units.s(7), gap = Units.s(9);
        // This centers the row. For example, with a dot of 6 and a gap of 8, three dots span 34,
        // so in a width of 100 the first dot starts at 33.
        double x = (width - dots.Count * dot - (dots.Count - 1) * gap) / 2;
        for (int index = 0; index < dots.Count; index++)
        {
            dots[index].left(x + index * (dot + gap), 0, dot, dot);
            dots[index].cornerRadius = dot / 2;
        }
    }
}
