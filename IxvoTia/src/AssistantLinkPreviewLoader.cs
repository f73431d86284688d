using Acheron;

namespace IxvoTia;

/// <summary>
/// Loads the title and image shown for a link an assistant shared: the page's Open Graph title
/// and image. Requests for one URL share a single download and results are kept in memory for the
/// session. A load always completes with a preview; one that found nothing is empty, so the link
/// shows its own title and letter, and is not cached, so a later load tries again.
/// </summary>
public sealed class AssistantLinkPreviewLoader : LinkLoader<AssistantLinkPreview>
{
    public static readonly AssistantLinkPreviewLoader shared = new();

    private AssistantLinkPreviewLoader() { }

    /// <summary>
    /// The completion gets the URL's original string as its key. A cached preview is handed back
    /// at once, before load returns.
    /// </summary>
    public Request load(Uri url, Action<string, AssistantLinkPreview?> completion) => request(url, completion);

    protected override async Task<(AssistantLinkPreview? preview, bool keep)> read(Uri url, CancellationToken token)
    {
        // Only web pages are read; any other scheme gets the empty preview.
        if (url.IsAbsoluteUri && (url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeHttp))
        {
            try
            {
                var (title, imageURL) = await LinkPage.read(client, url, pageLimit, token);
                var image = imageURL != null ? await LinkPage.image(client, imageURL, imageLimit, token) : null;
                return (new AssistantLinkPreview(title, image), title != null || image != null);
            }
            catch (Exception) { }
        }
        return (new AssistantLinkPreview(null, null), false);
    }
}
