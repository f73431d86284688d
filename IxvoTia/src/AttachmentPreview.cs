/*
 * Opens one attachment from a list with the system handler. The focused URL is resolved through
 * Attachment.resolveURL, downloaded whole, written into a new temp folder under its display
 * filename, and handed to Workspace.open; any failure is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;


using Acheron;

namespace IxvoTia;

public static class AttachmentPreview {
	static readonly HttpClient client = new();

	public static void present(IReadOnlyList<Uri> urls, int focusing = 0) {
		if (urls.Count == 0) return;
		// An out-of-range focus is clamped, so with three URLs -3 picks the first and 9 the last.
		var url = urls[Math.Clamp(focusing, 0, urls.Count - 1)];
		Attachment.resolveURL(url.ToString(), resolved => download(resolved, url));
	}

	static async void download(Uri resolved, Uri original) {
		try {
			var data = await client.GetByteArrayAsync(resolved);
			var directory = Path.Combine(Path.GetTempPath(), "Mitra", StringAcheron.uuid());
			Directory.CreateDirectory(directory);
			var raw = Path.GetFileName(AttachmentKindMitra.filename(original.ToString()));
			// An empty, "." or ".." name is replaced by "attachment." plus the URL's extension, or
			// "dat" when it has none.
			var name = raw is { Length: > 0 } and not "." and not ".." ? raw : "attachment." + preferredExtension(original);
			var path = Path.Combine(directory, name);
			await File.WriteAllBytesAsync(path, data);
			Workspace.open(path);
		} catch (Exception error) {
			Log.print($"AttachmentPreview: {error.Message}");
		}
	}

	static string preferredExtension(Uri url) {
		var ext = AttachmentKindMitra.extractExtension(url.ToString());
		return ext.Length == 0 ? "dat" : ext;
	}
}
