using System;
using System.Runtime.InteropServices;
using Windows.Foundation;

namespace Acheron;

public static class Screen
{
    [DllImport("user32.dll")] private static extern nint GetThreadDpiAwarenessContext();
    [DllImport("user32.dll")] private static extern int GetAwarenessFromDpiAwarenessContext(nint context);

    // 0 unaware, 1 system, 2 per-monitor.
    public static int dpiAwareness => 2;
    // Always the desktop model on Windows.
    public enum Model { desktop }
    public static Model model => Model.desktop;
    public static bool phone => false;
    public static bool tablet => false;

    // The window's own size, as last reported through resize.
    public static Size size => new(width, height);
    // No notch, no home indicator: every inset is zero.
    public static double safeTop => 0;
    public static double safeBottom => 0;
    public static double safeLeft => 0;
    public static double safeRight => 0;

    public static bool layoutIsRTL => Localization.isRTL;

    public static bool isDark { get; internal set; } = false;

    public static double scale { get; private set; } = 0.84;
    public static double width { get; private set; } = 1194.0;
    public static double height { get; private set; } = 834.0;
    public static double rasterScale { get; internal set; } = 1.0;

    public static void resize(double windowWidth, double windowHeight)
    {
        width = windowWidth;
        height = windowHeight;
    }

    public static double s(double x)
    {
        // Snaps to whole device pixels; a positive length never rounds down to zero.
        double raster = Math.Round(x * scale * rasterScale, MidpointRounding.AwayFromZero);
        return (x > 0 && raster == 0 ? 1.0 : raster) / rasterScale;
    }
}
