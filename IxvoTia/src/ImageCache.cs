using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acheron;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace IxvoTia;

public class ImageCache
{
	public class CacheEntry
	{
		public readonly Image image;
		public readonly Windows.Foundation.Size size;
		public CacheEntry(Image image, Windows.Foundation.Size size)
		{
			this.image = image;
			this.size = size;
		}
	}

	private long cost;
	private readonly object gate = new object();
	private readonly Dictionary<string, CacheEntry> cache = new Dictionary<string, CacheEntry>();
	private readonly LinkedList<string> order = new LinkedList<string>();
	private long memoryLimit = 20971520;

	/// <summary>Directory of the disk tier, one file per key. The memory tier holds decoded <c>Image</c> instances per key; this backs that with the encoded bytes so a cold start doesn't have to redownload them.</summary>
	private readonly string diskCacheDirectory;

	private string diskPath(string key)
	{
		// files are named by the key's SHA-256, so any key makes a safe file name
		return Path.Combine(this.diskCacheDirectory, Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key))));
	}

	/// <summary>
	/// Estimated at 4 bytes per pixel; e.g. a 1000×500 image counts 2,000,000 bytes against the 20
	/// MiB default limit.
	/// </summary>
	private static long weight(Image image) => (long)(image.size.Width * image.size.Height * 4);

	/// <summary>Stores a decoded image under a key, so redrawing the same bubble later (a cell being reused, the chat scrolling back into view) reuses the decode instead of redownloading and re-decoding. Passing the original encoded <paramref name="data"/> as well also writes it to the on-disk tier off the caller's thread, so the next launch can restore from local bytes without a network round trip.</summary>
	public void setImage(Image image, Windows.Foundation.Size size, string forKey, byte[]? data = null)
	{
		lock (gate)
		{
			// Replacing a key first removes its old cost and its place in the order, so it is not
			// counted twice and moves to the newest end.
			if (cache.Remove(forKey, out var existingEntry))
			{
				order.Remove(forKey);
				cost -= ImageCache.weight(existingEntry.image);
			}
			cache[forKey] = new CacheEntry(image, size);
			order.AddLast(forKey);
			cost += ImageCache.weight(image);

			// drop least-recently-added entries until we're back under the limit;
			// never evict the entry we just inserted, even if it's over the limit
			// on its own
			while (cost > memoryLimit)
			{
				var oldest = order.First;
				// Stops when the only entry left is the new one, so a single image larger than the
				// limit is still kept.
				if (oldest == null || oldest.Value == forKey)
					break;
				order.RemoveFirst();
				if (cache.Remove(oldest.Value, out var evicted))
					cost -= ImageCache.weight(evicted.image);
			}
		}
		rememberSize(image.size, forKey);
		if (data == null)
			return;
		var path = diskPath(forKey);
		// The file is written on a background task; an IO failure just means no disk copy, and the
		// memory entry is unaffected.
		Task.Run(() =>
		{
			try
			{
				File.WriteAllBytes(path, data);
			}
			catch (IOException)
			{
			}
		});
	}

	/// <summary>Looks up an already-decoded image for a key - a miss in the memory tier is what sends a caller to <see cref="loadFromDisk"/>.</summary>
	public CacheEntry? getEntry(string key)
	{
		lock (gate)
			return cache.GetValueOrDefault(key);
	}

	/// <summary>Loads a download's bytes from disk into the memory tier if <paramref name="forKey"/>'s file is there - the cold-start path that lets a scroll past recently-loaded images come up without reaching for the network first. Returns null when there's no on-disk copy or it can't be decoded.</summary>
	public async Task<CacheEntry?> loadFromDisk(string forKey)
	{
		var path = diskPath(forKey);
		if (!File.Exists(path))
			return null;
		byte[] bytes;
		try
		{
			bytes = await File.ReadAllBytesAsync(path);
		}
		catch (IOException)
		{
			return null;
		}
		var decoded = await Image.decode(bytes);
		if (decoded == null)
			return null;
		var entry = new CacheEntry(decoded, decoded.size);
		lock (gate)
		{
			// Another caller may have stored this key while the file was read and decoded; that
			// entry is kept. No eviction runs here, so loads from disk can take the cost past the
			// limit until the next setImage.
			if (!cache.ContainsKey(forKey))
			{
				cache[forKey] = entry;
				order.AddLast(forKey);
				cost += ImageCache.weight(decoded);
			}
		}
		rememberSize(decoded.size, forKey);
		return entry;
	}

	/// <summary>Image sizes seen so far, by key, mirrored in a small JSON file beside the image files - what lets <see cref="knownImageSize"/> answer before any download or decode has happened this session.</summary>
	private readonly Dictionary<string, Windows.Foundation.Size> knownSizes;
	private readonly string knownSizesPath;
	private bool knownSizesWriteScheduled;
	private const int knownSizesCap = 4000;

	/// <summary>The size of the image for <paramref name="forKey"/>, if it's known without fetching - the in-memory decode's size, else a size the memo file has seen for it (an earlier session's decode of the same key). Null when nothing is known yet.</summary>
	public Windows.Foundation.Size? knownImageSize(string forKey)
	{
		// An in-memory decode of zero width or height is ignored in favour of the saved size.
		if (getEntry(forKey) is {} entry && entry.image.size.Width > 0 && entry.image.size.Height > 0)
			return entry.image.size;
		lock (knownSizes)
			return knownSizes.TryGetValue(forKey, out var known) ? known : null;
	}

	/// <summary>Records a decoded size; the file write is coalesced so scrolling through many new downloads doesn't rewrite the whole map for each one.</summary>
	private void rememberSize(Windows.Foundation.Size size, string forKey)
	{
		if (size.Width <= 0 || size.Height <= 0)
			return;
		bool schedule;
		lock (knownSizes)
		{
			if (knownSizes.TryGetValue(forKey, out var existing) && existing == size)
				return;
			knownSizes[forKey] = size;
			// Past 4,000 entries the first 1,000 keys the dictionary enumerates are removed;
			// Dictionary gives no ordering guarantee, so these are not reliably the oldest.
			if (knownSizes.Count > knownSizesCap)
			{
				// drop the first 1,000 keys
				foreach (var drop in knownSizes.Keys.Take(1000).ToList())
					knownSizes.Remove(drop);
			}
			// Only the first change within the 1-second window schedules a write, and that write
			// saves everything recorded by then.
			schedule = !knownSizesWriteScheduled;
			knownSizesWriteScheduled = true;
		}
		if (!schedule)
			return;
		_ = Task.Delay(1000).ContinueWith(_ => writeKnownSizes());
	}

	private void writeKnownSizes()
	{
		Dictionary<string, double[]> snapshot;
		lock (knownSizes)
		{
			// The flag is cleared under the lock before the snapshot is taken, so a size recorded
			// after this point schedules a fresh write instead of being lost.
			knownSizesWriteScheduled = false;
			snapshot = knownSizes.ToDictionary(pair => pair.Key, pair => new[] { pair.Value.Width, pair.Value.Height });
		}
		try
		{
			File.WriteAllText(knownSizesPath, JsonSerializer.Serialize(snapshot));
		}
		catch (IOException)
		{
		}
	}

	private static Dictionary<string, Windows.Foundation.Size> readKnownSizes(string path)
	{
		var result = new Dictionary<string, Windows.Foundation.Size>();
		try
		{
			if (!File.Exists(path))
				return result;
			var raw = JsonSerializer.Deserialize<Dictionary<string, double[]>>(File.ReadAllText(path)) ?? new Dictionary<string, double[]>();
			foreach (var (key, pair) in raw)
			{
				// Entries that are malformed or not positive are skipped instead of failing the
				// whole file; an unreadable file gives an empty map.
				if (pair.Length == 2 && pair[0] > 0 && pair[1] > 0)
					result[key] = new Windows.Foundation.Size(pair[0], pair[1]);
			}
		}
		catch (Exception error) when (error is IOException || error is JsonException)
		{
		}
		return result;
	}

	/// <summary>Drops every in-memory decode - the on-disk tier is left alone.</summary>
	public void clear()
	{
		lock (gate)
		{
			cache.Clear();
			order.Clear();
			cost = 0;
		}
	}

	public void setMaximumMemoryUsage(long bytes)
	{
		lock (gate)
			memoryLimit = bytes;
	}

	public static readonly ImageCache shared = new ImageCache();
	private const double failedTTL = 120;
	private readonly Dictionary<string, Acheron.Date> failedURLs = new Dictionary<string, Acheron.Date>();

	private ImageCache()
	{
		diskCacheDirectory = Path.Combine(Acheron.AcheronApp.directory, "Caches", "ImageCache");
		Directory.CreateDirectory(diskCacheDirectory);
		knownSizesPath = Path.Combine(diskCacheDirectory, "known-sizes.json");
		knownSizes = readKnownSizes(knownSizesPath);
	}

	public void markFailed(string forKey)
	{
		lock (failedURLs)
			failedURLs[forKey] = new Acheron.Date();
	}

	public bool isFailed(string forKey)
	{
		lock (failedURLs)
		{
			if (!failedURLs.TryGetValue(forKey, out var at))
				return false;
			// A failure is remembered for 120 seconds, judged by timeIntervalSince; after that the
			// entry is removed on lookup and the key may be tried again.
			if (new Acheron.Date().timeIntervalSince(at) <= failedTTL)
				return true;
			failedURLs.Remove(forKey);
			return false;
		}
	}
}
