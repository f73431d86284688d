
using Microsoft.UI.Xaml.Controls;
using Windows.Media.Playback;

namespace Acheron;

public static class MediaPlayerElementAcheron
{
	// Hands the element a player. A player other than the current one is installed only after
	// the element has been cleared and given the new player's source.
	public static void attach(this MediaPlayerElement element, MediaPlayer player) {
		// A null player skips this branch and goes straight to clearing the element; re-attaching
		// the current player only re-sets it.
		if (player != null && element.MediaPlayer != player) {
			element.SetMediaPlayer(null);
			element.Source = player.Source;
		}
		element.SetMediaPlayer(player);
	}

	// Detaches the element's player, then disposes it.
	public static void release(this MediaPlayerElement element) {
		// Read before detaching, because the element's player is null afterwards; disposal comes
		// last so the element never holds a disposed player.
		MediaPlayer player = element.MediaPlayer;
		element.SetMediaPlayer(null);
		player?.Dispose();
	}
}
