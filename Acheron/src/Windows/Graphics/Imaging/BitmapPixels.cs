/*
 * Helpers shared by the decoder. read converts a bitmap into the requested 8-bit RGBA or BGRA
 * layout and alpha mode. orient redraws a bitmap upright for its EXIF origin.
 */
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Windows.Graphics.Imaging {
	public static class BitmapPixels {
		public static byte[] read(SKBitmap bitmap, BitmapPixelFormat format, BitmapAlphaMode alpha) {
			var type = format == BitmapPixelFormat.Rgba8 ? SKColorType.Rgba8888 : SKColorType.Bgra8888;
			// Straight maps to unpremultiplied alpha, and every other mode, Ignore included, maps
			// to premultiplied.
			var al = alpha == BitmapAlphaMode.Straight ? SKAlphaType.Unpremul : SKAlphaType.Premul;
			// A bitmap already in the requested layout skips conversion.
			if(bitmap.ColorType == type && bitmap.AlphaType == al) return bitmap.Bytes;
			using(var target = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, type, al)))
			using(var pixmap = bitmap.PeekPixels()) {
				if(!pixmap.ReadPixels(target.Info, target.GetPixels(), target.RowBytes, 0, 0)) throw new COMException("Pixel conversion failed.", unchecked((int) 0x88982F80));
				return target.Bytes;
			}
		}
		// Baking matters because the result is a plain bitmap without EXIF.
		public static SKBitmap orient(SKBitmap source, SKEncodedOrigin origin) {
			// TopLeft hands back the same instance. Every other origin disposes the source at the
			// end, so callers must use only the returned bitmap.
			if(origin == SKEncodedOrigin.TopLeft) return source;
			var rotated = origin >= SKEncodedOrigin.LeftTop;
			var width = rotated ? source.Height : source.Width;
			var height = rotated ? source.Width : source.Height;
			// Rotated origins get swapped sides, so a 4x3 source with RightTop draws into a 3x4
			// target.
			var target = new SKBitmap(new SKImageInfo(width, height, source.ColorType, source.AlphaType));
			using(var canvas = new SKCanvas(target)) {
				// Draw the source in the same (top-left) orientation it would be
				// viewed in after applying `origin`.
				var matrix = origin switch {
					SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, width, 0, 1, 0, 0, 0, 1),
					SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, width, 0, -1, height, 0, 0, 1),
					SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, height, 0, 0, 1),
					SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
					SKEncodedOrigin.RightTop => new SKMatrix(0, -1, width, 1, 0, 0, 0, 0, 1),
					SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, width, -1, 0, height, 0, 0, 1),
					SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, height, 0, 0, 1),
					_ => SKMatrix.Identity,
				};
				// With TopRight, x maps to width - x, which mirrors the image horizontally. With
				// RightTop, (x,y) maps to (width - y, x), which turns it a quarter clockwise.
				canvas.SetMatrix(matrix);
				canvas.DrawBitmap(source, 0, 0);
			}
			source.Dispose();
			return target;
		}
	}
}
