/*
 * A pill-shaped inline audio row with a play/pause button, a seekable waveform and a time label.
 * It plays nothing itself: taps and seeks go to the shared Observers.inlineAudio controller, and
 * the view redraws from that controller's flows, matching its clip by URL plus durationKey. For a
 * reused row, call prime or prepare with an identity, then configure with the URL; prepare
 * disables interaction until configure re-enables it. Durations are measured in the background and
 * kept in a static cache shared by every instance.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using System;
using System.Collections.Generic;

namespace IxvoTia
{
    public class CompactAudioPlayerView : AEView
    {
        private readonly AEButton playPauseButton = AEButtonMitra.mitraSystem();
        private readonly SeekableWaveformView waveformView = new SeekableWaveformView();
        private readonly Label timeLabel = new Label();
        /// <summary>
        /// Null until configure; every action and refresh returns early while it is null.
        /// </summary>
        private Uri audioURL;
        private string clipIdentity;
        private double displayDuration;
        /// <summary>
        /// Owns the flow subscriptions; prepare and configure cancel it and make a new one so sinks
        /// from the previous clip stop firing.
        /// </summary>
        private Scope scope = new Scope();

        /// <summary>
        /// Static, so a duration measured by one row is shown at once by any other row with the
        /// same key; it is written only from the main-queue callback.
        /// </summary>
        private static readonly Dictionary<string, double> durationCache = new Dictionary<string, double>();

        public CompactAudioPlayerView()
        {
            playPauseButton.tintColor = ColorMitra.mitraAccent;
            playPauseButton.addAction(togglePlayback);
            this.addSubview(playPauseButton);
            updateButton(false);

            waveformView.onSeek = fraction => seekTo(fraction);
            this.addSubview(waveformView);

            timeLabel.text = "0:00";
            this.addSubview(timeLabel);
        }

        /// <summary>
        /// Sets the identity and waveform only, leaving playback state, URL and subscriptions
        /// untouched.
        /// </summary>
        public void prime(string identity)
        {
            clipIdentity = identity;
            waveformView.prime(identity);
        }

        public void prepare(string identity)
        {
            // Pauses before clearing audioURL, because pauseIfPlaying needs the old URL to find
            // the playing clip.
            pauseIfPlaying();
            audioURL = null;
            clipIdentity = identity;
            displayDuration = 0;
            scope.cancel();
            scope = new Scope();
            waveformView.progress = 0;
            waveformView.prime(identity);
            timeLabel.text = "0:00";
            updateButton(false);
            this.isUserInteractionEnabled = false;
        }

        public void configure(Uri url)
        {
            audioURL = url;
            scope.cancel();
            scope = new Scope();
            this.isUserInteractionEnabled = true;
            waveformView.loadWaveform(url, clipIdentity);

            // Show the cached length at once and measure off the main thread otherwise.
            displayDuration = 0;
            if (durationKey is { } key && durationCache.TryGetValue(key, out var known))
            {
                displayDuration = known;
            }
            else
            {
                loadDuration(url);
            }

            var observers = Observers.inlineAudio;
            // Static lambdas receive the view as an argument instead of capturing it; all four
            // flows trigger the same redraw.
            observers.currentURLFlow.sink(scope, this, static (player, _) => player.refreshFromController());
            observers.isPlayingFlow.sink(scope, this, static (player, _) => player.refreshFromController());
            observers.currentTimeFlow.sink(scope, this, static (player, _) => player.refreshFromController());
            observers.durationFlow.sink(scope, this, static (player, _) => player.refreshFromController());
            // Redraws at once so the state shows before any flow emits.
            refreshFromController();
        }

        private string durationKey => clipIdentity ?? audioURL?.GetLeftPart(UriPartial.Path);

        private void loadDuration(Uri url)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                var seconds = 0d;
                // A failed measurement leaves seconds at 0, so the label reads 0:00 and nothing is
                // cached.
                try
                {
                    seconds = await VLC.duration(url);
                }
                catch (Exception)
                {
                }
                DispatchQueue.main.async(() =>
                {
                    // The result is dropped if the view has been configured with another URL in
                    // the meantime.
                    if (audioURL != url)
                    {
                        return;
                    }
                    displayDuration = seconds;
                    // Only positive durations are cached, so a failed measurement is tried again
                    // on the next configure.
                    if (seconds > 0 && durationKey is { } key)
                    {
                        durationCache[key] = seconds;
                    }
                    refreshFromController();
                });
            });
        }

        private void togglePlayback()
        {
            if (audioURL is not { } url)
            {
                return;
            }
            Observers.inlineAudio.toggle(url, durationKey);
        }

        private void seekTo(double fraction)
        {
            if (audioURL is not { } url)
            {
                return;
            }
            Observers.inlineAudio.seek(url, fraction, durationKey);
        }

        private void refreshFromController()
        {
            if (audioURL is not { } url)
            {
                return;
            }
            var observers = Observers.inlineAudio;
            var isCurrent = observers.isActive(url, durationKey);
            updateButton(isCurrent && observers.isPlaying);

            if (isCurrent)
            {
                // The controller's duration is preferred; for total 90 and elapsed 30, progress is
                // 0.333 and the label shows the 1:00 remaining.
                var total = observers.duration > 0 ? observers.duration : displayDuration;
                var elapsed = observers.currentTime;
                waveformView.progress = total > 0 ? Math.Min(1, Math.Max(0, elapsed / total)) : 0;
                timeLabel.text = formatTime(total > 0 ? Math.Max(0, total - elapsed) : 0);
            }
            else
            {
                // When another clip is active this row shows an empty waveform and its full
                // length.
                waveformView.progress = 0;
                timeLabel.text = formatTime(displayDuration);
            }
        }

        private void updateButton(bool playing)
        {
            playPauseButton.image = ImageDaltalia.daltalia(playing ? "pause.circle.fill" : "play.circle.fill");
            AutomationProperties.SetName(playPauseButton, (playing ? "Pause" : "Play").localized);
        }

        /// <summary>
        /// Truncates to whole seconds; 125.9 becomes 2:05.
        /// </summary>
        private static string formatTime(double seconds)
        {
            return "%d:%02d".format((int)seconds / 60, (int)seconds % 60);
        }

        /// <summary>
        /// Pauses only when the controller is playing this clip, so another row's audio keeps
        /// playing.
        /// </summary>
        public void pauseIfPlaying()
        {
            if (audioURL is not { } url)
            {
                return;
            }
            if (Observers.inlineAudio.isPlayingURL(url, durationKey))
            {
                Observers.inlineAudio.pause();
            }
        }

        public override void layoutSubviews()
        {
            ViewMitraTheme.applyDesktopInputSurface(this);
            // A radius of half the height makes the row a pill.
            ViewMitraTheme.applyFixedCorners(this, this.height / 2);

            var leftPadding = Units.s(12);
            var buttonSize = Units.s(38);
            playPauseButton.imageSize = buttonSize;
            playPauseButton.left(leftPadding, 0, buttonSize, buttonSize);

            timeLabel.pen = new Pen(FontDaltalia.medium(11 * Units.S), Theme.textTimestamp, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
            timeLabel.right(-leftPadding, 0, Units.s(40), Units.s(16));

            // With s() taken as 1 and width 300, the waveform starts at 62 and gets 240 - 62 =
            // 178, ending at 240, 8 short of the label that starts at 248.
            var waveformLeading = leftPadding + buttonSize + Units.s(12);
            var waveformWidth = this.width - leftPadding - Units.s(40) - Units.s(8);
            waveformView.left(waveformLeading, 0, Math.Max(0, waveformWidth - waveformLeading), Units.s(28));
        }
    }
}
