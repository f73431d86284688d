using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Web;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.InteropServices;
using Acheron;

namespace IxvoTia
{
	/// <summary>
	/// Fetches one image: memory cache, disk cache, recent-failure check, optional signing or URL
	/// rewrite, then a download. Returns null on any miss; only a successful decode is cached.
	/// </summary>
	public static class ImageLoadOperation
	{
		/// <summary>
		/// One client shared across every load; each request is cut off after 30 seconds, and that
		/// timeout is caught below as a network failure.
		/// </summary>
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		/// <summary>
		/// Returns the "path" query value when the URL ends at the signing endpoint, otherwise
		/// null; a signing URL with no "path" also yields null and is fetched unsigned.
		/// </summary>
		static string extractSigningPath(Uri url)
		{
			if (!url.AbsolutePath.EndsWith("/media/sign")) {
				return null;
			}
			var qs = HttpUtility.ParseQueryString(url.Query);
			return qs["path"];
		}

		// Server may have stored a raw third-party URL that is bot-blocked (e.g. Wikimedia: an old
		// captured OG photo URL returns 403); rewrite to a host that serves / redirects correctly.
		// e.g. upload.wikimedia.org/wikipedia/en/thumb/.../300px-X -> en.wikipedia.org Special:FilePath/X
		static Uri normalizedFetchURL(Uri url)
		{
			if (url.Host != "upload.wikimedia.org") {
				return url;
			}
			var segs = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (segs.Length < 2 || segs[0] != "wikipedia") {
				return url;
			}
			var lang = segs[1];
			var file = segs.Contains("thumb") ? segs[segs.Length - 2] : segs[segs.Length - 1];
			if (string.IsNullOrEmpty(file)) {
				return url;
			}
			var host = lang == "commons" ? "commons.wikimedia.org" : lang + ".wikipedia.org";
			if (!Uri.TryCreate($"https://{host}/wiki/Special:FilePath/{file}", UriKind.Absolute, out Uri filePathURL)) {
				return url;
			}
			return filePathURL;
		}

		public static async Task<Image> load(Uri url)
		{
			Image image = null;

			// The cache and failure keys use the URL as given, not the signed or rewritten one, so
			// a cache hit needs no signing round trip.
			var key = url.OriginalString;

			// === Stage IMAGE: cache layers, then network, decode, memory-store ===
			var cachedEntry = ImageCache.shared.getEntry(key);
			if (cachedEntry != null) {
				MediaLog.log(MediaLog.Stage.image, $"mem-cache hit {MediaLog.brief(url)}");
				return cachedEntry.image;
			}

			var diskCached = await ImageCache.shared.loadFromDisk(key);
			if (diskCached != null) {
				MediaLog.log(MediaLog.Stage.image, $"disk-cache hit {MediaLog.brief(url)}");
				return diskCached.image;
			}

			// Don't retry a URL that just 404'd for this process lifetime.
			if (ImageCache.shared.isFailed(key)) {
				MediaLog.log(MediaLog.Stage.image, $"skip (recently 404/failed) {MediaLog.brief(url)}");
				return null;
			}

			// The direct media URL carries no auth, so DaltaliaAPI recognises it (signingPath) and resolves a
			// short-lived signed URL via the server before we fetch.
			var signingPath = extractSigningPath(url);
			Uri fetchURL;
			if (signingPath != null) {
				// The signing call reports back through a callback; TrySetResult keeps a second
				// callback from throwing.
				var resolved = new TaskCompletionSource<Uri>();
				DaltaliaAPI.signMediaURL(signingPath, signed => resolved.TrySetResult(signed));
				var signed = await resolved.Task;
				if (signed == null) {
					MediaLog.log(MediaLog.Stage.image, $"ABORT {MediaLog.brief(url)} — signing failed");
					return null; // not cached — a later attempt can still succeed
				}
				fetchURL = signed;
			} else {
				fetchURL = normalizedFetchURL(url);
				if (fetchURL != url) {
					MediaLog.log(MediaLog.Stage.image, $"rewrite wikimedia {MediaLog.brief(url)} -> {fetchURL}");
				}
			}

			MediaLog.log(MediaLog.Stage.image, $"GET {MediaLog.brief(fetchURL)}");
			int status;
			string mime;
			byte[] data;
			try {
				using (var response = await client.GetAsync(fetchURL)) {
					status = (int) response.StatusCode;
					mime = response.Content.Headers.ContentType?.MediaType ?? "?";
					data = await response.Content.ReadAsByteArrayAsync();
				}
			} catch (Exception ex) { // network error — treat as a miss, don't cache
				MediaLog.log(MediaLog.Stage.image, $"FAIL {MediaLog.brief(fetchURL)} — {ex.Message}");
				return null;
			}

			// A non-2xx status or bytes that fail to decode both take the failure branch, and the
			// image stays null.
			if (status >= 200 && status < 300 && (image = await Image.decode(data)) != null) {
				ImageCache.shared.setImage(image, image.size, key, data);
				MediaLog.log(MediaLog.Stage.image, $"OK {MediaLog.brief(fetchURL)} status={status} {data.Length}B {mime} {(int) image.size.Width}x{(int) image.size.Height}");
			} else {
				// Logs at most the first 120 bytes, typically an error page body, as text.
				var head = Encoding.UTF8.GetString(data, 0, Math.Min(120, data.Length)).Replace("\n", " ");
				MediaLog.log(MediaLog.Stage.image, $"DECODE-FAIL {MediaLog.brief(fetchURL)} status={status} {data.Length}B {mime} head={head}");
				// Everything else is remembered as failed: unsigned failures, or signed ones with
				// a status other than 403.
				if (signingPath == null || status != 403) {
					ImageCache.shared.markFailed(key); // A 403 on a signed URL is not remembered as failed,
				}                                      // so a later attempt can retry it.
			}
			return image;
		}
	}

	public class ImageLoadingManager
	{
		public enum Priority { low, normal, high }

		public static readonly ImageLoadingManager shared = new ImageLoadingManager();

		/// <summary>
		/// Three permits: at most three loads run ImageLoadOperation.load at the same time.
		/// </summary>
		readonly SemaphoreSlim operationQueue = new SemaphoreSlim(3);
		readonly Dictionary<string, CancellationTokenSource> lowPriorityLoads = new Dictionary<string, CancellationTokenSource>();

		ImageLoadingManager()
		{
		}

		/// <summary>
		/// The completion runs on the main queue after a download, but synchronously on a cache hit
		/// or a known failure.
		/// </summary>
		public void loadImage(Uri url, Priority priority = Priority.normal, bool isInitialLoad = false, Action<Image> completion = null)
		{
			var done = completion ?? (_ => { });
			var urlString = url.OriginalString;
			var cachedEntry = ImageCache.shared.getEntry(urlString);
			if (cachedEntry != null) {
				done(cachedEntry.image);
				return;
			}
			if (ImageCache.shared.isFailed(urlString)) {
				done(null);
				return;
			}

			var cancellation = new CancellationTokenSource();
			if (priority == Priority.low) {
				// Only low-priority loads can be cancelled by cancelPrefetching. A later low load
				// for the same URL replaces the entry, and the earlier load can no longer be
				// cancelled.
				lowPriorityLoads[urlString] = cancellation;
			}
			Task.Run(async () => {
				// Concurrency limit (3 simultaneous downloads).
				await operationQueue.WaitAsync();
				Image image = null;
				try {
					// Checked after the permit is granted, so a prefetch cancelled while waiting
					// never downloads.
					if (!cancellation.IsCancellationRequested) {
						image = await ImageLoadOperation.load(url);
					}
				} finally {
					operationQueue.Release();
				}
				DispatchQueue.main.async(() => {
					// Removes the entry only if it is still this load's, so a newer load for the
					// same URL keeps its own token.
					if (lowPriorityLoads.GetValueOrDefault(urlString) == cancellation) {
						lowPriorityLoads.Remove(urlString);
					}
					// A cancelled load never calls its completion, even when the image did load.
					if (!cancellation.IsCancellationRequested) {
						done(image);
					}
				});
			});
		}

		public void cancelPrefetching(IEnumerable<Uri> urls)
		{
			foreach (var url in urls) {
				var urlString = url.OriginalString;
				if (lowPriorityLoads.Remove(urlString, out CancellationTokenSource tokenSource)) {
					tokenSource.Cancel();
				}
			}
		}
	}

	// Latest screenshot frame per browser task. One store that all views read; newest wins, and
	// setting a frame only ever REPLACES one, it never blanks one.
	public static class BrowserPreviewFrames
	{
		static readonly Dictionary<string, Image> frames = new Dictionary<string, Image>();

		// Bounded: this lasts the process lifetime.
		const int capacity = 12;
		static readonly LinkedList<string> order = new LinkedList<string>(); // least-recently-set first

		public static Image frame(string taskId)
		{
			return frames.GetValueOrDefault(taskId);
		}

		public static void setFrame(Image image, string taskId)
		{
			// Re-setting an existing task moves it to the newest end, so eviction follows when a
			// frame was last set, not when it was last read.
			if (frames.ContainsKey(taskId)) {
				order.Remove(taskId);
			}
			frames[taskId] = image;
			order.AddLast(taskId);
			// Setting a 13th distinct task evicts the least recently set one.
			while (order.Count > capacity && order.First is LinkedListNode<string> oldest) {
				order.RemoveFirst();
				frames.Remove(oldest.Value);
			}
		}
	}

	// A choice made on a message card, sent back as a hidden interaction message.
	public class MessageCardSelection
	{
		public readonly string cardId;
		public readonly string actionId;
		public readonly string responseText;
		public readonly string kind;
		public List<ConnectorSettingChange> connectorChanges;
		public readonly bool needsUser;

		public MessageCardSelection(string cardId, string actionId, string responseText, string kind = "generic", bool needsUser = false)
		{
			this.cardId = cardId; this.actionId = actionId; this.responseText = responseText; this.kind = kind; this.needsUser = needsUser;
		}

		// The id half of a call card's actionId ("call_open|<uuid>"), normalised; null otherwise.
		public string callId {
			get {
				if (kind != "call" || !actionId.StartsWith("call_open|", StringComparison.Ordinal)) { return null; }
				var rawID = actionId.Substring("call_open|".Length);
				return Guid.TryParse(rawID, out Guid parsed) ? parsed.ToString() : null;
			}
		}

		public MessageStruct hiddenInteractionMessage(string id, string userId, string assistantId, Acheron.Date createdAt)
		{
			return new MessageStruct {
				id = id, userId = userId, assistantId = assistantId,
				conversationId = null, replyToId = null, role = "user", status = null,
				message = responseText, deleted = false, createdAt = createdAt, updatedAt = new Acheron.Date(),
				body = new MessageBody { interaction = new MessageInteraction { cardId = cardId, actionId = actionId, hidden = true, connectorChanges = connectorChanges } },
			};
		}
	}
}
