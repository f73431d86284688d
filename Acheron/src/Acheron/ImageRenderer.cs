/*
 * Extends `ImageContext` with Skia drawing effects and renders drawings into pixel images. Shadow
 * and tint both isolate their drawing in a canvas layer, and `clip` brackets its drawing with save
 * and restore, so each leaves the canvas state as it found it. `render` builds a surface sized for
 * the screen's raster scale and returns its pixels as an `Image`. `resample` redraws pixels at a
 * new size.
 */
using System;
using System.Linq;
using Microsoft.Graphics.Canvas;
using Microsoft.UI;
using SkiaSharp;

namespace Acheron;

public static class ImageContextShadow
{
	// A drop shadow is a Skia image filter applied to a layer.
	public static void shadow(this ImageContext context, Windows.UI.Color color, double blur, Windows.Foundation.Point offset, Action<ImageContext> draw)
	{
		// Half the blur becomes the Gaussian sigma on both axes, so a blur of 8 gives sigma 4.
		var sigma = (float)(blur / 2d);
		using var paint = new SKPaint { ImageFilter = SKImageFilter.CreateDropShadow((float)offset.X, (float)offset.Y, sigma, sigma, ImageContext.sk(color)) };

		// The filter applies to everything drawn into the layer when it is restored, casting the
		// shadow under the drawn content.
		context.canvas.SaveLayer(paint);
		draw(context);
		context.canvas.Restore();
	}
}

public static class ImageContextTint
{
	public static void draw(this ImageContext context, Image image, Windows.Foundation.Rect rect, Windows.UI.Color tint)
	{
		// `SrcIn` keeps the tint only where the image has coverage, taking its alpha from the
		// image.
		masked(context, image, rect, new SKPaint { Color = ImageContext.sk(tint), BlendMode = SKBlendMode.SrcIn });
	}

	public static void draw(this ImageContext context, Image image, Windows.Foundation.Rect rect, Windows.UI.Color top, Windows.UI.Color bottom)
	{
		// The gradient runs down the rect's vertical centre line from top edge to bottom edge,
		// clamped outside it.
		var fill = new SKPaint
		{
			BlendMode = SKBlendMode.SrcIn,
			Shader = SKShader.CreateLinearGradient(
				new SKPoint((float)(rect.X + rect.Width / 2d), (float)rect.Y),
				new SKPoint((float)(rect.X + rect.Width / 2d), (float)(rect.Y + rect.Height)),
				[ImageContext.sk(top), ImageContext.sk(bottom)],
				SKShaderTileMode.Clamp),
		};

		masked(context, image, rect, fill);
	}

	public static void fillGradient(this ImageContext context, Windows.Foundation.Rect rect, double cornerRadius, Windows.Foundation.Point start, Windows.Foundation.Point end, params (float offset, Windows.UI.Color color)[] stops)
	{
		using var paint = new SKPaint
		{
			IsAntialias = true,
			Shader = SKShader.CreateLinearGradient(
				new SKPoint((float)start.X, (float)start.Y),
				new SKPoint((float)end.X, (float)end.Y),
				System.Linq.Enumerable.Select(stops, stop => ImageContext.sk(stop.color)).ToArray(),
				System.Linq.Enumerable.Select(stops, stop => stop.offset).ToArray(),
				SKShaderTileMode.Clamp),
		};

		context.canvas.DrawRoundRect(ImageContext.sk(rect), (float)cornerRadius, (float)cornerRadius, paint);
	}

	public static void clip(this ImageContext context, Windows.Foundation.Rect rect, double cornerRadius, Action draw)
	{
		context.canvas.Save();
		// Intersecting with an anti-aliased rounded rect softens the clip edges; the save before
		// and restore after remove the clip once `draw` returns.
		context.canvas.ClipRoundRect(new SKRoundRect(ImageContext.sk(rect), (float)cornerRadius), SKClipOperation.Intersect, true);
		draw();
		context.canvas.Restore();
	}

	// The image is drawn into its own layer and the fill is composited onto it with the paint's blend mode, so only the image's shape is filled.
	static void masked(this ImageContext context, Image image, Windows.Foundation.Rect rect, SKPaint fill)
	{
		using (fill)
		{
			// Bounding the layer to `rect` confines the composite to the image's area.
			context.canvas.SaveLayer(ImageContext.sk(rect), null!);
			context.draw(image, rect, 1d);
			context.canvas.DrawRect(ImageContext.sk(rect), fill);
			context.canvas.Restore();
		}
	}
}

public static class ImageRendererSurface
{
	public static CanvasRenderTarget renderSurface(Windows.Foundation.Size pixelSize, Action<ImageContext> draw)
	{
		// Each dimension is truncated to whole pixels but kept at least 1, and 96 dpi makes one
		// unit one pixel.
		var surface = new CanvasRenderTarget(CanvasDevice.GetSharedDevice(), (int)Math.Max(1, pixelSize.Width), (int)Math.Max(1, pixelSize.Height), 96f);

		using (var session = surface.CreateDrawingSession())
		{
			session.Clear(Colors.Transparent);
			draw(new(session));
		}

		return surface;
	}
}

public static class ImageRenderer
{
	// The image is rendered at the device resolution, so `pixelWidth`, not `width`, is its size in pixels.
	public static Image render(Windows.Foundation.Size size, Action<ImageContext> draw)
	{
		var scale = Screen.rasterScale;
		// Logical size times scale, rounded up and at least 1: a width of 100.3 at scale 1.5 gives
		// 151 pixels.
		var width = Math.Max(1, (int)Math.Ceiling(size.Width * scale));
		var height = Math.Max(1, (int)Math.Ceiling(size.Height * scale));

		using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul))!;
		surface.Canvas.Clear(SKColors.Transparent);
		// Scaling the canvas lets `draw` work in logical units while the surface holds device
		// pixels.
		surface.Canvas.Scale((float)scale);

		using (var session = new CanvasDrawingSession(surface.Canvas, CanvasDevice.GetSharedDevice(), 96f))
		{
			draw(new ImageContext(surface.Canvas, session));
		}

		return new Image(ImageContext.bytes(surface, width, height), width, height, scale, size, false);
	}

	/// <summary>
	/// The whole source is stretched to the target size with Mitchell cubic sampling, so the aspect
	/// ratio is not kept when the two differ.
	/// </summary>
	internal static byte[] resample(byte[] pixels, int width, int height, int toWidth, int toHeight)
	{
		using var source = ImageContext.image(pixels, width, height);
		using var surface = SKSurface.Create(new SKImageInfo(toWidth, toHeight, SKColorType.Bgra8888, SKAlphaType.Premul))!;

		surface.Canvas.Clear(SKColors.Transparent);
		surface.Canvas.DrawImage(source, new SKRect(0, 0, toWidth, toHeight), new SKSamplingOptions(SKCubicResampler.Mitchell), null);

		return ImageContext.bytes(surface, toWidth, toHeight);
	}
}
