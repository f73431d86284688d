/*
 * Produces PNG bytes for an `Image`: stored `data` already starting with the PNG signature is
 * returned unchanged, otherwise the `rgba` pixels are encoded by Skia, and null comes back without
 * pixels.
 */
using SkiaSharp;

namespace Acheron;

public static class ImagePNG
{
	public static byte[] pngData(this Image image)
	{
		var data = image.data;

		if (data is not null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
		{
			return data;
		}

		var pixels = image.rgba;

		if (pixels is null)
		{
			return null!;
		}

		var info = new SKImageInfo(image.pixelWidth, image.pixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
		// Pinned so the pixmap's address cannot move while Skia encodes.
		var handle = System.Runtime.InteropServices.GCHandle.Alloc(pixels, System.Runtime.InteropServices.GCHandleType.Pinned);

		try
		{
			using var pixmap = new SKPixmap(info, handle.AddrOfPinnedObject(), info.RowBytes);
			using var encoded = pixmap.Encode(SKEncodedImageFormat.Png, 100);

			return encoded?.ToArray()!;
		}
		finally
		{
			handle.Free();
		}
	}
}
