using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Loads the hero image of a page a card links to: the page's Open Graph (or Twitter card) image.
/// Requests for one URL share a single download; results are kept in memory for the session. A
/// failed load gives null and is tried again the next time.
/// </summary>
public sealed class MessageCardLinkMetadataLoader : LinkLoader<MessageCardLinkPreview>
{
    public static readonly MessageCardLinkMetadataLoader shared = new();

    private MessageCardLinkMetadataLoader() { }

    /// <summary>
    /// A cached preview is handed back at once, before load returns; otherwise the completion runs
    /// when the page (and its image) have been read.
    /// </summary>
    public Request load(Uri url, Action<MessageCardLinkPreview?> completion) => request(url, (_, preview) => completion(preview));

    protected override async Task<(MessageCardLinkPreview? preview, bool keep)> read(Uri url, CancellationToken token)
    {
        try
        {
            var (_, imageURL) = await page(url, token);
            // The image must meet the same rule as the link: https on a public host.
            var image = imageURL != null && imageURL.Scheme == Uri.UriSchemeHttps && imageURL.UserInfo.Length == 0
                && !MessageCardLinkPreviewReference.isBlockedHost(imageURL.Host.ToLowerInvariant())
                ? await LinkPage.image(client, imageURL, imageLimit, token) : null;
            return (new MessageCardLinkPreview(image), true);
        }
        catch (Exception) { return (null, false); }
    }

    private static Task<(string? title, Uri? image)> page(Uri url, CancellationToken token) => LinkPage.read(client, url, pageLimit, token);
}

/// <summary>
/// What the link loaders share: requests for one URL share a single download, and what a download
/// keeps is held in memory for the session. A subclass reads the page.
/// </summary>
public abstract class LinkLoader<TPreview> where TPreview : class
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
        public readonly Dictionary<string, Action<string, TPreview?>> completions = new();
        public readonly CancellationTokenSource cancellation = new();
    }

    protected static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(15) };
    protected const int pageLimit = 512 * 1024, imageLimit = 8 * 1024 * 1024;
    private readonly Dictionary<string, TPreview> memoryCache = new();
    private readonly Dictionary<string, Flight> flights = new();

    public TPreview? cachedPreview(Uri url) => memoryCache.GetValueOrDefault(url.OriginalString);

    /// <summary>
    /// Reads the page: the preview every waiting caller gets, and whether it is kept for the
    /// session. It gives its own answer for a failure instead of throwing.
    /// </summary>
    protected abstract Task<(TPreview? preview, bool keep)> read(Uri url, CancellationToken token);

    /// <summary>
    /// The completion gets the URL's original string as its key. A cached preview is handed back
    /// at once, before this returns.
    /// </summary>
    protected Request request(Uri url, Action<string, TPreview?> completion)
    {
        var key = url.OriginalString;
        if (cachedPreview(url) is { } cached)
        {
            completion(key, cached);
            return new Request(() => { });
        }
        var completionId = StringAcheron.uuid();
        var starting = !flights.TryGetValue(key, out var flight);
        if (starting)
        {
            flight = new Flight();
            flights[key] = flight;
        }
        // Registered before the download starts, so a read that finishes at once still reaches it.
        flight.completions[completionId] = completion;
        if (starting) start(url, key, flight);
        return new Request(() => cancel(completionId, key, flight));
    }

    private async void start(Uri url, string key, Flight flight)
    {
        var (preview, keep) = await read(url, flight.cancellation.Token);
        if (keep) memoryCache[key] = preview;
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

/// <summary>
/// Reads what a link preview needs from a web page: its title and its Open Graph image.
/// </summary>
internal static class LinkPage
{
    static readonly Regex metaTag = new("<meta\\s[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    static readonly Regex attribute = new("([a-zA-Z:-]+)\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^\\s>]+)", RegexOptions.Compiled);
    static readonly Regex titleTag = new("<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

    /// <summary>Reads at most limit bytes of the page; only HTML answers give a result.</summary>
    public static async Task<(string? title, Uri? image)> read(HttpClient client, Uri url, int limit, CancellationToken token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Accept.ParseAdd("text/html");
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        if (!response.IsSuccessStatusCode || response.Content.Headers.ContentType?.MediaType is not ("text/html" or "application/xhtml+xml"))
            return (null, null);
        var html = Encoding.UTF8.GetString(await bytes(response, limit, token));
        var meta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match tag in metaTag.Matches(html))
        {
            var attributes = attribute.Matches(tag.Value).ToDictionary(
                match => match.Groups[1].Value.ToLowerInvariant(), match => match.Groups[2].Value.Trim('"', '\''), StringComparer.Ordinal);
            // Open Graph uses property=, Twitter cards name=; the first of each name wins.
            if ((attributes.GetValueOrDefault("property") ?? attributes.GetValueOrDefault("name")) is { } name
                && attributes.GetValueOrDefault("content") is { } content)
                meta.TryAdd(name, WebUtility.HtmlDecode(content).Trim());
        }
        var title = meta.GetValueOrDefault("og:title") ?? meta.GetValueOrDefault("twitter:title")
            ?? (titleTag.Match(html) is { Success: true } found ? WebUtility.HtmlDecode(found.Groups[1].Value).Trim() : null);
        var imageText = meta.GetValueOrDefault("og:image:secure_url") ?? meta.GetValueOrDefault("og:image") ?? meta.GetValueOrDefault("twitter:image");
        // A relative image path is resolved against the page's final address.
        var baseURL = response.RequestMessage?.RequestUri ?? url;
        Uri? image = imageText is { Length: > 0 } && Uri.TryCreate(baseURL, imageText, out var resolved)
            && (resolved.Scheme == Uri.UriSchemeHttps || resolved.Scheme == Uri.UriSchemeHttp) ? resolved : null;
        return (string.IsNullOrWhiteSpace(title) ? null : title, image);
    }

    public static async Task<Image?> image(HttpClient client, Uri url, int limit, CancellationToken token)
    {
        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
        if (!response.IsSuccessStatusCode) return null;
        return await Image.decode(await bytes(response, limit, token));
    }

    static async Task<byte[]> bytes(HttpResponseMessage response, int limit, CancellationToken token)
    {
        await using var stream = await response.Content.ReadAsStreamAsync(token);
        var buffer = new MemoryStream();
        var chunk = new byte[16 * 1024];
        int read;
        // Anything past the limit is left unread; a page's head comes first.
        while (buffer.Length < limit && (read = await stream.ReadAsync(chunk.AsMemory(0, (int)Math.Min(chunk.Length, limit - buffer.Length)), token)) > 0)
            buffer.Write(chunk, 0, read);
        return buffer.ToArray();
    }
}
