/*
 * Takes over end-of-media handling on a LibVLCSharp player. It finds the handlers already on
 * EndReached through the player's private event manager, removes them, and attaches one that hops
 * to the main dispatch queue. At the end of a track, the current media is rebuilt from its
 * location and played again. Unless a single track is looping, the playback session is then marked
 * Paused, media end is raised and the extension moves to the next track. The extension is held
 * only weakly.
 */
using System.Reflection;
using Uno.Media.Playback;
using LibVLCSharp.Shared;

namespace Acheron
{
    internal static class MediaPlayerEnd
    {
        private static readonly FieldInfo eventManager = typeof(MediaPlayer).GetField("_eventManager", BindingFlags.NonPublic | BindingFlags.Instance);
        public static void replace(IMediaPlayerExtension extension, Windows.Media.Playback.MediaPlayer player, MediaPlayer vlc, System.Func<LibVLC> library)
        {
            object manager = eventManager.GetValue(vlc);
            var existing = manager.GetType().GetField("_mediaPlayerEndReached", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager) as System.EventHandler<System.EventArgs>;
            // Each handler is removed through the public event, so handlers attached earlier no
            // longer fire when a track ends.
            if (existing != null) foreach (System.Delegate subscriber in existing.GetInvocationList()) vlc.EndReached -= (System.EventHandler<System.EventArgs>)subscriber;
            System.WeakReference<IMediaPlayerExtension> weak = new(extension);
            // The callback only queues work, so the player calls run on the main queue; the
            // library is fetched only when a track ends.
            vlc.EndReached += (_, _) => DispatchQueue.main.async(() =>
            {
                if (weak.TryGetTarget(out IMediaPlayerExtension extension)) ended(extension, player, vlc, library());
            });
        }

        private static void ended(IMediaPlayerExtension extension, Windows.Media.Playback.MediaPlayer player, MediaPlayer vlc, LibVLC library)
        {
            // Only a single looping track restarts in place; otherwise the queue moves on.
            bool loopingTrack = extension.IsLoopingEnabled && !extension.IsLoopingAllEnabled;
            string mrl = vlc.Media?.Mrl;
            if (mrl != null)
            {
                // The finished media is disposed before a fresh one for the same location replaces
                // it.
                vlc.Media.Dispose();
                Media track = new(library, mrl, FromType.FromLocation);
                if (loopingTrack) track.AddOption(":no-start-paused");
                System.WeakReference<IMediaPlayerExtension> weak = new(extension);
                // Once parsing finishes, duration and position are announced again, provided the
                // extension still exists.
                track.ParsedChanged += (_, args) =>
                {
                    if (args.ParsedStatus == MediaParsedStatus.Done)
                        DispatchQueue.main.async(() =>
                        {
                            if (!weak.TryGetTarget(out IMediaPlayerExtension extension)) return;
                            extension.Events?.NaturalDurationChanged();
                            extension.Events?.RaisePositionChanged();
                        });
                };
                vlc.Media = track;
                VLC.preparse(track);
                vlc.Play();
            }
            if (loopingTrack) return;
            // Uno 7 keeps the setter internal; the extension that plays the media still reports the state.
            typeof(Windows.Media.Playback.MediaPlaybackSession).GetProperty("PlaybackState")!.SetValue(player.PlaybackSession, Windows.Media.Playback.MediaPlaybackState.Paused);
            extension.Events?.RaiseMediaEnded();
            extension.NextTrack();
        }
    }
}
