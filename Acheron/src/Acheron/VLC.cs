using System;
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LibVLCSharp.Shared;
using SkiaSharp;

namespace Acheron;

/// <summary>Media probing and preparation through LibVLC: open a file, inspect or rewrite it, close it.</summary>
public static partial class VLC {
	/// <summary>
	/// Created once, on first use, and shared by every probe. It stays null if the native libraries
	/// fail to load, and each caller then returns its empty result.
	/// </summary>
	static readonly Lazy<LibVLC?> shared = new(() => {
		try {
			return new LibVLC("--quiet", "--no-video-title-show");
		} catch (Exception e) {
			Log.print("VLC: " + e.Message);
			return null;
		}
	});

	/// <summary>libvlc_media_parse_with_options, looked up in the system's libvlc; zero where it can't be loaded.</summary>
	static readonly Lazy<IntPtr> parseWithOptions = new(() =>
		NativeLibrary.TryLoad("libvlc.so.5", out var library) && NativeLibrary.TryGetExport(library, "libvlc_media_parse_with_options", out var symbol) ? symbol : IntPtr.Zero);

	/// <summary>Calls libvlc_media_parse_with_options; 0 when the parse started, -1 when nothing will report.</summary>
	static unsafe int start(IntPtr media, MediaParseOptions options, int timeout) =>
		((delegate* unmanaged[Cdecl]<IntPtr, MediaParseOptions, int, int>)parseWithOptions.Value)(media, options, timeout);

	/// <summary>
	/// Tries the avformat demuxer first and falls back to any other.
	/// </summary>
	const string demuxer = ":demux=avformat,any";

	/// <summary>Starts a multithreaded parse and waits for libvlc to report the result.</summary>
	static async Task<MediaParsedStatus> parse(Media media, MediaParseOptions options, int timeout) {
		if (parseWithOptions.Value == IntPtr.Zero) return MediaParsedStatus.Failed;
		// Continuations run off libvlc's event thread, so the awaiting code never runs inside its
		// callback.
		var parsed = new TaskCompletionSource<MediaParsedStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
		void report(object? sender, MediaParsedChangedEventArgs args) => parsed.TrySetResult(args.ParsedStatus);

		// Subscribed before the parse starts, so a result that arrives at once is still caught.
		media.ParsedChanged += report;
		try {
			var result = start(media.NativeReference, options, timeout);
			if (result != 0) return MediaParsedStatus.Failed;	// -1: nothing is listening, so the wait below could never end
			return await parsed.Task;
		} finally {
			// Removed on every path, so a later ParsedChanged never reaches a finished task.
			media.ParsedChanged -= report;
		}
	}

	/// <summary>
	/// Starts parsing a media without waiting for it: over the network for remote media, locally otherwise.
	/// </summary>
	internal static void preparse(Media media) {
		if (parseWithOptions.Value == IntPtr.Zero) return;
		var mrl = media.Mrl;
		// Any MRL that is not a file: URL is parsed over the network. A null MRL is parsed
		// locally.
		var options = mrl is not null && !mrl.StartsWith("file:", StringComparison.OrdinalIgnoreCase)
			? MediaParseOptions.ParseNetwork
			: MediaParseOptions.ParseLocal;
		start(media.NativeReference, options, 15000);	// libvlc_media_parse_with_options, fire and forget
	}

	/// <summary>Probes a local file or a remote URL for its duration, in seconds; 0 if it can't be read.</summary>
	public static async Task<double> duration(Uri url) {
		var shared = VLC.shared.Value;
		if (shared is null) return 0;
		using var media = new Media(shared, url, demuxer);
		return await parse(media, url.IsFile ? MediaParseOptions.ParseLocal : MediaParseOptions.ParseNetwork, 15000) == MediaParsedStatus.Done && media.Duration > 0
			? media.Duration / 1000d
			: 0;
	}

	/// <summary>The display size of a parsed file's first video track, with the picture's pixel aspect ratio applied; zero
	/// if it has none.</summary>
	public static (uint width, uint height) videoSize(Media? media) {
		foreach (var track in media?.Tracks ?? []) {
			if (track.TrackType != TrackType.Video) continue;
			var video = track.Data.Video;
			// The sample aspect ratio widens or narrows the stored width. For example, 720 wide
			// with SAR 16/15 gives 768 × height.
			var width = video.SarNum > 0 && video.SarDen > 0 ? (uint)Math.Round(video.Width * (double)video.SarNum / video.SarDen) : video.Width;
			return (width, video.Height);
		}
		return (0, 0);
	}

	/// <summary>Probes a local file's track information; (0, 0) if it can't be read or has no video track.</summary>
	public static async Task<(uint width, uint height)> videoSize(string path) {
		var shared = VLC.shared.Value;
		if (shared is null) return (0, 0);
		using var media = new Media(shared, path, FromType.FromPath, demuxer);
		await parse(media, MediaParseOptions.ParseLocal, 15000);
		return videoSize(media);
	}

	/// <summary>Has local or web MP3, AAC and M4A/M4B media opened with the avformat demuxer.</summary>
	internal static void preferDemuxer(Media media) {
		var url = media.Mrl is not null && Uri.TryCreate(media.Mrl, UriKind.Absolute, out var uri) && uri.Scheme is "file" or "https" or "http" ? uri : null;
		if (url is null) return;
		var extension = Path.GetExtension(Uri.UnescapeDataString(url.AbsolutePath)).ToLowerInvariant();
		if (extension is ".mp3" or ".m4a" or ".m4b" or ".aac" or ".mp4a") media.AddOption(demuxer);
	}

	/// <summary>
	/// The size in pixels of the video actually playing through this player, though LibVLC has to start it first. (0, 0)
	/// if no file is open or it has no video track.
	/// </summary>
	public static (double width, double height) naturalVideoSize(Windows.Media.Playback.MediaPlayer player) {
		var (w, h) = videoSize(VideoFrames.of(player)?.vlc.Media);
		return (w, h);
	}

	/// <summary>
	/// A frame from a second into the file (or its start, if it is shorter than two seconds) as PNG bytes; null if the
	/// file has no video track or decoding stalls. Decodes on a hidden player over a throwaway media, so the display's
	/// command queue and its media are never involved.
	/// </summary>
	[SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP015:Member should not return created and cached instance.", Justification = "Returns the PNG's bytes, not resources")]
	public static async Task<byte[]?> frame(string path, TimeSpan? timeout = null) {
		var shared = VLC.shared.Value;
		if (shared is null) return null;
		var duration = await VLC.duration(new Uri(path));
		var start = duration > 2 ? 1 : 0;	// past any black fade-in, but never past a very short file's end
		using var media = new Media(shared, path, FromType.FromPath, ":no-audio", $":start-time={start}");
		using var player = new MediaPlayer(media);
		var grab = new FrameGrab(media);
		player.SetVideoFormatCallbacks(grab.format, grab.cleanup);
		player.SetVideoCallbacks(grab.lockPicture, null, grab.display);
		var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		void finish(object? sender, EventArgs e) => ended.TrySetResult();
		player.EndReached += finish;
		player.EncounteredError += finish;
		if (!player.Play()) return null;
		// Whichever comes first wins: a shown frame, the end or an error, or the timeout. The
		// outcome is read from the grab afterwards.
		await Task.WhenAny(grab.shown.Task, ended.Task, Task.Delay(timeout ?? TimeSpan.FromSeconds(10)));
		await Task.Run(player.Stop);	// keeps going in the background; the callbacks must outlive it
		// Keeps the grab and its callback targets reachable until the player has stopped calling
		// them.
		GC.KeepAlive(grab);
		return grab.png();
	}

	/// <summary>
	/// The named media's audio track as WAVE bytes, at the requested rate and channel count, decoded and resampled inside
	/// LibVLC. Null if the file has no audio, could not be opened, or decoding has stalled.
	/// </summary>
	[SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP015:Member should not return created and cached instance.", Justification = "Returns the WAVE file's bytes, not the file")]
	public static async Task<byte[]?> wav(string path, int rate, int channels, TimeSpan? timeout = null) {
		var shared = VLC.shared.Value;
		if (shared is null) return null;
		// A unique name per call, so parallel extractions never share an output file.
		var file = Path.Combine(Path.GetTempPath(), $"mitra-{Guid.NewGuid():N}.wav");
		try {
			using var media = new Media(shared, path, FromType.FromPath, $":sout=#transcode{{acodec=s16l,channels={channels},samplerate={rate}}}:std{{access=file,mux=wav,dst='{file}'}}", ":no-sout-video", ":no-sout-spu", ":sout-keep=0");
			using var player = new MediaPlayer(media);
			var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			player.EndReached += (sender, e) => ended.TrySetResult(true);
			player.EncounteredError += (sender, e) => ended.TrySetResult(false);
			if (!player.Play()) return null;
			// A timeout faults the wait, and a fault counts as not decoded, the same as an error.
			var decoded = await ended.Task.WaitAsync(timeout ?? TimeSpan.FromMinutes(2)).ContinueWith(task => task.IsCompletedSuccessfully && task.Result);
			await Task.Run(player.Stop);	// mux=wav writes its header as it closes
			// Forty-four bytes is the bare WAVE header, so only a file with at least one sample
			// byte is returned.
			return decoded && File.Exists(file) && (await File.ReadAllBytesAsync(file)) is { Length: > 44 } data ? data : null;
		} finally {
			try {
				// Runs on every path, including failures. File.Delete does nothing when the file
				// was never written.
				File.Delete(file);
			} catch (IOException) { }
		}
	}

	/// <summary>Grabs the first frame LibVLC shows of a file, as BGRA pixels. Callbacks arrive on libvlc's threads; the
	/// first frame resumes whoever is waiting on this grab.</summary>
	sealed class FrameGrab(Media media) {
		public readonly TaskCompletionSource shown = new(TaskCreationOptions.RunContinuationsAsynchronously);
		unsafe void* buffer;
		int width, height, stride;	// libvlc may not have asked for this size; these are what was actually used
		byte[]? pixels;

		public unsafe uint format(ref nint opaque, nint chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines) {
			"BGRA"u8.CopyTo(new Span<byte>((void*)chroma, 4));
			// The parsed track's display size, where the media knows it, replaces the size libvlc proposes.
			var (videoWidth, videoHeight) = VLC.videoSize(media);
			if (videoWidth > 0 && videoHeight > 0) (width, height) = (videoWidth, videoHeight);

			// Scaled down to at most 640 pixels on the long side and kept even. Rows are padded to 64 bytes and the line
			// count to a multiple of 16, in a buffer aligned to 64 bytes.
			var scale = Math.Min(1, 640.0 / Math.Max(width, height));
			this.width = (int)(width = Math.Max(2u, (uint)(width * scale) & ~1u));
			this.height = (int)(height = Math.Max(2u, (uint)(height * scale) & ~1u));
			pitches = (width * 4 + 63) & ~63u;
			lines = (height + 15) & ~15u;
			// Frees any buffer from an earlier format call before replacing it. Freeing null does
			// nothing.
			NativeMemory.AlignedFree(buffer);
			buffer = NativeMemory.AlignedAlloc(pitches * lines, 64);
			this.stride = (int)pitches;
			return 1;	// one picture buffer
		}

		public unsafe void cleanup(ref nint opaque) {
			NativeMemory.AlignedFree(buffer);
			buffer = null;
		}

		public unsafe nint lockPicture(nint opaque, nint planes) {
			*(nint*)planes = (nint)buffer;
			return 0;
		}

		public unsafe void display(nint opaque, nint picture) {
			if (pixels is not null || buffer == null) return;	// later frames go nowhere once the copy below has run
			// Copies whole padded rows, stride × height, and leaves out the padded extra lines.
			pixels = new byte[stride * height];
			new ReadOnlySpan<byte>(buffer, pixels.Length).CopyTo(pixels);
			shown.TrySetResult();
		}

		/// <summary>The frame as PNG bytes; null if libvlc never drew one.</summary>
		public byte[]? png() {
			if (pixels is null) return null;
			// The stride tells Skia to skip each row's padding bytes.
			using var image = SKImage.FromPixelCopy(new(width, height, SKColorType.Bgra8888, SKAlphaType.Opaque), pixels, stride);
			using var data = image.Encode(SKEncodedImageFormat.Png, 100);
			return data.ToArray();
		}
	}
}
