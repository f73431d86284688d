namespace IxvoTia;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Acheron;

#nullable enable

public
class AppearanceController
{
    public AppearanceViewController? vc;

    public
    void onThemeSelected(Theme.Option option)
    {
        Log.print("onThemeSelected [" + ThemeOptionMitra.toString(option) + "]");
        Theme.set(option);
    }

    public
    void onAppIconChanged(string name)
    {
        Log.print("onAppIconChanged [" + name + "]");
        // The choice is saved only after the icon was applied, so an unknown name or a missing
        // window leaves the stored setting as it was.
        if (!applyDockIcon(name)) {
            return;
        }
        UserDefaults.standard.set(name, "desktopDockIcon");
        vc!.tableView.reloadData();
    }

    public static
    void restoreDockIcon()
    {
        // With nothing saved, "AppIcon" is used, the same entry the icon cell marks as selected.
        applyDockIcon(UserDefaults.standard.@string("desktopDockIcon") ?? "AppIcon");
    }

    private static
    bool applyDockIcon(string name)
    {
        var assetNames = new Dictionary<string, string>
        {
            ["AppIcon"] = "Icon-Black",
            ["AppIcon-White"] = "Icon-White",
            ["AppIcon-Cream"] = "Icon-Cream",
            ["AppIcon-Gradient"] = "Icon-Gradient"
        };
        // Without a native app window there is nothing to put the icon on, so this reports
        // failure.
        if (Daltalia.window?.window.AppWindow == null) {
            return false;
        }
        if (assetNames.GetValueOrDefault(name) is string assetName
            && Image.named(assetName) is {} image
            && ImagePNG.pngData(image) is {} data) {
            X11.setIcon(Daltalia.window!.window, data);
            return true;
        }
        return false;
    }
}
