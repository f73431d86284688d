/*
 * Lays out desktop account settings rows that pair a title and value with an optional small action
 * button in a trailing column. DesktopAccountRow holds the shared metrics: a column width sized to
 * the widest localized action title and cached per language, plus button styling and sizing that
 * share one pen so measured and drawn text agree. DesktopValueCell reads those metrics so its
 * value ends before the column whether or not its own button is shown, which keeps values aligned
 * across rows. AlternateNumberIntroViewController is a separate modal screen that explains
 * alternate numbers and hands control back through onContinue after it closes.
 */
using System;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia
{
    /// <summary>
    /// Shared metrics and styling for desktop account rows with a trailing action column.
    /// </summary>
    internal static class DesktopAccountRow
    {
        /// <summary>
        /// Every title any row's action button may show. The column is sized from all of them so
        /// rows with different actions still line up.
        /// </summary>
        private static readonly string[] textActions = { "Edit", "Add", "Add more", "Verify", "Manage", "Upgrade", "Change" };
        /// <summary>
        /// A single cache entry holding the localized titles joined into a key, together with the
        /// width measured for them.
        /// </summary>
        private static (string key, double width)? cachedColumn;

        public static double textHeight { get { return Units.s(18); } }
        public static double buttonGap { get { return Units.s(10); } }

        public static Pen pen
        {
            get
            {
                return new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle, Alignment.center);
            }
        }

        public static double actionColumnWidth
        {
            get
            {
                // Titles are localized on every read, so a language change yields a new key and
                // forces a new measurement instead of reusing an old width.
                string[] titles = textActions.Select(title => title.localized).ToArray();
                string key = string.Join("|", titles);
                if (cachedColumn.HasValue && cachedColumn.Value.key == key)
                {
                    return cachedColumn.Value.width;
                }
                // Width is the widest measured title plus s(16) of padding, the same padding
                // size() adds to a text button.
                double width = titles.Max(
                    title => pen.size(title).Width + Units.s(16)
                    );
                cachedColumn = (key, width);
                return width;
            }
        }

        public static double valueTrailingInset
        {
            get
            {
                // Distance from the cell's trailing edge to where a value label must end: the row
                // inset, then the action column, then the gap before it.
                return ScreenSettings.rowInset + actionColumnWidth + buttonGap;
            }
        }

        public static void style(AEButton button, string title, Image symbol)
        {
            // A symbol replaces the visible title, but the title is still set as the automation
            // name below, so the button keeps a spoken label.
            button.title = symbol == null ? title : null;
            button.image = symbol;
            button.imageSize = Units.s(13);
            button.pen = pen;
            button.tintColor = Theme.textTitle;
            button.fillColor = ColorAcheron.blend(Theme.backControl, Theme.textTitle, 0.08);
            button.radius = Units.s(8);
            AutomationProperties.SetName(button, title);
        }

        public static Windows.Foundation.Size size(AEButton button)
        {
            // Image buttons get the s(13) image size set in style plus s(16) of padding. Text
            // buttons are measured with the same pen that style applies, and a null title measures
            // as empty. Height is fixed at s(24).
            return new Windows.Foundation.Size(
                button.image != null ? Units.s(13) + Units.s(16) : pen.size(button.title ?? "").Width + Units.s(16),
                Units.s(24)
                );
        }
    }

    /// <summary>
    /// A row with a leading title, a trailing value, and an optional trailing action.
    /// </summary>
    internal class DesktopValueCell : DMTableViewCell
    {
        public readonly Label label = new Label();
        public readonly Label valueLabel = new Label();
        public readonly AEButton button;
        private Action action;

        public DesktopValueCell() : base()
        {
            button = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
            button.isHidden = true;
            // The button calls through the action field instead of capturing a delegate, so
            // setAction can swap or clear the handler without adding another listener.
            button.addAction(() =>
            {
                action?.Invoke();
            });
            addSubview(label);
            addSubview(valueLabel);
            addSubview(button);
        }

        public void setAction(string title, Image symbol, Action action)
        {
            this.action = action;
            // The button shows only when both a title and an action are given; a title with no
            // action leaves it styled but hidden.
            button.isHidden = title == null || action == null;
            if (title != null)
            {
                DesktopAccountRow.style(button, title, symbol);
            }
            setNeedsLayout();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            double computedHeight = DesktopAccountRow.textHeight;
            Windows.Foundation.Size size = DesktopAccountRow.size(button);
            // The button is placed at its own size against the trailing row inset, even while it
            // is hidden.
            button.right(-ScreenSettings.rowInset, 0, size.Width, size.Height);
            label.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
            // The label takes its measured width, rounded up, but never more than half the cell,
            // so a long title cannot push the value out of view.
            double labelWidth = Math.Min(Math.Ceiling(label.pen.size(label.text ?? "").Width), width / 2);
            label.left(ScreenSettings.rowInset, 0, labelWidth, computedHeight);
            valueLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle, Screen.layoutIsRTL ? Alignment.left : Alignment.right);
            double trailingInset = DesktopAccountRow.valueTrailingInset;
            // The value fills what remains between the label plus an s(16) gap and the trailing
            // inset. For example, with width 600, row inset 20, trailing inset 140 and label 80,
            // it gets 600 − 140 − 20 − 80 − 16 = 344.
            valueLabel.right(-trailingInset, 0, width - trailingInset - ScreenSettings.rowInset - labelWidth - Units.s(16), computedHeight);
        }
    }

    /// <summary>
    /// Explains alternate phone numbers before one is added.
    /// </summary>
    public class AlternateNumberIntroViewController : AEViewController
    {
        /// <summary>
        /// Set by the presenter and invoked only on the Continue path, never on Cancel.
        /// </summary>
        public Action onContinue;

        private readonly AEScrollView scrollView = new AEScrollView();
        private readonly ImageView iconView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
        private readonly Label titleLabel = new Label() { numberOfLines = 0 };
        private readonly Label messageLabel = new Label() { numberOfLines = 0 };
        private readonly AEButton continueButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        private readonly AEButton cancelButton = AEButtonMitra.mitraSystem();

        private void layoutViews()
        {
            double inset = Units.s(32);
            // Content width is the tablet content width less s(32) on each side. Buttons and
            // labels use it, while the scroll view spans the full view width.
            double width = TabletLayout.contentWidth(view.width) - inset * 2;
            view.cornerRadius = Units.s(24);
            // Buttons stack up from the bottom inset: Cancel sits s(4) above it and Continue s(56)
            // above it, which leaves s(8) between the s(44) Cancel button and Continue.
            cancelButton.bottom(0, -(safeAreaInsets.bottom + Units.s(4)), width, Units.s(44));
            continueButton.bottom(0, -(safeAreaInsets.bottom + Units.s(56)), width, Units.s(50));
            continueButton.radius = Units.s(25);
            // Continue must be placed before this line because the scroll view's height depends on
            // its top edge. The scroll view starts at s(16) and so ends s(12) above Continue.
            scrollView.top(0, Units.s(16), view.width, continueButton.topEdge - Units.s(28));
            iconView.top(0, 0, Units.s(48), Units.s(48));
            // Heights come from the text measured at the content width, since both labels allow
            // unlimited lines. Each label goes under the previous one's bottom edge, so this order
            // must hold.
            titleLabel.top(0, iconView.bottomEdge + Units.s(20), width, titleLabel.textHeight(width));
            messageLabel.top(0, titleLabel.bottomEdge + Units.s(16), width, messageLabel.textHeight(width));
            // The scroll range ends s(16) below the message, so long localized text can scroll
            // while the buttons stay fixed.
            scrollView.contentHeight = messageLabel.bottomEdge + Units.s(16);
        }

        /// <summary>
        /// Pens and colours are read from Theme when they are built, so this runs on load and again
        /// on every theme change to pick up the new values.
        /// </summary>
        private void updateColors()
        {
            view.backgroundColor = Theme.backMain;
            titleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
            messageLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textBold.alpha(0.8), Alignment.center);
            cancelButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle, Alignment.center);
            continueButton.fillColor = Theme.backControl;
            continueButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
        }

        public override void viewDidLoad()
        {
            base.viewDidLoad();
            view.addSubview(scrollView);
            iconView.image = ImageDaltalia.daltalia("phone.badge.plus");
            iconView.tintColor = ColorMitra.mitraAccentText;
            scrollView.contentView.addSubview(iconView);
            titleLabel.text = "Alternate Phone Number".localized;
            scrollView.contentView.addSubview(titleLabel);
            messageLabel.text = "Add a secondary phone number tied to your account. Mitra can pick up inbound calls to this number and use it as a caller ID.\n\nOutbound calls use your primary number by default, but you can switch dynamically via Memories.".localized;
            scrollView.contentView.addSubview(messageLabel);
            continueButton.title = "Continue".localized;
            view.addSubview(continueButton);
            continueButton.addAction(() =>
            {
                // onContinue runs in the dismiss completion, so the caller acts only after this
                // sheet has been dismissed.
                dismiss(true, () =>
                {
                    onContinue?.Invoke();
                });
            });
            cancelButton.title = "Cancel".localized;
            view.addSubview(cancelButton);
            cancelButton.addAction(() =>
            {
                dismiss(true, null);
            });
            updateColors();
        }

        public override void viewDidLayoutSubviews()
        {
            base.viewDidLayoutSubviews();
            layoutViews();
        }

        public override void themeDidChange()
        {
            updateColors();
        }
    }
}
