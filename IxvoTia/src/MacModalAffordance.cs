/*
 * Gives page-sheet modals a close button and supplies a default modal width.
 */
using System;
using System.Linq;
using Acheron;

namespace IxvoTia;

public static class MacModalAffordance
{
    public static double defaultWidth
    {
        get
        {
            // Takes the root view width, or s(632) when there is no window, subtracts a s(32)
            // margin and caps the result at s(600). With no window that gives s(600); a root view
            // 500 wide gives 500 minus s(32).
            var available = Daltalia.window?.rootViewController?.view.width ?? Units.s(632);
            return Math.Min(Units.s(600), available - Units.s(32));
        }
    }

    public static void install()
    {
        // Assigning here replaces any earlier willPresent hook. Only page-sheet navigation
        // controllers whose root has no left bar item get the button, so an existing item is never
        // overwritten.
        AEWindow.willPresent = controller =>
        {
            if (controller.modalPresentationStyle != ModalPresentationStyle.pageSheet ||
                controller is not AENavigationController navigation)
            {
                return;
            }
            var root = navigation.viewControllers.FirstOrDefault();
            if (root == null || root.navigationItem.leftBarButtonItem != null)
            {
                return;
            }
            root.navigationItem.leftBarButtonItem = BarButtonItem.close(() =>
            {
                // A modal marked isModalInPresentation ignores the close tap.
                if (!controller.isModalInPresentation)
                {
                    AEWindow.current?.dismissTop();
                }
            });
        };
    }
}
