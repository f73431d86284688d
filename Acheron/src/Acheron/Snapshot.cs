using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Acheron;

/// <summary>
/// Runs on the dispatcher timer only, so the tick handler and the render never overlap with UI
/// work; busy is the only guard against a render outlasting one tick.
/// </summary>
public static class Snapshot
{
	// Screenshot capture on request: a file `snapshot.request` in the watched folder makes the
	// running app write `snapshot.png` from its live tree.
	static Microsoft.UI.Dispatching.DispatcherQueueTimer timer;
	// A file `open.request` holding an absolute URI is handed to this handler.
	public static System.Action<System.Uri> onOpen;

	public static void watch(UIElement root, string folder)
	{
		var request = System.IO.Path.Combine(folder, "snapshot.request");
		var output = System.IO.Path.Combine(folder, "snapshot.png");
		var openRequest = System.IO.Path.Combine(folder, "open.request");
		// The timer is kept in a static field so it stays referenced after watch returns and keeps
		// ticking.
		timer = AcheronApp.dispatcher.CreateTimer();
		timer.Interval = System.TimeSpan.FromMilliseconds(400);
		var busy = false;
		timer.Tick += async (_, _) =>
		{
			// Deleted before opening, like the capture request, so each request is handled once.
			if (System.IO.File.Exists(openRequest))
			{
				string text;
				try
				{
					// Trim drops the trailing newline a writer may leave, which TryCreate would
					// otherwise reject.
					text = System.IO.File.ReadAllText(openRequest).Trim();
					System.IO.File.Delete(openRequest);
				}
				catch(System.IO.IOException) { return; } // the sibling may not have finished writing yet
				if(System.Uri.TryCreate(text, System.UriKind.Absolute, out var uri)) onOpen?.Invoke(uri);
			}
			// The open request is served even while a capture is in flight; only the capture waits
			// on busy.
			if(busy || !System.IO.File.Exists(request)) return;
			busy = true;
			// Consume the request before the awaits: a slow machine must not re-render on every
			// tick while a render is already in flight.
			try
			{
				System.IO.File.Delete(request);
				await save(root, output);
			}
			catch(System.Exception e) { System.IO.File.WriteAllText(output + ".error", e.ToString()); }
			finally { busy = false; }
		};
		timer.Start();
	}

	/// <summary>
	/// Writes the rendered root, with any open popups drawn over it, as PNG whose DPI metadata
	/// follows the raster scale.
	/// </summary>
	public static async System.Threading.Tasks.Task save(UIElement root, string path)
	{
		var bitmap = new RenderTargetBitmap();
		await bitmap.RenderAsync(root);
		// Pixels are premultiplied BGRA, four bytes each, row after row with no padding; composite
		// and SetPixelData both rely on this layout.
		var pixels = (await bitmap.GetPixelsAsync()).ToArray();
		// A popup lives on its own window, so RenderAsync leaves it out; without this a context
		// menu, or the password prompt opened over it, would be missing from the shot.
		foreach (var open in VisualTreeHelper.GetOpenPopupsForXamlRoot(root.XamlRoot))
		{
			if(open.Child is not {} popup) continue;
			var overlay = new RenderTargetBitmap();
			await overlay.RenderAsync(popup);
			if(overlay.PixelWidth == 0 || overlay.PixelHeight == 0) continue;
			// The offset is in logical units; it is multiplied by the raster scale to reach
			// pixels, so at scale 1.5 a popup at (100, 40) lands at pixel (150, 60).
			var place = popup.TransformToVisual(root).TransformPoint(new(0, 0));
			composite(pixels, bitmap.PixelWidth, bitmap.PixelHeight,
				(await overlay.GetPixelsAsync()).ToArray(), overlay.PixelWidth,
				(int) System.Math.Round(place.X * Screen.rasterScale),
				(int) System.Math.Round(place.Y * Screen.rasterScale));
		}
		using var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
		var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, stream);
		// Windows owns pixels per inch; PNG says pixels per metre, and 96 px/in is 3780 px/m.
		var density = 96 * Screen.rasterScale;
		encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
			Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
			(uint) bitmap.PixelWidth, (uint) bitmap.PixelHeight, density, density, pixels);
		await encoder.FlushAsync();
		stream.Seek(0);
		var data = new byte[stream.Size];
		await stream.ReadAsync(data.AsBuffer(), (uint) stream.Size, Windows.Storage.Streams.InputStreamOptions.None);
		// Written to a side file and moved over the target, so a reader never sees a half-written
		// PNG.
		var temporary = path + ".tmp";
		await System.IO.File.WriteAllBytesAsync(temporary, data);
		System.IO.File.Move(temporary, path, true);
	}

	/// <summary>Source-over onto the shot, at a logical offset. Opaque backdrops make this exact.</summary>
	static void composite(byte[] under, int width, int height,
		byte[] over, int overWidth, int left, int top)
	{
		// Height is derived from the buffer: 4 bytes per pixel, so 800 bytes at width 10 is 20
		// rows.
		var overHeight = over.Length / 4 / overWidth;
		// The loop bounds clip the overlay to the shot on all four sides, so negative or
		// overhanging offsets never index outside either buffer.
		for(var y = System.Math.Max(0, -top); y < System.Math.Min(overHeight, height - top); y++)
		for(var x = System.Math.Max(0, -left); x < System.Math.Min(overWidth, width - left); x++)
		{
			var source = (y * overWidth + x) * 4;
			var target = ((top + y) * width + left + x) * 4;
			var alpha = over[source + 3];
			for(var channel = 0; channel < 4; channel++)
				under[target + channel] = (byte) (over[source + channel] + under[target + channel] * (255 - alpha) / 255);
		}
	}
}
