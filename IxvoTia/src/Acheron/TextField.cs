using SkiaSharp;
using Windows.Foundation;
using Windows.UI;

namespace Acheron
{
    /// <summary>
    /// Editable text field
    /// </summary>
    public class TextField: UIView
    {
        #region Public Properties

        /// <summary>
        /// The text field's text.
        /// </summary>
        public string text = "";

        /// <summary>
        /// The pen to use for rendering.
        /// </summary>
        public Pen pen = new Pen(Color.FromArgb(0xff, 0xff, 0xff, 0xff), 2.0);

        /// <summary>
        /// The text field's placeholder text.
        /// </summary>
        public string placeholder = "";

        /// <summary>
        /// The text placeholder's color.
        /// </summary>
        public Color placeholderColor = Color.FromArgb(0xff, 0x88, 0x88, 0x88);

        /// <summary>
        /// The type of keyboard to request when the text field has input focus.
        /// </summary>
        public KeyboardType keyboardType = KeyboardType.DEFAULT;

        /// <summary>
        /// Whether to enable autocorrect.
        /// </summary>
        public bool autocorrection = false;

        /// <summary>
        /// Whether to stealth the entered characters (e.g. passwords).
        /// </summary>
        public bool isSecureTextEntry = false;

        /// <summary>
        /// Whether the controller is responding to input.
        /// </summary>
        public bool isFirstResponder
        {
            // This is computed on every read from the focus engine rather than stored, so it can
            // never disagree with the engine. There is no setter, so focus has to change through
            // focusEngine, and only the exact view instance counts as focused.
            get { return focusEngine.focusedView == this; }
        }

        /// <summary>
        /// Whether the control is capable of editable text.
        /// </summary>
        public bool isUserInteractionEnabled = true;

        /// <summary>
        /// The types of keyboards available to the text field.
        /// </summary>
        public enum KeyboardType
        {
            /// <summary>
            /// DEFAULT is zero, so it matches both the field's initial value and
            /// default(KeyboardType). Reordering these members would silently change what an unset
            /// value means.
            /// </summary>
            DEFAULT,
            PHONE_PAD,
            PIN_PAD
        }

        #endregion // Public Properties
    }
}
