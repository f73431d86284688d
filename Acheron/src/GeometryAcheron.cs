using Windows.Foundation;

namespace Acheron;


public static class GeometryAcheron
{
	/// <summary>Creates a Rect, not allowing negative sizes (unlike the Rect constructor).</summary>
	public static Rect of(double x, double y, double width, double height) => new Rect(x, y, width > 0 ? width : 0, height > 0 ? height : 0);

	/// <summary>Creates a Size, not allowing negative sizes (unlike the Size constructor).</summary>
	public static Size of(double width, double height) => new Size(width > 0 ? width : 0, height > 0 ? height : 0);
}
