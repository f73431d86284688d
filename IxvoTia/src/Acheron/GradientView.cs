using System.Collections.Generic;
using SkiaSharp;
using Windows.Foundation;
using Windows.UI;

namespace Acheron
{
    /// <summary>
    /// Linear gradient rectangle
    /// </summary>
    public class GradientView: UIView
    {
        /// <summary>
        /// The gradient colors.
        /// </summary>
        public IReadOnlyList<Color> colors = [Color.FromArgb(0xff, 0xb5, 0x7c, 0x58), Color.FromArgb(0xff, 0xac, 0x5b, 0x60)];

        /// <summary>
        /// The starting point of the gradient color array.
        /// </summary>
        public Point startPoint = new Point(0.5, 0.0);

        /// <summary>
        /// The ending point of the gradient color array.
        /// </summary>
        public Point endPoint = new Point(0.5, 1.0);
    }
}
