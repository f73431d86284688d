/*
 * Runs a single MediaPlayer for inline audio clips and publishes its URL, identity, playing state,
 * position and duration as observable values. play, seek and toggle first check whether the
 * requested url/identity is the current one; if not, load disposes the old player and builds a new
 * one before acting. While playing, a 0.05-second timer copies the playback position into
 * currentTime. MediaOpened and MediaEnded handlers hop to the main queue and ignore events from a
 * player that has since been replaced. play claims the recordingPlayback intent on
 * Observers.audio, and pausing, finishing or replacing a playing player releases it.
 */
using Acheron;
using System;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace IxvoTia;

/// <summary>Shared audio player — only one URL plays at a time.</summary>
public class InlineAudioObserver
{
    public readonly Published<Uri?> currentURLFlow = new(null);
    public readonly Published<string?> currentIdentityFlow = new(null);
    public readonly Published<bool> isPlayingFlow = new(false);
    public readonly Published<double> currentTimeFlow = new(0);
    public readonly Published<double> durationFlow = new(0);
    public Uri? currentURL { get => currentURLFlow.value; private set => currentURLFlow.value = value; }
    public string? currentIdentity { get => currentIdentityFlow.value; private set => currentIdentityFlow.value = value; }
    public bool isPlaying { get => isPlayingFlow.value; private set => isPlayingFlow.value = value; }
    public double currentTime { get => currentTimeFlow.value; private set => currentTimeFlow.value = value; }
    public double duration { get => durationFlow.value; private set => durationFlow.value = value; }
    /// <summary>
    /// Ticks every 0.05 s only between start and stop. Each tick samples the player's position into
    /// currentTime.
    /// </summary>
    private readonly AETimer timeObserver = new();
    private MediaPlayer? player;

    public InlineAudioObserver()
    {
        timeObserver.configure(interval: 0.05, closure: () =>
        {
            if (player is not null)
            {
                currentTime = player.PlaybackSession.Position.TotalSeconds;
            }
        });
    }

    public bool isActive(Uri url, string? identity = null) => isCurrent(url, identity);

    public bool isPlayingURL(Uri url, string? identity = null) => isCurrent(url, identity) && isPlaying;

    /// <summary>
    /// Returns the played fraction. For example, currentTime 15 with duration 60 gives 0.25. It is
    /// 0 when another URL is loaded or the duration is still unknown. This method and the two below
    /// compare the URL only, not the identity.
    /// </summary>
    public double progress(Uri url) => currentURL != url || duration <= 0 ? 0 : currentTime / duration;

    public double currentTimeFor(Uri url) => currentURL == url ? currentTime : 0;

    public double durationFor(Uri url) => currentURL == url ? duration : 0;

    /// <summary>
    /// When both identities are non-null, they alone decide. For example, the same URL with a
    /// different identity is not current, so play reloads it as a separate clip. Otherwise URL
    /// equality decides.
    /// </summary>
    private bool isCurrent(Uri url, string? identity) =>
        identity is not null && currentIdentity is not null
            ? identity == currentIdentity
            : currentURL == url;

    public void play(Uri url, string? identity = null)
    {
        if (!isCurrent(url, identity))
        {
            load(url, identity);
        }
        // The claim comes before Play so the shared audio owner knows playback is starting. A
        // later pause or the end of the clip releases it.
        Observers.audio.claim(AudioObserver.Intent.recordingPlayback);
        player?.Play();
        isPlaying = true;
        timeObserver.start();
    }

    public void pause()
    {
        if (player is null)
        {
            return;
        }
        player.Pause();
        isPlaying = false;
        timeObserver.stop();
        Observers.audio.release(AudioObserver.Intent.recordingPlayback);
    }

    public void toggle(Uri url, string? identity = null)
    {
        if (isCurrent(url, identity) && isPlaying)
        {
            pause();
            return;
        }
        play(url, identity);
    }

    /// <summary>
    /// `to` is a fraction of the duration: 0.5 on a 120 s clip seeks to 60 s.
    /// </summary>
    public void seek(Uri url, double to, string? identity = null)
    {
        if (!isCurrent(url, identity))
        {
            load(url, identity);
        }
        // Right after a load, duration has been reset to 0 and stays 0 until MediaOpened fires. In
        // that window the seek is dropped rather than aimed at an unknown length.
        if (duration <= 0 || player is null)
        {
            return;
        }
        var time = to * duration;
        player.PlaybackSession.Position = TimeSpan.FromSeconds(time);
        currentTime = time;
    }

    private void load(Uri url, string? identity)
    {
        // cleanupPlayer releases the audio claim only if a clip was playing, matching the claim
        // made in play. It also leaves isPlaying false, so the play that follows claims again.
        cleanupPlayer();
        currentURL = url;
        currentIdentity = identity;
        duration = 0;
        currentTime = 0;
        setupPlayer(url: url);
    }

    private void setupPlayer(Uri url)
    {
        var player = new MediaPlayer
        {
            AutoPlay = false,
            Source = MediaSource.CreateFromUri(url),
        };
        // The field is set before the handlers are attached, so the identity checks below compare
        // against this new instance.
        this.player = player;
        player.MediaOpened += (_, _) =>
            DispatchQueue.main.async(() =>
            {
                // Events from a player that a later load has already replaced are ignored, so they
                // can't overwrite the new clip's duration.
                if (this.player != player)
                {
                    return;
                }
                var d = player.PlaybackSession.NaturalDuration.TotalSeconds;
                // A non-finite duration is stored as 0, which keeps progress at 0 and seek
                // disabled.
                duration = double.IsFinite(d) ? d : 0;
            });
        player.MediaEnded += (_, _) =>
            DispatchQueue.main.async(() =>
            {
                if (this.player == player)
                {
                    playerDidFinish();
                }
            });
    }

    private void playerDidFinish()
    {
        if (player is not null)
        {
            // The position is rewound so the next play starts from the beginning. currentTime is
            // zeroed to match.
            player.PlaybackSession.Position = TimeSpan.Zero;
        }
        currentTime = 0;
        isPlaying = false;
        timeObserver.stop();
        Observers.audio.release(AudioObserver.Intent.recordingPlayback);
    }

    private void cleanupPlayer()
    {
        if (isPlaying)
        {
            Observers.audio.release(AudioObserver.Intent.recordingPlayback);
        }
        timeObserver.stop();
        player?.Pause();
        player?.Dispose();
        player = null;
        isPlaying = false;
    }
}
