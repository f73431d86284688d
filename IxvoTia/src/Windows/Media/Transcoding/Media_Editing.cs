/*
 * Models media encoding profiles and clip types, and renders compositions. PrepareTranscodeResult
 * decodes one audio file to PCM through VLC, writes it to a stream and deletes the file
 * afterwards. The profile factories fix sizes, rates and codecs. MediaClip and
 * BackgroundAudioTrack probe their length, and clips their size, with VLC when created.
 * MediaComposition.render writes ffconcat lists into a temporary work folder, flattens overlays
 * into PNG frames with SkiaSharp, builds one filter graph, runs ffmpeg once, and deletes the
 * folder when done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acheron;
using Windows.Foundation;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;
using SkiaSharp;
namespace Windows.Media.Transcoding
{
	/// <summary>The outcome of checking whether decoded media can be encoded.</summary>
	internal sealed class PrepareTranscodeResult
	{
		private readonly string? audio; // Decoded audio file (TranscodeAsync removes it).
		private readonly IRandomAccessStream? destination;
		private readonly MediaEncodingProfile profile;

		/// <summary>
		/// input becomes the audio path, and CanTranscode and FailureReason are both derived from
		/// whether it is set.
		/// </summary>
		public PrepareTranscodeResult(string input, IRandomAccessStream destination, MediaEncodingProfile profile)
		{
			this.audio = input;
			this.destination = destination;
			this.profile = profile;
		}

		public bool CanTranscode => audio != null;

		public TranscodeFailureReason FailureReason => CanTranscode ? TranscodeFailureReason.None : TranscodeFailureReason.InvalidProfile;

		public async Task TranscodeAsync()
		{
			if (audio == null) throw new InvalidOperationException("Only audio to WAV transcodes on Linux.");
			try
			{
				// profile.Audio must be set, since its sample rate and channel count drive
				// decoding; a Low WAV profile, for example, asks for 22050 Hz mono.
				byte[] pcm = await VLC.wav(audio, (int) profile.Audio!.SampleRate, (int) profile.Audio.ChannelCount)
					?? throw new InvalidOperationException("The audio could not be decoded.");
				// The stream is written and flushed but not disposed here, so the caller keeps
				// ownership of destination.
				var output = destination!.AsStreamForWrite();
				await output.WriteAsync(pcm);
				await output.FlushAsync();
			}
			finally
			{
				// Runs after both success and failure, so the decoded file is removed after the
				// first call. An IOException is swallowed so it cannot replace the decode result
				// or exception, but other exceptions still propagate.
				try { File.Delete(audio); }
				catch (IOException) { }
			}
		}
	}
}

namespace Windows.Media.MediaProperties
{
	/// <summary>Audio stream properties. Bits per sample is what a WAV container records.</summary>
	internal sealed class AudioEncodingProperties
	{
		public uint SampleRate { get; set; }
		public uint ChannelCount { get; set; }
		public uint BitsPerSample { get; set; }
		public uint Bitrate { get; set; }
		public string Subtype { get; set; } = "";

		/// <summary>
		/// Bitrate is bits per second, so 44100 Hz × 2 channels × 16 bits gives 1,411,200.
		/// </summary>
		public static AudioEncodingProperties CreatePcm(uint sampleRate, uint channelCount, uint bitsPerSample) =>
			new AudioEncodingProperties
			{
				Subtype = "PCM", SampleRate = sampleRate, ChannelCount = channelCount, BitsPerSample = bitsPerSample,
				Bitrate = sampleRate * channelCount * bitsPerSample,
			};

		/// <summary>
		/// BitsPerSample stays 0 because AAC is described by bitrate alone.
		/// </summary>
		public static AudioEncodingProperties CreateAac(uint sampleRate, uint channelCount, uint bitrate) =>
			new AudioEncodingProperties { Subtype = "AAC", SampleRate = sampleRate, ChannelCount = channelCount, Bitrate = bitrate };
	}

	internal sealed class MediaRatio
	{
		public uint Numerator { get; set; }
		/// <summary>
		/// Defaults to 1 so a rate set only through Numerator is a whole number of frames per
		/// second.
		/// </summary>
		public uint Denominator { get; set; } = 1;
	}

	internal sealed class VideoEncodingProperties
	{
		public uint Width { get; set; }
		public uint Height { get; set; }
		public uint Bitrate { get; set; }
		public string Subtype { get; set; } = "";
		/// <summary>
		/// Get-only, so callers change the numerator and denominator on this instance; the default
		/// is 30/1.
		/// </summary>
		public MediaRatio FrameRate { get; } = new MediaRatio { Numerator = 30 };

		public static VideoEncodingProperties CreateH264() => new VideoEncodingProperties { Subtype = "H264" };
	}

	internal sealed class MediaEncodingProfile
	{
		internal string container = "";

		public AudioEncodingProperties? Audio { get; set; }
		public VideoEncodingProperties? Video { get; set; }

		/// <summary>
		/// Low quality gives 22050 Hz mono 16-bit PCM, and any other quality gives 44100 Hz stereo
		/// 16-bit.
		/// </summary>
		public static MediaEncodingProfile CreateWav(AudioEncodingQuality quality) =>
			new MediaEncodingProfile
			{
				container = "wav",
				Audio = quality == AudioEncodingQuality.Low ?
					AudioEncodingProperties.CreatePcm(22050, 1, 16) :
					AudioEncodingProperties.CreatePcm(44100, 2, 16),
			};

		public static MediaEncodingProfile CreateMp4(VideoEncodingQuality quality)
		{
			// Any quality not listed yields 0×0, which render reads as "use the first clip's
			// size".
			var (width, height) = quality switch
			{
				VideoEncodingQuality.Uhd2160p => ((uint) 3840, (uint) 2160),
				VideoEncodingQuality.HD1080p => ((uint) 1920, (uint) 1080),
				VideoEncodingQuality.HD720p => ((uint) 1280, (uint) 720),
				VideoEncodingQuality.Wvga => ((uint) 800, (uint) 480),
				VideoEncodingQuality.Ntsc => ((uint) 720, (uint) 480),
				VideoEncodingQuality.Pal => ((uint) 720, (uint) 576),
				VideoEncodingQuality.Vga => ((uint) 640, (uint) 480),
				VideoEncodingQuality.Qvga => ((uint) 320, (uint) 240),
				_ => ((uint) 0, (uint) 0),
			};
			var video = VideoEncodingProperties.CreateH264();
			video.Width = width; video.Height = height;
			// Audio is fixed at AAC 48 kHz stereo 192 kbps whatever the quality.
			return new MediaEncodingProfile
			{
				container = "mp4",
				Video = video,
				Audio = AudioEncodingProperties.CreateAac(48000, 2, 192000),
			};
		}
	}
}

namespace Windows.Media.Editing
{
	/// <summary>
	/// Holds the path and the pixel size captured at creation. Clips from image files are skipped
	/// as main clips by render, and for overlays they are decoded again from path.
	/// </summary>
	internal sealed class MediaClip
	{
		internal readonly string path;
		internal readonly bool isImage;
		private readonly uint width;
		private readonly uint height;

		public double Volume { get; set; } = 1.0;

		private MediaClip(string path, bool isImage, TimeSpan duration, uint width, uint height)
		{
			this.path = path; this.isImage = isImage; this.width = width; this.height = height;
			OriginalDuration = duration;
		}

		public TimeSpan OriginalDuration { get; }
		public TimeSpan TrimTimeFromStart { get; set; }
		public TimeSpan TrimTimeFromEnd { get; set; }
		/// <summary>
		/// For example, a 10 s clip trimmed 2 s from the start and 3 s from the end lasts 5 s.
		/// Trims longer than the clip give a negative result, and render drops such clips.
		/// </summary>
		internal TimeSpan trimmedDuration => OriginalDuration - TrimTimeFromStart - TrimTimeFromEnd;

		public VideoEncodingProperties GetVideoEncodingProperties()
		{
			var video = VideoEncodingProperties.CreateH264();
			video.Width = width; video.Height = height;
			return video;
		}

		public static async Task<MediaClip> CreateFromFileAsync(IStorageFile file)
		{
			double seconds = await VLC.duration(new Uri(file.Path));
			var (width, height) = await VLC.videoSize(file.Path);
			return new MediaClip(file.Path, false, TimeSpan.FromSeconds(seconds), width, height);
		}

		/// <summary>
		/// Decodes synchronously just to read the size; an undecodable file yields a null bitmap
		/// and a 0×0 clip. originalDuration is how long the image is meant to show.
		/// </summary>
		public static Task<MediaClip> CreateFromImageFileAsync(IStorageFile file, TimeSpan originalDuration)
		{
			using var bitmap = SKBitmap.Decode(file.Path);
			return Task.FromResult(new MediaClip(file.Path, true, originalDuration,
				(uint) (bitmap?.Width ?? 0), (uint) (bitmap?.Height ?? 0)));
		}
	}

	internal sealed class BackgroundAudioTrack
	{
		internal readonly string path;

		public double Volume { get; set; } = 1.0;

		private BackgroundAudioTrack(string path, TimeSpan duration)
		{
			this.path = path;
			OriginalDuration = duration;
		}

		public TimeSpan OriginalDuration { get; }
		public TimeSpan TrimTimeFromStart { get; set; }
		public TimeSpan TrimTimeFromEnd { get; set; }
		/// <summary>Offset from the start of the composition at which the track plays.</summary>
		public TimeSpan Delay { get; set; }
		internal TimeSpan trimmedDuration => OriginalDuration - TrimTimeFromStart - TrimTimeFromEnd;

		public static async Task<BackgroundAudioTrack> CreateFromFileAsync(IStorageFile file)
		{
			// Only the length is probed; render seeks into the file with the trims at encode time.
			double seconds = await VLC.duration(new Uri(file.Path));
			return new BackgroundAudioTrack(file.Path, TimeSpan.FromSeconds(seconds));
		}
	}

	internal sealed class MediaOverlay
	{
		public MediaOverlay(MediaClip clip, Rect position, double opacity)
		{
			Clip = clip; Position = position; Opacity = opacity;
		}
		public MediaClip Clip { get; }
		/// <summary>
		/// Measured in output pixels, because draw places it directly on a canvas of the rendered
		/// size.
		/// </summary>
		public Rect Position { get; set; }
		public double Opacity { get; set; }
		/// <summary>Offset from the start of the composition at which the overlay appears.</summary>
		public TimeSpan Delay { get; set; }
	}

	internal sealed class MediaOverlayLayer
	{
		public IList<MediaOverlay> Overlays { get; } = new List<MediaOverlay>();
	}

	/// <summary>
	/// Joins clips end to end, lays overlays over them and mixes the clips' sound with background audio, rendered with FFmpeg. Each clip
	/// is scaled and padded to the profile's size, or the first clip's, and to the profile's frame rate.
	/// </summary>
	internal sealed class MediaComposition
	{
		public IList<MediaClip> Clips { get; } = new List<MediaClip>();
		public IList<BackgroundAudioTrack> BackgroundAudioTracks { get; } = new List<BackgroundAudioTrack>();
		public IList<MediaOverlayLayer> OverlayLayers { get; } = new List<MediaOverlayLayer>();

		/// <summary>
		/// Counts every clip, image clips and non-positive lengths included, while render's total
		/// counts only non-image clips of positive length, so the two can differ.
		/// </summary>
		public TimeSpan Duration => Clips.Aggregate(TimeSpan.Zero, (total, clip) => total + clip.trimmedDuration);

		/// <summary>
		/// Wraps render in a ProgressOperation, which supplies the cancellation token and progress
		/// sink; only the destination's path is passed on.
		/// </summary>
		public IAsyncOperationWithProgress<TranscodeFailureReason, double> RenderToFileAsync(IStorageFile destination,
			MediaTrimmingPreference trimming, MediaEncodingProfile profile) =>
			new IxvoTia.ProgressOperation<TranscodeFailureReason, double>((cancel, progress) =>
				render(destination.Path, profile, cancel, progress));

		private async Task<TranscodeFailureReason> render(string output, MediaEncodingProfile profile,
			CancellationToken cancel, IProgress<double> progress)
		{
			FFmpeg.Encoders? encoders = FFmpeg.encoders();
			if (encoders == null)
			{
				Log.print("MediaComposition: no ffmpeg with an H.264 or MPEG-4 encoder");
				return TranscodeFailureReason.CodecNotFound;
			}
			// Only non-image clips with positive trimmed length are joined, and their summed
			// seconds become the output length.
			var clips = Clips.Where(clip => !clip.isImage && clip.trimmedDuration > TimeSpan.Zero).ToList();
			if (clips.Count == 0) return TranscodeFailureReason.InvalidProfile;
			double total = clips.Sum(clip => clip.trimmedDuration.TotalSeconds);
			// A positive profile size wins, otherwise the first clip's size is used. For example,
			// a 0 width with a 1281×721 first clip becomes 1280×720 after the & ~1.
			var first = clips[0].GetVideoEncodingProperties();
			// H.264 wants even dimensions.
			int width = (int) (profile.Video?.Width is > 0 ? profile.Video.Width : first.Width) & ~1;
			int height = (int) (profile.Video?.Height is > 0 ? profile.Video.Height : first.Height) & ~1;
			if (width <= 0 || height <= 0) return TranscodeFailureReason.InvalidProfile;
			// The rate is numerator over denominator, e.g. 30000/1001 gives "29.97003". Without a
			// video profile or with a zero numerator it is "30".
			string fps = profile.Video is { FrameRate.Numerator: > 0 } rate ?
				number((double) rate.FrameRate.Numerator / Math.Max(1, rate.FrameRate.Denominator)) : "30";
			// A fresh folder per render keeps concurrent renders apart; everything written in it
			// is removed in the finally block.
			string work = Path.Combine(Path.GetTempPath(), $"mitra-composition-{Guid.NewGuid():N}");
			Directory.CreateDirectory(work);
			try
			{
				var clipList = Path.Combine(work, "clips.ffconcat");
				await File.WriteAllTextAsync(clipList, concat(clips), cancel);
				// -progress pipe:1 asks ffmpeg for progress reports on stdout, and -safe 0 lets
				// the concat list hold absolute paths.
				var arguments = new List<string>
				{
					"-hide_banner", "-nostdin", "-y", "-loglevel", "error",
					"-progress", "pipe:1", "-nostats", "-f", "concat", "-safe", "0", "-i", clipList,
				};
				// Fits each frame inside the target and pads it centred, then forces square pixels
				// and a constant rate. A 1920×1080 source in a 1280×960 frame is scaled to
				// 1280×720 with 120 rows of padding above and below.
				var filters = new global::System.Text.StringBuilder(
					$"[0:v]scale={width}:{height}:force_original_aspect_ratio=decrease,pad={width}:{height}:(ow-iw)/2:(oh-ih)/2,setsar=1,fps={fps}");
				// Next ffmpeg input index: input 0 is the clip list, the overlay list takes 1 if
				// present, and then each background track takes the next index.
				int index = 1;
				var overlays = OverlayLayers.SelectMany(layer => layer.Overlays).ToList();
				if (overlays.Count > 0)
				{
					arguments.AddRange(["-f", "concat", "-safe", "0", "-i",
						flatten(overlays, width, height, total, work, cancel)]);
					// eof_action=repeat keeps the last overlay frame showing if the overlay stream
					// ends before the video.
					filters.Append($"[base];[base][{index}:v]overlay=0:0:eof_action=repeat:format=auto");
					index++;
				}
				filters.Append(",format=yuv420p[video]");
				var audio = BackgroundAudioTracks.Where(track => track.trimmedDuration > TimeSpan.Zero).ToList();
				var mixed = new List<string>();
				// The clips' own sound is mixed in when some clip is heard and the first clip has sound
				// (the probe run fails when it has none); each clip's volume holds over its stretch.
				bool sound = clips.Any(clip => clip.Volume > 0) && await FFmpeg.run(["-hide_banner", "-nostdin", "-loglevel", "error",
					"-f", "concat", "-safe", "0", "-i", clipList, "-map", "0:a:0", "-t", "0", "-f", "null", "-"], total, cancel, progress);
				if (sound)
				{
					// Built from the last clip backwards, so earlier clips nest outside later
					// ones. With clips of 4 s at volume 1 and 6 s at 0.5 (total 10), the result is
					// if(lt(t,4),1,if(lt(t,10),0.5,0)).
					double end = total;
					string volume = "0";
					foreach (var clip in Enumerable.Reverse(clips))
					{
						volume = $"if(lt(t,{number(end)}),{number(clip.Volume)},{volume})";
						end -= clip.trimmedDuration.TotalSeconds;
					}
					// When it is the only sound source it is labelled "audio" directly; otherwise
					// it becomes a0, an input for amix.
					string label = audio.Count == 0 ? "audio" : "a0";
					filters.Append($";[0:a]aresample=48000,volume='{volume}':eval=frame[{label}]");
					mixed.Add(label);
				}
				foreach (var track in audio)
				{
					// Placed before -i, -ss and -t seek into the track and read only its trimmed
					// length.
					arguments.AddRange(["-ss", number(track.TrimTimeFromStart.TotalSeconds),
						"-t", number(track.trimmedDuration.TotalSeconds), "-i", track.path]);
					// A single track without the clips' sound is labelled "audio" directly so it can be
					// mapped without amix; otherwise each gets a label from its input index and amix
					// produces "audio".
					string label = audio.Count == 1 && !sound ? "audio" : $"a{index}";
					// Fractional milliseconds are truncated, and zero or negative delays add no
					// adelay; all=1 delays every channel.
					int delay = (int) track.Delay.TotalMilliseconds;
					filters.Append($";[{index}:a]aresample=48000,volume={number(track.Volume)}" +
						(delay > 0 ? $",adelay={delay}:all=1" : "") + $"[{label}]");
					mixed.Add(label);
					index++;
				}
				// amix divides volume across its inputs unless normalize=0 keeps each track at its own level.
				if (mixed.Count > 1) filters.Append($";{string.Concat(mixed.Select(label => $"[{label}]"))}amix=inputs={mixed.Count}:normalize=0[audio]");
				arguments.AddRange(["-filter_complex", filters.ToString(), "-map", "[video]"]);
				// With no sound sources the output carries no audio stream at all.
				if (mixed.Count > 0) arguments.AddRange(["-map", "[audio]", "-c:a", encoders.audio, "-b:a", "192k"]);
				// -t caps the output at the clips' length even when overlays or background tracks
				// run longer. +faststart puts the index at the front of the MP4.
				arguments.AddRange(["-t", number(total), "-r", fps, .. encoders.video, "-movflags", "+faststart", output]);
				return await FFmpeg.run(arguments, total, cancel, progress) ? TranscodeFailureReason.None : TranscodeFailureReason.Unknown;
			}
			finally
			{
				// Cleanup must not mask the render's result, so an IOException while deleting is
				// ignored.
				try { Directory.Delete(work, recursive: true); } catch (IOException) { }
			}
		}

		/// <summary>Clip list with trims as concat directives.</summary>
		private static string concat(List<MediaClip> clips)
		{
			// outpoint is always written, and inpoint only when the start is trimmed. A 10 s clip
			// trimmed 2 s and 3 s yields inpoint 2 and outpoint 7.
			var text = new global::System.Text.StringBuilder("ffconcat version 1.0\n");
			foreach (var clip in clips)
			{
				text.Append($"file {quote(clip.path)}\n");
				if (clip.TrimTimeFromStart > TimeSpan.Zero) text.Append($"inpoint {number(clip.TrimTimeFromStart.TotalSeconds)}\n");
				text.Append($"outpoint {number((clip.OriginalDuration - clip.TrimTimeFromEnd).TotalSeconds)}\n");
			}
			return text.ToString();
		}

		/// <summary>Draws the overlays into transparent frames, one for each stretch between overlay edges, and
		/// writes a concat list that holds each frame for its stretch.</summary>
		private static string flatten(List<MediaOverlay> overlays, int width, int height, double total,
			string work, CancellationToken cancel)
		{
			// Each overlay's time span is clipped to [0, total]; a delay of -1 s with a 3 s clip
			// gives 0 to 2. Spans left empty are dropped.
			var spans = overlays
				.Select(overlay => (overlay, start: Math.Max(0, overlay.Delay.TotalSeconds),
					end: Math.Min(total, overlay.Delay.TotalSeconds + overlay.Clip.trimmedDuration.TotalSeconds)))
				.Where(span => span.end > span.start).ToList();
			// The SortedSet orders all edges and merges duplicates, so no overlay starts or ends
			// inside a stretch.
			var times = new SortedSet<double>(new[] { 0.0, total }
				.Concat(spans.Select(span => span.start)).Concat(spans.Select(span => span.end)));
			var boundaries = times.Where(time => time <= total).ToArray();
			var images = new Dictionary<string, SKImage>();
			var frames = new Dictionary<string, string>();
			var run = new List<(string frame, double seconds)>();
			try
			{
				for (int i = 0; i + 1 < boundaries.Length; i++)
				{
					cancel.ThrowIfCancellationRequested();
					double start = boundaries[i];
					double duration = boundaries[i + 1] - start;
					if (duration <= 0) continue;
					// Overlays active at the stretch's start stay active through it. The indices
					// keep list order, so later overlays are drawn on top.
					var layers = Enumerable.Range(0, spans.Count).Where(index =>
						spans[index].start <= start && start < spans[index].end).ToList();
					// The key is the set of active overlay indices, such as "0,2", so a recurring
					// set reuses one PNG; an empty key draws a fully transparent frame.
					var state = string.Join(',', layers);
					if (!frames.TryGetValue(state, out var frame))
					{
						frame = Path.Combine(work, $"overlay-{frames.Count}.png");
						draw(layers.Select(index => spans[index].overlay), width, height, frame, images);
						frames[state] = frame;
					}
					// Adjacent stretches showing the same frame merge into one longer entry.
					if (run.Count > 0 && run[^1].frame == frame) run[^1] = (frame, run[^1].seconds + duration);
					else run.Add((frame, duration));
				}
			}
			finally
			{
				// Decoded overlay images are cached across frames and released only after every
				// frame has been drawn.
				foreach (var image in images.Values) image.Dispose();
			}
			var text = new global::System.Text.StringBuilder("ffconcat version 1.0\n");
			foreach (var (frame, held) in run)
				text.Append($"file {quote(frame)}\nduration {number(held)}\n");
			// Lists the last frame again, because the concat demuxer applies a duration to an
			// entry only when another file follows it.
			if (run.Count > 0) text.Append($"file {quote(run[^1].frame)}\n");
			var listing = Path.Combine(work, "overlays.ffconcat");
			File.WriteAllText(listing, text.ToString());
			return listing;
		}

		private static void draw(IEnumerable<MediaOverlay> overlays, int width, int height, string file,
			Dictionary<string, SKImage> images)
		{
			// Transparent, premultiplied RGBA at the output size, so uncovered areas let the video
			// show through.
			using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
			var canvas = surface.Canvas;
			canvas.Clear(SKColors.Transparent);
			foreach (var overlay in overlays)
			{
				if (!images.TryGetValue(overlay.Clip.path, out var image))
				{
					image = SKImage.FromEncodedData(overlay.Clip.path);
					// An overlay whose file cannot be decoded is left out, and the frame is still
					// written.
					if (image == null) continue;
					images[overlay.Clip.path] = image;
				}
				// Opacity is clamped to 0..1 and scaled to alpha; 0.5 gives 128.
				using var paint = new SKPaint { Color = SKColors.White.WithAlpha((byte) Math.Round(255 * Math.Clamp(overlay.Opacity, 0, 1))) };
				var rect = SKRect.Create((float) overlay.Position.X, (float) overlay.Position.Y,
					(float) overlay.Position.Width, (float) overlay.Position.Height);
				// Linear filtering with mipmaps smooths images scaled into their rectangle.
				canvas.DrawImage(image, rect, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
			}
			using var snapshot = surface.Snapshot();
			using var encoded = snapshot.Encode(SKEncodedImageFormat.Png, 100);
			using var saved = File.Create(file);
			encoded.SaveTo(saved);
		}

		/// <summary>Quotes a path for a concat list.</summary>
		private static string quote(string path) => "'" + path.Replace("'", "'\\''") + "'";

		/// <summary>
		/// Invariant culture keeps a '.' decimal point for ffmpeg, with at most six decimals and no
		/// trailing zeros: 2.5 gives "2.5" and 1/3 gives "0.333333".
		/// </summary>
		private static string number(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);
	}
}
