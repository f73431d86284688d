using Uno.UI.Hosting;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Acheron;

/// <summary>
/// The Linux host: native libraries, fonts, web view, video playback and the Uno X11 head.
/// </summary>
static class LinuxHost
{
    /// <summary>
    /// These are the dlopen mode flags used with libc on Linux. RTLD_NOW resolves every symbol at
    /// load time, and RTLD_GLOBAL makes those symbols visible to libraries loaded after it.
    /// </summary>
    const int RTLD_NOW = 2;
    const int RTLD_GLOBAL = 256;

    [DllImport("libc")]
    static extern nint dlopen(string file, int mode);

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    public static void run(Func<AEApplication> create)
    {
        // This must be set before GTK initialises. The web view and the window both need the X11
        // backend, and the overwrite flag of 1 replaces any value the user's session set.
        setenv("GDK_BACKEND", "x11", 1);
        findScale();

        // Preloaded globally so the libraries loaded later by the bindings can see them.
        foreach (var lib in new[] { "libuuid.so.1", "libfreetype.so.6", "libfontconfig.so.1" })
            dlopen(lib, RTLD_NOW | RTLD_GLOBAL);

        // Fonts and native libraries are set up before any Uno type draws text or the host builder
        // starts.
        FontConfig.install();
        findWebKit();
        findVLC();

        registerExtensions();
        FilePickers.register();
        // This runs before the host is built so the handler is attached before the first XamlRoot
        // is registered. A root registered earlier would never be repainted in full.
        repaintWhole();

        // Pin app text to Segoe UI Variable Text so measuring and painting agree.
        Uno.UI.FeatureConfiguration.Font.DefaultTextFontFamily = "Segoe UI Variable Text";

        Uno.UI.Hosting.HostBuilder.UseX11(
            Uno.UI.Hosting.UnoPlatformHostBuilder.Create().App(() =>
            {
                // The application must exist before the string lookup assembly is added.
                var app = create();

                // Register after the application has been created.
                registerStrings();
                return app;
            })
        ).Build().Run();
    }

    static void findScale()
    {
        // An explicit Uno scale override always wins, so nothing here touches it.
        if (Environment.GetEnvironmentVariable("UNO_DISPLAY_SCALE_OVERRIDE") is not null) return;
        var inherited = Environment.GetEnvironmentVariable("GDK_SCALE");
        if (inherited is null) return;

        // X11.resources may be null, and the null-conditional test treats that the same as having
        // no Xft.dpi entry.
        var resources = X11.resources; // an explicit Xft.dpi is a choice
        if (resources?.Contains("Xft.dpi:") == true) return;

        // Uno is given the GDK_SCALE the session already uses, so the Uno window matches the GTK
        // parts of the application.
        Environment.SetEnvironmentVariable("UNO_DISPLAY_SCALE_OVERRIDE", inherited);
    }

    static void registerStrings()
    {
        try { Windows.ApplicationModel.Resources.ResourceLoader.AddLookupAssembly(typeof(Microsoft.UI.Xaml.UIElement).Assembly); }
        catch (Exception e) { Log.print($"[Uno] strings: {e.Message}"); }
    }

    // Point the WebKit binding at webkit2gtk-4.1 when it is present.
    static void findWebKit()
    {
        // Without webkit2gtk-4.1 the binding keeps its default library name.
        if (!NativeLibrary.TryLoad("libwebkit2gtk-4.1.so.0", out var webkit)) return;
        try
        {
            var map = Assembly.Load("WebkitGtkSharp");
            var libraries = map.GetType("GLibrary")?.GetField("_libraries",
                BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as System.Collections.IDictionary;
            // The binding's internal table is keyed by its Library enum, so the handle is stored
            // under the Webkit member.
            if (libraries != null && map.GetType("Library") is { } enumType)
                libraries[Enum.Parse(enumType, "Webkit")] = webkit;

            // Names ending in .so are resolved to their versioned library.
            NativeLibrary.SetDllImportResolver(Assembly.Load("Uno.UI.WebView.X11"), (name, _, _) =>
                name.EndsWith(".so") && NativeLibrary.TryLoad(name + ".0", out var handle)
                    ? handle
                    : IntPtr.Zero);
        }
        catch (Exception e) { Log.print($"[WebKit] {e.Message}"); }
    }

    // libvlc is taken from the private runtime directory first, then from the system.
    static void findVLC()
    {
        // If neither copy of libvlc loads, nothing is registered and media playback keeps Uno's
        // default handling.
        if (!NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, "runtime/lib/libvlc.so.5"), out var vlc)
            && !NativeLibrary.TryLoad("libvlc.so.5", out vlc)) return;
        try
        {
            var library = Assembly.Load("LibVLCSharp");
            // A zero handle lets the runtime fall back to its normal library search.
            NativeLibrary.SetDllImportResolver(library, (name, _, _) => name switch
            {
                "libvlc" => vlc,
                "libvlccore" when NativeLibrary.TryLoad("libvlccore.so.9", out var core) => core,
                _ => IntPtr.Zero,
            });

            // The shared player is created by reflection so its VLC player can be reached
            // for video frames, demuxer choice and end of media.
            var playerType = Assembly.Load("Uno.UI.MediaPlayer.X11")
                .GetType("Uno.UI.MediaPlayer.Skia.X11.SharedMediaPlayerExtension", true)!;
            var vlcPlayer = playerType.GetProperty("VlcPlayer", BindingFlags.Instance | BindingFlags.NonPublic)!;
            var libVlc = playerType.GetField("_vlc", BindingFlags.Static | BindingFlags.NonPublic)!;

            Uno.Foundation.Extensibility.ApiExtensibility.Register(typeof(Uno.Media.Playback.IMediaPlayerExtension), owner =>
            {
                // The engine is built by Uno's own type, so only the native player is adapted
                // afterwards.
                var engine = (Uno.Media.Playback.IMediaPlayerExtension)Activator.CreateInstance(playerType, owner)!;
                var player = (Windows.Media.Playback.MediaPlayer)owner;
                var mine = (LibVLCSharp.Shared.MediaPlayer)vlcPlayer.GetValue(engine)!;
                VideoFrames.attach(player, mine);
                mine.MediaChanged += (_, args) => VLC.preferDemuxer(args.Media);
                // The LibVLC instance is read lazily because the static field is filled only once
                // the engine starts playing.
                MediaPlayerEnd.replace(engine, player, mine, () => (LibVLCSharp.Shared.LibVLC)libVlc.GetValue(null)!);
                return engine;
            });
            Uno.Foundation.Extensibility.ApiExtensibility.Register(typeof(Microsoft.UI.Xaml.Controls.IMediaPlayerPresenterExtension),
                owner => new VideoPresenter((Microsoft.UI.Xaml.Controls.MediaPlayerPresenter)owner));
        }
        catch (Exception e) { Log.print($"[VLC] {e.Message}"); }
    }

    // Uno's X11 window draws on demand, only the damaged region. Controls whose visuals
    // change without laying out would otherwise not be painted, so every completed frame
    // marks the whole window as damaged.
    static void repaintWhole()
    {
        try
        {
            var platform = typeof(Microsoft.UI.Xaml.UIElement).Assembly;
            var visualTree = typeof(Microsoft.UI.Xaml.XamlRoot).GetProperty("VisualTree", BindingFlags.Instance | BindingFlags.NonPublic)!;
            platform.GetType("Uno.UI.Hosting.XamlRootMap", true)
                .GetEvent("Registered", BindingFlags.Static | BindingFlags.NonPublic)!
                .AddMethod!.Invoke(null, [new EventHandler<Microsoft.UI.Xaml.XamlRoot>((_, root) =>
                {
                    try
                    {
                        // Each lookup uses the null-forgiving operator. A missing member throws,
                        // is caught below and is logged, and only this root is left without full
                        // repaints.
                        var tree = visualTree.GetValue(root)!;
                        var content = tree.GetType().GetProperty("ContentRoot", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(tree)!;
                        var target = content.GetType().GetProperty("CompositionTarget", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(content)!;
                        var add = target.GetType().GetInterface("Uno.UI.Composition.ICompositionTarget")!.GetMethod("AddDamage",
                            [typeof(Windows.Foundation.Rect)])!;
                        var damage = (Action<Windows.Foundation.Rect>)Delegate.CreateDelegate(typeof(Action<Windows.Foundation.Rect>), target, add);
                        // Any rectangle at least as large as the window damages all of it. 100000
                        // pixels per side is far beyond any real window, so every frame is
                        // repainted in full.
                        var everything = new Windows.Foundation.Rect(0, 0, 100000, 100000);
                        // FrameRendered fires after each completed frame. Marking damage then
                        // schedules the next full repaint.
                        target.GetType().GetEvent("FrameRendered", BindingFlags.Instance | BindingFlags.NonPublic)!
                            .AddMethod!.Invoke(target, [new Action(() => damage(everything))]);
                    }
                    catch (Exception e) { Log.print($"[Uno] repaint: {e.Message}"); }
                })]);
        }
        catch (Exception e) { Log.print($"[Uno] repaint: {e.Message}"); }
    }

    // The Svg, Lottie and WebView extensions are registered from their assembly attributes.
    static void registerExtensions()
    {
        foreach (var name in new[] { "Uno.UI.Svg", "Uno.UI.Lottie", "Uno.UI.WebView.X11" })
        {
            try
            {
                // Attributes limited to another operating system are skipped. An assembly that
                // fails to load is logged, and the remaining assemblies are still registered.
                foreach (var e in Assembly.Load(name).GetCustomAttributes<Uno.Foundation.Extensibility.ApiExtensionAttribute>())
                    if (e.OperatingSystemCondition is null || OperatingSystem.IsOSPlatform(e.OperatingSystemCondition))
                        Uno.Foundation.Extensibility.ApiExtensibility.Register(e.ExtendedType,
                            owner => Activator.CreateInstance(e.ExtensionType, owner));
            }
            catch (Exception e) { Log.print($"[Uno] {name}: {e.Message}"); }
        }
    }
}
