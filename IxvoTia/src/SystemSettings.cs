/*
 * The target selects two lists of settings-app command lines, and the desktop name decides which
 * list comes first. Each entry's program is looked up on PATH. The first one that starts ends the
 * search, while a start failure is logged and the next entry is tried. An Alert is shown only
 * after every entry is skipped or fails.
 */
using System.ComponentModel;
using System.Diagnostics;
using Acheron;

namespace IxvoTia;

// Opens the running desktop environment's system settings on the page a
// permission needs, using the first settings app found on this machine.
// If none of them is installed, an Alert says what to do instead.
static class SystemSettings
{
    internal static void open(AppSettingsTarget target)
    {
        // An unset variable becomes empty, so isPlasma is false. For example, "KDE" gives true and
        // "ubuntu:GNOME" gives false.
        var desktop = Environment.GetEnvironmentVariable("XDG_CURRENT_DESKTOP") ?? "";
        bool isPlasma = desktop.Contains("KDE", StringComparison.OrdinalIgnoreCase);

        // Command lines, most preferred first; each is tried until one is
        // installed. On Plasma, its own settings app goes first.
        List<string[]> plasmaOnly = target switch
        {
            AppSettingsTarget.notifications => [new[] { "systemsettings", "kcm_notifications" }],
            AppSettingsTarget.camera or AppSettingsTarget.location => [],
            _ => [new[] { "systemsettings", "kcm_pulseaudio" }]
        };

        // Camera and location have no Plasma entry. Any target not named in either switch gets the
        // sound pages.
        List<string[]> desktopWide = target switch
        {
            AppSettingsTarget.notifications =>
                [new[] { "gnome-control-center", "notifications" },
                 new[] { "cinnamon-settings", "notifications" },
                 new[] { "xfce4-notifyd-config" }],
            AppSettingsTarget.location =>
                [new[] { "gnome-control-center", "location" }],
            AppSettingsTarget.camera =>
                [new[] { "gnome-control-center", "camera" }],
            _ =>
                [new[] { "gnome-control-center", "sound" },
                 new[] { "cinnamon-settings", "sound" },
                 new[] { "pavucontrol" }]
        };

        // For notifications on Plasma, systemsettings kcm_notifications is tried first, then the
        // three desktop-wide apps. Elsewhere those three come first and systemsettings comes last.
        List<string[]> candidates = isPlasma
            ? [.. plasmaOnly, .. desktopWide]
            : [.. desktopWide, .. plasmaOnly];

        foreach (string[] candidate in candidates)
        {
            if (!installed(candidate[0])) continue;

            try
            {
                // The first element is the program and the rest are its arguments, so
                // single-element entries such as pavucontrol get none. Disposing frees only the
                // Process handle and does not wait for the app.
                Process.Start(new ProcessStartInfo(candidate[0], candidate[1..])
                {
                    UseShellExecute = false
                })?.Dispose();
                return;
            }
            catch (Win32Exception ex)
            {
                // The failure is logged and the loop moves to the next candidate.
                Log.print($"SystemSettings: {candidate[0]}: {ex.Message}");
            }
        }

        new Alert(
                "Open Your Desktop's Settings".localized,
                (target == AppSettingsTarget.notifications
                    ? "Mitra couldn't find your desktop's settings app. Open its Notifications settings to allow Mitra's."
                    : "Mitra couldn't find your desktop's settings app. Open its Sound or Privacy settings to choose what Mitra can use.").localized)
            .addAction("OK".localized, Alert.ActionStyle.@default)
            .present();
    }

    /// <summary>
    /// Splits PATH on colons and skips empty entries. It only checks that a file of that name
    /// exists, not that it is executable. An empty PATH makes every command count as missing.
    /// </summary>
    static bool installed(string command)
    {
        string path = Environment.GetEnvironmentVariable("PATH") ?? "";

        return path
            .Split(':', StringSplitOptions.RemoveEmptyEntries)
            .Any(folder => File.Exists(Path.Combine(folder, command)));
    }
}
