namespace IxvoTia;

/// <summary>
/// Shared control metrics: the label size of a segmented control (scaled, as SimpleRadioControl
/// draws its labels) and the two border weights, which callers scale with <c>Units.s</c>.
/// </summary>
public static class Sizes
{
	public static double control => 13 * Units.S;

	/// <summary>A hairline border, such as an unselected option's outline.</summary>
	public static double divider => 0.5;

	/// <summary>The outline of a selected option.</summary>
	public static double thickStroke => 1.5;
}
