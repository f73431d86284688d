/*
 * Loads photo and video thumbnails, merging concurrent requests for the same URL, kind and pixel
 * size into one shared flight. A load checks an in-memory cache of at most 180 images, then
 * ImageCache entries under the thumbnail key and the source URL, and only then fetches, with at
 * most four fetches running at once. All callers still registered on a flight get the same result.
 * Cancelling the last caller removes the flight and cancels its token. Found images are stored in
 * both caches.
 */
using Windows.Foundation;
using Acheron;
using System.Net.Http;
using System.Web;

namespace IxvoTia;

public sealed class AssistantMediaThumbnailLoader
{
    public enum Kind { photo, video }
    public sealed class Request
    {
        private Action? cancellation;
        internal Request(Action cancellation) { this.cancellation = cancellation; }
        /// <summary>
        /// The action is swapped to null before it runs, so a second cancel does nothing.
        /// </summary>
        public void cancel() { var current = cancellation; cancellation = null; current?.Invoke(); }
    }
    private sealed class Flight
    {
        /// <summary>
        /// Keyed by a per-caller id, so one caller can leave without affecting the others sharing
        /// the flight.
        /// </summary>
        public readonly Dictionary<string, Action<string, Image?>> completions = new();
        public readonly CancellationTokenSource cancellation = new();
    }
    public static readonly AssistantMediaThumbnailLoader shared = new();
    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly Dictionary<string, Image> memoryCache = new();
    /// <summary>
    /// The front holds the oldest stored key; a read hit in memoryCache does not move its key.
    /// </summary>
    private readonly LinkedList<string> memoryOrder = new();
    private readonly Dictionary<string, Flight> flights = new();
    private readonly SemaphoreSlim concurrencyGate = new(4);
    private AssistantMediaThumbnailLoader() { }
    /// <summary>
    /// The key uses the clamped pixel size. For example, 100x50 at scale 2 gives
    /// "assistant-thumb:photo:200x128:" plus the URL, because the height is raised to 128.
    /// </summary>
    public string cacheKey(Uri url, Kind kind, Size size, double scale)
    {
        var pixels = pixelSize(size, scale);
        return $"assistant-thumb:{kind}:{(int)pixels.Width}x{(int)pixels.Height}:{url.OriginalString}";
    }
    public Image? cachedImage(Uri url, Kind kind, Size size, double scale)
    {
        var key = cacheKey(url, kind, size, scale);
        if (memoryCache.GetValueOrDefault(key) is { } image) return image;
        var cached = ImageCache.shared.getEntry(key)?.image;
        if (cached is null) return null;
        remember(key, cached);
        return cached;
    }
    public Image? cachedSourceImage(Uri url) => ImageCache.shared.getEntry(url.OriginalString)?.image;
    public Request load(Uri url, Kind kind, Size size, double scale, Action<string, Image?> completion)
    {
        var key = cacheKey(url, kind, size, scale);
        // A cache hit calls completion synchronously and returns a request whose cancel does
        // nothing.
        if (cachedImage(url, kind, size, scale) is { } image)
        {
            completion(key, image);
            return new Request(() => { });
        }
        var completionId = Acheron.StringAcheron.uuid();
        // Only the first caller for a key starts work; later callers just join the existing
        // flight.
        if (!flights.TryGetValue(key, out var flight))
        {
            flight = new Flight();
            flights[key] = flight;
            start(url, kind, key, flight);
        }
        flight.completions[completionId] = completion;
        return new Request(() => cancel(completionId, key, flight));
    }
    private async void start(Uri url, Kind kind, string key, Flight flight)
    {
        var token = flight.cancellation.Token;
        // Tries the disk thumbnail first, then the source image in memory, then the source image
        // on disk.
        var image = (await ImageCache.shared.loadFromDisk(key))?.image ?? cachedSourceImage(url) ?? (await ImageCache.shared.loadFromDisk(url.OriginalString))?.image;
        if (image is null && !token.IsCancellationRequested)
        {
            await concurrencyGate.WaitAsync();
            try
            {
                // The token is checked again after waiting for the gate. Any exception from the
                // fetch yields null.
                if (!token.IsCancellationRequested) image = kind == Kind.photo ? await photo(url, token) : await video(url);
            }
            catch { image = null; }
            finally { concurrencyGate.Release(); }
        }
        // finish runs even after cancellation, so a found image is still cached.
        finish(image, key, flight);
    }
    private static async Task<Image?> photo(Uri url, CancellationToken token)
    {
        var fetchUrl = await resolvedURL(url);
        if (fetchUrl is null) return null;
        if (fetchUrl.IsFile) return await Image.decode(await File.ReadAllBytesAsync(fetchUrl.LocalPath, token));
        using var response = await client.GetAsync(normalizedFetchURL(fetchUrl), token);
        if (!response.IsSuccessStatusCode) return null;
        return await Image.decode(await response.Content.ReadAsByteArrayAsync(token));
    }
    private static Task<Image?> video(Uri url)
    {
        var done = new TaskCompletionSource<Image?>();
        // The token is not passed here, and the fixed 320x320 size does not depend on the
        // requested size.
        AttachmentThumbnailLoader.shared.loadThumbnail(url, new Size(320, 320), image => done.TrySetResult(image));
        return done.Task;
    }
    private static Task<Uri?> resolvedURL(Uri url)
    {
        // Only absolute URLs ending in /media/sign that carry a path query value are signed; all
        // others are fetched as they are.
        if (!url.IsAbsoluteUri || !url.AbsolutePath.EndsWith("/media/sign", StringComparison.Ordinal) ||
            HttpUtility.ParseQueryString(url.Query)["path"] is not { } path) return Task.FromResult<Uri?>(url);
        var done = new TaskCompletionSource<Uri?>();
        DaltaliaAPI.signMediaURL(path, signed => done.TrySetResult(signed));
        return done.Task;
    }
    private void finish(Image? image, string key, Flight flight)
    {
        if (image is not null)
        {
            remember(key, image);
            ImageCache.shared.setImage(image, image.size, key, null);
        }
        // A flight that was cancelled or replaced still caches its image but notifies no one.
        if (flights.GetValueOrDefault(key) != flight) return;
        flights.Remove(key);
        // Callbacks run on a copy of the list, so a callback can call load or cancel safely.
        var pending = flight.completions.Values.ToList();
        flight.completions.Clear();
        foreach (var completion in pending) completion(key, image);
    }
    private void remember(string key, Image image)
    {
        if (memoryCache.ContainsKey(key)) memoryOrder.Remove(key);
        memoryCache[key] = image;
        memoryOrder.AddLast(key);
        while (memoryOrder.Count > 180 && memoryOrder.First is { } oldest)
        {
            memoryOrder.RemoveFirst();
            memoryCache.Remove(oldest.Value);
        }
    }
    private void cancel(string completionId, string key, Flight flight)
    {
        if (flights.GetValueOrDefault(key) != flight) return;
        flight.completions.Remove(completionId);
        // The shared fetch is cancelled only when its last caller leaves.
        if (flight.completions.Count > 0) return;
        flights.Remove(key);
        flight.cancellation.Cancel();
    }
    private static Size pixelSize(Size size, double scale)
    {
        // A scale below 1 counts as 1. Each side is clamped to 128–1024 and rounded up.
        var factor = Math.Max(1, scale);
        return new Size(Math.Ceiling(Math.Clamp(size.Width * factor, 128, 1024)), Math.Ceiling(Math.Clamp(size.Height * factor, 128, 1024)));
    }
    private static Uri normalizedFetchURL(Uri url)
    {
        if (url.Host != "upload.wikimedia.org") return url;
        var segments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length < 2 || segments[0] != "wikipedia") return url;
        var project = segments[1];
        var filename = segments.Contains("thumb") ? segments[^2] : segments.LastOrDefault();
        if (string.IsNullOrEmpty(filename)) return url;
        var host = project == "commons" ? "commons.wikimedia.org" : $"{project}.wikipedia.org";
        return Uri.TryCreate($"https://{host}/wiki/Special:FilePath/{Uri.EscapeDataString(Uri.UnescapeDataString(filename))}", UriKind.Absolute, out var result) ? result : url;
    }
}
