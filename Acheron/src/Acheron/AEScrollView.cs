/*
 * Wraps a ScrollViewer that scrolls vertically only, around a content view whose height is set
 * explicitly through contentHeight instead of being measured. Layout and resizes stretch the
 * content view to this view's width at that stored height. Offset and inset map onto the
 * ScrollViewer's vertical offset and padding, and each ScrollViewer view change raises didScroll.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;

namespace Acheron;

public class AEScrollView: AEView
{
    public readonly AEView contentView;
    readonly ScrollViewer scroller = new()
    {
        HorizontalScrollMode = ScrollMode.Disabled,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        VerticalScrollMode = ScrollMode.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        ZoomMode = ZoomMode.Disabled
    };
    public event Action didScroll;
    public AEScrollView(AEView contentView = null)
    {
        this.contentView = contentView ?? new AEView();
        // The cleared background lets the scroll view's own background show through.
        this.contentView.Background = null;
        scroller.Content = this.contentView;
        Children.Add(scroller);
        // ViewChanged fires for intermediate and final views, so didScroll can be raised many
        // times in one scroll.
        scroller.ViewChanged += (_, _) => didScroll?.Invoke();
    }
    public double contentHeight
    {
        get => contentView.contentHeight;
        set
        {
            contentView.contentHeight = value;
            // Uses the current width; resizes and layout reapply the frame later.
            contentView.topLeft(0, 0, width, value);
            contentView.InvalidateMeasure();
        }
    }
    public double contentOffset
    {
        get => scroller.VerticalOffset;
        set => scroller.ChangeView(null, value, null, disableAnimation: true);
    }
    public void setContentOffset(double offset, bool animated) => scroller.ChangeView(null, offset, null, disableAnimation: !animated);
    public EdgeInsets contentInset
    {
        // Only top and bottom round-trip: left and right are dropped and read back as 0.
        get => new(scroller.Padding.Top, 0, scroller.Padding.Bottom, 0);
        set => scroller.Padding = new(0, value.top, 0, value.bottom);
    }
    protected internal override void didResize()
    {
        contentView.topLeft(0, 0, width, contentView.contentHeight);
    }
    public override void layoutSubviews()
    {
        scroller.topLeft(0, 0, width, height);
        contentView.topLeft(0, 0, width, contentView.contentHeight);
    }
}
