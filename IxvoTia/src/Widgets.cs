/*
 * Two widgets share this file: an audio waveform bar view and a presenter for short slide-in
 * banners. The waveform view starts with bars seeded from a string, then may replace them with
 * peaks decoded off the UI thread from the clip. Decoded peaks go into a static cache shared by
 * every instance. currentCacheKey decides whether a finished decode still applies to the view that
 * started it. BannerPresenter keeps at most one banner per integer tag and animates each one in
 * and out of the given window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

using Acheron;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
namespace IxvoTia;

// Waveform bars for an audio clip, rendered as tiny ColorViews: bars before progress take the
// accent, the rest a dimmed timestamp color. Touching or dragging reports the relative position
// through onSeek.
public class SeekableWaveformView: AEView
{
    /// <summary>
    /// Guarded by lock because decodes finish on the main queue while other views read it from
    /// theirs.
    /// </summary>
    private static readonly Dictionary<string, List<double>> sampleCache = [];
    /// <summary>
    /// Keys with a decode running; they are added and removed under lock so each key decodes at
    /// most once at a time.
    /// </summary>
    private static readonly HashSet<string> inFlightKeys = [];
    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// The identity this view currently shows; a late decode for any other key is ignored.
    /// </summary>
    private string currentCacheKey;
    private const int targetBarCount = 50;

    public Action<double> onSeek;

    private double progressValue;
    public double progress
    {
        get => progressValue;
        set
        {
            progressValue = value;
            // Only recolors the existing bars; heights and layout stay as they are.
            paint();
        }
    }

    private List<double> barHeights = [];
    private readonly List<ColorView> bars = [];

    private static double barWidth => Units.s(2.5);
    private static double barSpacing => Units.s(2);

    public SeekableWaveformView()
    {
        ViewAcheron.addAction(this, point => seek(point.X));
        PointerMoved += (_, e) =>
        {
            // Dragging seeks only while the left button is held; plain hovering does nothing.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) seek(e.GetCurrentPoint(this).Position.X);
        };
        ActualThemeChanged += (_, _) => paint();
    }
    /// <summary>
    /// Maps x to a 0–1 fraction of the width, clamped; e.g. x 150 in a 300-wide view gives 0.5, and
    /// a zero width divides by 1.
    /// </summary>
    private void seek(double x) => onSeek?.Invoke(Math.Max(0, Math.Min(1, x / Math.Max(width, 1))));

    public void generateBars(string seed)
    {
        // Placeholder bars derived from the seed, so the same seed gives the same bars.
        var hash = (ulong)StringComparer.Ordinal.GetHashCode(seed);
        barHeights = Enumerable.Range(0, targetBarCount).Select(_ =>
        {
            // A wrapping multiply-add step on the 64-bit state, so each bar draws the next value
            // in a fixed sequence.
            hash = hash * 6364136223846793005ul + 1442695040888963407ul;
            // The high bits modulo 75 plus 25 give 25–99, so every height falls between 0.25 and
            // 0.99 of the view.
            return ((hash >> 33) % 75 + 25) / 100.0;
        }).ToList();
        setNeedsLayout();
    }

    // Shows cached samples for the identity, or seeded bars otherwise; a pending decode for a
    // previous identity no longer applies to this view.
    public void prime(string identity)
    {
        currentCacheKey = identity;
        // Unlike loadWaveform, this never starts a decode.
        if (cachedSamples(identity) is { } cached) { barHeights = cached; setNeedsLayout(); return; }
        generateBars(identity);
    }

    // Samples are cached per identity (or the URL without its query) and shared by all views;
    // concurrent requests for the same key decode only once.
    public void loadWaveform(Uri url, string identity = null)
    {
        var key = identity ?? cacheKey(url);
        currentCacheKey = key;
        if (cachedSamples(key) is { } cached) { barHeights = cached; setNeedsLayout(); return; }

        generateBars(key); // seeded bars until the decoded samples land
        lock (inFlightKeys) if (!inFlightKeys.Add(key)) return;
        Task.Run(async () =>
        {
            var samples = await extractSamples(url, targetBarCount);
            DispatchQueue.main.async(() =>
            {
                // Cleared before the null check, so a failed decode lets a later call try again.
                lock (inFlightKeys) inFlightKeys.Remove(key);
                if (samples == null) return;
                lock (sampleCache) sampleCache[key] = samples;
                // The views this completion reaches are the ones still showing this identity; any
                // other view of it picks the cache up at its next bind.
                if (currentCacheKey != key) return;
                barHeights = samples;
                setNeedsLayout();
            });
        });
    }

    /// <summary>
    /// Keeps scheme, host and path, so URLs that differ only in query or fragment share samples.
    /// </summary>
    private static string cacheKey(Uri url) => url.GetLeftPart(UriPartial.Path);

    private static List<double> cachedSamples(string key)
    {
        lock (sampleCache) return sampleCache.GetValueOrDefault(key);
    }

    // Transcodes the clip into 16 kHz mono WAV in memory and takes the peak per bucket,
    // normalized to the loudest bucket.
    private static async Task<List<double>> extractSamples(Uri url, int count)
    {
        try
        {
            // File URIs are read from disk; any other URI is fetched through the shared client.
            var bytes = url.IsFile ? await File.ReadAllBytesAsync(url.LocalPath) : await client.GetByteArrayAsync(url);
            using var source = new InMemoryRandomAccessStream();
            await source.WriteAsync(bytes.AsBuffer());
            // Rewinds after writing, so the transcoder reads from the start.
            source.Seek(0);

            using var wav = new InMemoryRandomAccessStream();
            var profile = Windows.Media.MediaProperties.MediaEncodingProfile.CreateWav(Windows.Media.MediaProperties.AudioEncodingQuality.Low);
            // Forces 16-bit mono PCM, so each sample is exactly two bytes, which the parsing below
            // relies on.
            profile.Audio = Windows.Media.MediaProperties.AudioEncodingProperties.CreatePcm(16000, 1, 16);
            var prepared = await new Windows.Media.Transcoding.MediaTranscoder().PrepareStreamTranscodeAsync(source, wav, profile);
            if (!prepared.CanTranscode) return null;
            await prepared.TranscodeAsync();

            var data = new byte[wav.Size];
            wav.Seek(0);
            await wav.ReadAsync(data.AsBuffer(), (uint)data.Length, Windows.Storage.Streams.InputStreamOptions.None);

            var offset = dataChunk(data);
            if (offset < 0) return null;
            // Any odd trailing byte is dropped by the integer division.
            int samplesTotal = (data.Length - offset) / 2;
            if (samplesTotal <= 0) return null;

            // E.g. 16000 samples into 50 bars gives a stride of 320; when fewer samples than bars
            // exist, stride is 1 and the unfilled buckets stay 0.
            int stride = Math.Max(1, samplesTotal / count);
            var buckets = new double[count];
            for (int i = 0; i < samplesTotal; i++)
            {
                // Leftover samples past stride × count fall into the last bucket instead of
                // overflowing the array.
                int bucket = Math.Min(i / stride, count - 1);
                // Reads the 16-bit sample at byte offset + 2i; only its magnitude counts toward
                // the peak.
                double abs = Math.Abs((double)BitConverter.ToInt16(data, offset + i * 2));
                if (abs > buckets[bucket]) buckets[bucket] = abs;
            }

            double maxVal = buckets.Max();
            // Quiet buckets are raised to 0.08 so they stay visible; an all-silent clip returns
            // null and keeps the seeded bars.
            return maxVal <= 0 ? null : buckets.Select(bucket => Math.Max(0.08, bucket / maxVal)).ToList();
        }
        catch (Exception)
        {
            // Undecodable clips keep their seeded bars.
            return null;
        }
    }

    // Walk the chunks rather than trusting offset 44 — encoders add LIST/fact chunks before data.
    private static int dataChunk(byte[] wav)
    {
        // Starts after the 12-byte RIFF header (tag, size, form type).
        int offset = 12;
        while (offset + 8 <= wav.Length)
        {
            var tag = System.Text.Encoding.ASCII.GetString(wav, offset, 4);
            int size = BitConverter.ToInt32(wav, offset + 4);
            if (tag == "data") return offset + 8;
            // Chunk bodies are padded to an even length: a chunk of size 5 advances 8 + 5 + 1 = 14
            // bytes.
            offset += 8 + size + (size & 1);
        }
        return -1;
    }

    private void paint()
    {
        var accent = ColorMitra.mitraAccent;
        var played = Theme.textTimestamp.alpha(0.35);
        for (int i = 0; i < bars.Count; i++)
            bars[i].backgroundColor = progress > 0 && (double)i / bars.Count < progress ? accent : played;
    }

    public override void layoutSubviews()
    {
        double step = barWidth + barSpacing;
        // Bars that don't fit are cut from the end, not resampled; with a step of 4.5, a 200-wide
        // view shows the first 44 heights.
        int count = Math.Min(barHeights.Count, (int)(width / step));
        while (bars.Count > count) { bars[^1].removeFromSuperview(); bars.RemoveAt(bars.Count - 1); }
        while (bars.Count < count)
        {
            // Not hit-testable, so taps and drags land on the waveform itself and reach seek.
            var bar = new ColorView(ColorAcheron.clear) { IsHitTestVisible = false };
            addSubview(bar);
            bars.Add(bar);
        }

        // The trailing spacing is subtracted so the row of bars is centered exactly.
        double totalWidth = count * step - barSpacing;
        double startX = (width - totalWidth) / 2;
        for (int i = 0; i < count; i++)
        {
            // A minimum height keeps near-silent bars visible as dots.
            double hh = Math.Max(Units.s(3), barHeights[i] * height);
            bars[i].left(startX + i * step, 0, barWidth, hh, true);
            bars[i].cornerRadius = barWidth / 2;
        }

        // New bars are created clear, so they must be painted after each layout.
        paint();
    }
}

public static class BannerPresenter
{
    public enum PresentationStyle { topBanner, bottomToast }

    /// <summary>
    /// Banners keyed by caller tag; an entry exists only until its dismissal begins.
    /// </summary>
    private static readonly Dictionary<int, BannerView> showing = [];

    public static void show(string text, int tag, AEWindow window, double autoDismissDelay = 3, PresentationStyle style = PresentationStyle.topBanner)
    {
        // A banner with the same tag is removed at once, without its exit animation.
        if (showing.Remove(tag, out var existing)) existing.removeFromSuperview();

        var banner = new BannerView(text, style == PresentationStyle.bottomToast);
        showing[tag] = banner;
        window.addSubview(banner);
        // Start offset and transparent, then slide into place.
        banner.place(window, style == PresentationStyle.bottomToast ? Units.s(8) : -Units.s(20));
        banner.alpha = 0;
        ViewAnimation.animate(0.2, () =>
        {
            banner.place(window, 0);
            banner.alpha = 1;
        });

        // Only top banners can be tapped away; toasts wait for the timer.
        if (style == PresentationStyle.topBanner)
            banner.addAction(() => dismiss(tag, window));

        // Dismissal goes by tag, so it does nothing if the tag was already dismissed.
        DispatchQueue.main.asyncAfter(autoDismissDelay, () => dismiss(tag, window));
    }

    public static void dismiss(int tag, AEWindow window)
    {
        if (!showing.TryGetValue(tag, out var banner)) return;
        // Removed before animating, so repeated dismisses cannot animate the same banner twice.
        showing.Remove(tag);

        ViewAnimation.animate(0.22,
            () =>
            {
                // Slides back to the entry offset while fading, then leaves the window when the
                // animation completes.
                banner.place(window, banner.isBottom ? Units.s(8) : -Units.s(20));
                banner.alpha = 0;
            },
            () => banner.removeFromSuperview());
    }

    private class BannerView: AEView
    {
        readonly Label label = new();
        readonly ImageView checkIcon = new(ImageDaltalia.daltalia("checkmark.circle.fill")) { contentMode = Acheron.ImageView.ContentMode.scaleAspectFit };
        public readonly bool isBottom;

        public BannerView(string text, bool isBottom)
        {
            this.isBottom = isBottom;
            backgroundColor = Theme.backPopup;
            label.text = text;
            label.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle, Alignment.left);
            checkIcon.tintColor = Theme.checkmarkTint;
            addSubview(checkIcon);
            addSubview(label);
        }

        double bannerWidth(AEWindow window)
            => Math.Min(window.width - Units.s(32), Units.s(14) + Units.s(17) + Units.s(9) + label.pen.size(label.text ?? "").Width + Units.s(14));

        public void place(AEWindow window, double offset)
        {
            // Toasts rest 14 above the window's bottom edge and banners 80 below its top; offset
            // shifts both for the slide animation.
            if (isBottom)
                this.bottom(dx: 0, dy: -Units.s(14) + offset, width: bannerWidth(window), height: Units.s(42));
            else
                this.top(dx: 0, dy: Units.s(80) + offset, width: bannerWidth(window), height: Units.s(42));
        }

        public override void layoutSubviews()
        {
            cornerRadius = Units.s(14);
            checkIcon.left(dx: Units.s(14), dy: 0, width: Units.s(17), height: Units.s(17));
            // Label starts at 40 (padding, icon and gap) and its width leaves 54 for that start
            // plus the right padding.
            label.left(dx: Units.s(40), dy: 0, width: width - Units.s(54), height: height - Units.s(20));
        }
    }
}
