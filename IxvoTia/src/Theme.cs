/*
 * Theme is the static source of colors. Each palette property, such as textBold, looks itself up
 * by member name in a table the static constructor builds once. It takes the dark or light entry
 * depending on whether current is the DarkTheme instance. current follows the window's actual
 * theme, or the screen's dark flag when there is no window. The stored option is read from
 * UserDefaults once, then cached, and set writes it back and applies it to the window's
 * RequestedTheme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Acheron;
using Windows.UI;

namespace IxvoTia;

public class Theme {
    public enum Option { system, light, dark }

    private static Option? _option;
    public static Option option {
        get {
            // Reads the "theme" key only when nothing is cached. A missing key is treated as
            // "system", and text that does not parse also falls back to system. After the first
            // read, only the setter changes the value.
            Option value = _option ?? ThemeOptionMitra.from(UserDefaults.standard.@string("theme") ?? "system") ?? Option.system;
            _option = value;
            return value;
        }
        set {
            // Only caches the value. set is the method that also stores it and applies it.
            _option = value;
        }
    }

    public static readonly Palette lightTheme = new Palette();
    public static readonly DarkTheme darkTheme = new DarkTheme();
    public static Palette current {
        // A window that exists but is not dark gives the light palette without looking at the
        // screen flag. The screen flag is used only when there is no window.
        get => Daltalia.window?.ActualTheme == Microsoft.UI.Xaml.ElementTheme.Dark || (Daltalia.window == null && Acheron.Screen.isDark) ? darkTheme : lightTheme;
    }

    public static void set(Option option) {
        // Store, then cache, then apply, so applyUserInterfaceStyle reads the new option.
        UserDefaults.standard.set(option.toString(), "theme");
        Theme.option = option;
        applyUserInterfaceStyle();
    }

    public static void applyUserInterfaceStyle() {
        var window = Daltalia.window;
        // Without a window the option is still saved and cached; it takes effect when
        // createWindowIfNeeded takes the window.
        if (window == null) return;
        // Default lets the window follow the system setting.
        window.RequestedTheme =
            option == Option.light ? Microsoft.UI.Xaml.ElementTheme.Light :
            option == Option.dark ? Microsoft.UI.Xaml.ElementTheme.Dark :
            Microsoft.UI.Xaml.ElementTheme.Default;
    }

    // Every palette color is moved along its blue channel (0, +1, -1, +2, -2, ...)
    // until its RGB is neither a plain color nor claimed by another palette color,
    // so that resolve can find the palette entry a color came from.
    private static readonly Dictionary<string, (Color light, Color dark)> values = new();
    /// <summary>
    /// Maps a 24-bit RGB value (alpha ignored) to the palette property name that claimed it.
    /// </summary>
    private static readonly Dictionary<uint, string> owners = new();

    static Theme() {
        // RGB values that no palette entry may take. resolve therefore returns null for these
        // colors and for the plain* colors built from white and black.
        var plain = new HashSet<uint>(new Color[] { ColorAcheron.white, ColorAcheron.black, ColorMitra.mitraBeige, ColorMitra.mitraBlack, ColorMitra.mitraPeach, ColorMitra.mitraPear, ColorMitra.mitraPlum, ColorMitra.mitraLive, ColorMitra.mitraSwitch, ColorMitra.mitraGrey, ColorMitra.mitraWhite, ColorMitra.mitraLavender, ColorMitra.mitraPitch, ColorMitra.mitraB8A9A1, ColorMitra.mitraE8D5CB, ColorMitra.mitra1C1A18, ColorMitra.mitra820000, ColorMitra.mitraSwipeDelete, ColorMitra.mitraSwipeArchive, ColorMitra.mitra1C1C1E, ColorMitra.mitraCream, ColorMitra.mitra1A0500, ColorMitra.mitra4D382D, ColorMitra.mitraC0A091, ColorMitra.mitra7F6A5F, ColorMitra.mitra29272A }.Select(rgb));
        // Reflects over Palette's Color properties but reads the values from both instances, so
        // DarkTheme's overrides are used for the dark side.
        foreach (PropertyInfo property in typeof(Palette).GetProperties().Where(property => property.PropertyType == typeof(Color))) {
            // Light is claimed before dark under the same name. A name may own one RGB for both,
            // because claim accepts a value it already owns.
            values[property.Name] = (claim((Color)property.GetValue(lightTheme)!, property.Name), claim((Color)property.GetValue(darkTheme)!, property.Name));
        }

        Color claim(Color color, string name) {
            for (int i = 0; ; i++) {
                // Offsets for i = 0, 1, 2, 3, 4 are 0, +1, -1, +2, -2. Dark textBold and textTitle
                // are both 0xFFEADF, so whichever is handled second moves to blue 0xE0 or further.
                // Clamping makes blue 255 try 255 again at i=1.
                int blue = Math.Clamp(color.B + (i % 2 == 1 ? (i + 1) / 2 : -i / 2), 0, 255);
                Color candidate = Color.FromArgb(color.A, color.R, color.G, (byte)blue);
                // Skips a plain value and any value owned by a different name.
                if (plain.Contains(rgb(candidate)) || owners.GetValueOrDefault(rgb(candidate), name) != name) continue;
                owners[rgb(candidate)] = name;
                return candidate;
            }
        }
    }

    /// <summary>
    /// For example, R=0x12, G=0x34, B=0x56 gives 0x123456.
    /// </summary>
    private static uint rgb(Color color) => (uint)color.R << 16 | (uint)color.G << 8 | color.B;

    /// <summary>
    /// CallerMemberName passes the calling property's name, so each Theme property must match a
    /// Palette property name exactly, or the lookup throws. The result is the claimed color, which
    /// may be nudged in blue.
    /// </summary>
    private static Color named([CallerMemberName] string name = "") => isDark ? values[name].dark : values[name].light;

    // The light or dark counterpart of a palette color (keeping the caller's alpha),
    // or null when the color belongs to no palette entry.
    public static Color? resolve(Color color, bool dark) {
        // Matched on RGB only, so a claimed color at any alpha is found.
        if (!owners.TryGetValue(rgb(color), out string? name)) return null;
        (Color light, Color darkColor) = values[name];
        // When light and dark share an RGB, the light entry is taken as the source.
        Color from = rgb(color) == rgb(light) ? light : darkColor;
        Color to = dark ? darkColor : light;
        // If the alpha matches the source entry, the target entry is returned as it is. Otherwise
        // the target RGB is returned with the caller's alpha, so backMain at alpha 0x80 resolves
        // to the other backMain at alpha 0x80.
        return color.A == from.A ? to : Color.FromArgb(color.A, to.R, to.G, to.B);
    }

    public static bool isDark => current is DarkTheme;

    public static DaltaliaGlassStyle glassStyle { get => current.glassStyle; }
    /// <summary>
    /// For example, the dark palette gives "WaveDarkMac".
    /// </summary>
    public static string videoName { get => current.videoName + "Mac"; }
    public static Microsoft.UI.Xaml.ElementTheme userInterfaceStyle { get => current.userInterfaceStyle; }

    /// <summary>
    /// The plain* colors skip the palette table and choose fixed values by the current mode.
    /// </summary>
    private static bool plainLight => !isDark;

    public static Color plainBackground() => backMain;
    public static Color plainGradientBackground() => backMain;
    public static Color plainButtonLabel() => plainLight ? ColorAcheron.white : ColorAcheron.black;
    public static Color plainButtonFill() => plainLight ? ColorAcheron.black : ColorAcheron.white;
    public static Color plainText() => plainLight ? ColorAcheron.black : ColorAcheron.white;
    public static Color plainCardBackground() => backControl;
    public static Color plainPlayText() => plainLight ? ColorAcheron.alpha(ColorAcheron.black, 0.6) : ColorAcheron.alpha(ColorAcheron.white, 0.6);
    public static Color plainIcon() => plainLight ? ColorAcheron.alpha(ColorAcheron.black, 0.4) : ColorAcheron.alpha(ColorAcheron.white, 0.67);
    public static Color plainMessageBox() => backControl;
    /// <summary>
    /// Light mode uses an opaque 0xD9D9DE; dark mode uses white at 7% alpha.
    /// </summary>
    public static Color plainButtonStroke() => plainLight ? ColorAcheron.rgb(0xD9D9DE) : ColorAcheron.alpha(ColorAcheron.white, 0.07);
    public static Color plainSecondaryBackground() => backPopup;
    public static Color plainTertiaryBackground() => backControl;
    public static Color plainDivider() => plainLight ? ColorAcheron.alpha(ColorAcheron.black, 0.20) : ColorAcheron.alpha(ColorAcheron.white, 0.20);
    public static Color plainIconForeground() => plainLight ? ColorAcheron.rgb(0xD9D9DE) : ColorAcheron.rgb(0x2C2C2E);
    public static Color plainIconBackground() => plainLight ? ColorAcheron.black : ColorAcheron.white;
    public static Color plainActiveCallBackground() => plainLight ? ColorAcheron.white : ColorAcheron.black;

    /// <summary>
    /// Each property returns the claimed color for the current mode.
    /// </summary>
    public static Color textAssistant => named();
    public static Color textUser => named();
    public static Color textSubtle => named();
    public static Color textBold => named();
    public static Color textTitle => named();
    public static Color textMonochrome => named();
    public static Color linkTint => named();
    public static Color checkmarkTint => named();
    public static Color textHeader => named();
    public static Color textButton => named();
    public static Color textUpgrade => named();
    public static Color textSelect => named();
    public static Color backMain => named();
    public static Color backPopup => named();
    public static Color backSelect => named();
    public static Color backControl => named();
    public static Color backCall => named();
    public static Color backAssistant => named();
    public static Color textTimestamp => named();
    public static Color textChatMeta => named();
    public static Color separator => named();
    public static Color backActive => named();
    public static Color textActive => named();
    public static Color textActiveSub => named();
    public static Color anchorIcon => named();
    public static Color audioPlayerBackground => named();
    public static Color filePillBackground => named();
}

/// <summary>
/// Palette entries not overridden here keep their Palette value in dark mode.
/// </summary>
public class DarkTheme : Palette {
    public override Color textMonochrome { get => ColorAcheron.white; }
    public override Color linkTint { get => ColorAcheron.rgb(0xC4A9B4); }
    public override Color checkmarkTint { get => ColorMitra.mitraBeige; }
    public override Color textSubtle { get => ColorAcheron.rgb(0x928681); }
    public override Color textHeader { get => ColorAcheron.rgb(0xCFBEB5); }
    public override Color textButton { get => ColorAcheron.rgb(0xBBACA4); }
    public override Color textAssistant { get => ColorAcheron.rgb(0xEBD8CE); }
    public override Color textBold { get => ColorAcheron.rgb(0xFFEADF); }
    public override Color textTitle { get => ColorAcheron.rgb(0xFFEADF); }
    /// <summary>
    /// Follows textBold, so both stay equal in dark mode.
    /// </summary>
    public override Color textUpgrade { get => textBold; }
    public override Color textSelect { get => ColorAcheron.white; }
    public override Color backMain { get => ColorAcheron.rgb(0x0D0C0D); }
    public override Color backPopup { get => ColorAcheron.rgb(0x19181A); }
    public override Color backSelect { get => ColorMitra.mitraAccent; }
    public override Color backControl { get => ColorAcheron.rgb(0x232021); }
    public override Color backCall { get => ColorMitra.mitra1C1C1E; }
    public override Color textTimestamp { get => ColorAcheron.rgb(0x7A706B); }
    public override Color separator { get => ColorAcheron.rgb(0x201E1E); }
    public override Color backActive { get => ColorMitra.mitraPlum; }
    public override Color textActive { get => ColorAcheron.white; }
    public override Color textActiveSub { get => ColorAcheron.alpha(ColorAcheron.white, 0.7); }
    public override Color anchorIcon { get => ColorAcheron.alpha(ColorMitra.mitraCream, 0.8); }
    public override DaltaliaGlassStyle glassStyle { get => DaltaliaGlassStyle.regular; }
    public override string videoName { get => "WaveDark"; }
    public override Microsoft.UI.Xaml.ElementTheme userInterfaceStyle { get => Microsoft.UI.Xaml.ElementTheme.Dark; }
}

public static class ThemeOptionMitra {
    extension(Theme.Option option) {
        // Any value other than light or dark shows as "System".
        public string displayName => option switch {
            Theme.Option.light => "Light".localized,
            Theme.Option.dark => "Dark".localized,
            _ => "System".localized,
        };
    }

    /// <summary>
    /// Writes the enum name, which from parses back, so the stored value round-trips through
    /// UserDefaults.
    /// </summary>
    public static string toString(this Theme.Option option) => option.ToString();

    public static Theme.Option? from(string text) {
        // Unrecognized text gives null, which option turns into system.
        return Enum.TryParse<Theme.Option>(text, out var option) ? option : null;
    }
}
