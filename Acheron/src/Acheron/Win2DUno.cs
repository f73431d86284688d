using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Reflection;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Acheron;

/// <summary>Helpers filling gaps in the Win2D port for Uno.</summary>
[SuppressMessage("Design", "CA1724", Justification = "Names the NuGet package; a different name would only say it differently")]
public static class Win2DUno {
	/// <summary>
	/// Read once by reflection. If the field does not exist, this is null and get_skiaPath throws.
	/// </summary>
	static readonly FieldInfo pathField = typeof(CanvasGeometry).GetField("_path", BindingFlags.Instance | BindingFlags.NonPublic)!;

	/// <summary>An ellipse geometry centred on (<paramref name="x"/>, <paramref name="y"/>).</summary>
	public static CanvasGeometry CreateEllipse(ICanvasResourceCreator resourceCreator, float x, float y, float radiusX, float radiusY) =>
		ellipse(x, y, radiusX, radiusY);

	/// <summary>An ellipse geometry centred on (<paramref name="x"/>, <paramref name="y"/>), for a drawing session.</summary>
	public static CanvasGeometry CreateEllipse(CanvasDrawingSession session, float x, float y, float radiusX, float radiusY) =>
		ellipse(x, y, radiusX, radiusY);

	/// <summary>
	/// Turns centre and radii into a bounding box. For example, centre (10, 10) with radii 4 and 2
	/// gives the rectangle (6, 8, 8, 4).
	/// </summary>
	static CanvasGeometry ellipse(float x, float y, float radiusX, float radiusY) =>
		CanvasGeometry.CreateEllipse(new(x - radiusX, y - radiusY, 2 * radiusX, 2 * radiusY));

	/// <summary>Combines two geometries with the given operation.</summary>
	public static CanvasGeometry CombineWith(this CanvasGeometry geometry, CanvasGeometry other, Matrix3x2 transform, CanvasGeometryCombine combine) =>
		geometry.Combine(other, transform, combine);

	/// <summary>The Skia path behind a geometry, read from its private field.</summary>
	extension(CanvasGeometry geometry) {
		internal SKPath? skiaPath => (SKPath?)pathField.GetValue(geometry);
	}

	/// <summary>Loads a bitmap from a stream; the DPI is not used.</summary>
	public static IAsyncOperation<CanvasBitmap> LoadAsync(CanvasDevice device, IRandomAccessStream stream, float dpi) =>
		CanvasBitmap.LoadAsync(device, stream).AsAsyncOperation();
}
