/*
 * Keeps one MediaPlayer per media URI and publishes their state as immutable PlayerState snapshots
 * in a dictionary that is replaced, never edited, on each change. All state changes pass through
 * update, which also starts the polling timer while any player is playing and stops it otherwise.
 * Each tick copies the playback position into currentTime and ends a bounded segment once its end
 * time is reached, invoking the snippet completion callback. MediaPlayer events are posted to the
 * main dispatch queue before they touch state. activeURL is the single target of pause(), skips
 * and rate changes, and play pauses the previous active player first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Acheron;
using IxvoTia;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace IxvoTia
{
    /// <summary>
    /// Cross-platform audio playback observer built on Windows.Media.Playback.
    /// </summary>
    public class AudioPlaybackObserver
    {
        /// <summary>
        /// Immutable snapshot for one URI, changed only through `with` copies inside update.
        /// Segment times are in seconds; the completion callback receives currentCallId and
        /// currentSnippetIndex when a segment or the media ends.
        /// </summary>
        public sealed record PlayerState(MediaPlayer player)
        {
            public bool isPlaying { get; init; } = false;
            public double currentTime { get; init; } = 0.0;
            public double duration { get; init; } = 0.0;
            public double? segmentStartTime { get; init; } = null;
            public double? segmentEndTime { get; init; } = null;
            public int? currentSnippetIndex { get; init; } = null;
            public string? currentCallId { get; init; } = null;
            public Action<string, int>? snippetCompletion { get; init; } = null;
            public bool isSeeking { get; init; } = false;
            public bool wasInterruptedWhilePlaying { get; init; } = false;
        }

        /// <summary>
        /// The setter writes playersFlow.value, so only assigning a new dictionary goes through the
        /// published value; changing the returned dictionary in place bypasses it.
        /// </summary>
        public Dictionary<Uri, PlayerState> players
        {
            get => playersFlow.value;
            private set => playersFlow.value = value;
        }

        public Dictionary<string, int> currentPlayingIndices
        {
            get => currentPlayingIndicesFlow.value;
            private set => currentPlayingIndicesFlow.value = value;
        }

        public double playbackRate
        {
            get => playbackRateFlow.value;
            set => playbackRateFlow.value = value;
        }

        /// <summary>
        /// Set by play and playSegment and cleared only by stopAllPlaybacksAndCleanUp; pause()
        /// leaves it set so later skips and rate changes still reach that player.
        /// </summary>
        public Uri? activeURL;

        public readonly Published<Dictionary<Uri, PlayerState>> playersFlow =
            new Published<Dictionary<Uri, PlayerState>>(new Dictionary<Uri, PlayerState>());
        public readonly Published<Dictionary<string, int>> currentPlayingIndicesFlow =
            new Published<Dictionary<string, int>>(new Dictionary<string, int>());
        public readonly Published<double> playbackRateFlow = new Published<double>(1.0);

        private readonly AETimer timeObserver = new AETimer();
        /// <summary>
        /// URIs whose MediaFailed fired; play disposes and rebuilds their players instead of
        /// reusing them.
        /// </summary>
        private readonly HashSet<Uri> failed = new HashSet<Uri>();

        public AudioPlaybackObserver()
        {
            // The timer runs only while some player has isPlaying set, because update starts and
            // stops it after every change.
            timeObserver.configure(0.2, onTimeTick);
        }

        /// <summary>
        /// Unknown URLs are ignored, so late events for a removed player change nothing. After the
        /// copy-and-replace, the timer is re-evaluated; for example, pausing the last playing
        /// player stops it.
        /// </summary>
        private void update(Uri url, Func<PlayerState, PlayerState> transform)
        {
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;

            players = new Dictionary<Uri, PlayerState>(players)
            {
                [url] = transform(state)
            };
            if (players.Values.Any(player => player.isPlaying))
                timeObserver.start();
            else timeObserver.stop();
        }

        public int? currentPlayingIndex(string callId)
        {
            if (!currentPlayingIndices.TryGetValue(callId, out var value))
                return null;
            return value;
        }

        /// <summary>
        /// A null index removes the entry, so currentPlayingIndex then returns null; the dictionary
        /// is copied and reassigned rather than edited.
        /// </summary>
        public void setCurrentPlayingIndex(string callId, int? index)
        {
            var updated = new Dictionary<string, int>(currentPlayingIndices);
            if (index is int value)
                updated[callId] = value;
            else updated.Remove(callId);
            currentPlayingIndices = updated;
        }

        /// <summary>
        /// Does nothing for a URL that already has a player. AutoPlay is off, so nothing sounds
        /// until play. The handlers reach state only through update, so they do nothing once the
        /// entry is gone.
        /// </summary>
        public void prepare(Uri url)
        {
            if (players.ContainsKey(url)) return;

            var newPlayer = new MediaPlayer { AutoPlay = false };
            newPlayer.Source = MediaSource.CreateFromUri(url);

            newPlayer.MediaOpened += (_, _) => DispatchQueue.main.@async(() =>
            {
                // A non-finite NaturalDuration is stored as 0.0, which also makes skipForward10
                // clamp to 0.
                double duration = newPlayer.PlaybackSession.NaturalDuration.TotalSeconds;
                update(url, state => state with
                {
                    duration = double.IsFinite(duration) ? duration : 0.0
                });
            });

            newPlayer.MediaFailed += (_, _) => DispatchQueue.main.@async(() =>
            {
                failed.Add(url);
                update(url, state => state with
                {
                    duration = 0.0,
                    isPlaying = false
                });
            });

            newPlayer.MediaEnded += (_, _) => DispatchQueue.main.@async(() =>
            {
                playerDidFinish(url);
            });

            // Clears a stale failure mark before the fresh player is registered.
            failed.Remove(url);
            players = new Dictionary<Uri, PlayerState>(players)
            {
                [url] = new PlayerState(newPlayer)
            };
        }

        public void play(Uri url)
        {
            pauseActiveIfNeeded(url);

            // A failed player is disposed and removed so that prepare below builds a new
            // MediaPlayer instead of returning early.
            if (failed.Contains(url))
            {
                var failedState = players.GetValueOrDefault(url);
                if (failedState is not null)
                {
                    failedState.player.Dispose();
                    players = players
                        .Where(entry => entry.Key != url)
                        .ToDictionary(entry => entry.Key, entry => entry.Value);
                }
            }
            prepare(url);

            PlayerState? player = players.GetValueOrDefault(url);
            // An already-playing player is left alone. The rate is applied on every start because
            // setPlaybackRate changes only a player that is playing.
            if (player is not null && !player.isPlaying)
            {
                configureAudioSession();
                player.player.PlaybackSession.PlaybackRate = playbackRate;
                player.player.Play();
                update(url, current => current with
                {
                    isPlaying = true,
                    wasInterruptedWhilePlaying = false
                });
            }

            activeURL = url;
        }

        public void playSegment(
            Uri url,
            double start,
            double end,
            string callId,
            int? snippetIndex = null,
            Action<string, int>? onSnippetCompletion = null)
        {
            // play creates the player if needed, so the lookup below normally finds it. isSeeking
            // keeps the ticker from testing a stale position against the new end; for segment
            // 12–15 the position jumps to 12 and a tick at 15 or later ends it.
            play(url);
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;

            MediaPlayer player = state.player;
            update(url, current => current with
            {
                segmentStartTime = start,
                segmentEndTime = end,
                currentSnippetIndex = snippetIndex,
                currentCallId = callId,
                snippetCompletion = onSnippetCompletion,
                isPlaying = true,
                isSeeking = true
            });
            activeURL = url;

            player.PlaybackSession.Position = TimeSpan.FromSeconds(start);
            // Playback restarts on a later main-queue turn, after the new position was set, and
            // isSeeking is cleared there.
            DispatchQueue.main.@async(() => {
                update(url, current => current with { isSeeking = false });
                configureAudioSession();
                player.PlaybackSession.PlaybackRate = playbackRate;
                player.Play();
            });
        }

        /// <summary>
        /// Pauses activeURL's player and releases the audio session; does nothing when no URL is
        /// active or it has no player.
        /// </summary>
        public void pause()
        {
            Uri? url = activeURL;
            if (url is null) return;
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is not null)
            {
                state.player.Pause();
                update(url, current => current with { isPlaying = false });
                configureForStop();
            }
        }

        /// <summary>
        /// Same as pause() but for a given URL; activeURL is not changed.
        /// </summary>
        public void pause(Uri url)
        {
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;
            state.player.Pause();
            update(url, current => current with { isPlaying = false });
            configureForStop();
        }

        public void seek(Uri url, double to)
        {
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null)
                return;
            MediaPlayer player = state.player;
            // While isSeeking is set the ticker only copies the position. The queued step records
            // the target as currentTime and resumes only if the state still says playing.
            update(url, current => current with { isSeeking = true });
            player.PlaybackSession.Position = TimeSpan.FromSeconds(to);

            DispatchQueue.main.@async(() => {
                update(url, current => current with { isSeeking = false, currentTime = to });
                if (players.GetValueOrDefault(url)?.isPlaying == true)
                {
                    configureAudioSession();
                    player.PlaybackSession.PlaybackRate = playbackRate;
                    player.Play();
                }
            });
        }

        public void seek(double to, Uri @for) => seek(@for, to);

        public void seekToStart(Uri @for) => seek(@for, 0.0);

        public MediaPlayer? getPlayer(Uri? @for)
        {
            if (@for is null) return null;
            return players.GetValueOrDefault(@for)?.player;
        }

        /// <summary>
        /// Every player is paused and disposed. No snippet completion is invoked, and
        /// currentPlayingIndices and playbackRate are kept.
        /// </summary>
        public void stopAllPlaybacksAndCleanUp()
        {
            foreach (PlayerState state in players.Values)
            {
                state.player.Pause();
                state.player.Dispose();
            }
            players = new Dictionary<Uri, PlayerState>();
            failed.Clear();
            activeURL = null;
            timeObserver.stop();
            configureForStop();
        }

        public void skipForward10()
        {
            Uri? url = activeURL;
            if (url is null) return;
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;
            double current = state.player.PlaybackSession.Position.TotalSeconds;
            // Clamped to the stored duration: at 95 s with duration 100 it seeks to 100; with
            // duration 0 it seeks to 0.
            seek(url, Math.Min(current + 10.0, state.duration));
        }

        public void skipBackward10()
        {
            Uri? url = activeURL;
            if (url is null) return;
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;
            double current = state.player.PlaybackSession.Position.TotalSeconds;
            // Clamped at zero: from 4 s it seeks to 0 rather than -6.
            seek(url, Math.Max(current - 10.0, 0.0));
        }

        public void setPlaybackRate(double rate)
        {
            // Stored even with no active player so the next play or segment applies it.
            playbackRate = rate;
            Uri? url = activeURL;
            if (url is null) return;
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;
            if (state.isPlaying)
                state.player.PlaybackSession.PlaybackRate = playbackRate;
            // The identity transform republishes players and re-checks the timer without changing
            // any field.
            update(url, current => current);
        }

        public PlayerState? playerState(Uri url) => players.GetValueOrDefault(url);

        private void onTimeTick()
        {
            // Iterates a snapshot taken once, since update replaces players inside the loop; each
            // state is the value from that snapshot.
            foreach (var (url, state) in players.ToList())
            {
                MediaPlaybackSession session = state.player.PlaybackSession;
                double time = session.Position.TotalSeconds;

                if (state.isSeeking)
                {
                    update(url, current => current with { currentTime = time });
                    continue;
                }

                // Both bounds must be set; the segment ends once the position reaches or passes
                // the end time.
                if (state.segmentStartTime is double _
                    && state.segmentEndTime is double end
                    && time >= end)
                {
                    // The completion callback runs after the snippet fields are cleared, with the
                    // call id and index the snippet was started with, so a segment it starts on
                    // the same media is kept.
                    state.player.Pause();
                    update(url, current => current with
                    {
                        currentTime = time,
                        isPlaying = false,
                        segmentStartTime = null,
                        segmentEndTime = null,
                        currentSnippetIndex = null,
                        currentCallId = null
                    });
                    configureForStop();
                    if (state.currentSnippetIndex is int idx
                        && state.currentCallId is string callId)
                    {
                        state.snippetCompletion?.Invoke(callId, idx);
                    }
                    continue;
                }

                // Normal playback: only the position is copied.
                update(url, current => current with { currentTime = time });
            }
        }

        /// <summary>
        /// Pauses the previous active player without releasing the audio session, since play claims
        /// it right after.
        /// </summary>
        private void pauseActiveIfNeeded(Uri url)
        {
            Uri? active = activeURL;
            if (active is null || active == url) return;
            PlayerState? state = players.GetValueOrDefault(active);
            if (state is not null)
            {
                state.player.Pause();
                update(active, current => current with { isPlaying = false });
            }
        }

        /// <summary>
        /// On natural end the position returns to zero and segment fields are cleared; the callback
        /// uses the call id and index read from the state captured before that update.
        /// </summary>
        private void playerDidFinish(Uri url)
        {
            PlayerState? state = players.GetValueOrDefault(url);
            if (state is null) return;

            state.player.PlaybackSession.Position = TimeSpan.Zero;

            update(url, current => current with
            {
                currentTime = 0.0,
                isPlaying = false,
                currentSnippetIndex = null,
                currentCallId = null,
                segmentStartTime = null,
                segmentEndTime = null
            });
            configureForStop();

            if (state.currentSnippetIndex is int idx
                && state.currentCallId is string callId)
            {
                state.snippetCompletion?.Invoke(callId, idx);
            }
        }

        /// <summary>
        /// Claims the recordingPlayback intent; configureForStop releases the same intent, and
        /// pause, segment end and media end call it.
        /// </summary>
        private void configureAudioSession()
        {
            Observers.audio.claim(AudioObserver.Intent.recordingPlayback, null);
        }

        private void configureForStop()
        {
            Observers.audio.release(AudioObserver.Intent.recordingPlayback, null);
        }
    }
}
