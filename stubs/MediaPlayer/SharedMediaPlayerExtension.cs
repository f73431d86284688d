// Stand-in for Uno Platform's X11 media player extension (package Uno.WinUI.MediaPlayer.Skia.X11, assembly
// Uno.UI.MediaPlayer.X11), which the package registry here does not serve. Acheron's LinuxHost builds the engine of
// every Windows.Media.Playback.MediaPlayer from this type by reflection (its constructor taking the owning player,
// the non-public VlcPlayer property and the static _vlc field) and registers it as Uno's IMediaPlayerExtension.
// It plays through LibVLC (LibVLCSharp on the system's libvlc5). LibVLC starts every media paused
// (--start-paused), so a new source is opened at once: it reports opened and its duration, and shows its first
// frame, before Play.
using LibVLCSharp.Shared;
using Uno.Media.Playback;
using Uno.UI.Dispatching;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Uno.UI.MediaPlayer.Skia.X11;

internal sealed class SharedMediaPlayerExtension : IMediaPlayerExtension
{
	// One LibVLC for every player, made by the first.
	static LibVLC _vlc;

	readonly Windows.Media.Playback.MediaPlayer player;
	LibVLCSharp.Shared.Media media;
	bool disposed;
	// Set while Uno's session reads the position back, so that its write is not taken for a seek.
	bool reporting;

	internal LibVLCSharp.Shared.MediaPlayer VlcPlayer { get; }

	public SharedMediaPlayerExtension(Windows.Media.Playback.MediaPlayer player)
	{
		this.player = player;
		_vlc ??= new LibVLC("--start-paused", "--no-video-title-show");
		VlcPlayer = new LibVLCSharp.Shared.MediaPlayer(_vlc);
		VlcPlayer.Opening += (_, _) => state(MediaPlaybackState.Opening);
		VlcPlayer.Playing += (_, _) => state(MediaPlaybackState.Playing);
		VlcPlayer.Paused += (_, _) => state(MediaPlaybackState.Paused);
		VlcPlayer.EncounteredError += (_, _) => post(() =>
		{
			player.PlaybackSession.PlaybackState = MediaPlaybackState.None;
			Events?.RaiseMediaFailed(MediaPlayerError.Unknown, "LibVLC could not play " + media?.Mrl, null);
		});
		VlcPlayer.EndReached += (_, _) => post(ended);
		VlcPlayer.LengthChanged += (_, _) => post(() => Events?.NaturalDurationChanged());
		VlcPlayer.TimeChanged += (_, _) => post(() =>
		{
			reporting = true;
			Events?.RaisePositionChanged();
			reporting = false;
		});
		// The session's rate is the playback speed the program sets.
		player.PlaybackSession.PlaybackRateChanged += (session, _) => VlcPlayer.SetRate((float)session.PlaybackRate);
	}

	// LibVLC raises its events on its own threads; Uno's player is touched on the UI thread only, and not once disposed.
	void post(Action action) => NativeDispatcher.Main.Enqueue(() =>
	{
		if (!disposed) action();
	});

	void state(MediaPlaybackState state) => post(() =>
	{
		player.PlaybackSession.PlaybackState = state;
		Events?.RaiseCurrentStateChanged();
	});

	void open(Uri uri)
	{
		var next = uri is null ? null : new LibVLCSharp.Shared.Media(_vlc, uri);
		if (next is not null)
			next.ParsedChanged += (_, args) =>
			{
				if (args.ParsedStatus == MediaParsedStatus.Done)
					post(() =>
					{
						// A source replaced meanwhile has nothing to report.
						if (media != next) return;
						Events?.NaturalDurationChanged();
						Events?.RaiseNaturalVideoDimensionChanged();
						Events?.RaiseMediaOpened();
					});
			};
		load(next);
	}

	// Playing under --start-paused only opens the media, paused at its start.
	void load(LibVLCSharp.Shared.Media next)
	{
		media?.Dispose();
		media = next;
		VlcPlayer.Media = next;
		if (next is not null) VlcPlayer.Play();
	}

	// An ended media plays no more: it is loaded again, paused at its start, or playing on when it loops.
	void ended()
	{
		var again = new LibVLCSharp.Shared.Media(_vlc, media.Mrl, FromType.FromLocation);
		if (IsLoopingEnabled) again.AddOption(":no-start-paused");
		load(again);
		if (IsLoopingEnabled) return;
		player.PlaybackSession.PlaybackState = MediaPlaybackState.Paused;
		Events?.RaiseMediaEnded();
	}

	public IMediaPlayerEventsExtension Events { get; set; }

	public double PlaybackRate
	{
		get => VlcPlayer.Rate;
		set
		{
			VlcPlayer.SetRate((float)value);
			Events?.RaiseMediaPlayerRateChanged(value);
		}
	}

	public bool IsLoopingEnabled { get; set; }

	public bool IsLoopingAllEnabled { get; set; }

	public MediaPlayerState CurrentState => VlcPlayer.State switch
	{
		VLCState.Opening => MediaPlayerState.Opening,
		VLCState.Buffering => MediaPlayerState.Buffering,
		VLCState.Playing => MediaPlayerState.Playing,
		VLCState.Paused => MediaPlayerState.Paused,
		VLCState.Stopped or VLCState.Ended => MediaPlayerState.Stopped,
		_ => MediaPlayerState.Closed,
	};

	public TimeSpan NaturalDuration => TimeSpan.FromMilliseconds(Math.Max(0, media?.Duration ?? 0));

	public bool IsProtected => false;

	public double BufferingProgress => 0;

	public bool CanPause => VlcPlayer.CanPause;

	public bool CanSeek => VlcPlayer.IsSeekable;

	public MediaPlayerAudioDeviceType AudioDeviceType { get; set; }

	public MediaPlayerAudioCategory AudioCategory { get; set; }

	public TimeSpan TimelineControllerPositionOffset { get; set; }

	public bool RealTimePlayback { get; set; }

	public double AudioBalance { get; set; }

	public TimeSpan Position
	{
		get => disposed ? TimeSpan.Zero : TimeSpan.FromMilliseconds(Math.Max(0, VlcPlayer.Time));
		set
		{
			if (!reporting && !disposed) VlcPlayer.Time = (long)value.TotalMilliseconds;
		}
	}

	public bool? IsVideo => media?.Tracks.Any(track => track.TrackType == TrackType.Video);

	public void SetTransportControlsBounds(Rect bounds) { }

	public void SetUriSource(Uri uri) => open(uri);

	public void SetFileSource(IStorageFile file) => open(new Uri(file.Path));

	public void SetStreamSource(IRandomAccessStream stream) { }

	public void SetMediaSource(IMediaSource source) { }

	public void StepForwardOneFrame() => VlcPlayer.NextFrame();

	// LibVLC steps forward only.
	public void StepBackwardOneFrame() { }

	public void SetSurfaceSize(Size size) { }

	public void Play() => VlcPlayer.Play();

	public void Pause() => VlcPlayer.SetPause(true);

	// Back to the start, paused; the media stays open.
	public void Stop()
	{
		VlcPlayer.SetPause(true);
		VlcPlayer.Time = 0;
	}

	public void InitializeSource() => open(player.Source switch
	{
		MediaSource source => source.Uri,
		MediaPlaybackItem item => item.Source.Uri,
		_ => null,
	});

	public void ToggleMute() => VlcPlayer.Mute = player.IsMuted;

	public void OnVolumeChanged() => VlcPlayer.Volume = (int)Math.Round(player.Volume * 100);

	public void Initialize() { }

	public void OnOptionChanged(string name, object value) { }

	public void PreviousTrack() { }

	public void NextTrack() { }

	// Stopped at once, released only after the work already queued for the UI thread, which may still read the player.
	public void Dispose()
	{
		if (disposed) return;
		disposed = true;
		VlcPlayer.Stop();
		NativeDispatcher.Main.Enqueue(() =>
		{
			VlcPlayer.Dispose();
			media?.Dispose();
			media = null;
		});
	}
}
