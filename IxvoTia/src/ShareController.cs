/*
 * Prepares a shareable video for one call and drives its in-app preview. start claims the shared
 * audio session. If the call has a recording, it signs the recording URL, downloads it to a temp
 * file and exports a video with that audio; if not, it exports a video without audio. When the
 * player opens the result, the video's duration sets the trim range, the main audio is paused and
 * its position carried into the preview, and position events loop playback inside the trim range.
 * share either presents the full export or re-exports the trimmed span, and cleanup cancels work,
 * disposes the player, releases the audio claim and may resume the main audio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Acheron;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace IxvoTia
{
    /// Handles video export, preview playback, and sharing for a single call.
    public class ShareController
    {
        /// <summary>
        /// Optional view; every UI call below goes through a null-conditional, so the controller
        /// keeps working while no view is attached.
        /// </summary>
        public ShareViewController vc;

        /// <summary>
        /// Replaced on each finishVideoSetup; null until the first export finishes and again after
        /// cleanup.
        /// </summary>
        public MediaPlayer player { get; private set; }
        public Uri videoURL { get; private set; }
        /// <summary>
        /// Untrimmed export; share copies it back into videoURL, which a trimmed export may have
        /// overwritten.
        /// </summary>
        public Uri originalVideoURL { get; private set; }
        public double videoDuration { get; private set; }
        /// <summary>
        /// Preview playhead in seconds, written by seekTo, positionChanged and the MediaOpened
        /// handler.
        /// </summary>
        public double currentTime { get; private set; }

        private readonly ConversationStruct call;
        private readonly List<Redaction> redactions;
        private readonly string titleOverride;
        /// <summary>
        /// Token source of the download in flight, kept so cleanup can cancel it.
        /// </summary>
        private CancellationTokenSource downloadTask;
        /// <summary>
        /// Downloaded recording on disk, reused by exportTrimmedVideo so trimming needs no second
        /// download; null when the call has no recording.
        /// </summary>
        private Uri localAudioURL;
        private Uri resolvedRecordingURL;
        /// <summary>
        /// Captured when the preview opens, and read by cleanup to decide whether the main audio
        /// resumes.
        /// </summary>
        private bool wasMainAudioPlaying;

        public ShareController(ConversationStruct call, List<Redaction> redactions = null, string titleOverride = null)
        {
            this.call = call;
            // A null list becomes an empty one, so later code never has to check redactions for
            // null.
            this.redactions = redactions ?? new List<Redaction>();
            this.titleOverride = titleOverride;
        }

        public void start()
        {
            activatePlaybackSession();

            if (hasRecording)
            {
                startRecordingPipeline();
            }
            else
            {
                exportVideo(null);
            }
        }

        private bool isPlaying
        {
            get
            {
                // With no player the comparison is between null and Playing, which gives false.
                return player?.PlaybackSession.PlaybackState == MediaPlaybackState.Playing;
            }
        }

        public void togglePlayback()
        {
            if (player == null) return;
            if (isPlaying)
            {
                player.Pause();
                vc?.updatePlayButton(false);
            }
            else
            {
                // Restart when playhead is outside the trim range
                if (currentTime < trimRange.start || currentTime >= trimRange.end)
                {
                    seekTo(trimRange.start);
                }
                player.Play();
                vc?.updatePlayButton(true);
            }
        }

        public void seekTo(double time)
        {
            // Example: with a range of 2 to 10, a time of 12 clamps to 10 and -1 clamps to 2;
            // currentTime is updated even when no player exists yet.
            double clamped = Math.Max(trimRange.start, Math.Min(trimRange.end, time));
            if (player != null)
            {
                player.PlaybackSession.Position = TimeSpan.FromSeconds(clamped);
            }
            currentTime = clamped;
        }

        public void share()
        {
            if (isTrimmed)
            {
                // The trimmed export presents the share sheet from its own completion, so nothing
                // more happens here.
                exportTrimmedVideo();
                return;
            }

            if (originalVideoURL != null)
            {
                videoURL = originalVideoURL;
            }

            if (videoURL != null)
            {
                vc?.presentShareSheet(videoURL);
            }
        }

        public void cleanup()
        {
            ShareVideoExporter.exporter?.Cancel();
            downloadTask?.Cancel();

            // Handlers are detached before pausing and disposing, so no late position event
            // touches a dead session.
            removeTimeObserver();

            // Read before Pause, because after it isPlaying is always false.
            bool wasPlaying = isPlaying;
            player?.Pause();

            if (vc != null) vc.player = null;
            player?.Dispose();
            player = null;

            Observers.audio.release(AudioObserver.Intent.sharePreview);
            if (wasPlaying)
            {
                resumeMainAudioIfNeeded();
            }
        }

        // MARK: - Trim range

        public class TrimRange
        {
            /// <summary>
            /// Bounds in seconds; end stays 0 until the MediaOpened handler sets it to the video's
            /// duration.
            /// </summary>
            public double start = 0;
            public double end = 0;
        }

        public TrimRange trimRange = new TrimRange();

        public bool isTrimmed
        {
            get
            {
                // Example: with a duration of 30, a range of 0 to 30 is untrimmed and 0 to 25 is
                // trimmed; before the media opens both values are 0, so it is false.
                return trimRange.start > 0 || trimRange.end < videoDuration;
            }
        }

        private AudioPlaybackObserver mainAudioManager
        {
            get { return Observers.audioPlayback; }
        }

        private Uri mainRecordingURL
        {
            get
            {
                string recording = call.body.recording;
                // Cached media URL of the call's recording, used as the key to query, seek and
                // play the main audio player.
                return recording != null ? DaltaliaAPI.cachedMediaURL(recording) : null;
            }
        }


        private string contactName
        {
            get
            {
                return new Call(call, false).resolvedName;
            }
        }

        private string contactShortName
        {
            get
            {
                // Null separators split on whitespace and empties are dropped; "Anna Maria de la
                // Cruz Lopez" has six words and becomes "Anna Maria de la Cruz...".
                string[] components = contactName.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                return string.Join(" ", components.Take(5)) + (components.Length > 5 ? "..." : "");
            }
        }

        public string userName
        {
            get
            {
                return Observers.user.name;
            }
        }

        private string title
        {
            get
            {
                // Example: "Anna Lopez <> Sam"; here it only feeds the video cache key.
                return contactShortName + " <> " + userName;
            }
        }

        public bool hasRecording
        {
            get
            {
                string r = call.body.recording;
                // An empty string counts as no recording, as it does in startRecordingPipeline.
                return r != null && r.Length > 0;
            }
        }

        // MARK: - Recording pipeline

        private void startRecordingPipeline()
        {
            string recording = call.body.recording;
            if (recording == null || recording.Length <= 0)
            {
                vc?.showError(StringAcheron.get_localized("No recording URL available"));
                return;
            }

            vc?.showExporting();

            // The signing callback is moved onto the main queue before it touches state or the
            // view.
            DaltaliaAPI.signMediaURL(recording, (resolvedURL) => DispatchQueue.main.async(() =>
            {
                if (resolvedURL == null)
                {
                    vc?.showError(StringAcheron.get_localized("Failed to resolve recording URL"));
                    return;
                }
                resolvedRecordingURL = resolvedURL;
                downloadRecording(resolvedURL);
            }));
        }

        private async void downloadRecording(Uri url)
        {
            // The extension comes from the URL path, so a query string is ignored:
            // ".../a.mp3?sig=x" gives "mp3", and a path with no extension falls back to "m4a".
            string ext = Path.GetExtension(url.AbsolutePath).TrimStart('.');
            string tempDir = Path.GetTempPath();

            // A fresh uuid name keeps each download in its own file inside the shared temp folder.
            string filename = StringAcheron.uuid() + "." + (ext.Length == 0 ? "m4a" : ext);
            string tempPath = Path.Combine(tempDir, filename);

            var cts = new CancellationTokenSource();
            downloadTask = cts;

            try
            {
                using (var http = new HttpClient())
                {
                    // ResponseHeadersRead streams the body instead of buffering it all; a
                    // non-success status throws here and is reported by the general catch below.
                    using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                    response.EnsureSuccessStatusCode();

                    // The server may not send a length, in which case no progress is reported.
                    long? expected = response.Content.Headers.ContentLength;

                    // Both streams are disposed before export starts, so the exporter reads a
                    // complete file.
                    await using (var responseStream = await response.Content.ReadAsStreamAsync(cts.Token))
                    await using (var fileStream = File.Create(tempPath))
                    {
                        var buffer = new byte[81920];
                        long totalRead = 0;
                        int bytesRead;
                        while ((bytesRead = await responseStream.ReadAsync(buffer.AsMemory(0, buffer.Length), cts.Token)) > 0)
                        {
                            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), cts.Token);
                            totalRead += bytesRead;
                            if (expected.HasValue && expected.Value > 0)
                            {
                                // Example: 40960 of 163840 bytes read reports 0.25.
                                vc?.updateProgress((double)totalRead / expected.Value);
                            }
                        }
                    }

                    localAudioURL = new Uri(tempPath);
                    exportVideo(localAudioURL);
                }
            }
            catch (OperationCanceledException)
            {
                // expected
            }
            catch (Exception e)
            {
                vc?.showError("Download failed: " + e.Message);
            }
        }

        // MARK: - Video export

        private void exportVideo(Uri audioURL)
        {
            vc?.showExporting();

            if (audioURL != null)
            {
                var key = new VideoCacheKey(audioURL, title, redactions, titleOverride);
                // A cache hit skips the export entirely; the key combines the audio file, title,
                // redactions and title override.
                Uri cached = key.cachedURL;
                if (cached != null)
                {
                    finishVideoSetup(cached);
                    return;
                }

                ShareVideoExporter.export(
                    call: call,
                    completion: result => DispatchQueue.main.async(() =>
                    {
                        switch (result)
                        {
                            case ShareVideoExporter.Result.Success s when s.url != null:
                                // Playback prefers the cached copy, so the same inputs can be
                                // served from the cache later.
                                Uri playURL = key.cacheURL;
                                try
                                {
                                    // The copy to the cache is best effort; on an IOException the
                                    // player uses the exported file instead.
                                    File.Copy(s.url.LocalPath, key.cacheURL.LocalPath, true);
                                }
                                catch (IOException)
                                {
                                    playURL = s.url;
                                }
                                finishVideoSetup(playURL);
                                break;
                            case ShareVideoExporter.Result.Failure f when f.error != null:
                                vc?.showError("Export failed: " + f.error.Message);
                                break;
                        }
                    }),
                    audioURL: audioURL,
                    redactions: redactions,
                    titleOverride: titleOverride,
                    progressHandler: progress => vc?.updateProgress(progress)
                );
            }
            else
            {
                // Without audio the export is played straight from its output and is never cached.
                ShareVideoExporter.export(
                    call: call,
                    completion: result => DispatchQueue.main.async(() =>
                    {
                        switch (result)
                        {
                            case ShareVideoExporter.Result.Success s when s.url != null:
                                finishVideoSetup(s.url);
                                break;
                            case ShareVideoExporter.Result.Failure f when f.error != null:
                                vc?.showError("Export failed: " + f.error.Message);
                                break;
                        }
                    }),
                    redactions: redactions,
                    titleOverride: titleOverride,
                    progressHandler: progress => vc?.updateProgress(progress)
                );
            }
        }

        /// <summary>
        /// Re-exports just the trim span, with the same downloaded audio (null when there is no
        /// recording), and shares it directly; originalVideoURL still holds the full export.
        /// </summary>
        private void exportTrimmedVideo()
        {
            vc?.showExporting();

            ShareVideoExporter.export(
                call: call,
                completion: result => DispatchQueue.main.async(() =>
                {
                    switch (result)
                    {
                        case ShareVideoExporter.Result.Success s when s.url != null:
                            videoURL = s.url;
                            vc?.showReady();
                            vc?.presentShareSheet(s.url);
                            break;
                        case ShareVideoExporter.Result.Failure f when f.error != null:
                            vc?.showError("Export failed: " + f.error.Message);
                            break;
                    }
                }),
                audioURL: localAudioURL,
                startTime: trimRange.start,
                endTime: trimRange.end,
                redactions: redactions,
                titleOverride: titleOverride,
                progressHandler: progress => vc?.updateProgress(progress)
            );
        }

        // MARK: - Main audio pause/resume

        private double pauseMainAudioAndGetTime()
        {
            AudioPlaybackObserver manager = mainAudioManager;

            // Stays 0 when there is no recording or the player has no state for it, so the preview
            // starts at the beginning.
            double currentTime = 0;
            Uri recordingURL = mainRecordingURL;
            if (recordingURL != null)
            {
                AudioPlaybackObserver.PlayerState state = manager.playerState(recordingURL);
                if (state != null)
                {
                    wasMainAudioPlaying = state.isPlaying;
                    currentTime = state.currentTime;
                }
            }

            // Pauses whatever the main manager has active, not only the call's recording.
            Uri activeURL = manager.activeURL;
            if (activeURL != null)
            {
                manager.pause(activeURL);
            }

            return currentTime;
        }

        private void resumeMainAudioIfNeeded()
        {
            if (!wasMainAudioPlaying) return;

            Uri recordingURL = mainRecordingURL;
            if (recordingURL == null) return;

            // The main recording resumes at the preview's last playhead, so a position chosen in
            // the preview carries back.
            mainAudioManager.seek(recordingURL, currentTime);
            mainAudioManager.play(recordingURL);
        }

        // MARK: - Player setup

        private void activatePlaybackSession()
        {
            // Paired with the release of the same intent in cleanup.
            Observers.audio.claim(AudioObserver.Intent.sharePreview);
        }

        private void finishVideoSetup(Uri url)
        {
            // Handlers of any earlier player are detached before it is replaced.
            removeTimeObserver();

            originalVideoURL = url;
            videoURL = url;

            var newPlayer = new MediaPlayer
            {
                Source = MediaSource.CreateFromUri(url),
                IsMuted = false,
                Volume = 1,
            };
            player = newPlayer;

            newPlayer.MediaOpened += (p, a) =>
                DispatchQueue.main.async(() =>
                {
                    // A later finishVideoSetup may have replaced the player; events from the old
                    // one are ignored.
                    if (player != newPlayer) return;
                    var session = newPlayer.PlaybackSession;
                    videoDuration = session.NaturalDuration.TotalSeconds;
                    // Every newly opened video starts untrimmed.
                    trimRange.end = videoDuration;
                    setupTimeObserver();
                    (double nw, double nh) = VLC.naturalVideoSize(newPlayer);
                    // Default to 9:16 when the natural size is still unknown.
                    double naturalW = nw > 0 ? nw : 9;
                    double naturalH = nh > 0 ? nh : 16;
                    if (vc != null)
                    {
                        // Example: 1080 by 1920 gives 0.5625, the same as the 9:16 fallback.
                        vc.videoAspectRatio = naturalW / naturalH;
                        vc.player = newPlayer;
                        vc.trimmerView.duration = videoDuration;
                        vc.trimmerView.startTime = 0;
                        vc.trimmerView.endTime = videoDuration;
                    }
                    // Main audio is paused only once the preview is ready; its time is capped at
                    // the video length, so 95 seconds into the main audio with a 60-second video
                    // gives 60.
                    double time = Math.Min(pauseMainAudioAndGetTime(), videoDuration);
                    if (vc != null) vc.trimmerView.currentTime = time;
                    currentTime = time;
                    vc?.showReady();
                    // Seeking is skipped at 0, where playback already starts.
                    if (time > 0)
                    {
                        session.Position = TimeSpan.FromSeconds(time);
                    }
                    newPlayer.Play();
                    vc?.updatePlayButton(true);
                });
            newPlayer.MediaFailed += (p, a) =>
                DispatchQueue.main.async(() =>
                {
                    vc?.showError(StringAcheron.get_localized("Failed to load video duration"));
                });

            // The state handler lives on the session and is removed again in removeTimeObserver.
            newPlayer.PlaybackSession.PlaybackStateChanged += statusChanged;
        }

        private void statusChanged(MediaPlaybackSession session, object a)
        {
            // State is read on the event's thread, and only the UI update is posted to the main
            // queue.
            bool playing = session.PlaybackState == MediaPlaybackState.Playing;
            DispatchQueue.main.async(() =>
            {
                vc?.updatePlayButton(playing);
            });
        }

        private void setupTimeObserver()
        {
            if (player == null) return;

            player.PlaybackSession.PositionChanged += positionChanged;
        }

        private void positionChanged(MediaPlaybackSession session, object a)
        {
            double seconds = session.Position.TotalSeconds;
            bool playing = session.PlaybackState == MediaPlaybackState.Playing;

            DispatchQueue.main.async(() =>
            {
                // Drops events from the session of a player that has since been replaced.
                if (player?.PlaybackSession != session) return;
                currentTime = seconds;
                if (vc != null)
                {
                    vc.trimmerView.currentTime = seconds;
                }
                // Looping: example, with a range of 5 to 20 and the position at 20.1 while
                // playing, playback seeks to 5 and continues.
                if (playing && currentTime >= trimRange.end)
                {
                    seekTo(trimRange.start);
                }
            });
        }

        private void removeTimeObserver()
        {
            if (player == null) return;

            // Removing a handler that was never added does nothing, so this is harmless even
            // before the media has opened.
            player.PlaybackSession.PositionChanged -= positionChanged;
            player.PlaybackSession.PlaybackStateChanged -= statusChanged;
        }
    }
}
