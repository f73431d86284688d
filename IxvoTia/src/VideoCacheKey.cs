/*
 * Builds a temp-directory video file path from the audio URL, title, redactions and optional title
 * override, and gives that path back only when the file already exists.
 */
namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal sealed record VideoCacheKey(Uri audioURL, string title, List<Redaction> redactions, string titleOverride)
{
	// ----------------------------------------------------------
	private string redactionSignature =>
		string.Join(",", redactions.OrderBy(redaction => redaction.lineIndex).ThenBy(redaction => redaction.start).ThenBy(redaction => redaction.end)
			.Select(redaction => $"{redaction.lineIndex}:{redaction.start}-{redaction.end}"));

	public Uri cacheURL
	{
		get
		{
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{audioURL}{title}{redactionSignature}{titleOverride ?? ""}"));
			// The file is named from only the first 16 hex characters (64 bits) of the SHA-256
			// hash.
			var fileName = $"mitra_video_{Convert.ToHexStringLower(hash).Substring(0, 16)}.mp4";
			return new Uri(Path.Combine(Path.GetTempPath(), fileName));
		}
	}

	public Uri cachedURL
	{
		get
		{
			if(!File.Exists(cacheURL.LocalPath)) return null;
			return cacheURL;
		}
	}
}
