using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

/// <summary>
///     A camera viewfinder: live preview with take-another/send actions,
///     in a fixed-size window kept above the others. When the device cannot
///     be opened or stops producing frames the window says so rather than
///     freezing.
/// </summary>
internal sealed class CameraWindow
{
  public enum Outcome
  {
    photo,
    canceled,
    photos
  }

  private readonly string device;

  // 16:9.
  private const int previewWidth = 720;

  private const int stalledMilliseconds = 5000;

  private readonly TaskCompletionSource<(Outcome Outcome, string? Path)> done;

  private Gtk.Window window = null!;
  private Gtk.Image image = null!;
  private Gtk.Label message = null!;
  private Gtk.Box buttons = null!;
  private CancellationTokenSource? reading;

  // Read by the window thread on every frame; written by the reader.
  private volatile Webcam.Frame? latest, shot;

  // The preview frame not displayed yet.
  private Gdk.Pixbuf? pending;

  public CameraWindow(string device)
  {
    this.device = device;
    done = new TaskCompletionSource<(Outcome, string?)>(TaskCreationOptions.RunContinuationsAsynchronously);
  }

  /// <summary>
  ///     The first video node with index 0 - a camera's capture node; its
  ///     sibling nodes carry metadata.
  /// </summary>
  public static string? find()
  {
    if (!Directory.Exists("/sys/class/video4linux"))
    {
      return null;
    }

    // Shortest path first, then ordinal, so /dev/video2 comes before /dev/video10.
    return Directory.GetDirectories("/sys/class/video4linux")
                    .Where(isCamera)
                    .Select(node => "/dev/" + Path.GetFileName(node))
                    .OrderBy(path => path.Length)
                    .ThenBy(path => path, StringComparer.Ordinal)
                    .FirstOrDefault();
  }

  public Task<(Outcome Outcome, string? Path)> run()
  {
    GtkThread.post(() =>
    {
      window = make();
      window.ShowAll();
      window.KeepAbove = true;
      window.Present();
      live();
    });
    return done.Task;
  }

  private Gtk.Window make()
  {
    var result = new Gtk.Window(StringAcheron.get_localized("Camera")) { Resizable = false };
    result.SetPosition(Gtk.WindowPosition.Center);
    // The same icon as the desktop entry.
    var logo = Path.Combine(AppContext.BaseDirectory, "assets", "linux", "mitra-256.png");
    if (File.Exists(logo))
    {
      result.Icon = new Gdk.Pixbuf(logo);
    }

    var provider = new Gtk.CssProvider();
    provider.LoadFromData(".mitra-camera { background-color: #000; } .mitra-camera-message { color: #fff; }");

    image = new Gtk.Image();
    image.SetSizeRequest(previewWidth, height: 405);

    // The viewfinder is black so that a window where no picture has arrived
    // yet is no emptier than one where the preview is letterboxed around a
    // portrait camera.
    var surface = new Gtk.EventBox();
    surface.StyleContext.AddProvider(provider, 600);
    surface.StyleContext.AddClass("mitra-camera");
    surface.Add(image);

    message = new Gtk.Label { Wrap = true, Justify = Gtk.Justification.Center, MaxWidthChars = 40, NoShowAll = true };
    message.StyleContext.AddProvider(provider, 600);
    message.StyleContext.AddClass("mitra-camera-message");
    var overlay = new Gtk.Overlay();
    overlay.Add(surface);
    overlay.AddOverlay(message);

    buttons = new Gtk.Box(Gtk.Orientation.Horizontal, spacing: 12) { Halign = Gtk.Align.Center, MarginTop = 12, MarginBottom = 12 };

    var body = new Gtk.Box(Gtk.Orientation.Vertical, spacing: 0);
    body.PackStart(overlay, expand: true, fill: true, padding: 0);
    body.PackStart(buttons, expand: false, fill: false, padding: 0);
    result.Add(body);

    result.KeyPressEvent += (_, args) =>
    {
      // 0xff1b is the GDK keysym for Escape.
      if (args.Event.KeyValue == 0xff1b)
      {
        finish(Outcome.canceled);
      }
    };

    result.DeleteEvent += (_, args) =>
    {
      // Returning true stops GTK from destroying the window itself; finish() destroys it after
      // stopping the reader.
      args.RetVal = true;
      finish(Outcome.canceled);
    };

    return result;
  }

  // Replaces the actions row. The last button is the default for Return,
  // which in each state is the action the row is for; it takes the
  // suggested-action style.
  private void actions(params (string Label, Action Action)[] list)
  {
    if (buttons is null || window is null)
    {
      return;
    }

    foreach (var child in buttons.Children)
    {
      buttons.Remove(child);
      child.Destroy();
    }

    foreach (var (label, action) in list)
    {
      var button = new Gtk.Button(label) { CanDefault = true };
      button.Clicked += (_, _) => action();
      buttons.PackStart(button, expand: false, fill: false, padding: 0);
      // Reassigned on every button, so the last one listed ends up as the default.
      window.Default = button;
    }

    buttons.Children.LastOrDefault()?.StyleContext.AddClass("suggested-action");
    buttons.ShowAll();
  }

  private void live()
  {
    shot = null;
    message?.Hide();
    actions((StringAcheron.get_localized("Photo"), capture));
    // A reading already running is kept, so Try Again after a capture resumes the preview without
    // reopening the device.
    if (reading is null)
    {
      // A fresh source for each reading; stop() clears it, so a cancelled
      // one is never reused.
      reading = new CancellationTokenSource();
      var token = reading.Token;
      // Off the window thread: V4L2 buffer setup and dequeue block for as
      // long as the driver takes; results come back through GtkThread.post.
      Task.Run(() => read(token));
    }
  }

  private void capture()
  {
    var camera = latest;
    if (camera is null || image is null)
    {
      return;
    }

    shot = camera;
    // Unmirrored, this is what the file will hold; a preview still pending
    // is discarded.
    var frame = decode(camera, mirror: false);
    if (frame is not null)
    {
      display(frame);
    }

    actions((StringAcheron.get_localized("Try Again"), live), (StringAcheron.get_localized("Send"), send));
  }

  private void send()
  {
    var camera = shot;
    if (camera is null)
    {
      return;
    }

    using var frame = Webcam.pixbuf(camera);
    if (frame is null)
    {
      return;
    }

    var folder = Path.Combine(Path.GetTempPath(), "Mitra", "Camera");
    Directory.CreateDirectory(folder);

    var location = Path.Combine(folder, $"Photo {DateTime.Now:yyyy-MM-dd HH.mm.ss}.jpg");
    try
    {
      frame.Savev(location, "jpeg", ["quality"], ["92"]);
    }
    catch (GLib.GException exception)
    {
      Log.print("Camera: " + exception.Message);
      failed();
      return;
    }

    finish(Outcome.photo, location);
  }

  /// <summary>
  ///     The camera could not be opened, stopped producing frames, or the
  ///     photo could not be saved. The window stays open and offers to pick
  ///     from photos instead or to try again.
  /// </summary>
  private void failed()
  {
    if (window is null || message is null)
    {
      return;
    }

    // Nothing shown now could be sent, so the picture is cleared.
    stop();
    // Cleared so Photo does nothing until a new reading produces a frame.
    latest = null;
    if (image is not null)
    {
      var stalled = image.Pixbuf;
      image.Clear();
      stalled?.Dispose();
    }

    message.Text = StringAcheron.get_localized("Something went wrong. Please try again.");
    message.Show();
    actions((StringAcheron.get_localized("Photos"), () => finish(Outcome.photos)),
            (StringAcheron.get_localized("Try Again"), live));
  }

  private void finish(Outcome outcome, string? path = null)
  {
    stop();
    window?.Destroy();
    window = null!;
    image = null!;
    // A preview decoded but not yet shown is released here, since its callback will find image
    // null or pending empty.
    var preview = Interlocked.Exchange(ref pending, null);
    preview?.Dispose();
    // TrySetResult lets Escape and close both reach here without throwing on the second call.
    done.TrySetResult((outcome, path));
  }

  /// <summary>
  /// Exchanging to null makes a second stop a no-op and lets live() start a fresh reading.
  /// </summary>
  private void stop() => Interlocked.Exchange(ref reading, null)?.Cancel();

  private void read(CancellationToken token)
  {
    // Disposed when reading ends, which releases the device and its buffers.
    using var camera = Webcam.open(device);
    if (camera is null)
    {
      // A cancelled reading leaves the window as its cancellation set it; failed() runs only for a
      // reading still wanted.
      if (!token.IsCancellationRequested)
      {
        GtkThread.post(failed);
      }

      return;
    }

    var stalled = 0;
    try
    {
      while (!token.IsCancellationRequested)
      {
        // The short wait lets the reader notice cancellation promptly.
        var frame = camera.next(timeoutMilliseconds: 250);
        if (frame is null)
        {
          // A reading that has produced no frame at all within
          // stalledMilliseconds ends in failed() rather than a window that
          // says nothing.
          stalled += 250;
          if (stalled >= stalledMilliseconds && latest is null)
          {
            throw new IOException("no frames");
          }

          continue;
        }

        stalled = 0;
        latest = frame;
        if (shot is null)
        {
          preview(frame);
        }
      }
    }
    catch (IOException exception)
    {
      // Camera errors are written to the log, and the window says something
      // went wrong.
      Log.print("Camera: " + exception.Message);
      if (!token.IsCancellationRequested)
      {
        GtkThread.post(failed);
      }
    }
  }

  /// <summary>
  ///     Loads the frame, scales it to the preview width and, when asked,
  ///     mirrors it; the intermediate pixbufs are released here. Previews are
  ///     decoded on the reader thread, off the window thread.
  /// </summary>
  private static Gdk.Pixbuf? decode(Webcam.Frame frame, bool mirror)
  {
    using var decoded = Webcam.pixbuf(frame);
    if (decoded is null)
    {
      return null;
    }

    // Height keeps the aspect ratio: a 1280x720 frame scales to 720x405, a 720x1280 portrait frame
    // to 720x1280.
    var scaled = decoded.ScaleSimple(previewWidth, decoded.Height * previewWidth / decoded.Width, Gdk.InterpType.Bilinear);
    if (!mirror)
    {
      return scaled;
    }

    using (scaled)
    {
      return scaled.Flip(horizontal: true);
    }
  }

  /// <summary>
  ///     Hands the decoded frame to the window thread. A frame the window has
  ///     not shown yet is replaced by the newer one and released here, never
  ///     leaked. The callback does no decoding or scaling.
  /// </summary>
  private void preview(Webcam.Frame camera)
  {
    var frame = decode(camera, mirror: true);
    if (frame is null)
    {
      return;
    }

    // Only the exchange that finds the slot empty posts a callback; later frames replace the
    // pending one, so at most one callback is queued.
    var old = Interlocked.Exchange(ref pending, frame);
    if (old is not null)
    {
      old.Dispose();
      return;
    }

    GtkThread.post(() =>
    {
      var showing = Interlocked.Exchange(ref pending, null);
      if (showing is null)
      {
        return;
      }

      // A photo was taken, or the window closed, after this was decoded.
      if (shot is not null || image is null)
      {
        showing.Dispose();
        return;
      }

      display(showing);
    });
  }

  /// <summary>
  ///     Shows a frame and releases the one it replaces. The size request
  ///     follows the picture, so the window fits the preview's own size once
  ///     the first frame arrives.
  /// </summary>
  private void display(Gdk.Pixbuf frame)
  {
    if (image is null)
    {
      frame.Dispose();
      return;
    }

    var displayed = image.Pixbuf;
    // Sizing to each frame makes the window fit a portrait or odd-ratio camera rather than the
    // 720x405 request made initially.
    image.SetSizeRequest(frame.Width, frame.Height);
    image.Pixbuf = frame;
    displayed?.Dispose();
  }

  internal static bool isCamera(string node)
  {
    if (!Path.GetFileName(node).StartsWith("video", StringComparison.Ordinal))
    {
      return false;
    }

    // A camera's capture node has index 0; its other nodes count up from there.
    try
    {
      // A node whose index cannot be read counts as not a camera.
      return File.ReadAllText(Path.Combine(node, "index")).Trim() == "0";
    }
    catch (IOException)
    {
      return false;
    }
  }
}
