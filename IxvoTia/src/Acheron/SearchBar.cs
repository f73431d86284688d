using SkiaSharp;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace Acheron
{
    /// <summary>
    /// An editable text field followed optionally by cancel.
    /// </summary>
    public class SearchBar: UIView
    {
        #region Public Properties

        /// <summary>
        /// The text field's text.
        /// </summary>
        public string text = "";

        /// <summary>
        /// The text field's placeholder text.
        /// </summary>
        public string placeholder = "";

        /// <summary>
        /// The search bar's color field.
        /// </summary>
        public Windows.UI.Color fieldColor = Windows.UI.Color.FromArgb(0x88, 0x22, 0x22, 0x22);

        /// <summary>
        /// The tint color to use for linework and image tint.
        /// </summary>
        public Windows.UI.Color tintColor = Windows.UI.Color.FromArgb(0xff, 0x22, 0x22, 0x22);

        /// <summary>
        /// The pen to use for rendering, taking priority over the tint if set.
        /// </summary>
        public Pen? pen;

        #endregion // Public Properties
    }
}
