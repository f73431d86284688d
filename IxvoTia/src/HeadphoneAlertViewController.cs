/*
 * A modal screen that asks the user to connect headphones before recording, showing an icon, a
 * title, a message and a dismiss button. setupSubviews fills in the image and texts and wires the
 * button. layoutSubviews stacks the views from the top. preferredHeight repeats the same vertical
 * sums with the same pens and strings, so the two must change together.
 */
using Acheron;

namespace IxvoTia
{
    public class HeadphoneAlertViewController : DMViewController
    {
        /// <summary>
        /// Both pens are computed properties, so each access builds a new Pen.
        /// </summary>
        static Pen titlePen => new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, alignment: Alignment.center);
        static Pen messagePen => new Pen(FontDaltalia.regular(15 * Units.S), Theme.textBold.alpha(0.8), alignment: Alignment.center);
        public static double preferredHeight
        {
            get
            {
                // This matches layoutSubviews' contentWidth only while the view's width equals
                // MacModalAffordance.defaultWidth.
                var w = MacModalAffordance.defaultWidth - Units.s(24) * 2;
                // The sum is: 24 top margin, 48 icon, 14 gap, title height, 10 gap, message
                // height, 20 gap, 50 button, then 24 + 10 below.
                return Units.s(24) + Units.s(48) + Units.s(14) + titlePen.size("Headphones Recommended".localized, w).Height + Units.s(10) + messagePen.size("For the best voice clone quality, please connect wired or Bluetooth headphones before recording.".localized, w).Height + Units.s(20) + Units.s(50) + Units.s(24) + Units.s(10);
            }
        }

        readonly ImageView iconImageView = new ImageView() { contentMode = ImageView.ContentMode.center };
        readonly Label titleLabel = new Label() { numberOfLines = 0 };
        readonly Label messageLabel = new Label() { numberOfLines = 0 };
        readonly AEButton dismissButton = AEButtonMitra.mitraGlass(Theme.glassStyle);

        public override void setupSubviews()
        {
            // If the named image is absent, the icon has no image but still takes its 48-point
            // box.
            iconImageView.image = Image.named("Headphones")?.withRenderingMode(true);
            view.addSubview(iconImageView);

            titleLabel.text = "Headphones Recommended".localized;
            view.addSubview(titleLabel);

            messageLabel.text = "For the best voice clone quality, please connect wired or Bluetooth headphones before recording.".localized;
            view.addSubview(messageLabel);

            dismissButton.title = "Got It".localized;
            dismissButton.addAction(() => dismiss(true));
            view.addSubview(dismissButton);

            view.backgroundColor = Theme.backMain;
            iconImageView.tintColor = ColorMitra.mitraAccentText;
        }

        public override void layoutSubviews()
        {
            var contentWidth = view.width - Units.s(24) * 2;

            titleLabel.pen = titlePen;
            messageLabel.pen = messagePen;
            
            dismissButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, alignment: Alignment.center);

            iconImageView.top(0, Units.s(24), Units.s(48), Units.s(48));
            // Each view's y comes from the bottomEdge of the view above, so these calls must run
            // in this order.
            titleLabel.top(0, iconImageView.bottomEdge + Units.s(14), contentWidth, titleLabel.textHeight(contentWidth));
            
            messageLabel.top(0, titleLabel.bottomEdge + Units.s(10), contentWidth, messageLabel.textHeight(contentWidth));
            
            // The button has a fixed 180-point width, unlike the labels, which span contentWidth.
            dismissButton.top(0, messageLabel.bottomEdge + Units.s(20), Units.s(180), Units.s(50));
        }

        public static bool isHeadphoneConnected => true;
    }
}
