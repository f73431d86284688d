using SkiaSharp;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace Acheron
{
    /// <summary>
    /// Invisible tripwire - detects touch interactions below parent sibling's z-index
    /// </summary>
    public class TripWire: UIView
    {
    }
}
