/*
 * Draws a half-circle arc as a XAML Path and spins it with a composition rotation that repeats
 * forever on the arc's visual. The Size value chooses the diameter. layoutSubviews rebuilds the
 * arc geometry from that diameter and lineWidth, and it sets the visual's center point so the
 * rotation turns about the middle. startAnimating and stopAnimating flip isSpinning and, while
 * hidesWhenStopped is true, show or hide the view.
 */
using System;
using System.Numerics;

using Windows.Foundation;
using Windows.UI;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

using Composition = Microsoft.UI.Composition;
using Path = Microsoft.UI.Xaml.Shapes.Path;

using Acheron;

namespace IxvoTia;


/// A spinner control
public class SpinnerView : AEView
{
	public enum Size
	{
		small,
		medium,
		large
	}
	
	readonly Path arc;
	readonly Size spinnerSize;
	
	bool isSpinning;
	/// <summary>
	/// This is read only in startAnimating, so a change during a spin takes effect at the next
	/// start. Values of zero or less fall back to one second.
	/// </summary>
	public double animationDuration = 1;
	private double _lineWidth = 2.5;
	private Color _color = ColorAcheron.rgb(0x555555);
	public bool hidesWhenStopped = true;
	
	/// <summary>
	/// medium, and any value outside the enum, map to 24.
	/// </summary>
	static double points(Size size) => size switch
	{
		Size.small => 16,
		Size.large => 36,
		_ => 24
	};

	public double lineWidth
	{
		get => _lineWidth;
		// Layout reruns because both the stroke thickness and the arc radius depend on this value.
		set { _lineWidth = value; setNeedsLayout(); }
	}
	
	public Color color
	{
		get => _color;
		set { _color = value; arc.Stroke = new SolidColorBrush(value); }
	}

	public SpinnerView( Size size = Size.medium )
	{
		arc = new Path { IsHitTestVisible = false };
		spinnerSize = size;

		arc.Stroke = new SolidColorBrush(color);
		arc.StrokeStartLineCap = Microsoft.UI.Xaml.Media.PenLineCap.Round;
		arc.StrokeEndLineCap = Microsoft.UI.Xaml.Media.PenLineCap.Round;

		this.addSubview(arc);
		
		// This runs before any object initializer, so a spinner starts hidden even if
		// hidesWhenStopped is set to false afterwards.
		if ( hidesWhenStopped )
			this.isHidden = true;
	}

	/// Start the spinner animating
	public void startAnimating()
	{
		// This guard keeps a second forever-repeating animation from being started on the same
		// visual.
		if ( isSpinning )
			return;

		isSpinning = true;
		this.isHidden = false;

		var visual = ElementCompositionPreview.GetElementVisual(arc);
		var animation = visual.Compositor.CreateScalarKeyFrameAnimation();
		animation.InsertKeyFrame(0f, 0f);
		animation.InsertKeyFrame(1f, 360f, visual.Compositor.CreateLinearEasingFunction());
		animation.Duration = TimeSpan.FromSeconds(animationDuration > 0 ? animationDuration : 1);
		animation.IterationBehavior = Composition.AnimationIterationBehavior.Forever;

		ViewAcheron.startAnimation(arc, "RotationAngleInDegrees", animation);
	}

	/// Stop the spinner animating
	public void stopAnimating()
	{
		// There is no isSpinning check, so a call while stopped still resets the angle to 0 and
		// applies hidesWhenStopped.
		isSpinning = false;
		
		var visual = ElementCompositionPreview.GetElementVisual(arc);
		visual.StopAnimation("RotationAngleInDegrees");
		visual.RotationAngleInDegrees = 0;
		
		if ( hidesWhenStopped )
			this.isHidden = true;
	}
	
	public override void layoutSubviews()
	{
		var size = points(spinnerSize);
		// The stroke is centred on the path, so subtracting lineWidth keeps it inside the box. At
		// medium with 2.5, radius = (24 − 2.5) / 2 = 10.75.
		var radius = (size - lineWidth) / 2;
		arc.StrokeThickness = lineWidth;

        arc.Data = new Microsoft.UI.Xaml.Media.PathGeometry
        {
            Figures =
            {
			    new Microsoft.UI.Xaml.Media.PathFigure
			    {
				    // At 24 points the arc runs clockwise from (22.75, 12) to (1.25, 12), which is
				    // half a circle.
				    StartPoint = new Point(size / 2 + radius, size / 2),
				    Segments =
				    {
					    new Microsoft.UI.Xaml.Media.ArcSegment
					    {
						    Point = new Point(size / 2 - radius, size / 2),
						    Size = new Windows.Foundation.Size(radius, radius),
						    SweepDirection = Microsoft.UI.Xaml.Media.SweepDirection.Clockwise
					    }
				    }
			    }
            }
		};

		ViewAcheron.center(arc, 0, 0, size, size);
		// Without this center point the rotation would pivot around the visual's top-left corner
		// instead of the arc's middle.
		ElementCompositionPreview.GetElementVisual(arc).CenterPoint = new Vector3((float)(size / 2), (float)(size / 2), 0);
	}
}
