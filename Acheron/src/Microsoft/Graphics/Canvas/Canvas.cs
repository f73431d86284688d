using System.Numerics;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.UI;
using Microsoft.Graphics.Canvas.Geometry;

// The toolkit's own Win2D surface on SkiaSharp. Uno 7 keeps its Win2D port internal and has no drawing session,
// render target or bitmap, so the few members the toolkit and the program draw with are written here.
namespace Microsoft.Graphics.Canvas {
	/// <summary>Anything that can create drawing resources: the device and its sessions.</summary>
	public interface ICanvasResourceCreator { }

	/// <summary>The one drawing device; Skia needs no device state, so it only names the resource creator.</summary>
	public sealed class CanvasDevice : ICanvasResourceCreator {
		static readonly CanvasDevice shared = new();
		public static CanvasDevice GetSharedDevice() => shared;
	}

	public enum CanvasBitmapFileFormat { Auto, Bmp, Png, Jpeg, Tiff, Gif, JpegXR }

	/// <summary>Draws onto an SKCanvas; disposing it restores the layers it opened.</summary>
	public sealed class CanvasDrawingSession : ICanvasResourceCreator, IDisposable {
		/// <summary>The canvas drawn on. ImageContext reads this field by name.</summary>
		readonly SKCanvas _canvas;
		readonly int saveCount;

		public CanvasDrawingSession(SKCanvas canvas, CanvasDevice device, float dpi) {
			_canvas = canvas;
			saveCount = canvas.Save();
		}

		public void Clear(Color color) => _canvas.Clear(new SKColor(color.R, color.G, color.B, color.A));

		/// <summary>Everything drawn until the layer is disposed is clipped to the geometry and drawn at the opacity.</summary>
		public IDisposable CreateLayer(float opacity, CanvasGeometry clipGeometry) {
			var count = _canvas.Save();
			_canvas.ClipPath(clipGeometry.path, SKClipOperation.Intersect, true);
			if (opacity < 1f) _canvas.SaveLayer(new SKPaint { Color = SKColors.White.WithAlpha((byte)Math.Round(opacity * 255)) });
			return new Layer(_canvas, count);
		}

		public void Dispose() => _canvas.RestoreToCount(saveCount);

		sealed class Layer(SKCanvas canvas, int count) : IDisposable {
			public void Dispose() => canvas.RestoreToCount(count);
		}
	}

	/// <summary>An offscreen bitmap that sessions draw into and that can be saved to a file.</summary>
	public sealed class CanvasRenderTarget : IDisposable {
		readonly SKBitmap bitmap;

		public CanvasRenderTarget(ICanvasResourceCreator device, int width, int height, float dpi) =>
			bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));

		public CanvasDrawingSession CreateDrawingSession() => new(new SKCanvas(bitmap), CanvasDevice.GetSharedDevice(), 96f);

		public async Task SaveAsync(string fileName, CanvasBitmapFileFormat fileFormat) {
			using var image = SKImage.FromBitmap(bitmap);
			using var data = image.Encode(fileFormat switch {
				CanvasBitmapFileFormat.Jpeg => SKEncodedImageFormat.Jpeg,
				CanvasBitmapFileFormat.Bmp => SKEncodedImageFormat.Bmp,
				CanvasBitmapFileFormat.Gif => SKEncodedImageFormat.Gif,
				_ => SKEncodedImageFormat.Png,
			}, 100) ?? throw new NotSupportedException($"{fileFormat} can't be encoded");
			await File.WriteAllBytesAsync(fileName, data.ToArray());
		}

		public void Dispose() => bitmap.Dispose();
	}

	/// <summary>A decoded bitmap.</summary>
	public sealed class CanvasBitmap : IDisposable {
		public readonly SKBitmap bitmap;
		CanvasBitmap(SKBitmap bitmap) => this.bitmap = bitmap;

		public static async Task<CanvasBitmap> LoadAsync(ICanvasResourceCreator device, IRandomAccessStream stream) {
			using var memory = new MemoryStream();
			await stream.AsStreamForRead().CopyToAsync(memory);
			return new(SKBitmap.Decode(memory.ToArray()) ?? throw new ArgumentException("not an image", nameof(stream)));
		}

		public void Dispose() => bitmap.Dispose();
	}
}

namespace Microsoft.Graphics.Canvas.Geometry {
	public enum CanvasGeometryCombine { Union, Intersect, Xor, Exclude }

	/// <summary>A shape held as a Skia path.</summary>
	public sealed class CanvasGeometry : IDisposable {
		/// <summary>The path; Win2DUno reads this field by name.</summary>
		readonly SKPath _path;
		internal SKPath path => _path;
		CanvasGeometry(SKPath path) => _path = path;

		public static CanvasGeometry CreateEllipse(Rect bounds) {
			var path = new SKPath();
			path.AddOval(new SKRect((float)bounds.Left, (float)bounds.Top, (float)bounds.Right, (float)bounds.Bottom));
			return new(path);
		}

		/// <summary>This geometry combined with <paramref name="other"/>, which is first moved by <paramref name="transform"/>.</summary>
		public CanvasGeometry Combine(CanvasGeometry other, Matrix3x2 transform, CanvasGeometryCombine combine) {
			using var moved = new SKPath(other._path);
			moved.Transform(new SKMatrix(transform.M11, transform.M21, transform.M31, transform.M12, transform.M22, transform.M32, 0, 0, 1));
			return new(_path.Op(moved, combine switch {
				CanvasGeometryCombine.Union => SKPathOp.Union,
				CanvasGeometryCombine.Intersect => SKPathOp.Intersect,
				CanvasGeometryCombine.Xor => SKPathOp.Xor,
				_ => SKPathOp.Difference,
			}) ?? new SKPath());
		}

		public void Dispose() => _path.Dispose();
	}
}
