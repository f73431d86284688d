/*
 * Clips an element's composition visual to a rounded rectangle, or to a Win2D geometry, by
 * building an SKPath and wrapping it in a Skia geometry source created through reflection.
 * clipCorners derives capped corner radii from the element's size, and both public methods end in
 * the private clip, which replaces the visual's Clip. If the Skia source type is not found, the
 * clip stays unchanged.
 */
using System;
using System.Reflection;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using SkiaSharp;
using Win2DUnoPath = Microsoft.Graphics.Canvas.Geometry.CanvasGeometry;

namespace Acheron;

// An SKPath clip needs SkiaGeometrySource2D, whose constructor is not public,
// so it is reached reflectively. When the type is absent, no clip is set.
public static class ViewCorners
{
    /// <summary>
    /// Looked up once; null when the composition assembly lacks the type.
    /// </summary>
    private static readonly Type skiaSource
        = typeof(Microsoft.UI.Composition.Compositor).Assembly
            .GetType("Microsoft.UI.Composition.SkiaGeometrySource2D");

    public static void clipCorners(this UIElement view, CornerRadius radii)
    {
        var (width, height) = ((float)view.width, (float)view.height);
        var visual = ElementCompositionPreview.GetElementVisual(view);
        // A zero-sized element or a missing source type leaves any existing clip unchanged.
        if (width <= 0 || height <= 0 || skiaSource is null) return;
        // each corner caps at half the shorter side
        var half = Math.Min(width, height) / 2;
        var outer = new SKRoundRect();
        outer.SetRectRadii(new SKRect(0, 0, width, height),
        [
            new SKPoint(Math.Min((float)radii.TopLeft, half), Math.Min((float)radii.TopLeft, half)),
            new SKPoint(Math.Min((float)radii.TopRight, half), Math.Min((float)radii.TopRight, half)),
            new SKPoint(Math.Min((float)radii.BottomRight, half), Math.Min((float)radii.BottomRight, half)),
            new SKPoint(Math.Min((float)radii.BottomLeft, half), Math.Min((float)radii.BottomLeft, half)),
        ]);
        var path = new SKPath();
        path.AddRoundRect(outer);
        visual.clip(path);
    }

    // Win2D geometry clips through its Skia path
    public static void clip(this Visual visual, Win2DUnoPath geometry)
        => visual.clip(new SKPath(geometry.skiaPath));

    private static void clip(this Visual visual, SKPath path)
    {
        if (skiaSource is null) return;
        // Invokes the source's non-public constructor with the path as its single argument.
        var geometry = (Windows.Graphics.IGeometrySource2D)Activator.CreateInstance(
            skiaSource, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
            null, [path], null)!;
        // Each call replaces the visual's previous clip.
        visual.Clip = visual.Compositor.CreateGeometricClip(
            visual.Compositor.CreatePathGeometry(new CompositionPath(geometry)));
    }
}
