/*
 * Attaches a ViewTransform to any UIElement through an extension property and applies it to the
 * element's composition visual. Values live in a ConditionalWeakTable, so an entry lasts only as
 * long as its element. The getter falls back to identity. The setter records the value, enables
 * translation, centres rotation and scale on the element, then writes translation, rotation and
 * scale.
 */
namespace Acheron;

using System.Runtime.CompilerServices;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using System.Numerics;


/// <summary>
/// Rotation is written to the visual's RotationAngle, which is in radians.
/// </summary>
public sealed record ViewTransform(double x=0, double y=0, double rotation=0, double scaleX=1, double scaleY=1)
{
	public static readonly ViewTransform identity = new ViewTransform();
}

public static class ViewTransformAcheron
{
	static readonly ConditionalWeakTable<UIElement, ViewTransform> transforms = new ConditionalWeakTable<UIElement, ViewTransform>();

	extension(UIElement view)
	{
		public ViewTransform transform
		{
			get
			{
				return transforms.TryGetValue(view, out var current) ? current : ViewTransform.identity;
			}
			// Translation travels as a float3 composition property.
			set
			{
				transforms.AddOrUpdate(view, value);
				var visual = ElementCompositionPreview.GetElementVisual(view);
				ElementCompositionPreview.SetIsTranslationEnabled(view, true);
				// The centre comes from the size at the moment of assignment. A later resize does
				// not move it until the transform is set again.
				visual.CenterPoint = new Vector3((float)view.width / 2, (float)view.height / 2, 0);
				visual.Properties.InsertVector3("Translation", new Vector3((float)value.x, (float)value.y, 0));
				visual.RotationAngle = (float)value.rotation;
				visual.Scale = new Vector3((float)value.scaleX, (float)value.scaleY, 1);
			}
		}
	}
}
