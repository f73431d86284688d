/*
 * Uploads chat attachments and tracks, per attachment id, their progress, upload state and
 * finished `/media/sign` urls in three published dictionaries. Every change replaces a whole
 * dictionary with a new copy built by `with` or `without`, so the property setters always get a
 * new instance. `startUpload` registers a cancellation token for the id; the upload callbacks hop
 * to the main queue and check that token before writing. Sending code reads results through
 * `getUploadedUrls` and `getImagePixelDimensions`, or waits on `awaitUploads`. `cancelUpload`,
 * `cleanupOrphanedUploads` and `reset` cancel tokens and drop entries.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace IxvoTia;

/// Sendable lifecycle of one pending attachment upload state machine.
public abstract record UploadState
{
    public static UploadState uploading(double progress)
    {
        return new Uploading(progress);
    }

    public static UploadState completed(string url)
    {
        return new Completed(url);
    }

    public static UploadState failed(Exception error)
    {
        return new Failed(error);
    }

    /// <summary>
    /// Shared instance returned by `getUploadState` for unknown ids; records compare by value, so
    /// any `NotStarted` equals it.
    /// </summary>
    public static readonly UploadState notStarted = new NotStarted();

    public sealed record NotStarted() : UploadState;
    public sealed record Uploading(double progress) : UploadState;
    public sealed record Completed(string url) : UploadState;
    public sealed record Failed(Exception error) : UploadState;
}

/// Uploads chat attachments to the Firebase GCS bucket and tracks, per attachment id, their progress, their upload state and
/// the `/media/sign` urls of finished uploads that the send carries along.
public class AttachmentUploadObserver
{
    /// <summary>
    /// Copies the map first, so the caller's dictionary is never mutated; the key is added or
    /// overwritten in the copy only.
    /// </summary>
    private static Dictionary<string, T> with<T>(Dictionary<string, T> map, string key, T value)
    {
        Dictionary<string, T> result = new Dictionary<string, T>(map);
        result[key] = value;
        return result;
    }

    private static Dictionary<string, T> without<T>(Dictionary<string, T> map, string key)
    {
        // Rebuilds the map without the key; a missing key just yields an equal copy.
        return map.Where(entry => entry.Key != key).ToDictionary();
    }

    /// <summary>
    /// Reads and writes go straight through the flow's value; callers replace the whole map rather
    /// than editing it in place.
    /// </summary>
    public Dictionary<string, double> uploadProgress
    {
        get { return uploadProgressFlow.value; }
        set { uploadProgressFlow.value = value; }
    }

    public Dictionary<string, UploadState> uploadStates
    {
        get { return uploadStatesFlow.value; }
        set { uploadStatesFlow.value = value; }
    }

    public Dictionary<string, (string? imagePath, string? videoPath)> uploadedUrls
    {
        get { return uploadedUrlsFlow.value; }
        set { uploadedUrlsFlow.value = value; }
    }

    public readonly Published<Dictionary<string, double>> uploadProgressFlow = new Published<Dictionary<string, double>>(new Dictionary<string, double>());
    public readonly Published<Dictionary<string, UploadState>> uploadStatesFlow = new Published<Dictionary<string, UploadState>>(new Dictionary<string, UploadState>());

    /// `(image, video)` — keyed by attachment id — for the remote path of
    /// each upload that's done.
    public readonly Published<Dictionary<string, (string? imagePath, string? videoPath)>> uploadedUrlsFlow = new Published<Dictionary<string, (string? imagePath, string? videoPath)>>(new Dictionary<string, (string? imagePath, string? videoPath)>());

    /// <summary>
    /// One token source per attachment id, captured by that upload's callbacks. The token is not
    /// passed to the upload call, so cancelling only makes the callbacks skip their writes.
    /// </summary>
    private readonly Dictionary<string, CancellationTokenSource> uploadTasks = new Dictionary<string, CancellationTokenSource>();

    /// `/media/sign?path=<gcs path>` — the one place GCS paths become fetchable URLs (the service's `/media/sign`, off `Config.callsServiceURLString`).
    public static string? mediaSignURL(string gcsPath)
    {
        // The base url loses any leading or trailing slashes, and the path is fully escaped, so
        // "u1/a b.jpg" becomes "u1%2Fa%20b.jpg" in the query.
        return Config.callsServiceURLString.Trim('/') + "/media/sign?path=" + Uri.EscapeDataString(gcsPath);
    }

    /// The gcs path a `/media/sign?path=…` url was minted for; inverts `mediaSignURL`.
    public static string? gcsPath(string fromMediaSignURL)
    {
        // Relative or malformed input returns null instead of throwing.
        if (!Uri.TryCreate(fromMediaSignURL, UriKind.Absolute, out Uri? url))
        {
            return null;
        }

        // The query parser decodes the escaped value, so a url from `mediaSignURL` gives back the
        // original path; a url without a `path` parameter gives null.
        return System.Web.HttpUtility.ParseQueryString(url.Query)["path"];
    }

    /// Starts the upload of one attachment to the Firebase GCS bucket and, once it lands, records the `/media/sign` url of its gcs path.
    public void startUpload(ChatAttachment attachment)
    {
        string id = attachment.id;
        // Progress and state restart at zero before the upload begins, even if this id already had
        // entries; any earlier token for the id is replaced in `uploadTasks`.
        uploadProgress = with(uploadProgress, id, 0.0);
        uploadStates = with(uploadStates, id, UploadState.uploading(0.0));
        CancellationTokenSource task = new CancellationTokenSource();
        uploadTasks[id] = task;
        // A fresh uuid prefix keeps stored names distinct even when two attachments share a file
        // name.
        string fileName = StringAcheron.uuid() + "-DALTALIA-" + attachment.fileName;
        // The switch picks folder and content type: images go to images/ as image/jpeg; video is
        // video/mp4 only for a ".mp4" name (case-insensitive, so "Clip.MP4" qualifies), else
        // video/quicktime; audio is audio/mpeg for ".mp3", else audio/m4a; any other type is
        // octet-stream.
        string folder = Observers.user.userId;
        (string path, string contentType) plan = attachment.type switch
        {
            ChatAttachment.AttachmentType.image => (folder + "/chat-media/images/", "image/jpeg"),
            ChatAttachment.AttachmentType.video =>
                (
                    path : folder + "/chat-media/files/",
                    contentType : attachment.fileName.ToLowerInvariant().EndsWith(".mp4", StringComparison.Ordinal) ? "video/mp4" : "video/quicktime"
                ),
            ChatAttachment.AttachmentType.audio => (folder + "/chat-media/files/", attachment.fileName.ToLowerInvariant().EndsWith(".mp3", StringComparison.Ordinal) ? "audio/mpeg" : "audio/m4a"),
            _ => (folder + "/chat-media/files/", "application/octet-stream")
        };
        string path = plan.path, contentType = plan.contentType;
        Firebase.uploadChatMedia(
            attachment.url.LocalPath, path, fileName, contentType,
            (double progress) =>
            {
                // Writes happen on the main queue, and cancellation is checked after the hop, so a
                // cancel issued before this block runs still suppresses the write.
                DispatchQueue.main.async(() =>
                {
                    if (task.IsCancellationRequested)
                    {
                        return;
                    }

                    // Rounds to two decimals, e.g. 0.4567 becomes 0.46, which also limits how many
                    // distinct values are published.
                    double value = Math.Round(progress * 100.0) / 100.0;
                    uploadProgress = with(uploadProgress, id, value);
                    uploadStates = with(uploadStates, id, UploadState.uploading(value));
                });
            },
            (string gcsPath, Exception error) =>
            {
                DispatchQueue.main.async(() =>
                {
                    if (task.IsCancellationRequested)
                    {
                        return;
                    }

                    // A null gcs path means failure: progress drops back to 0 and the state
                    // carries the error, or a generic IOException if none came.
                    if (gcsPath == null)
                    {
                        Log.print($"Upload failed for attachment {id}: {error}");
                        uploadProgress = with(uploadProgress, id, 0.0);
                        uploadStates = with(uploadStates, id, UploadState.failed(error ?? new IOException("upload failed")));
                        return;
                    }

                    // Progress goes to 1.0 and the url is recorded before the state becomes
                    // `Completed`, so a poller that sees `Completed` can already read the url.
                    string signURL = mediaSignURL(gcsPath)!;
                    uploadProgress = with(uploadProgress, id, 1.0);
                    if (attachment.type == ChatAttachment.AttachmentType.image && attachment.previewImage is Image preview)
                    {
                        // Seed the cache with the image being attached, under its `/media/sign` url, so the thumbnail
                        // has something to show right away.
                        ImageCache.shared.setImage(preview, preview.size, signURL, null);
                    }

                    // Images fill the first slot; video, audio and every other type fill the
                    // second, so non-image urls all come back as `videoURLs`.
                    uploadedUrls = with(uploadedUrls, id, attachment.type switch
                    {
                        ChatAttachment.AttachmentType.image => (signURL, null),
                        _ => (null, signURL),
                    });
                    uploadStates = with(uploadStates, id, UploadState.completed(signURL));
                });
            }
        );
    }

    /// Cancels an in-flight upload and drops its progress, state and uploaded paths.
    public void cancelUpload(ChatAttachment attachment)
    {
        string id = attachment.id;
        // Removing with `out` takes the token out and cancels it in one step; without a token the
        // maps are still cleared.
        if (uploadTasks.Remove(id, out CancellationTokenSource? task))
        {
            task.Cancel();
        }

        uploadProgress = without(uploadProgress, id);
        uploadStates = without(uploadStates, id);
        uploadedUrls = without(uploadedUrls, id);
    }

    public (List<string> imageURLs, List<string> videoURLs) getUploadedUrls(List<ChatAttachment> attachments)
    {
        List<string> imageURLs = new List<string>();
        List<string> videoURLs = new List<string>();
        // Walks attachments in their given order and skips ids with no recorded urls, so the lists
        // can be shorter than the input.
        foreach (ChatAttachment attachment in attachments)
        {
            if (uploadedUrls.TryGetValue(attachment.id, out var links))
            {
                if (links.imagePath != null)
                {
                    imageURLs.Add(links.imagePath);
                }

                if (links.videoPath != null)
                {
                    videoURLs.Add(links.videoPath);
                }
            }
        }

        return (imageURLs, videoURLs);
    }

    /// Pixel sizes of the still-image URLs `getUploadedUrls` would return, taken from the preview image or else decoded from the local file.
    public List<ImagePixelSize>? getImagePixelDimensions(List<ChatAttachment> attachments)
    {
        var sizes = new List<ImagePixelSize>();
        foreach (ChatAttachment attachment in attachments)
        {
            // Only image attachments whose image url is recorded are measured.
            if (uploadedUrls.TryGetValue(attachment.id, out var links) && links.imagePath != null && attachment.type == ChatAttachment.AttachmentType.image)
            {
                // The preview's size is preferred over decoding the file. Each side is rounded and
                // kept at least 1, so a width of 0.4 becomes 1.
                Size? s = attachment.previewImage?.size ?? pixelSize(attachment.url);
                if (s is Size safeSize)
                {
                    sizes.Add(new ImagePixelSize(
                        Math.Max(1, (int)Math.Round(safeSize.Width)),
                        Math.Max(1, (int)Math.Round(safeSize.Height))
                    ));
                }
            }
        }

        // Returns null, not an empty list, when nothing was measured.
        return sizes.Count == 0 ? null : sizes;
    }

    private static Size? pixelSize(Uri fileURL)
    {
        try
        {
            // Decodes on the thread pool and blocks until it finishes. Oriented sizes account for
            // rotation metadata, so a 4000×3000 photo stored rotated reports 3000×4000. Any
            // failure, such as a missing or undecodable file, yields null.
            return Task.Run(async () =>
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(fileURL.LocalPath);
                using IRandomAccessStream stream = await file.OpenReadAsync();
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                return (Size?)new Size(decoder.OrientedPixelWidth, decoder.OrientedPixelHeight);
            }).GetAwaiter().GetResult();
        }
        catch
        {
            return null;
        }
    }

    /// The current state of an attachment's upload — `.notStarted` if there isn't one.
    public UploadState getUploadState(ChatAttachment attachment)
    {
        // Unknown ids fall back to the shared `notStarted` instance.
        return uploadStates.GetValueOrDefault(attachment.id) ?? UploadState.notStarted;
    }

    public double getProgress(ChatAttachment attachment)
    {
        // Unknown ids report 0.0.
        return uploadProgress.GetValueOrDefault(attachment.id);
    }

    /// Drops upload state for ids no longer referenced by any attachment.
    public void cleanupOrphanedUploads(List<ChatAttachment> currentAttachments)
    {
        // Only ids with recorded urls are visited, so uploads still in progress or failed are not
        // dropped here. `ToList` snapshots the keys before the maps are replaced inside the loop.
        HashSet<string> currentIds = currentAttachments.Select(attachment => attachment.id).ToHashSet();
        foreach (string id in uploadedUrls.Keys.Where(id => !currentIds.Contains(id)).ToList())
        {
            if (uploadTasks.Remove(id, out CancellationTokenSource? task))
            {
                task.Cancel();
            }

            uploadProgress = without(uploadProgress, id);
            uploadStates = without(uploadStates, id);
            uploadedUrls = without(uploadedUrls, id);
        }
    }

    /// True once every attachment has a remote path — true vacuously for an empty list.
    public bool areAllUploadsComplete(List<ChatAttachment> attachments)
    {
        // Checks recorded urls, not states: an attachment counts once either slot holds a url.
        return attachments.All(attachment => uploadedUrls.TryGetValue(attachment.id, out var links) && (links.imagePath != null || links.videoPath != null));
    }

    /// Polls every half second until every attachment's upload is completed (→ true), any upload fails (→ false), or `timeout` seconds elapse (→ false).
    public async Task<bool> awaitUploads(List<ChatAttachment> attachments, double timeout = 300.0)
    {
        // With nothing to wait for, returns true at once without polling.
        if (attachments.Count == 0)
        {
            return true;
        }

        // Each pass rechecks every attachment, then sleeps 500 ms. The default 300 seconds allows
        // about 600 passes before giving up with false.
        Date deadline = new Date().addingTimeInterval(timeout);
        while (new Date() < deadline)
        {
            bool allDone = true;
            foreach (ChatAttachment attachment in attachments)
            {
                // A missing id yields null and falls into the default branch. One `Failed` upload
                // returns false immediately, even while others are still pending.
                switch (uploadStates.GetValueOrDefault(attachment.id))
                {
                    case UploadState.Completed:
                        break;
                    case UploadState.Failed:
                        return false;
                    default:
                        allDone = false;
                        break;
                }
            }

            if (allDone)
            {
                return true;
            }

            await Task.Delay(500);
        }

        return false;
    }

    /// Cancels anything in flight and clears all upload state.
    public void reset()
    {
        // Every token is cancelled before the table is cleared, so late callbacks from old uploads
        // write nothing into the new empty maps.
        foreach (CancellationTokenSource task in uploadTasks.Values)
        {
            task.Cancel();
        }

        uploadTasks.Clear();
        uploadProgress = new Dictionary<string, double>();
        uploadStates = new Dictionary<string, UploadState>();
        uploadedUrls = new Dictionary<string, (string? imagePath, string? videoPath)>();
    }
}
