using System.Net.Http;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Loads the title and image shown for a link an assistant shared: the page's Open Graph title
/// and image. Requests for one URL share a single download and results are kept in memory for the
/// session. A load always completes with a preview; one that found nothing is empty, so the link
/// shows its own title and letter, and is not cached, so a later load tries again.
/// </summary>
public sealed class AssistantLinkPreviewLoader
{
    public sealed class Request
    {
        private Action? cancellation;
        internal Request(Action cancellation) { this.cancellation = cancellation; }
        /// <summary>Cancelling twice does nothing the second time.</summary>
        public void cancel() { var current = cancellation; cancellation = null; current?.Invoke(); }
    }

    private sealed class Flight
    {
        public readonly Dictionary<string, Action<string, AssistantLinkPreview?>> completions = new();
        public readonly CancellationTokenSource cancellation = new();
    }

    public static readonly AssistantLinkPreviewLoader shared = new();
    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(15) };
    private const int pageLimit = 512 * 1024, imageLimit = 8 * 1024 * 1024;
    private readonly Dictionary<string, AssistantLinkPreview> memoryCache = new();
    private readonly Dictionary<string, Flight> flights = new();

    private AssistantLinkPreviewLoader() { }

    public AssistantLinkPreview? cachedPreview(Uri url) => memoryCache.GetValueOrDefault(url.OriginalString);

    /// <summary>
    /// The completion gets the URL's original string as its key. A cached preview is handed back
    /// at once, before load returns.
    /// </summary>
    public Request load(Uri url, Action<string, AssistantLinkPreview?> completion)
    {
        var key = url.OriginalString;
        if (cachedPreview(url) is { } cached)
        {
            completion(key, cached);
            return new Request(() => { });
        }
        var completionId = StringAcheron.uuid();
        if (!flights.TryGetValue(key, out var flight))
        {
            flight = new Flight();
            flights[key] = flight;
            start(url, key, flight);
        }
        flight.completions[completionId] = completion;
        return new Request(() => cancel(completionId, key, flight));
    }

    private async void start(Uri url, string key, Flight flight)
    {
        var preview = new AssistantLinkPreview(null, null);
        // Only web pages are read; any other scheme gets the empty preview.
        if (url.IsAbsoluteUri && (url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeHttp))
        {
            try
            {
                var token = flight.cancellation.Token;
                var (title, imageURL) = await LinkPage.read(client, url, pageLimit, token);
                var image = imageURL != null ? await LinkPage.image(client, imageURL, imageLimit, token) : null;
                preview = new AssistantLinkPreview(title, image);
                if (title != null || image != null) memoryCache[key] = preview;
            }
            catch (Exception) { }
        }
        if (flights.GetValueOrDefault(key) != flight) return;
        flights.Remove(key);
        var pending = flight.completions.Values.ToList();
        flight.completions.Clear();
        foreach (var completion in pending) completion(key, preview);
    }

    private void cancel(string completionId, string key, Flight flight)
    {
        if (flights.GetValueOrDefault(key) != flight) return;
        flight.completions.Remove(completionId);
        // The shared download stops only when its last caller cancels.
        if (flight.completions.Count > 0) return;
        flights.Remove(key);
        flight.cancellation.Cancel();
    }
}
