/*
 * Pairs an animation length with a named easing curve and maps that curve to the matching Tween
 * timing function.
 */
using System;
using Acheron;

namespace IxvoTia;

public class ChatAnimation
{
	public readonly double duration;
	public readonly Curve curve;

	public enum Curve { easeInOut, easeIn, easeOut, linear }

	public ChatAnimation(double duration, Curve curve)
	{
		this.duration = duration;
		this.curve = curve;
	}

	/// <summary>
	/// Unmatched enum values fall back to easeInOut.
	/// </summary>
	public Func<double, double> timing => curve switch {
		Curve.easeInOut => Tween.easeInOut,
		Curve.easeIn => Tween.easeIn,
		Curve.easeOut => Tween.easeOut,
		Curve.linear => Tween.linear,
		_ => Tween.easeInOut,
	};
}
