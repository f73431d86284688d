using System;
using System.IO;

using Acheron;

namespace IxvoTia;

public static class AttachmentKindMitra {
	public static AttachmentKind fromExtension(string ext) {
		return ext.ToLowerInvariant() switch {
			"jpg" or "jpeg" or "png" or "gif" or "webp" or "heic" or "heif" or "bmp" or "tiff"
				=> AttachmentKind.image,
			"mp4" or "mov" or "m4v" or "avi" or "mkv" or "webm"
				=> AttachmentKind.video,
			"mp3" or "m4a" or "wav" or "aac" or "ogg" or "flac"
				=> AttachmentKind.audio,
			"pdf"
				=> AttachmentKind.pdf,
			"doc" or "docx" or "pages" or "rtf" or "odt"
				=> AttachmentKind.document,
			"xls" or "xlsx" or "csv" or "numbers"
				=> AttachmentKind.spreadsheet,
			"ppt" or "pptx" or "keynote"
				=> AttachmentKind.presentation,
			"zip" or "rar" or "7z" or "tar" or "gz"
				=> AttachmentKind.archive,
			"swift" or "py" or "js" or "ts" or "tsx" or "jsx" or "c" or "cpp" or "h" or "hpp"
			or "json" or "xml" or "html" or "css" or "md" or "yml" or "yaml" or "sh"
				=> AttachmentKind.code,
			"txt"
				=> AttachmentKind.text,
			_
				=> AttachmentKind.other,
		};
	}

	/// Resolve the kind from the raw URL string. Single-segment signed URLs
	/// (`/api/media/sign?path=…`) expose their underlying extension via the query
	/// rather than the last path component, so the query is used when the path
	/// carries no extension.
	public static AttachmentKind from(string urlString) {
		return fromExtension(extractExtension(urlString));
	}

	/// <summary>
	/// Returns a lowercased extension, or "" when the string is not an absolute URL or nothing can
	/// be found.
	/// </summary>
	public static string extractExtension(string urlString) {
		if (!Uri.TryCreate(urlString, UriKind.Absolute, out var url)) return "";
		var last = Path.GetExtension(url.AbsolutePath).TrimStart('.').ToLowerInvariant();
		// A path ending in ".sign" would otherwise be read as a "sign" extension, so that case
		// falls through to the query check.
		if (last.Length > 0 && last != "sign") return last;
		if (url.AbsolutePath.EndsWith("/media/sign")) {
			var q = System.Web.HttpUtility.ParseQueryString(url.Query);
			if (q["path"] is string p) return Path.GetExtension(p).TrimStart('.').ToLowerInvariant();
		}
		return "";
	}

	/// Returns the display filename, stripping the `<UUID>-DALTALIA-` server prefix
	/// when present (the URL path is percent-encoded so the `-DALTALIA-` literal
	/// arrives unmodified).
	public static string filename(string urlString) {
		// A string that is not an absolute URL is returned unchanged as the display name.
		if (!Uri.TryCreate(urlString, UriKind.Absolute, out var url)) return urlString;
		string raw;
		if (url.AbsolutePath.EndsWith("/media/sign")) {
			var q = System.Web.HttpUtility.ParseQueryString(url.Query);
			raw = q["path"] is string p ? Path.GetFileName(p) : Path.GetFileName(url.AbsolutePath);
		} else {
			raw = Path.GetFileName(url.AbsolutePath);
		}
		var decoded = Uri.UnescapeDataString(raw);
		const string separator = "-DALTALIA-";
		// Only the first "-DALTALIA-" is stripped, so one appearing later in the original name stays.
		var idx = decoded.IndexOf(separator, StringComparison.Ordinal);
		return idx >= 0 ? decoded[(idx + separator.Length)..] : decoded;
	}
}
