using System.Diagnostics;
using System.Text;
using SkiaSharp;
using Windows.Graphics.Imaging;

namespace IxvoTia;

/// Preview images from the thumbnailer definitions installed on the host. Each definition names
/// the MIME types it handles, a command line with "%i" (input path), "%u" (input URI), "%o"
/// (output path) and "%s" (size) field codes, and optionally a program it needs in order to run.
internal static class Thumbnailer
{
	sealed record Entry(string exec, string? tryExec, HashSet<string> types);

	static readonly Lazy<List<Entry>> registered = new(load);

	/// Extensions to media types, from a built-in table and the host's shared MIME database.
	static readonly Lazy<Dictionary<string, string>> types = new(loadTypes);

	/// The image a file holds, at most size pixels on its longest side; null if its type has no
	/// renderable definition, if the application behind that definition is gone, or if the program
	/// fails - falling through the candidates, since several register the same types.
	public static async Task<byte[]?> render(string path, int size)
	{
		// An extension not in the table maps to application/octet-stream, which only a definition
		// that lists that type would match; for a PDF it still reaches the pdftoppm fallback
		// below.
		string type = mimeType(path);
		// Lazy, so each definition's program is looked up on PATH only when its turn comes, and a
		// definition that fails stops the search only when a later one succeeds.
		IEnumerable<Entry> candidates = registered.Value.Where(entry => entry.types.Contains(type) && runnable(entry));
		foreach (Entry entry in candidates)
		{
			byte[]? image = await run(entry.exec, path, size);
			if (image is not null)
				return image;
		}

		// A document no definition could render falls back to Poppler before failing.
		return type == "application/pdf" ? await pdftoppm(path, size) : null;
	}

	/// The image in data turned upright and shrunk to at most size pixels on its longest side, as
	/// PNG; null if it cannot be decoded.
	static byte[]? scaled(byte[] data, int size)
	{
		using SKCodec? codec = SKCodec.Create(new SKMemoryStream(data));
		if (codec is null || SKBitmap.Decode(codec) is not { } decoded)
			return null;

		using SKBitmap oriented = BitmapPixels.orient(decoded, codec.EncodedOrigin);
		// Never above 1, so a small image is not enlarged. For a 4000x3000 image and size 256,
		// scale is 0.064 and the result is 256x192.
		double scale = Math.Min(1d, (double)size / Math.Max(oriented.Width, oriented.Height));
		// Each side is at least one pixel, so a very thin image such as 10000x1 still yields a
		// valid bitmap.
		SKImageInfo info = new(Math.Max(1, (int)Math.Round(oriented.Width * scale)), Math.Max(1, (int)Math.Round(oriented.Height * scale)), SKColorType.Rgba8888, SKAlphaType.Premul);
		using SKBitmap resized = oriented.Resize(info, new SKSamplingOptions(SKCubicResampler.Mitchell));
		using SKData encoded = resized.Encode(SKEncodedImageFormat.Png, 100);
		return encoded.ToArray();
	}

	/// Every desktop data directory, nearest first.
	static IEnumerable<string> dataDirectories()
	{
		string? user = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
		string? system = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
		// An unset or empty XDG_DATA_DIRS falls back to the standard default list.
		string available = system is { Length: > 0 } ? system : "/usr/local/share:/usr/share";

		// The user directory comes first so its definitions and MIME globs are seen before the
		// system's.
		return [user!, .. available.Split(':', StringSplitOptions.RemoveEmptyEntries)];
	}

	/// Every thumbnailer definition in the data directories that has a command line and at least
	/// one MIME type.
	static List<Entry> load()
	{
		List<Entry> entries = [];
		foreach (string data in dataDirectories())
		{
			string directory = Path.Combine(data, "thumbnailers");
			if (!Directory.Exists(directory))
				continue;

			foreach (string file in Directory.EnumerateFiles(directory, "*.thumbnailer"))
			{
				string? exec = null, tryExec = null;
				HashSet<string> types = [];
				foreach (string line in File.ReadLines(file))
				{
					int separator = line.IndexOf('=');
					if (separator < 0)
						continue;

					string key = line[..separator].Trim();
					string value = line[(separator + 1)..].Trim();
					if (key == "Exec")
						exec = value;
					else if (key == "TryExec")
						tryExec = value;
					else if (key == "MimeType")
						types.UnionWith(value.Split(';', StringSplitOptions.RemoveEmptyEntries));
				}

				// Definitions with no command or no types are skipped, since neither could ever be
				// chosen.
				if (exec is not null && types.Count > 0)
					entries.Add(new Entry(exec, tryExec, types));
			}
		}
		return entries;
	}

	/// A definition can run when its TryExec program, or else the first word of its Exec line, is
	/// found.
	static bool runnable(Entry entry)
	{
		// An Exec line that splits into nothing leaves an empty name, which counts as not
		// runnable.
		string program = entry.tryExec ?? split(entry.exec).FirstOrDefault() ?? "";
		return program.Length > 0 && find(program) is not null;
	}

	/// A bare program name is resolved against PATH (as Process.Start does); a path is used as is.
	static string? find(string program)
	{
		if (program.Contains('/'))
			return File.Exists(program) ? program : null;

		string path = Environment.GetEnvironmentVariable("PATH") ?? "/usr/bin:/bin";
		foreach (string directory in path.Split(':', StringSplitOptions.RemoveEmptyEntries))
		{
			string candidate = Path.Combine(directory, program);
			if (File.Exists(candidate))
				return candidate;
		}
		return null;
	}

	/// Runs a definition's command line with its field codes filled in and reads back the image it
	/// writes to a temporary file.
	static async Task<byte[]?> run(string exec, string path, int size)
	{
		// A fresh name per call keeps concurrent renders from reading or deleting each other's
		// output.
		string output = Path.Combine(Path.GetTempPath(), $"daltalia-{Guid.NewGuid():N}.png");
		try
		{
			// "%%" is parked as a NUL first so a literal percent sign is not read as the start of
			// a field code, then restored last; "%u" comes before "%i" so a path containing "%i"
			// is not substituted twice.
			List<string> arguments = split(exec).Select(argument => argument
				.Replace("%%", "\0")
				.Replace("%s", size.ToString())
				.Replace("%u", new Uri(path).AbsoluteUri)
				.Replace("%i", path)
				.Replace("%o", output)
				.Replace("\0", "%")).ToList();
			if (arguments.Count == 0 || !await execute(arguments[0], arguments.Skip(1)))
				return null;

			// A zero exit without an output file still counts as a failure, so the next candidate
			// gets its turn.
			return File.Exists(output) ? await File.ReadAllBytesAsync(output) : null;
		}
		finally
		{
			// The file is removed on every path, including when the program never wrote it;
			// File.Delete does not throw for a missing file.
			try { File.Delete(output); }
			catch (IOException) { }
		}
	}

	/// Poppler's pdftoppm renders a document's first page, scaled to size on its longest side.
	static async Task<byte[]?> pdftoppm(string path, int size)
	{
		if (find("pdftoppm") is null)
			return null;

		string prefix = Path.Combine(Path.GetTempPath(), $"daltalia-{Guid.NewGuid():N}");
		try
		{
			// "-singlefile" stops pdftoppm from appending a page number, so the output is exactly
			// prefix plus ".png".
			if (!await execute("pdftoppm", ["-png", "-f", "1", "-l", "1", "-singlefile", "-scale-to", size.ToString(), path, prefix]))
				return null;

			return File.Exists(prefix + ".png") ? await File.ReadAllBytesAsync(prefix + ".png") : null;
		}
		finally
		{
			try { File.Delete(prefix + ".png"); }
			catch (IOException) { }
		}
	}

	/// A converter can hang on a document it cannot make sense of, so a program gets a deadline
	/// and is killed when it overruns; its output is drained so that it cannot block on a full pipe.
	static async Task<bool> execute(string program, IEnumerable<string> arguments)
	{
		using Process process = Process.Start(new ProcessStartInfo(program, arguments)
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		})!;
		// Both pipes are read in the background; a child that filled an unread pipe would block
		// and never exit.
		_ = process.StandardOutput.ReadToEndAsync();
		_ = process.StandardError.ReadToEndAsync();

		using CancellationTokenSource limit = new(TimeSpan.FromSeconds(15));
		try { await process.WaitForExitAsync(limit.Token); }
		catch (OperationCanceledException)
		{
			// Killing the whole tree also stops helpers the converter started; a process that
			// exited in the meantime throws, which is ignored.
			try { process.Kill(entireProcessTree: true); }
			catch (InvalidOperationException) { }
			return false;
		}

		return process.ExitCode == 0;
	}

	/// Splits a desktop-entry command line into arguments: double quotes group words, a backslash
	/// inside quotes takes the next character literally, and an empty quoted argument is kept.
	static List<string> split(string line)
	{
		List<string> arguments = [];
		StringBuilder word = new();
		bool quoted = false, sawQuote = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			// A backslash at the very end of the line is kept as an ordinary character.
			if (c == '\\' && quoted && i + 1 < line.Length)
			{
				word.Append(line[++i]);
				continue;
			}
			if (c == '"')
			{
				quoted = !quoted;
				sawQuote = true;
				continue;
			}
			if (c == ' ' && !quoted)
			{
				// sawQuote keeps an explicit "" as an empty argument instead of dropping it.
				if (word.Length > 0 || sawQuote)
					arguments.Add(word.ToString());
				word.Clear();
				sawQuote = false;
				continue;
			}
			word.Append(c);
		}

		if (word.Length > 0 || sawQuote)
			arguments.Add(word.ToString());
		return arguments;
	}

	/// The media type a file's extension names, or application/octet-stream for one not known.
	static string mimeType(string path)
	{
		string extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
		return types.Value.TryGetValue(extension, out string? type) ? type : "application/octet-stream";
	}

	/// Built-in types, overridden by the extension globs of the shared MIME database: a higher
	/// weight wins, and at equal weight the nearer database does.
	static Dictionary<string, string> loadTypes()
	{
		Dictionary<string, string> known = new()
		{
			["pdf"] = "application/pdf",
			["png"] = "image/png", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg",
			["gif"] = "image/gif", ["webp"] = "image/webp", ["heic"] = "image/heif", ["bmp"] = "image/bmp",
			["mp4"] = "video/mp4", ["m4v"] = "video/x-m4v", ["mov"] = "video/quicktime",
			["webm"] = "video/webm", ["mkv"] = "video/x-matroska", ["avi"] = "video/x-msvideo"
		};

		Dictionary<string, int> weight = [];
		foreach (string data in dataDirectories())
		{
			string globs = Path.Combine(data, "mime", "globs2");
			if (!File.Exists(globs))
				continue;

			foreach (string line in File.ReadLines(globs))
			{
				string[] fields = line.Split(':');
				// A globs2 line reads "weight:type:glob"; only simple "*.ext" globs with a numeric
				// weight are used, and comment lines fail the weight parse.
				if (fields.Length < 3 || !fields[2].StartsWith("*.") || int.TryParse(fields[0], out int value) is false)
					continue;

				string extension = fields[2][2..].ToLowerInvariant();
				// Patterns with wildcards after the dot cannot be matched by a plain extension
				// lookup. A strictly higher weight is needed to replace an entry, so at equal
				// weight the directory read first keeps it.
				if (extension.IndexOfAny(['*', '?', '[']) >= 0 || weight.TryGetValue(extension, out int best) && best >= value)
					continue;

				weight[extension] = value;
				known[extension] = fields[1];
			}
		}
		return known;
	}
}
