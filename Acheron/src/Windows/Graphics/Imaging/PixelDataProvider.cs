/*
 * Holds decoded pixel bytes. DetachPixelData hands them over once, and later calls return an empty
 * array.
 */
using System;

namespace Windows.Graphics.Imaging {
	sealed class PixelDataProvider {
		byte[] pixels;
		internal PixelDataProvider(byte[] pixels) { this.pixels = pixels; }
		public byte[] DetachPixelData() {
			var result = pixels;
			pixels = Array.Empty<byte>();
			return result;
		}
	}
}
