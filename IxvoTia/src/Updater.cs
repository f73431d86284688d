/*
 * Checks a JSON release manifest for a newer build and installs it to match how this copy was
 * installed. start() works out the install kind, clears old downloads and launches watch(), which
 * calls check() at once and then on a timer, and for an AppImage swaps the file in right away.
 * update(), called from the UI, reuses the found release to stage the AppImage or to hand a
 * downloaded package to a package manager through pkexec, then relaunches. The timer loop and
 * update() share the busy, staged, release and progress fields, and changed() announces each
 * change on the main queue.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

/// The update check.
static class Updater
{
    /// <summary>
    /// Carries no data; subscribers re-read canProgress, isAvailable, canUpdate and progress when
    /// it fires.
    /// </summary>
    public static readonly PassthroughSubject<ValueTuple> stateDidChange = new();

    /// <summary>
    /// One client serves the manifest and every download, so the long timeout has to cover a whole
    /// package; check() bounds its own request to 30 seconds with a token instead.
    /// </summary>
    private static readonly HttpClient client = new()
    {
        Timeout = TimeSpan.FromMinutes(30),
    };

    private const string published = "https://storage.googleapis.com/YOUR_PROJECT_ID.appspot.com/releases/linux/latest.json";
    /// <summary>
    /// Opened by update() whenever no automatic update can be tried.
    /// </summary>
    public const string downloadPage = "https://www.downloads.example/download#linux";

    /// <summary>
    /// check() reads this twice: as the address to fetch, and as the prefix that every offered
    /// package URL must share.
    /// </summary>
    private static string manifest = "https://storage.googleapis.com/YOUR_PROJECT_ID.appspot.com/releases/linux/latest.json";

    /// <summary>
    /// size is the exact byte count and sha256 the hex digest that download() verifies the received
    /// bytes against.
    /// </summary>
    private sealed record Package(string url, string sha256, long size);
    /// <summary>
    /// packages is keyed first by install kind and then by architecture, matching the two lookups
    /// in check().
    /// </summary>
    private sealed record Manifest(string version, Dictionary<string, Dictionary<string, Package>> packages);
    private sealed record Release(string version, Package package);

    /// <summary>
    /// Set by check() once a newer version with a matching package is found; check() never clears
    /// it.
    /// </summary>
    private static Release? release;
    /// <summary>
    /// True once a new AppImage has been moved into place, which stops further periodic checks for
    /// this run.
    /// </summary>
    private static bool staged;
    /// <summary>
    /// Keeps the timer loop and update() from working at the same time.
    /// </summary>
    private static bool busy;

    /// How this copy was installed; `none` leaves the updater off.
    private static Kind kind;

    private enum Kind { none, appImage, deb, rpm, pacman }

    public static bool canUpdate => !busy;

    /// The fraction a download has reached, or `null` while none runs.
    public static double? progress { get; private set; }

    public static bool isAvailable => release != null;

    /// <summary>
    /// Comes from the APPIMAGE variable, and counts only when that file exists.
    /// </summary>
    private static string? appImage
        => Environment.GetEnvironmentVariable("APPIMAGE") is { } path && File.Exists(path)
            ? path : null;

    /// Where packages are downloaded to; cleared each time the updater starts.
    private static string downloads
        => Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify),
            AppDomain.CurrentDomain.FriendlyName,
            "Caches",
            "updates");

    /// Begins the check and schedules every eight hours after.
    public static void start()
    {
        kind = detect();
        if (kind is Kind.none)
        {
            return;
        }
        // Leftover downloads from an earlier run are dropped; a missing folder or one that can't
        // be removed is ignored.
        try { Directory.Delete(downloads, recursive: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        // Not awaited, so the loop keeps running in the background while start() returns.
        watch();
    }

    private static Kind detect()
    {
        if (appImage != null)
        {
            return Kind.appImage;
        }
        // Outside this fixed install folder the copy counts as unmanaged, so no package kind is
        // tried.
        if (!AppContext.BaseDirectory.StartsWith("/opt/daltalia/", StringComparison.Ordinal))
        {
            return Kind.none;
        }
        if (File.Exists("/var/lib/dpkg/info/daltalia.list"))
        {
            return Kind.deb;
        }
        // pacman keeps each package in a folder named `<name>-<version>-<release>`, and the
        // version has to begin with a number — so `daltalia` doesn't find itself among its own
        // `daltalia-bin` and `daltalia-nightly` neighbours.
        if (Directory.Exists("/var/lib/pacman/local")
            && Directory.EnumerateDirectories("/var/lib/pacman/local", "daltalia-*")
                .Any(folder => char.IsDigit(Path.GetFileName(folder)["daltalia-".Length])))
        {
            return Kind.pacman;
        }
        // This is reached only under /opt/daltalia/ with no dpkg or pacman record. Any rpm found on
        // PATH is then taken to mean an rpm install.
        return command("rpm") == null ? Kind.none : Kind.rpm;
    }

    private static async Task watch()
    {
        // The do-while runs the first check immediately, before the first tick.
        using var timer = new PeriodicTimer(TimeSpan.FromHours(8));
        do
        {
            if (!busy && !staged)
            {
                busy = true;
                await check();
                // An AppImage swap needs no privileges, so it happens during the background check
                // instead of waiting for update().
                if (kind == Kind.appImage && release is { } found)
                {
                    staged = await replaceAppImage(found.package);
                }
                busy = false;
                changed();
            }
        }
        while (await timer.WaitForNextTickAsync());
    }

    private static async Task check()
    {
        try
        {
            using var limit = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            // This local shadows the field; Updater.manifest is still the address.
            var manifest = await client.GetFromJsonAsync<Manifest>(Updater.manifest, limit.Token);
            if (manifest == null
                || !Version.TryParse(manifest.version, out var version)
                || version <= typeof(Daltalia).Assembly.GetName().Version)
            {
                return;
            }
            // The manifest keys are the enum names, except that appImage is looked up as
            // "AppImage"; Kind.deb becomes "deb".
            var kind = Updater.kind == Kind.appImage ? "AppImage" : Updater.kind.ToString();
            var platform = RuntimeInformation.ProcessArchitecture switch
            {
                Architecture.X64 => "x64",
                Architecture.Arm64 => "arm64",
                _ => null,
            };
            // Any architecture other than x64 or Arm64 leaves platform null, so nothing is
            // offered.
            if (platform != null
                && manifest.packages?.GetValueOrDefault(kind)
                    ?.GetValueOrDefault(platform) is { } package)
            {
                // Only a package stored beside the manifest is offered.
                if (!package.url.StartsWith(
                        Updater.manifest[..(Updater.manifest.LastIndexOf('/') + 1)],
                        StringComparison.Ordinal))
                {
                    return;
                }
                release = new Release(manifest.version, package);
            }
        }
        catch (Exception exception) when (exception is HttpRequestException
            or System.Text.Json.JsonException or OperationCanceledException or NotSupportedException)
        {
            Console.WriteLine($"Updater: {exception.Message}");
        }
    }

    /// Downloads the new AppImage to a sibling of the running one and moves it into place;
    /// the next launch is the new one.
    private static async Task<bool> replaceAppImage(Package package)
    {
        if (appImage is not { } path)
        {
            return false;
        }
        // The hidden ".<name>.part" file sits in the same folder as the running AppImage, so the
        // move below is a rename within that folder.
        var part = Path.Combine(Path.GetDirectoryName(path)!, $".{Path.GetFileName(path)}.part");
        try
        {
            await download(package, part);
            // The new file keeps the old file's mode bits and gains owner read and execute, so it
            // can be launched.
            File.SetUnixFileMode(
                part,
                File.GetUnixFileMode(path)
                    | UnixFileMode.UserRead | UnixFileMode.UserExecute);
            File.Move(part, path, overwrite: true);
            Console.WriteLine($"Updater: {release?.version} replaces {path} at the next launch");
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or HttpRequestException or OperationCanceledException)
        {
            Console.WriteLine($"Updater: {exception.Message}");
            // download() deletes the file only on a hash mismatch, so a partial or oversized file
            // is removed here.
            try { File.Delete(part); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
            return false;
        }
    }

    /// Streams the package into `path`, checked against the manifest's size and SHA-256, and
    /// reports the share received as it goes. Throws the `Exception`s the callers catch.
    private static async Task download(Package package, string path, Action<double>? reported = null)
    {
        // With ResponseHeadersRead, the body streams in 64 KiB chunks instead of being buffered
        // whole in memory.
        using var response = await client.GetAsync(package.url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        await using var body = await response.Content.ReadAsStreamAsync();
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        await using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            var buffer = new byte[64 * 1024];
            long total = 0;
            int count;
            while ((count = await body.ReadAsync(buffer)) > 0)
            {
                total += count;
                // The size is checked before the chunk is written, so an oversized body stops at
                // the first chunk past the limit.
                if (total > package.size)
                {
                    throw new IOException("The package is larger than the manifest says.");
                }
                hash.AppendData(buffer, 0, count);
                await file.WriteAsync(buffer.AsMemory(0, count));
                // For example, 3 MiB received of a 12 MiB package reports 0.25.
                reported?.Invoke((double)total / package.size);
            }
            if (total != package.size)
            {
                throw new IOException("The package is shorter than the manifest says.");
            }
        }
        // The file stream is already closed here, so a mismatch can delete the file; the digest
        // comparison ignores case.
        if (!Convert.ToHexStringLower(hash.GetHashAndReset())
            .Equals(package.sha256, StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(path);
            throw new IOException("The package does not match the manifest's SHA-256.");
        }
    }

    /// Applies the known update, or, before one is known, checks for it first. Where no
    /// package update could be tried, the download page opens instead.
    public static async void update()
    {
        if (busy)
        {
            return;
        }
        busy = true;
        changed();
        // If update() is called before the timer has found anything, it checks now.
        if (release == null)
        {
            await check();
        }
        bool done;
        switch (kind)
        {
        // A staged AppImage counts as done at once; otherwise the swap's result is also stored in
        // staged.
        case Kind.appImage: done = staged || release is { } r && (staged = await replaceAppImage(r.package)); break;
        // Package managers need root, so without pkexec no install is tried.
        case Kind.deb or Kind.rpm or Kind.pacman: done = command("pkexec") != null && release is { } change && await updatePackage(change); break;
        default: done = false; break;
        }
        busy = false;
        changed();
        if (done)
        {
            relaunch();
        }
        else if (release == null
            || kind is not (Kind.deb or Kind.rpm or Kind.pacman)
            || command("pkexec") == null)
        {
            MitraWebPresenter.open(new(downloadPage));
        }
    }

    /// Downloads the package and installs it through pkexec; the download folder is removed
    /// once the install succeeds.
    private static async Task<bool> updatePackage(Release ready)
    {
        // A non-null progress tells the UI that a download is under way.
        progress = 0;
        changed();
        // -1 stands for an install that never ran, which is why it still leads to the alert below.
        var status = -1;
        try
        {
            Directory.CreateDirectory(downloads);
            var file = Path.Combine(downloads, Path.GetFileName(new Uri(ready.package.url).LocalPath));
            await download(ready.package, file, share =>
            {
                // Each percentage once.
                if (Math.Floor(share * 100) == Math.Floor(progress.GetValueOrDefault() * 100))
                {
                    return;
                }
                progress = share;
                changed();
            });
            // Cleared before the install, which reports no fraction.
            progress = null;
            changed();
            status = await install(file);
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or HttpRequestException or OperationCanceledException)
        {
            Console.WriteLine($"Updater: {exception.Message}");
        }
        progress = null;
        if (status == 0)
        {
            // On failure the folder stays until start() clears it at the next launch.
            try { Directory.Delete(downloads, recursive: true); }
            catch (IOException) { }
            return true;
        }
        // Every other outcome, including -1 from a failed download or a missing tool, offers a
        // retry that calls update() again.
        if (status != 126)
        {
            // 126 is pkexec's answer to an authentication the user declined.
            DispatchQueue.main.async(() => new Alert(
                    "Couldn’t Update".localized, "Something went wrong. Please try again.".localized)
                .addAction("Cancel".localized, Alert.ActionStyle.cancel)
                .addAction("Try Again".localized, Alert.ActionStyle.@default, update)
                .present());
        }
        return false;
    }

    private static async Task<int> install(string file)
    {
        // Each kind takes the first tool found in the order listed; rpm installs fall to the
        // default arm.
        string[]? tool = kind switch
        {
            Kind.deb => command("apt-get") is { } apt ? [apt, "install", "-y", file]
                : command("dpkg") is { } dpkg ? [dpkg, "-i", file] : null,
            Kind.pacman => command("pacman") is { } pacman ? [pacman, "-U", "--noconfirm", file] : null,
            _ => command("dnf") is { } dnf ? [dnf, "install", "-y", file]
                : command("zypper") is { } zypper
                    ? [zypper, "--non-interactive", "install", "--allow-unsigned-rpm", file]
                : command("rpm") is { } rpm ? [rpm, "-U", file] : null,
        };
        if (tool == null || command("pkexec") is not { } pkexec)
        {
            return -1;
        }
        // Arguments go in as a list without a shell, so a file path containing spaces stays one
        // argument.
        var info = new ProcessStartInfo(pkexec, tool)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(info)!;
        // Both pipes are drained at the same time, so a full pipe can't stall the child before it
        // exits.
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        Console.WriteLine($"Updater: {string.Join(' ', tool)} exited {process.ExitCode}\n{await output}{await errors}");
        return process.ExitCode;
    }

    /// Starts the new binary once this one has exited, then quits.
    private static void relaunch()
    {
        // Both branches fall back to the executable in the app's base folder; only an AppImage
        // prefers the APPIMAGE path.
        var target = kind == Kind.appImage
            ? appImage ?? Path.Combine(AppContext.BaseDirectory, "Daltalia")
            : Path.Combine(AppContext.BaseDirectory, "Daltalia");
        // The shell gets "daltalia-relaunch" as $0, this process id as $1 and the target as $2. It
        // polls every 0.2 s until this process is gone, then execs the target.
        var info = new ProcessStartInfo(
            "/bin/sh",
            ["-c", "while kill -0 \"$1\" 2>/dev/null; do sleep 0.2; done; exec \"$2\"",
             "daltalia-relaunch", Environment.ProcessId.ToString(), target])
        {
            UseShellExecute = false,
        };
        // The handle is released at once; the shell keeps running after this process exits.
        Process.Start(info)?.Dispose();
        // Exiting ends the shell's kill -0 loop, which then starts the target.
        Application.Current.Exit();
    }

    /// <summary>
    /// Takes the first PATH folder, in order, that holds a file with this name; only existence is
    /// checked.
    /// </summary>
    private static string? command(string name) => (Environment.GetEnvironmentVariable("PATH")
            ?? "/usr/bin:/bin").Split(':', StringSplitOptions.RemoveEmptyEntries)
        .Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);

    /// <summary>
    /// Queued on the main queue so that subscribers can update the UI, whichever thread changed the
    /// state.
    /// </summary>
    private static void changed() => DispatchQueue.main.async(() => stateDidChange.send());
}
