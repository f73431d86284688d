/*
 * Paints a non-hit-testable background as a linear gradient of the colors list, spaced evenly from
 * startPoint to endPoint, which default to top center and bottom center. Setting the colors or
 * either point rebuilds the brush; recolor only maps the stored colors, which the next paint then
 * uses.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace Acheron;

public class GradientView : AEView
{
	IReadOnlyList<Color> _colors = System.Array.Empty<Color>();
	public IReadOnlyList<Color> colors
	{
		get => _colors;
		set { _colors = value; paint(); }
	}

    public override void recolor(System.Func<Windows.UI.Color, Windows.UI.Color> resolve)
    {
        _colors = _colors.Select(resolve).ToList();
    }

    Point _startPoint = new(0.5, 0);
    public Point startPoint
    {
        get => _startPoint;
        set { _startPoint = value; paint(); }
    }

    Point _endPoint = new(0.5, 1);
    public Point endPoint
    {
        get => _endPoint;
        set { _endPoint = value; paint(); }
    }

    public GradientView(IReadOnlyList<Color> colors = null)
    {
        IsHitTestVisible = false;
        if (colors is not null) this.colors = colors;
    }

    void paint()
    {
        var stops = new GradientStopCollection();
        // Offsets are index / (count - 1), so three colors sit at 0, 0.5 and 1; a single color
        // sits at 0, and an empty list gives a brush with no stops.
        for (var index = 0; index < _colors.Count; index++)
            stops.Add(new GradientStop { Color = _colors[index], Offset = _colors.Count == 1 ? 0 : (double)index / (_colors.Count - 1) });
        Background = new LinearGradientBrush(stops, 0) { StartPoint = _startPoint, EndPoint = _endPoint };
    }
}
