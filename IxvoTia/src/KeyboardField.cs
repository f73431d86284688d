/*
 * A message input bar: a glass background whose content view holds a text field and a send button.
 * Both the return key and the send button call onSendTapped. Typing and setting text both re-run
 * handleButtonMode, which enables the button only when the trimmed text is non-empty. The bar's
 * height comes from measuring the current text, so a host can read anticipatedHeight to size it,
 * and theme changes refresh the pen, the placeholder color and the glass style.
 */
using System.Linq;

namespace IxvoTia
{
    public class KeyboardField: AEView
    {
        private readonly GlassView glass = GlassView.glass(Theme.glassStyle);
        public readonly TextField textView = new TextField(
            true) { returnSends = true };
        private readonly MainButton sendButton = new MainButton();

        public bool isKeyboardShowing = false;

        private Pen textPen =>
            new Pen(Acheron.Font.system(15 * Acheron.Units.S), Theme.isDark ? Acheron.ColorAcheron.white : Acheron.ColorAcheron.black);
        
        private string _placeholder = "";
        public string placeholder
        {
            get => _placeholder;
            set
            {
                _placeholder = value;
                textView.placeholder = value;
            }
        }
        public string text
        {
            get => textView.text;
            set
            {
                textView.text = value;
                handlePlaceholder();
                handleButtonMode();
            }
        }

        public AEView contentView => glass.contentView;
        public Action onSendTapped = () => { };

        public KeyboardField()
        {
            addSubview(glass);

            ActualThemeChanged += (_, _) => onTraitChange();

            textView.pen = textPen;
            textView.autocorrection = true;
            textView.onChange = _ =>
            {
                handlePlaceholder();
                handleButtonMode();
            };
            textView.onReturn = () => onSendTapped();
            contentView.addSubview(textView);
            
            sendButton.addAction(() => onSendTapped());
            contentView.addSubview(sendButton);

            updateAppearance();
            handleButtonMode();
        }

        public void handlePlaceholder()
        {
        }

        public void handleButtonMode()
        {
            // Whitespace-only text counts as empty, so the button stays disabled and dimmed.
            var hasContent = textView.text.Trim().Length > 0;
            sendButton.isEnabled = hasContent;
            sendButton.alpha = hasContent ? 1.0 : 0.35;
        }

        private double textVerticalPadding => 16.s();
        private double textWidth => 
            this.width - 8.s() - 44.s() - 12.s();
        private double textHeight => 
            textPen.size(textView.text.Length == 0 ? " " : textView.text, 
                Math.Max(1, textWidth > 0 ? textWidth : 300.s())).Height + 10.s();

        /// <summary>
        /// Adds 18.s() around the text height and caps the result at 200.s(), so long text stops
        /// growing the bar.
        /// </summary>
        public double anticipatedHeight => Math.Min(textHeight + 18.s(), 200.s());

        public void updateAppearance()
        {
            // The pen is reassigned because textPen builds a new one with the current theme's
            // color.
            textView.pen = textPen;
            textView.placeholderColor = Theme.isDark
                ? ColorMitra.mitraGrey
                : ColorMitra.mitra7F6A5F;
        }
        private void onTraitChange()
        {
            updateAppearance();
            glass.applyGlass(Theme.glassStyle);
        }

        public void becomeFirstResponder()
        {
            textView.becomeFirstResponder();
        }

        public void resignFirstResponder()
        {
            textView.resignFirstResponder();
        }


        public override void layoutSubviews()
        {
            ViewMitraTheme.applyDesktopInputSurface(glass);
            glass.topLeft(0, 0, this.width, this.height);
            ViewMitraTheme.applyFixedCorners(glass, 16.s());
            
            // Caps the field so at least textVerticalPadding of the bar's height stays outside it,
            // then centers the field vertically.
            var textFieldHeight = Math.Min(textHeight, this.height - textVerticalPadding);
            
            textView.topLeft(8.s(), (this.height - textFieldHeight) / 2.0, textWidth, textFieldHeight);
            // The y works out to (height - 44.s()) / 2, which centers the 44.s() button vertically
            // at the right edge.
            sendButton.topRight(0, this.height - 44.s() - (this.height - 44.s()) / 2, 44.s(), 44.s());
        }
    }
}
