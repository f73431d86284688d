/*
 * Plays one audio file through a MediaPlayer that does not start on its own; play starts it and
 * stop pauses and disposes it. End and failure events call onFinished on the main queue, with true
 * when playback finished and false when it failed.
 */
namespace Acheron;

public class AudioPlayer {
	readonly Windows.Media.Playback.MediaPlayer player = new() { AutoPlay = false };

	public AudioPlayer(string path) {
		this.player.Source = Windows.Media.Core.MediaSource.CreateFromUri(new Uri(Path.GetFullPath(path)));
		this.player.MediaEnded += (_, _) => { DispatchQueue.main.@async(() => this.onFinished?.Invoke(true)); };
		this.player.MediaFailed += (_, _) => { DispatchQueue.main.@async(() => this.onFinished?.Invoke(false)); };
	}

	public Action<bool>? onFinished;

	public bool isPlaying => this.player.PlaybackSession.PlaybackState == Windows.Media.Playback.MediaPlaybackState.Playing;

	public double duration => this.player.PlaybackSession.NaturalDuration.TotalSeconds;

	public bool play() {
		this.player.Play();
		return true;
	}

	public void stop() {
		this.player.Pause();
		this.player.Dispose();
	}
}
