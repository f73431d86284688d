using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;


using Acheron;

using Windows.Foundation;

namespace IxvoTia;

/// Wraps `Thumbnailer` with a bounded-byte fetch strategy for Mitra:
/// - local files: render directly from the path
/// - single-segment `/api/media/sign` URLs: resolve to the underlying signed URL
/// - PDFs: request a leading byte range so a 50MB document doesn't ship whole
///   (falls back to a full download if the server ignores `Range`)
/// - other remote URLs: HEAD first to check size, skip if over `fullDownloadCap`
public class AttachmentThumbnailLoader {
	public static readonly AttachmentThumbnailLoader shared = new();

	readonly Dictionary<string, Image> memoryCache = new();
	readonly SemaphoreSlim concurrencyGate = new(3);
	readonly Dictionary<string, List<Action<Image?>>> inFlight = new();
	readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(20) };

	public long fullDownloadCap = 10 * 1024 * 1024;
	public int pdfRangeBytes = 512 * 1024;

	AttachmentThumbnailLoader() {
	}

	/// <summary>
	/// Completions run on the main queue when fetched, or synchronously on a cache hit; a failure
	/// passes null.
	/// </summary>
	public void loadThumbnail(Uri url, Size? size = null, Action<Image?>? completion = null) {
		var target = size ?? new Size(240, 240);
		completion ??= _ => { };

		var key = cacheKey(url, target);
		if (memoryCache.TryGetValue(key, out var hit)) {
			completion(hit);
			return;
		}

		if (ImageCache.shared.getEntry(key) is { } entry) {
			memoryCache[key] = entry.image;
			completion(entry.image);
			return;
		}

		// A second request for the same key waits on the first fetch instead of starting another
		// download.
		if (inFlight.TryGetValue(key, out var waiters)) {
			waiters.Add(completion);
			return;
		}
		inFlight[key] = [completion];

		_ = Task.Run(async () => {
			// At most three thumbnails are generated at the same time.
			await concurrencyGate.WaitAsync();
			try {
				var rendered = await generate(url, target);
				finish(rendered, key);
			} catch {
				finish(null, key);
			} finally {
				concurrencyGate.Release();
			}
		});
	}

	async Task<Image?> generate(Uri url, Size size) {
		if (url.IsFile) return await renderThumbnail(url.LocalPath, size);

		var resolved = url;
		if (url.AbsolutePath.EndsWith("/media/sign")) {
			if (await resolveSignedURL(url) is not { } signed) return null;
			resolved = signed;
		}

		// The kind and extension are read from the original URL, because the resolved signed URL
		// may not carry the extension.
		var kind = AttachmentKindMitra.fromExtension(AttachmentKindMitra.extractExtension(url.ToString()));
		var ext = preferredExtension(url);

		// PDFs only need the leading byte range; everything else needs the whole file.
		if (kind == AttachmentKind.pdf) {
			// If the leading range cannot be rendered, this falls through to the size-checked full
			// download.
			if (await fetch(resolved, pdfRangeBytes) is { } head) {
				if (await thumbnailFromData(head, ext, size) is { } fromHead) return fromHead;
			}
		}

		// A missing Content-Length does not block the download; the cap is enforced again in
		// fetch.
		if (await contentLength(resolved) is { } length && length > fullDownloadCap) return null;
		if (await fetch(resolved, fullDownloadCap) is not { } fullData) return null;
		return await thumbnailFromData(fullData, ext, size);
	}

	async Task<Image?> thumbnailFromData(byte[] data, string ext, Size size) {
		// Thumbnailer works from a path, so materialise to a temp file with the
		// original extension and let it handle whatever the bytes are.
		var temp = Path.Combine(Path.GetTempPath(), $"{StringAcheron.uuid()}.{(ext.Length == 0 ? "dat" : ext)}");
		try {
			await File.WriteAllBytesAsync(temp, data);
			return await renderThumbnail(temp, size);
		} finally {
			// A failed delete leaves the temp file behind but still returns the result.
			try { File.Delete(temp); } catch (IOException) { }
		}
	}

	static async Task<Image?> renderThumbnail(string path, Size size) {
		var maxPixel = (int)Math.Max(size.Width, size.Height);
		var bytes = await Thumbnailer.render(path, maxPixel);
		return bytes == null ? null : await Image.decode(bytes);
	}

	async Task<byte[]?> fetch(Uri url, long bytes) {
		var request = new HttpRequestMessage(HttpMethod.Get, url);
		request.Headers.Range = new RangeHeaderValue(0, bytes - 1);
		using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
		if (!response.IsSuccessStatusCode) return null;
		// A 200 reply means the server ignored Range and sent the whole body, so an oversized
		// declared length is refused; a body with no length is read only up to the limit.
		if (response.StatusCode != HttpStatusCode.PartialContent) {
			if (response.Content.Headers.ContentLength is { } length && length > bytes) return null;
			if (response.Content.Headers.ContentLength == null) return await readCapped(response, bytes);
		}
		return await response.Content.ReadAsByteArrayAsync();
	}

	static async Task<byte[]?> readCapped(HttpResponseMessage response, long cap) {
		await using var stream = await response.Content.ReadAsStreamAsync();
		using var buffer = new MemoryStream();
		var chunk = new byte[81920];
		int read;
		while ((read = await stream.ReadAsync(chunk)) > 0) {
			if (buffer.Length + read > cap) return null;
			buffer.Write(chunk, 0, read);
		}
		return buffer.ToArray();
	}

	async Task<long?> contentLength(Uri url) {
		using var head = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
		return head.Content.Headers.ContentLength;
	}

	static Task<Uri?> resolveSignedURL(Uri url) {
		var resolved = new TaskCompletionSource<Uri?>();
		var query = HttpUtility.ParseQueryString(url.Query);
		if (query["path"] is not { } mediaPath) return Task.FromResult<Uri?>(null);
		DaltaliaAPI.signMediaURL(mediaPath, signed => resolved.TrySetResult(signed));
		// Resolves to null if signing takes more than 15 seconds; a late callback then has no
		// effect.
		return resolved.Task.WaitAsync(TimeSpan.FromSeconds(15)).ContinueWith(task => task.IsCompletedSuccessfully ? task.Result : null);
	}

	static string cacheKey(Uri url, Size size) => $"thumb:{(int)size.Width}x{(int)size.Height}:{url}";

	static string preferredExtension(Uri url) {
		// Server filenames are `<uuid>-DALTALIA-<original-name>`; the segment after the
		// separator preserves the original extension, which is what Thumbnailer keys
		// off. Fall back to `extractExtension` (handles single-segment sign URLs).
		var last = Path.GetFileName(url.AbsolutePath);
		var idx = last.IndexOf("-DALTALIA-", StringComparison.Ordinal);
		if (idx >= 0) {
			// 10 is the length of "-DALTALIA-".
			var ext = Path.GetExtension(last[(idx + 10)..]).TrimStart('.');
			if (ext is { Length: > 0 }) return ext;
		}
		var fromExt = AttachmentKindMitra.extractExtension(url.ToString());
		return fromExt.Length > 0 ? fromExt : Path.GetExtension(url.AbsolutePath).TrimStart('.');
	}

	void finish(Image? image, string key) {
		// The caches and inFlight are only changed on the main queue, which keeps the waiter lists
		// consistent with loadThumbnail.
		DispatchQueue.main.async(() => {
			if (image != null) {
				memoryCache[key] = image;
				ImageCache.shared.setImage(image, image.size, key);
			}

			// Removing the entry before running the callbacks lets a later request for a failed
			// key try again.
			var waiters = inFlight.Remove(key, out var pending) ? pending : [];
			foreach (var pendingCompletion in waiters) pendingCompletion(image);
		});
	}
}
