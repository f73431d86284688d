/*
 * Plays a muted, non-interactive video clip chosen by the current light or dark theme. prepare
 * starts the first load. loadVideo finds the asset (.mov, then .mp4) and opens it in a throwaway
 * MediaPlayer only to read its natural size. It caches the url and aspect ratio per name in a
 * static dictionary shared by all cards, and applyVideoInfo then builds the real player, reveals
 * the view and calls onSized. hasFinished records that the clip ended, so resume and theme changes
 * don't restart it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Acheron;
using Windows.Media.Core;
using Windows.Media.Playback;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    public class SetupVideoCardView : AEView
    {
        private record VideoInfo(Uri url, double aspectRatio);

        /// <summary>
        /// Shared by every card, so another card or a return to an earlier theme skips the probe.
        /// </summary>
        private static readonly Dictionary<string, VideoInfo> videoInfoCache = new();

        private readonly MediaPlayerElement element;
        private MediaPlayer? player;
        /// <summary>
        /// Set on the main queue when playback ends, and cleared whenever a new player is applied.
        /// </summary>
        private bool hasFinished;

        private readonly string lightVideoName;
        private readonly string darkVideoName;
        private double aspectRatio;
        private string? currentVideoName;

        public Action? onSized;
        public bool isPrepared { get; private set; }

        public SetupVideoCardView(string lightVideo, string darkVideo, double aspectRatio = 16.0 / 9.0)
        {
            element = new MediaPlayerElement
            {
                Stretch = Stretch.Uniform,
                AreTransportControlsEnabled = false,
                IsHitTestVisible = false,
            };
            lightVideoName = lightVideo;
            darkVideoName = darkVideo;
            this.aspectRatio = aspectRatio;
            // The card stays invisible until a video has been applied.
            this.alpha = 0;
            this.addSubview(element);
            ActualThemeChanged += (_, _) =>
            {
                if (!isPrepared) return;
                var hasFinishedSnapshot = hasFinished;
                // A theme change autoplays only an unfinished clip; after a finished clip, the
                // other theme's video loads paused.
                loadVideo(!hasFinishedSnapshot);
            };
        }

        public void prepare()
        {
            if (isPrepared) return;
            isPrepared = true;
            loadVideo(autoplay: false);
        }

        private void loadVideo(bool autoplay)
        {
            var name = Theme.isDark ? darkVideoName : lightVideoName;
            // When the theme resolves to the video already loaded, nothing reloads; playback only
            // resumes if autoplay is asked for and the clip hasn't ended.
            if (currentVideoName == name)
            {
                if (autoplay && !hasFinished) player?.Play();
                return;
            }
            // This is set before probing, so if the theme changes during the probe, the check
            // below discards the old result.
            currentVideoName = name;
            if (videoInfoCache.GetValueOrDefault(name) is { } cachedVideoInfo)
            {
                applyVideoInfo(cachedVideoInfo, autoplay);
                return;
            }

            var path = Path.Combine(AppContext.BaseDirectory, "assets", "videos", name + ".mov");
            if (!File.Exists(path)) path = Path.ChangeExtension(path, ".mp4");
            // If neither file exists, the card stays hidden and is never sized.
            if (!File.Exists(path)) return;
            var url = new Uri(path);
            var probe = new MediaPlayer
            {
                IsMuted = true,
                AutoPlay = false,
                Source = MediaSource.CreateFromUri(url),
            };
            probe.MediaOpened += (_, _) =>
            {
                var (width, height) = VLC.naturalVideoSize(probe);
                DispatchQueue.main.async(() =>
                {
                    // A zero width or height keeps the current aspect ratio instead.
                    var videoInfo = new VideoInfo(url, width > 0 && height > 0 ? width / height : aspectRatio);
                    videoInfoCache[name] = videoInfo;
                    // The probe is disposed once its size is read, even when the result is no
                    // longer wanted.
                    probe.Dispose();
                    if (currentVideoName != name) return;
                    applyVideoInfo(videoInfo, autoplay);
                });
            };
        }

        private void applyVideoInfo(VideoInfo info, bool autoplay)
        {
            // The previous player is released before the new one is attached.
            element.release();
            
            hasFinished = false;
            aspectRatio = info.aspectRatio;
            var p = new MediaPlayer
            {
                IsMuted = true,
                AutoPlay = false,
                Source = MediaSource.CreateFromUri(info.url),
            };
            p.MediaEnded += (_, _) => DispatchQueue.main.async(() => hasFinished = true);
            element.attach(p);
            player = p;
            if (autoplay) p.Play();
            this.alpha = 1;
            // Lets the parent lay out again with the new aspectRatio.
            onSized?.Invoke();
        }

        public void pausePlayback() => player?.Pause();
        
        public void resumePlayback()
        {
            // A clip that has ended is left on its last frame.
            if (hasFinished) return;
            player?.Play();
        }

        public void teardown()
        {
            element.release();
            player = null;
        }

        /// <summary>Largest size with the video's aspect ratio that fits within the given bounds.</summary>
        public Size fittedSize(double maxWidth, double maxHeight)
        {
            // With a 16:9 ratio, 320×400 gives 320/1.78 = 180 ≤ 400, so 320×180; 800×300 gives 450
            // > 300, so 533×300.
            var heightForWidth = maxWidth / aspectRatio;
            if (heightForWidth <= maxHeight) return new Size(maxWidth, heightForWidth);
            return new Size(maxHeight * aspectRatio, maxHeight);
        }

        public override void layoutSubviews()
        {
            cornerRadius = Units.s(10);
            element.topLeft(0, 0, width, height);
        }
    }
}
