/*
 * VideoView plays a muted, looping MP4 from assets/videos under the app's base directory. Views
 * created with sharesPlayer share one static MediaPlayer and a count of live sharing views.
 * Switching the video on one sharing view switches it for all of them. Each view needs one
 * teardown call: a sharing view decrements the count and pauses the shared player when the count
 * reaches zero, while a view with its own player pauses and disposes it.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace IxvoTia;

public class VideoView : AEView {
    static MediaPlayer? sharedPlayer;
    static string? sharedVideoName;
    static int liveCount;

    private readonly bool sharesPlayer;
    private string videoName;
    readonly MediaPlayerElement element = new MediaPlayerElement {
        Stretch = Stretch.UniformToFill,
        AreTransportControlsEnabled = false,
        IsHitTestVisible = false
    };

    public readonly MediaPlayer player;
    bool _frozen;
    public bool frozen {
        get => _frozen;
        set {
            if (_frozen == value) return;
            _frozen = value;
            // Rewinds on both freeze and unfreeze, so unfreezing restarts the video from the
            // start.
            player.PlaybackSession.Position = TimeSpan.Zero;
            if (value) player.Pause();
            else player.Play();
        }
    }

    static string path(string name) => System.IO.Path.Combine(AppContext.BaseDirectory, "assets", "videos", name + ".mp4");

    public VideoView(string name, bool sharesPlayer = true) {
        this.sharesPlayer = sharesPlayer;
        videoName = name;
        if (sharesPlayer) liveCount++;
        // Reuses the shared player and replaces its source only when the name differs, so other
        // sharing views keep playing without restarting.
        if (sharesPlayer && sharedPlayer != null) {
            player = sharedPlayer;
            if (sharedVideoName != name) {
                player.Source = MediaSource.CreateFromUri(new Uri(path(name)));
                sharedVideoName = name;
            }
        } else {
            player = new MediaPlayer {
                IsMuted = true,
                IsLoopingEnabled = true,
                Source = MediaSource.CreateFromUri(new Uri(path(name)))
            };
            if (sharesPlayer) {
                // The first sharing view creates and publishes the player.
                sharedPlayer = player;
                sharedVideoName = name;
            }
        }
        MediaPlayerElementAcheron.attach(element, player);
        this.addSubview(element);
        // frozen is still false here, so playback starts at once.
        resume();
    }

    public void teardown() {
        element.SetMediaPlayer(null);
        if (sharesPlayer) {
            liveCount--;
            // The shared player is paused but kept, so the next sharing view reuses it.
            if (liveCount == 0) player.Pause();
        } else {
            player.Pause();
            player.Dispose();
        }
    }

    public void loadVideo(string name) {
        // Sharing views compare with the shared name, because another view may have changed the
        // source since this one loaded.
        if (name == (sharesPlayer ? sharedVideoName : videoName)) return;
        player.Source = MediaSource.CreateFromUri(new Uri(path(name)));
        videoName = name;
        if (sharesPlayer) sharedVideoName = name;
        if (!frozen) player.Play();
    }

    public void resume() {
        if (frozen) return;
        player.Play();
    }

    public override void layoutSubviews() {
        element.topLeft(0, 0, this.width, this.height);
    }
}
