using System;
using System.Threading;
using System.Threading.Tasks;
using Acheron;
using Velopack;
using Velopack.Locators;

namespace IxvoTia;

/// <summary>
/// Background update checker; a release is only downloaded here, never applied.
/// </summary>
static class DesktopUpdater
{
    const string feed = "https://updates.example/releases/windows/exe/";
    /// <summary>
    /// Shared by every start call, so one stop cancels all loops and later starts cancel at once.
    /// </summary>
    static readonly CancellationTokenSource lifetime = new();

    public static void start() => Task.Run(() => run(lifetime.Token));

    public static void stop() => lifetime.Cancel();

    static async Task run(CancellationToken cancellation)
    {
        try
        {
            var manager = new UpdateManager(feed);
            // A copy not installed through the updater returns without ever checking.
            if (!manager.IsInstalled) return;
            using var timer = new PeriodicTimer(TimeSpan.FromHours(8));
            do
            {
                // A failed check is logged and the loop goes on; only cancellation ends it.
                try { await download(manager, cancellation); }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { return; }
                catch (Exception e) { Log.print("Windows update check failed: " + e.GetType().Name); }
            }
            while (await timer.WaitForNextTickAsync(cancellation));
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (Exception e) { Log.print("Windows updater unavailable: " + e.GetType().Name); }
    }

    internal static async Task<bool> download(UpdateManager manager, CancellationToken cancellation)
    {
        // This check takes no token, so stop takes effect only once it finishes.
        var update = await manager.CheckForUpdatesAsync();
        // Null means no newer release on the feed; false tells the caller nothing was downloaded.
        if (update is null) return false;
        await manager.DownloadUpdatesAsync(update, cancelToken: cancellation);
        return true;
    }
}
