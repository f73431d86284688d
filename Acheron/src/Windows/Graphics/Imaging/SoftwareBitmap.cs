/*
 * BitmapTransform carries the decode size, and a zero side means no scaling. SoftwareBitmap is a
 * fixed description of a pixel buffer with its format, alpha mode and size.
 */
namespace Windows.Graphics.Imaging {
	sealed class BitmapTransform {
		public uint ScaledWidth { get; set; }
		public uint ScaledHeight { get; set; }
	}

	sealed class SoftwareBitmap {
		/// <summary>
		/// Stored by reference, and read directly by BitmapEncoder.SetSoftwareBitmap.
		/// </summary>
		internal readonly byte[] pixels;
		internal SoftwareBitmap(BitmapPixelFormat format, int width, int height, BitmapAlphaMode alpha, byte[] pixels) {
			BitmapPixelFormat = format;
			PixelWidth = width;
			PixelHeight = height;
			BitmapAlphaMode = alpha;
			this.pixels = pixels;
		}
		public BitmapPixelFormat BitmapPixelFormat { get; }
		public BitmapAlphaMode BitmapAlphaMode { get; }
		public int PixelWidth { get; }
		public int PixelHeight { get; }
	}
}
