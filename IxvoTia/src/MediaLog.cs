#nullable enable
// Per-stage tracing for the sign→fetch→authorize→image-load chain, written via Acheron.Log.print to stdout.
// Produces no output unless `enabled` is set.
using System;
using Acheron;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace IxvoTia;

public static class MediaLog {
    public enum Stage { detect, sign, image, video, file }

    public static bool enabled;

    public static void log(Stage stage, string message) {
        if (!enabled) return;
        Log.print($"🩺 [{stage.ToString().ToUpperInvariant()}] {message}");
    }

    /// Compact URL label: host + path, plus the signed sub-path when this is a sign request ("sign(prod/media/ab/cd)").
    public static string brief(Uri url) {
        // Only absolute sign requests are collapsed; a sign URL without a "path" query falls back
        // to host plus path.
        if (url.IsAbsoluteUri && url.AbsolutePath.EndsWith("/media/sign")) {
            var path = System.Web.HttpUtility.ParseQueryString(url.Query)["path"];
            if (path != null) return $"sign({path})";
        }
        // Query strings are dropped, so signatures never reach the log.
        return url.IsAbsoluteUri ? $"{url.Host}{url.AbsolutePath}" : url.ToString();
    }

    /// <summary>
    /// Unparseable or relative strings are logged unchanged.
    /// </summary>
    public static string brief(string urlString) => Uri.TryCreate(urlString, UriKind.Absolute, out var u) ? brief(u) : urlString;
}
