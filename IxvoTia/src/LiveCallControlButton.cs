/*
 * A round glass capsule button for call controls, with a tinted icon, a transparent tappable
 * button laid over the capsule, and a two-line caption below it. Whether it can be tapped depends
 * on two flags: the caller's enable request and an in-flight flag. updateAvailability combines
 * them, and updateFeedback turns the result into the view's alpha. A stored prominent tint lets
 * colorSubviews reapply the current style after a theme refresh instead of falling back to the
 * default glass.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace IxvoTia
{
    public class LiveCallControlButton : AEView
    {
        readonly bool isDestructive;
        /// <summary>
        /// Null means the default glass look. setProminentStyle sets it, resetStyle clears it, and
        /// colorSubviews reads it to rebuild the glass with the same tint.
        /// </summary>
        Windows.UI.Color? prominentTintColor;

        public bool isInFlight { get; private set; }

        readonly GlassView glassView = new GlassView();
        public readonly AEButton button = AEButtonMitra.mitraCustom();
        public readonly ImageView iconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
        public readonly Label label = new Label(null) { numberOfLines = 2 };
        /// <summary>
        /// Caller-requested availability. It only enables the button when isInFlight is false as
        /// well.
        /// </summary>
        bool isAvailable = true;
        Windows.UI.Color labelColor = ColorAcheron.white;

        public LiveCallControlButton(string labelName, string iconName, bool isDestructive = false) : base()
        {
            this.isDestructive = isDestructive;
            applyGlassEffect();
            addSubview(glassView);

            // Icon

            iconView.image = Acheron.Image.named(iconName)?.withRenderingMode(true);
            iconView.tintColor = Theme.textBold;
            glassView.contentView.addSubview(iconView);

            // Button

            glassView.contentView.addSubview(button);
            AutomationProperties.SetName(button, labelName);

            // Keeps the inner button from dimming itself, so the only fade is the whole-view alpha
            // set by updateFeedback; otherwise the two would stack.
            button.disabledAlpha = 1.0;

            // Pressing dims an enabled button to 0.6. Release, exit and capture loss all go back
            // through updateFeedback, so an interrupted press still restores 1.0 or 0.35.
            button.PointerPressed += delegate
            {
                if (button.isEnabled)
                {
                    alpha = 0.6;
                }
            };

            button.PointerReleased += delegate
            {
                updateFeedback();
            };

            button.PointerExited += delegate
            {
                updateFeedback();
            };

            button.PointerCaptureLost += delegate
            {
                updateFeedback();
            };

            label.text = labelName;
            addSubview(label);
        }

        void applyGlassEffect(Windows.UI.Color? tintColor = null)
        {
            glassView.applyGlass(DaltaliaGlassStyle.regular, true, tintColor);
            if (isDestructive)
            {
                // The destructive variant paints a fixed background into the glass content view
                // each time the glass is applied, so every restyle keeps it.
                glassView.contentView.backgroundColor = ColorAcheron.rgb(16726832);
            }
        }

        public void colorSubviews()
        {
            if (prominentTintColor is Windows.UI.Color prominentColor)
            {
                applyGlassEffect(prominentColor);
                iconView.tintColor = ColorAcheron.white;
                return;
            }

            applyGlassEffect();
            iconView.tintColor = Theme.textBold;
        }

        public void setLabelColor(Windows.UI.Color color)
        {
            labelColor = color;
            // The caption's pen is rebuilt in layoutSubviews, so the new color shows only after
            // the next layout pass.
            setNeedsLayout();
        }

        public void updateImage(string iconName)
        {
            iconView.image = Acheron.Image.named(iconName)?.withRenderingMode(true);
        }

        public void setProminentStyle(Windows.UI.Color tintColor)
        {
            prominentTintColor = tintColor;
            applyGlassEffect(tintColor);
            iconView.tintColor = ColorAcheron.white;
        }

        public void resetStyle()
        {
            prominentTintColor = null;
            applyGlassEffect();
            iconView.tintColor = Theme.textBold;
        }

        public void setEnabled(bool enabled)
        {
            isAvailable = enabled;
            updateAvailability();
        }

        public void setInFlight(bool inFlight)
        {
            isInFlight = inFlight;
            updateAvailability();
        }

        void updateAvailability()
        {
            // For example, setEnabled(true) while in flight still leaves the button disabled, and
            // updateFeedback then sets alpha to 0.35.
            button.isEnabled = isAvailable && !isInFlight;
            updateFeedback();
        }

        void updateFeedback()
        {
            alpha = button.isEnabled ? 1.0 : 0.35;
        }

        public override void layoutSubviews()
        {
            label.pen = new Acheron.Pen(FontDaltalia.regular(12.0 * Units.S), labelColor, Alignment.center);
            glassView.top(0, 0, Units.s(48), Units.s(48));
            glassView.updateCapsuleCornerRadius();
            // The button spans the whole capsule so any point on the glass takes the tap; the icon
            // is centered above it in the content view.
            button.topLeft(0, 0, glassView.width, glassView.height);
            iconView.center(0, 0, Units.s(24), Units.s(24));
            // The caption takes the bottom 32 scaled units across the full width of this view,
            // below the 48-unit capsule.
            label.bottom(0, 0, width, Units.s(32));
        }
    }
}
