/*
 * Reads a whole image stream into memory, then probes it once with an SKCodec to learn its size
 * and EXIF origin. A COMException is thrown when no codec accepts the data. Each pixel request
 * decodes the buffered bytes again on a thread pool task, and may orient and resize the result.
 * BitmapPixels then converts it to the requested layout.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;

namespace Windows.Graphics.Imaging {
	sealed partial class BitmapDecoder {
		readonly byte[] data;
		readonly SKImageInfo info;
		readonly SKEncodedOrigin origin;
		BitmapDecoder(byte[] data, SKImageInfo info, SKEncodedOrigin origin) { this.data = data; this.info = info; this.origin = origin; }
		public static async Task<BitmapDecoder> CreateAsync(Windows.Storage.Streams.IRandomAccessStream stream) {
			using var buffer = new MemoryStream();
			await stream.AsStreamForRead().CopyToAsync(buffer);
			var b = buffer.ToArray();
			using(var c = SKCodec.Create(new SKMemoryStream(b))) {
				if(c == null) throw new COMException("No decoder for this image.", unchecked((int) 0x88982F50));
				return new BitmapDecoder(b, c.Info, c.EncodedOrigin);
			}
		}
		/// <summary>
		/// True for the four origins from LeftTop on, which turn the image by a quarter. For these
		/// the width and height swap, so a 4000x3000 image with origin RightTop reports 3000 wide
		/// and 4000 high.
		/// </summary>
		bool rotated => origin >= SKEncodedOrigin.LeftTop;
		public uint OrientedPixelWidth => (uint)(rotated ? info.Height : info.Width);
		public uint OrientedPixelHeight => (uint)(rotated ? info.Width : info.Height);
		/// <summary>
		/// Decodes the buffered data again; upright applies the EXIF origin, and a transform with both scaled sides set
		/// resizes to them.
		/// </summary>
		SKBitmap decode(bool upright, BitmapTransform transform) {
			var bitmap = SKBitmap.Decode(data) ?? throw new COMException("No decoder for this image.", unchecked((int) 0x88982F50));
			if(upright) bitmap = BitmapPixels.orient(bitmap, origin);
			// Scaling needs both sides. A width of 200 with a height of 0 leaves the size
			// unchanged. The resize runs after orientation, so the sizes refer to the upright
			// image.
			if(transform.ScaledWidth > 0 && transform.ScaledHeight > 0) {
				var scaled = bitmap.Resize(new SKImageInfo((int) transform.ScaledWidth, (int) transform.ScaledHeight, bitmap.ColorType, bitmap.AlphaType), new SKSamplingOptions(SKCubicResampler.Mitchell));
				// The unscaled bitmap is no longer needed once Resize has produced a new one.
				bitmap.Dispose();
				bitmap = scaled;
			}
			return bitmap;
		}
		public Task<PixelDataProvider> GetPixelDataAsync(BitmapPixelFormat format, BitmapAlphaMode alpha, BitmapTransform transform, ExifOrientationMode exif, ColorManagementMode color)
			=> Task.Run(() => {
				// Orients only when the caller respects EXIF orientation, and applies the
				// transform's size.
				using(var bitmap = decode(exif == ExifOrientationMode.RespectExifOrientation, transform)) return new PixelDataProvider(BitmapPixels.read(bitmap, format, alpha));
			});
		public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alpha)
			=> Task.Run(() => {
				// Always orients and never scales.
				using(var bitmap = decode(true, new BitmapTransform())) return new SoftwareBitmap(format, bitmap.Width, bitmap.Height, alpha, BitmapPixels.read(bitmap, format, alpha));
			});
	}
}
