/*
 * presentMenu shows a menu from a bar item's button and does nothing when the item has none.
 * DynamicColor walks the visual tree from a node, passing each brush color through the static
 * resolve callback with a dark flag, and lets AEView subclasses remap their own stored colors and
 * record that flag. An element with an explicit RequestedTheme switches the flag for itself and
 * its subtree. catchUp recolors a view against Screen.isDark, then marks every AEView under it for
 * layout.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Text;

namespace Acheron;

public static class BarButtonItemMenu
{
    public static void presentMenu(this BarButtonItem item, Menu menu)
    {
        if (item.button is not { } view) return;
        menu.present(view);
    }
}

/// Recolors descendant nodes in the visual tree through `resolve`.
///
/// Supported list:
/// - BorderBrush
/// - Background
/// - Fill
/// - Foreground
/// - PlaceholderForeground
/// - Stroke
public static class DynamicColor
{
    public static Func<Windows.UI.Color, bool, Windows.UI.Color?>? resolve;

    internal static void recolor(DependencyObject node, bool dark)
    {
        var resolver = resolve;
        // With no resolver set, nothing is recolored, children included.
        if (resolver is null) return;
        if (node is FrameworkElement framework && framework.RequestedTheme != ElementTheme.Default)
            dark = framework.RequestedTheme == ElementTheme.Dark;

        // A resolver returning null leaves the color unchanged.
        Windows.UI.Color Map(Windows.UI.Color color) => resolver(color, dark) ?? color;

        switch (node)
        {
            // Only the first matching case runs, and only the listed brush properties of each
            // element kind are mapped.
            case Microsoft.UI.Xaml.Controls.Panel panel:
                brush(panel.Background, Map);
                if (panel is Microsoft.UI.Xaml.Controls.Grid grid)
                    brush(grid.BorderBrush, Map);
                break;
            case Microsoft.UI.Xaml.Controls.Border border:
                brush(border.Background, Map);
                brush(border.BorderBrush, Map);
                break;
            case Microsoft.UI.Xaml.Controls.Control control:
                brush(control.Background, Map);
                brush(control.Foreground, Map);
                brush(control.BorderBrush, Map);
                if (control is Microsoft.UI.Xaml.Controls.TextBox text)
                    brush(text.PlaceholderForeground, Map);
                break;
            case Microsoft.UI.Xaml.Controls.TextBlock textBlock:
                brush(textBlock.Foreground, Map);
                inlines(textBlock.Inlines, Map);
                break;
            case RichTextBlock richText:
                brush(richText.Foreground, Map);
                foreach (var paragraph in richText.Blocks.OfType<Paragraph>())
                    inlines(paragraph.Inlines, Map);
                break;
            case Microsoft.UI.Xaml.Shapes.Shape shape:
                brush(shape.Fill, Map);
                brush(shape.Stroke, Map);
                break;
            case Microsoft.UI.Xaml.Controls.IconElement icon:
                brush(icon.Foreground, Map);
                break;
        }

        if (node is UIElement view)
            ViewAcheron.recolorBorder(view, Map);
        if (node is AEView acheron)
        {
            acheron.recolor(Map);
            acheron.drawnDark = dark;
        }

        var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(node);
        // Each child receives the flag as decided here, so a theme override reaches the whole
        // subtree.
        for (var index = 0; index < count; index++)
            recolor(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(node, index), dark);
    }

    internal static void catchUp(AEView view)
    {
        void relayout(DependencyObject node)
        {
            if (node is AEView acheron) acheron.setNeedsLayout();
            var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(node);
            for (var index = 0; index < count; index++)
                relayout(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(node, index));
        }

        recolor(view, Screen.isDark);
        relayout(view);
    }

    static void inlines(InlineCollection inlines, Func<Windows.UI.Color, Windows.UI.Color> map)
    {
        foreach (var inline in inlines)
        {
            // Every Inline derives from TextElement, so the cast holds; spans such as Hyperlink
            // are walked into their nested inlines.
            var text = (TextElement)inline;
            brush(text.Foreground, map);
            if (text is Span span)
                DynamicColor.inlines(span.Inlines, map);
        }
    }

    static void brush(Brush? brush, Func<Windows.UI.Color, Windows.UI.Color> map)
    {
        switch (brush)
        {
            case SolidColorBrush solid:
                var color = map(solid.Color);
                // Solid colors are written only when the mapping changes them; gradient stops are
                // always rewritten, and other brush kinds and null are left alone.
                if (color != solid.Color) solid.Color = color;
                break;
            case GradientBrush gradient:
                foreach (var stop in gradient.GradientStops)
                    stop.Color = map(stop.Color);
                break;
        }
    }
}
