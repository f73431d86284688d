using System;

namespace Acheron;

/// <summary>
/// Animation over the display link: a value moves from start to end along a curve,
/// one frame at a time.
/// </summary>
public class Tween
{
	readonly double start;
	readonly double duration;
	readonly Action<double> frame;
	readonly Action<bool> completion;
	readonly Func<double,double> curve;
	DisplayLink link;

	private Tween(double duration, double delay, Action<double> frame, Action<bool> completion, Func<double,double> curve)
	{
		// Delay shifts the start time; ticks before it return early without calling frame.
		start = DisplayLink.timestamp + delay;
		this.duration = duration;
		this.frame = frame;
		this.completion = completion;
		this.curve = curve;
		link = new DisplayLink(tick);
	}

	public bool isRunning => link != null;

	void tick()
	{
		var elapsed = DisplayLink.timestamp - start;
		if(elapsed < 0) return;
		// A zero or negative duration jumps straight to the end on the first tick after the delay.
		var progress = duration > 0 ? System.Math.Min(1, elapsed / duration) : 1;
		frame(curve(progress));
		if(progress < 1) return;
		// The link is released before completion runs, so isRunning is false inside the handler
		// and cancel from there does nothing.
		link?.invalidate();
		link = null;
		completion?.Invoke(true);
	}

	/// <summary>
	/// Cancel reports false to completion and never calls frame; a finished or already-cancelled
	/// tween ignores it.
	/// </summary>
	public void cancel()
	{
		if(link == null) return;
		link.invalidate();
		link = null;
		completion?.Invoke(false);
	}

	/// <summary>
	/// With no curve given, easeInOut is used.
	/// </summary>
	public static Tween run(double duration, Action<double> frame, Action<bool> completion = null,
		Func<double,double> curve = null, double delay = 0)
		=> new(duration, delay, frame, completion, curve ?? easeInOut);

	// The animator catalogue layers pick from.
	public static double linear(double t) => t;
	public static double easeIn(double t) => t*t*t;
	public static double easeOut(double t) => 1 - (1-t)*(1-t)*(1-t);
	/// <summary>
	/// Both halves meet at t = 0.5 with value 0.5, so the curve is continuous.
	/// </summary>
	public static double easeInOut(double t) => t < .5 ? 4*t*t*t : 1 - Math.Pow(-2*t + 2, 3)/2;

	/// <summary>Damped response: decays past the end without measurable bounce at rest.</summary>
	public static Func<double,double> spring(double damping) => t =>
		t >= 1 ? 1 : 1 - Math.Exp(-t*10*damping) * Math.Cos(t*10*Math.Sqrt(Math.Max(.01, 1 - damping*damping)));

	/// <summary>Cubic Bézier along the progress curve, Core Animation's shape for one pair of points.</summary>
	public static Func<double,double> bezier(double x1, double y1, double x2, double y2) => x =>
	{
		// Invert x(t) with a few Newton steps.
		if(x <= 0) return 0;
		if(x >= 1) return 1;
		var t = x;
		for(var i = 0; i < 8; i++)
		{
			var error = cubic(t, x1, x2) - x;
			var slope = dCubic(t, x1, x2);
			// A flat slope would divide by nearly zero; the estimate so far is kept instead.
			if(Math.Abs(slope) < 1e-6) break;
			// Clamping keeps t inside the curve's parameter range even when a Newton step
			// overshoots.
			t = Math.Clamp(t - error/slope, 0, 1);
		}
		return cubic(t, y1, y2);
	};

	/// <summary>
	/// Bézier with endpoints fixed at 0 and 1, so only the two control coordinates are passed.
	/// </summary>
	internal static double cubic(double t, double p1, double p2)
		=> 3*(1-t)*(1-t)*t*p1 + 3*(1-t)*t*t*p2 + t*t*t;
	internal static double dCubic(double t, double p1, double p2)
		=> 3*(1-t)*(1-t)*p1 + 6*(1-t)*t*(p2-p1) + 3*t*t*(1-p2);
}
