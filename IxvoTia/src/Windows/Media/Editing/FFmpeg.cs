using System.Diagnostics;

namespace Windows.Media.Editing;

/// A frontend for the ffmpeg command-line program
static class FFmpeg
{
    /// <summary>
    /// The bundled copy wins whenever it exists; otherwise the name is resolved through PATH.
    /// </summary>
    static string command => File.Exists(bundled) ? bundled : "ffmpeg";

    static readonly string bundled = Path.Combine(AppContext.BaseDirectory, "runtime/bin/ffmpeg");

    static Encoders? found;
    static bool probed;

    /// Whether some ffmpeg is available to this app - the bundled one, else the user's
    public static bool installed =>
        File.Exists(bundled) ||
        (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':', StringSplitOptions.RemoveEmptyEntries)
            .Any(folder => File.Exists(Path.Combine(folder, "ffmpeg")));

    /// The encoders ffmpeg has compiled in, as a video/audio pair, best first, or null
    public static Encoders? encoders()
    {
        // The probe runs once; a failed probe or missing encoders stay null for the rest of the
        // run.
        if (probed) return found;
        probed = true;

        var have = new HashSet<string>();
        try
        {
            var start = new ProcessStartInfo(command, ["-hide_banner", "-encoders"])
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using var process = Process.Start(start)!;
            var listing = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // a row is one flag per capability and then the name, for instance `V..... libx264`
            foreach (var row in listing.Split('\n'))
            {
                var fields = row.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                // Only rows whose first field is exactly six flag characters count as encoders,
                // which skips headers and legend lines.
                if (fields.Length >= 2 && fields[0].Length == 6) have.Add(fields[1]);
            }
        }
        catch (Exception ex) { Acheron.Log.print($"FFmpeg: {ex.Message}"); return null; }

        var video = have.Contains("libx264") ? new[] { "-c:v", "libx264", "-preset", "veryfast", "-crf", "20" }
            : have.Contains("libopenh264") ? new[] { "-c:v", "libopenh264", "-b:v", "8M" }
            : have.Contains("mpeg4") ? new[] { "-c:v", "mpeg4", "-q:v", "2" }
            : null;

        // The first audio encoder in this list that ffmpeg offers is chosen.
        var audio = new[] { "aac", "libfdk_aac", "libopus", "libmp3lame" }.FirstOrDefault(have.Contains);

        if (video == null || audio == null) return null;
        return found = new Encoders(video, audio!);
    }

    /// The arguments that pick the video encoder, and the name of the audio encoder
    internal sealed record Encoders(string[] video, string audio) { }

    /// Runs ffmpeg with the given arguments, reporting progress in percent of the total seconds,
    /// and tells whether it succeeded
    public static async Task<bool> run(List<string> arguments, double total,
        CancellationToken cancel, IProgress<double> progress)
    {
        using var process = Process.Start(new ProcessStartInfo(command, arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        })!;

        // Stderr is drained concurrently while stdout is read line by line, so neither pipe fills
        // up and stalls ffmpeg.
        var errors = process.StandardError.ReadToEndAsync();
        using var c = cancel.Register(() =>
        {
            // Killing a process that has already exited throws InvalidOperationException, which is
            // ignored here.
            try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
        });

        // `-progress pipe:1` is one key=value pair per line, and out_time_us is the output length so
        // far in microseconds.
        while (await process.StandardOutput.ReadLineAsync() is { } line)
        {
            // Lines without out_time_us, or whose value after the 12-character prefix doesn't
            // parse as a whole number, are skipped rather than reported.
            if (!line.StartsWith("out_time_us=") || !long.TryParse(line.AsSpan(12), out var us)) continue;
            // Clamped because the output length can pass the expected total; with total 40 and
            // out_time_us=10000000 this reports 25.
            progress.Report(Math.Clamp(us / 1e6 / total * 100, 0, 100));
        }

        await process.WaitForExitAsync();
        // A cancelled run throws after the killed process exits instead of returning false.
        cancel.ThrowIfCancellationRequested();

        if (process.ExitCode != 0) Acheron.Log.print($"FFmpeg: exit {process.ExitCode}: {(await errors).Trim()}");
        return process.ExitCode == 0;
    }
}
