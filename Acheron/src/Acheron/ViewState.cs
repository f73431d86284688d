using System.Numerics;


using Microsoft.UI.Composition;
using Windows.Foundation;

namespace Acheron;

/// <summary>
/// Per-view bookkeeping for one realized peer: the rounded clip on its own visual, the border
/// stroke, and the frame/presentation its direct property sets land in.
/// </summary>
internal class ViewState
{
	public Rect frame;
	public bool hasFrame;       // a frame was ever set
	public double cornerRadius;
	public CompositionRoundedRectangleGeometry clip;      // rounds the peer's own visual
	public double borderWidth;
	public CompositionRoundedRectangleGeometry border;    // stroke outline, inset by half the width
	public CompositionSpriteShape borderShape;
	public ShapeVisual borderVisual;   // carries the stroke, sized alongside the frame
	public Rect? presentation;
	public double? alpha;

	// One place sizes both visuals: the clip shapes the view's own bounds, and the border
	// visual is sized to the same bounds with its outline inset by half the stroke width.
	public void shape(double width, double height, double radius)
	{
		// Either visual may be absent; each is sized only when it exists.
		if (clip != null)
		{
			clip.Size = new Vector2((float) width, (float) height);
			clip.CornerRadius = new Vector2((float) radius);
		}
		if (border != null && borderVisual != null)
		{
			// The stroke is centred on the outline, so insetting by half keeps it inside the
			// bounds: 100×50 at radius 10 with width 2 gives offset 1, size 98×48, radius 9.
			var inset = borderWidth / 2;
			borderVisual.Size = new Vector2((float) width, (float) height);
			border.Offset = new Vector2((float) inset);
			// Clamped at zero so a stroke wider than the view never yields a negative size or
			// radius.
			border.Size = new Vector2((float) System.Math.Max(0, width - borderWidth), (float) System.Math.Max(0, height - borderWidth));
			border.CornerRadius = new Vector2((float) System.Math.Max(0, radius - inset));
		}
	}
}
