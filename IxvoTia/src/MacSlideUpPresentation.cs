/*
 * Embeds a child controller as a bottom sheet over a dimming scrim and returns a dismiss action.
 * Showing slides the sheet up over 0.3 s. Dismissing slides it back down over 0.25 s, then removes
 * the child and scrim and runs the given completion.
 */
using System;
using Acheron;

namespace IxvoTia;

public static class MacSlideUpPresentation
{
    public static Action<Action> macSlideUpEmbed(this AEViewController host, AEViewController child, double height, Action? onScrimTap = null)
    {
        var view = host.view;
        var scrim = new ColorView(ColorAcheron.black.alpha(0));
        view.addSubview(scrim);
        scrim.topLeft(0, 0, view.width, view.height);
        host.addChild(child);
        view.addSubview(child.view);
        // The sheet starts just below the host's bottom edge and ends with its top at view.height
        // minus height; for example, 800 - 300 = 500.
        child.view.topLeft(0, view.height, view.width, height);
        child.view.cornerRadius = 24;
        Action<Action> dismiss = completion => ViewAnimation.animate(0.25, () =>
        {
            child.view.topLeft(0, view.height, view.width, height);
            scrim.backgroundColor = ColorAcheron.black.alpha(0);
        }, () =>
        {
            child.view.removeFromSuperview();
            child.removeFromParent();
            scrim.removeFromSuperview();
            completion();
        });
        // Tapping the scrim dismisses the sheet and then runs onScrimTap, or nothing when none was
        // given. Callers can also invoke the returned action themselves.
        scrim.addAction(() => dismiss(onScrimTap ?? (() => { })));
        ViewAnimation.animate(0.3, () =>
        {
            child.view.topLeft(0, view.height - height, view.width, height);
            scrim.backgroundColor = ColorAcheron.black.alpha(0.35);
        });
        return dismiss;
    }
}
