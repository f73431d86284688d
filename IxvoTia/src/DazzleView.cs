/*
 * Draws short text in the accent colour, centred inside a dashed rounded outline, and reports the
 * width it needs to fit that text. Setting the text updates the label and requests a new layout.
 */
using Acheron;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Shapes = Microsoft.UI.Xaml.Shapes;

namespace IxvoTia;

public class DazzleView : AEView
{
	private string _text;
	public string text
	{
		get => _text;
		set
		{
			_text = value;
			label.text = value;
			setNeedsLayout();
		}
	}

	private readonly Label label = new();
	/// <summary>
	/// Dash pattern of two on, two off, and not hit-testable so pointer input reaches what lies
	/// beneath.
	/// </summary>
	private readonly Shapes.Rectangle border = new()
	{
		StrokeDashArray = [2, 2],
		IsHitTestVisible = false
	};

	public DazzleView(string text = "")
	{
		_text = text;
		label.text = text;
		this.addSubview(label);
		this.addSubview(border);
	}

	/// <summary>
	/// Measured with the same 11-point font the label uses, rounded up, plus 16 scaled units of
	/// padding.
	/// </summary>
	public double fittingWidth => Math.Ceiling(new Pen(FontDaltalia.regular(11 * Units.S), ColorMitra.mitraAccent, Alignment.left).size(text).Width) + Units.s(16);

	public override void layoutSubviews()
	{
		label.pen = new Pen(FontDaltalia.regular(11 * Units.S), ColorMitra.mitraAccent, Alignment.center);
		// Shifted down 3 scaled units inside the outline.
		label.topLeft(0, Units.s(3), this.width, this.height - Units.s(3));
		border.Stroke = new SolidColorBrush(ColorMitra.mitraAccent);
		border.StrokeThickness = Units.s(1);
		border.RadiusX = Units.s(8);
		border.RadiusY = Units.s(8);
		border.topLeft(0, 0, this.width, this.height);
	}
}
