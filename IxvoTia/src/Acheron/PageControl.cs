using SkiaSharp;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.UI;

namespace Acheron
{
    /// <summary>
    /// Display of a short list of pages
    /// </summary>
    public class PageControl: UIView
    {
        #region Public Properties

        /// <summary>
        /// The number of pages displayed by the control.
        /// </summary>
        public int numberOfPages = 1;

        /// <summary>
        /// The current page index (0-based).
        /// </summary>
        public int currentPage = 0;

        /// <summary>
        /// Whether to hide the control when it pertains to just one page.
        /// </summary>
        public bool hidesForSinglePage = false;

        /// <summary>
        /// The tint of the current page indicator.
        /// </summary>
        public Color currentPageIndicatorTintColor = Color.FromArgb(0xff, 0xff, 0xff, 0xff);

        /// <summary>
        /// The tint of the page indicators.
        /// </summary>
        public Color pageIndicatorTintColor = Color.FromArgb(0xff, 0x88, 0x88, 0x88);

        #endregion // Public Properties
    }
}
