/*
 * Routes a LibVLC player's decoded video into native buffers owned here, then paints the latest
 * picture onto a Skia canvas. VLC calls format on each format change to size and allocate three
 * buffers, lockPicture and unlockPicture to lend and return buffer indices through the free queue,
 * and display to copy a finished picture into the front buffer under the gate. display then raises
 * changed, and VideoPresenter coalesces those events onto the UI dispatcher and invalidates its
 * canvas. The canvas's render pass calls draw, which builds an SKImage from the front buffer and
 * scales it by the presenter's Stretch. A weak table maps each Windows MediaPlayer to its
 * VideoFrames so a presenter can find it.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using LibVLCSharp.Shared;
using SkiaSharp;
using Uno.WinUI.Graphics2DSK;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Media.Playback;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using MediaPlayer = Windows.Media.Playback.MediaPlayer;

namespace Acheron;

// Receives VLC's decoded pictures as BGRA and blits one per repaint.
internal sealed class VideoFrames
{
    /// <summary>
    /// The weak table does not keep a MediaPlayer alive; its entry goes away when the player is
    /// collected.
    /// </summary>
    private static readonly ConditionalWeakTable<MediaPlayer, VideoFrames> players = new();

    /// <summary>
    /// Returns null for a player that was never attached.
    /// </summary>
    public static VideoFrames of(MediaPlayer player)
        => players.TryGetValue(player, out var frames) ? frames : null;

    /// <summary>
    /// Attaching the same player again replaces its mapping with a new VideoFrames.
    /// </summary>
    public static void attach(MediaPlayer player, LibVLCSharp.Shared.MediaPlayer vlc)
        => players.AddOrUpdate(player, new VideoFrames(vlc));

    // The canvas cap bounds the size VLC scales pictures to.
    private readonly System.Threading.Lock gate = new();
    /// <summary>
    /// Holds indices of buffers not currently lent to VLC; lockPicture and unlockPicture use it
    /// without taking the gate, hence the concurrent queue.
    /// </summary>
    private readonly ConcurrentQueue<int> free = new();
    private const uint maxWidth = 2560, maxHeight = 1600;
    /// <summary>
    /// format allocates this many buffers and returns the count to VLC.
    /// </summary>
    private const int pictures = 3;
    private unsafe void*[] buffers = new void*[0];
    private int width, height, stride;
    // display copies the latest picture here under the gate; draw builds the image from it lazily
    private unsafe void* front; private int frontWidth, frontHeight, frontStride;
    /// <summary>
    /// A cached copy of front; display disposes it whenever front changes, so draw rebuilds it only
    /// once per new picture.
    /// </summary>
    private SKImage image;
    public uint naturalWidth { get; private set; }   // the source's size before the cap
    public uint naturalHeight { get; private set; }
    public event Action changed;

    public readonly LibVLCSharp.Shared.MediaPlayer vlc;
    /// <summary>
    /// Registering these callbacks makes VLC hand its pictures to this object instead of drawing
    /// them itself.
    /// </summary>
    private unsafe VideoFrames(LibVLCSharp.Shared.MediaPlayer vlc)
    {
        this.vlc = vlc;
        vlc.SetVideoFormatCallbacks(format, cleanup);
        vlc.SetVideoCallbacks(lockPicture, unlockPicture, display);
    }

    // BGRA pitches flush on the canvas's natural row stride, the blit below doesn't repack rows
    private unsafe uint format(ref nint opaque, nint chroma, ref uint width, ref uint height,
        ref uint pitches, ref uint lines)
    {
        "BGRA"u8.CopyTo(new Span<byte>((void*)chroma, 4));
        // Prefers the media's reported size; when that is zero, the size VLC passed in is kept.
        var (naturalW, naturalH) = VLC.videoSize(vlc.Media);
        if (naturalW > 0 && naturalH > 0)
            (width, height) = (naturalW, naturalH);
        naturalWidth = width; naturalHeight = height;
        // A 3840×2160 source gives factor = min(1, 2560/3840, 1600/2160) ≈ 0.667, so VLC scales it
        // to 2560×1440; sources inside the cap keep factor 1.
        var factor = Math.Min(1.0, Math.Min((double)maxWidth / width, (double)maxHeight / height));
        // Masking with ~1 rounds down to an even size (1001 becomes 1000), and Max keeps at least
        // 2; writing the ref parameters tells VLC the size to produce.
        width = Math.Max(2, (uint)(width * factor) & ~1u);
        height = Math.Max(2, (uint)(height * factor) & ~1u);
        // rows padded to 64 bytes, lines to a multiple of 16
        pitches = ((width * 4 + 63) & ~63u);
        lines = (height + 15) & ~15u;
        using (gate.EnterScope())
        {
            // The previous format's buffers are freed under the gate, so display never copies from
            // a freed block.
            release();
            (this.width, this.height, stride) = ((int)width, (int)height, (int)pitches);
            buffers = new void*[pictures];
            for (var p = 0; p < pictures; p++)
            {
                // Each buffer holds pitches × lines bytes, covering the padded lines as well.
                buffers[p] = NativeMemory.AlignedAlloc(pitches * lines, 64);
                free.Enqueue(p);  // fresh
            }
        }
        return pictures;  // number of picture buffers
    }

    private unsafe void cleanup(ref nint opaque)
    {
        // Frees every buffer plus front and image; after this, draw returns early because front is
        // null.
        using var scope = gate.EnterScope();
        release();
        NativeMemory.AlignedFree(front); front = null;
        image?.Dispose(); image = null;
    }

    private unsafe void release()
    {
        // Clearing free keeps stale indices from pointing into a newer buffer array.
        foreach (var b in buffers) NativeMemory.AlignedFree(b);
        buffers = new void*[0];
        free.Clear();
    }

    // indices are recorded +1 so 0 stays VLC's null
    private unsafe nint lockPicture(nint opaque, nint planes)
    {
        if (!free.TryDequeue(out var index)) index = 0;
        *(nint*)planes = (nint)buffers[index];
        // The handle returned here comes back to unlockPicture and display, which subtract 1;
        // buffer 2 becomes handle 3.
        return index + 1;
    }

    private void unlockPicture(nint opaque, nint picture, nint planes) => free.Enqueue((int)picture - 1);

    private unsafe void display(nint opaque, nint picture)
    {
        using (gate.EnterScope())
        {
            var index = (int)picture - 1;
            if (index < 0 || index >= buffers.Length) return;  // stopped/reformatted
            // Front is reallocated only when size or stride changes, so steady playback reuses one
            // block.
            if (front == null || (frontWidth, frontHeight, frontStride) != (width, height, stride))
            {
                NativeMemory.AlignedFree(front);
                front = NativeMemory.AlignedAlloc((nuint)(stride * height), 64);
                (frontWidth, frontHeight, frontStride) = (width, height, stride);
            }
            // Copies stride × height bytes, leaving out the padded lines below height.
            NativeMemory.Copy(buffers[index], front, (nuint)(stride * height));
            image?.Dispose(); image = null;
        }
        // Raised outside the gate, on whatever thread VLC called display.
        changed?.Invoke();
    }

    public unsafe void draw(SKCanvas canvas, Size area, Stretch stretch)
    {
        using var scope = gate.EnterScope();
        // Nothing is drawn before the first picture or into an empty area.
        if (front == null || area.Width <= 0 || area.Height <= 0) return;
        // FromPixelCopy copies front into the image, and frontStride lets Skia step over the row
        // padding.
        image ??= SKImage.FromPixelCopy(new SKImageInfo(frontWidth, frontHeight,
            SKColorType.Bgra8888, SKAlphaType.Premul), (nint)front, frontStride);
        // None shows the picture at its natural size in device-independent pixels
        var (w, h) = ((float)area.Width, (float)area.Height);
        // A 1280×720 picture in a 640×480 area: Uniform takes min(0.5, 0.667) = 0.5 and draws
        // 640×360; UniformToFill takes 0.667 and draws about 853×480.
        var s = stretch switch
        {
            Stretch.None => naturalWidth / Screen.rasterScale / frontWidth,
            Stretch.Uniform => Math.Min(w / frontWidth, h / frontHeight),
            _ => Math.Max(w / frontWidth, h / frontHeight),  // Fill, UniformToFill
        };
        // Fill stretches to the whole area, ignoring aspect ratio; the other modes keep it through
        // s.
        var (dw, dh) = stretch == Stretch.Fill ? (w, h) : (frontWidth * (float)s, frontHeight * (float)s);
        // Centres the picture; offsets go negative when it is larger than the area, as in the
        // UniformToFill example (dx ≈ −107).
        var (dx, dy) = ((w - dw) / 2, (h - dh) / 2);
        canvas.Save();
        // The clip keeps oversized pictures inside the area; Save and Restore confine it to this
        // draw.
        canvas.ClipRect(new SKRect(0, 0, w, h));
        canvas.DrawImage(image, new SKRect(dx, dy, dx + dw, dy + dh), new SKSamplingOptions(SKFilterMode.Linear));
        canvas.Restore();
    }
}

// Presents VideoFrames' pictures inside a MediaPlayerPresenter on a Skia canvas.
internal sealed class VideoPresenter : IMediaPlayerPresenterExtension
{
    private readonly MediaPlayerPresenter presenter;
    private readonly Canvas canvas;
    private VideoFrames frames;
    private int pending;  // set while a repaint is queued; changed fires on VLC's thread
    /// <summary>
    /// Captured on the thread that builds the presenter, where canvas invalidation must run.
    /// </summary>
    private readonly DispatcherQueue queue = DispatcherQueue.GetForCurrentThread();
    public VideoPresenter(MediaPlayerPresenter presenter)
    {
        this.presenter = presenter;
        canvas = new Canvas(this);
        // Uno 7 keeps the presenter's Child internal (its presenter is no longer a Border).
        typeof(MediaPlayerPresenter).GetProperty("Child", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.SetValue(presenter, canvas);
    }

    /// <summary>
    /// Reports 0 until a VideoFrames is found for the current player.
    /// </summary>
    public uint NaturalVideoWidth => frames?.naturalWidth ?? 0;
    public uint NaturalVideoHeight => frames?.naturalHeight ?? 0;

    public void MediaPlayerChanged()
    {
        // Unsubscribing from the previous frames first stops its pictures from repainting this
        // canvas.
        if (frames is not null) frames.changed -= redraw;
        // A player that was never attached leaves frames null, and the canvas draws nothing.
        frames = presenter.MediaPlayer is { } player ? VideoFrames.of(player) : null;
        if (frames is not null) frames.changed += redraw;
        canvas.Invalidate();
    }

    public void StretchChanged() => canvas.Invalidate();

    public void RequestFullScreen() { }

    public void ExitFullScreen() { }

    public void RequestCompactOverlay() { }

    public void ExitCompactOverlay() { }

    private void redraw()
    {
        // coalesce the decoder's cadence onto the dispatcher
        if (Interlocked.Exchange(ref pending, 1) == 0)
            queue.TryEnqueue(() => { Volatile.Write(ref pending, 0); canvas.Invalidate(); });
    }

    private sealed class Canvas(VideoPresenter owner) : SKCanvasElement
    {
        /// <summary>
        /// Draws the current picture with the presenter's Stretch, or nothing when frames is null.
        /// </summary>
        protected override void RenderOverride(SKCanvas canvas, Size area)
            => owner.frames?.draw(canvas, area, owner.presenter.Stretch);
    }
}
