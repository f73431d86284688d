/*
 * Collects one frame of raw pixels and encodes it as JPEG or PNG into the target stream.
 * CreateAsync fixes the format from the encoder id and the quality from the options. Each
 * SetPixelData or SetSoftwareBitmap call replaces the stored frame, keeping a reference to the
 * caller's array. FlushAsync encodes that frame and writes it, and throws if no frame was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;

namespace Windows.Graphics.Imaging {
	sealed class BitmapEncoder {
		readonly SKEncodedImageFormat format;
		readonly int quality;
		readonly Windows.Storage.Streams.IRandomAccessStream stream;
		(BitmapPixelFormat format, BitmapAlphaMode alpha, int width, int height, byte[] pixels)? frame;
		BitmapEncoder(SKEncodedImageFormat format, int quality, Windows.Storage.Streams.IRandomAccessStream stream) { this.format = format; this.quality = quality; this.stream = stream; }
		public static Task<BitmapEncoder> CreateAsync(Guid encoderId, Windows.Storage.Streams.IRandomAccessStream stream)
			=> CreateAsync(encoderId, stream, Array.Empty<KeyValuePair<string, BitmapTypedValue>>());
		public static Task<BitmapEncoder> CreateAsync(Guid encoderId, Windows.Storage.Streams.IRandomAccessStream stream, IEnumerable<KeyValuePair<string, BitmapTypedValue>> options) {
			SKEncodedImageFormat f;
			if(encoderId == JpegEncoderId) f = SKEncodedImageFormat.Jpeg;
			else if(encoderId == PngEncoderId) f = SKEncodedImageFormat.Png;
			else throw new COMException("No encoder for this format.", unchecked((int) 0x88982F50));
			// The quality only counts when the option's value is a boxed float. Anything else
			// gives 0.9. It is clamped to 0..1 and scaled, so 0.9 becomes 90 and 1.5 becomes 100.
			float q = (options.FirstOrDefault(option => option.Key == "ImageQuality").Value?.Value as float?) ?? 0.9f;
			return Task.FromResult(new BitmapEncoder(f, (int) Math.Round(Math.Clamp(q, 0, 1) * 100), stream));
		}
		public void SetPixelData(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, uint width, uint height, double dpiX, double dpiY, byte[] pixels) => frame = (pixelFormat, alphaMode, (int) width, (int) height, pixels);
		public void SetSoftwareBitmap(SoftwareBitmap bitmap) => frame = (bitmap.BitmapPixelFormat, bitmap.BitmapAlphaMode, bitmap.PixelWidth, bitmap.PixelHeight, bitmap.pixels);
		public async Task FlushAsync() {
			if(frame == null) throw new InvalidOperationException("No pixels to encode.");
			var (pixelFormat, alphaMode, width, height, pixels) = frame.Value;
			// Any format other than Rgba8 is read as BGRA.
			var type = pixelFormat == BitmapPixelFormat.Rgba8 ? SKColorType.Rgba8888 : SKColorType.Bgra8888;
			var alpha = alphaMode switch { BitmapAlphaMode.Straight => SKAlphaType.Unpremul, BitmapAlphaMode.Ignore => SKAlphaType.Opaque, _ => SKAlphaType.Premul };
			// Pins the array so Skia can read it in place. The stride width * 4 expects tightly
			// packed 4-byte pixels, at least width * height * 4 bytes in total.
			var gc = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			try {
				byte[] output;
				using(var image = SKImage.FromPixels(new SKImageInfo(width, height, type, alpha), gc.AddrOfPinnedObject(), width * 4))
				using(var encoded = image.Encode(format, quality)) output = encoded.ToArray();
				var target = stream.AsStreamForWrite();
				await target.WriteAsync(output);
				await target.FlushAsync();
			} finally { gc.Free(); }
		}
		public static Guid PngEncoderId { get; } = new Guid("27949969-876a-41d7-9447-568f6a35a4dc");
		public static Guid JpegEncoderId { get; } = new Guid("1a34f5c1-4a5a-46dc-b644-1f4567e7a676");
	}
}
