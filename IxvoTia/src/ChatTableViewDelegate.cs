/*
 * Scroll and drag event callbacks from a chat list view.
 */
namespace IxvoTia;

public interface ChatTableViewDelegate
{
    void scrollViewDidScroll();
    void scrollViewDidEndScrollingAnimation();
    void scrollViewWillBeginDragging();
}
