/*
 * A tappable on/off switch drawn as a capsule track with a round thumb inside it. setOn is the one
 * path that changes the private on field, and it refreshes the accessibility name, colors and
 * layout, animating only when asked and when the view has a XamlRoot. A tap flips the state with
 * animation and then reports the new value to onValueChanged; setting isOn from code does not call
 * onValueChanged.
 */
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia
{
    public class DaltaliaSwitch: AEView
    {
        /// <summary>
        /// Fixed size used for laying out the track and thumb, independent of the view's own frame.
        /// </summary>
        public static Windows.Foundation.Size size => new Windows.Foundation.Size(42.s(), 26.s());

        private readonly ColorView track = new ColorView(ColorAcheron.clear)
        {
            IsHitTestVisible = false
        };

        private readonly ColorView thumb = new ColorView(ColorAcheron.clear)
        {
            IsHitTestVisible = false
        };

        private Windows.UI.Color? _onTintColor;
        public Windows.UI.Color? onTintColor
        {
            get => _onTintColor;
            set
            {
                _onTintColor = value;
                applyColors();
            }
        }

        private Windows.UI.Color? _thumbTintColor;
        public Windows.UI.Color? thumbTintColor
        {
            get => _thumbTintColor;
            set
            {
                _thumbTintColor = value;
                applyColors();
            }
        }

        private bool on = false;

        public bool isOn
        {
            get => on;
            // Goes through setOn without animation, so it never fires onValueChanged.
            set => setOn(value, animated: false);
        }

        private bool _isEnabled = true;
        public bool isEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                // Disabling only dims the view and makes tapped return early; isOn and setOn still
                // change the state.
                this.alpha = value ? 1.0 : 0.5;
            }
        }

        public Action<bool>? onValueChanged;

        public DaltaliaSwitch()
        {
            AutomationProperties.SetName(this, "Off".localized);
            addSubview(track);
            track.addSubview(thumb);

            ViewAcheron.addAction(this, tapped);

            ActualThemeChanged += (_, _) => applyColors();

            applyColors();
        }

        public void addAction(Action action)
        {
            // The wrapped action ignores the new value and runs after each tap-driven change.
            onValueChanged += (_) => action();
        }

        public void setOn(bool on, bool animated)
        {
            // Returning when nothing changed skips redundant accessibility, color and layout
            // updates.
            if (on == this.on) return;
            this.on = on;
            AutomationProperties.SetName(this, (on ? "On" : "Off").localized);

            // Without a XamlRoot the view is not in a visual tree, so the change is applied at
            // once with no animation.
            if (!animated || XamlRoot == null)
            {
                applyColors();
                setNeedsLayout();
                return;
            }

            ViewAnimation.animate(
                0.22,
                () =>
                {
                    applyColors();
                    setNeedsLayout();
                    UpdateLayout();
                },
                null,
                0.0,
                true);
        }

        private void applyColors()
        {
            var offLight = Theme.isDark ? Acheron.ColorAcheron.rgb(0x4a4a50) : Acheron.ColorAcheron.rgb(0xd9d9de);
            // The off color depends on the theme, and an unset onTintColor falls back to the
            // default switch color; theme changes re-run this method through ActualThemeChanged.
            track.backgroundColor = isOn ? (onTintColor ?? ColorMitra.mitraSwitch) : offLight;
            thumb.backgroundColor = thumbTintColor ?? Acheron.ColorAcheron.white;
        }

        public override void layoutSubviews()
        {
            track.center(0, 0, size.Width, size.Height);
            track.cornerRadius = size.Height / 2;

            var padding = 2.s();
            var thumbSize = size.Height - padding * 2;
            // The thumb sits one padding from the left edge when off and from the right edge when
            // on: with width 42, height 26 and padding 2, thumbSize is 22 and x is 2 when off and
            // 18 when on.
            thumb.topLeft(isOn ? size.Width - thumbSize - padding : padding, padding, thumbSize, thumbSize);
            thumb.cornerRadius = thumbSize / 2;
        }

        private void tapped()
        {
            if (!isEnabled) return;
            setOn(!isOn, animated: true);
            // Reads isOn after setOn has run, so listeners get the new value.
            onValueChanged?.Invoke(isOn);
        }
    }
}
