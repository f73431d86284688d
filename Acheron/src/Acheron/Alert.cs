/*
 * builds and shows alerts in two forms: a modal ContentDialog or an action-sheet MenuFlyout. An
 * Alert first collects actions and text-field configurations, then present routes it by style.
 * Dialogs are chained through one static task so each waits for the one before it, while sheets
 * open at once. In a dialog the cancel action becomes the close button, up to two other actions
 * become the primary and secondary buttons, and more than two move into an AlertBody as stacked
 * buttons. The picked action's handler runs only after the dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;
using Tasks = System.Threading.Tasks;

namespace Acheron;

public class Alert {
    public enum Style { alert, actionSheet }
    public enum ActionStyle { @default, cancel, destructive }
    public readonly string title;
    public readonly string? message;
    public readonly Style style;
    public Color? tintColor;
    public UIElement? sourceView;
    /// <summary>
    /// tail of the dialog queue, shared by every Alert; it starts completed so the first dialog
    /// opens immediately
    /// </summary>
    static Tasks.Task showing = Tasks.Task.CompletedTask;
    [StructLayout(LayoutKind.Sequential)] private struct POINT { public int x, y; }
    [DllImport("user32.dll")] private static extern bool GetCursorPos(out POINT point);
    [DllImport("user32.dll")] private static extern bool ScreenToClient(IntPtr window, ref POINT point);
    readonly List<AlertAction> actions = new();
    readonly List<Action<TextField>> fieldConfigurations = new();
    public readonly List<TextField> textFields = new();
    /// <summary>
    /// presentDialog swaps this for a lighter red on a dark theme only while it still equals this
    /// default, so a custom colour is kept; the swap writes the field and stays for later
    /// presentations
    /// </summary>
    public Color destructiveColor = ColorAcheron.rgb(0xc42b1c);

    record AlertAction(string title, ActionStyle style, Action? handler);

    public Alert(string title, string? message = null, Style style = Style.alert) {
        this.title = title;
        this.message = message;
        this.style = style;
    }

    public Alert addAction(string title, ActionStyle style = ActionStyle.@default, Action? handler = null) {
        actions.Add(new AlertAction(title, style, handler));
        return this;
    }

    public Alert addTextField(Action<TextField>? configure = null) {
        // a null configure becomes a no-op so each call still yields exactly one field
        fieldConfigurations.Add(configure ?? (_ => { }));
        return this;
    }

    // dialogs are shown one after another, each once the previous one has closed
    public void present(AEViewController from) {
        // nothing is shown unless the controller's view is loaded and attached; the dialog itself
        // goes to AEWindow.current, not to this controller
        if (from.isViewLoaded && from.view.XamlRoot != null)
            present();
    }

    public void present() {
        if (AEWindow.current?.XamlRoot == null)
            return;
        // action sheets skip the queue, so they are neither delayed by dialogs nor do they delay
        // them
        if (style == Style.actionSheet) {
            presentSheet(AEWindow.current);
            return;
        }
        // showing is replaced before presentDialog's first await returns, so two back-to-back
        // calls chain in call order
        var previous = showing;
        showing = presentDialog(AEWindow.current, previous);
    }

    async Tasks.Task presentDialog(AEWindow window, Tasks.Task previous) {
        await Tasks.Task.WhenAny(previous); // never throws, so dialogs stay in order
        // only the first cancel action closes the dialog; because records compare by value,
        // another cancel action equal to it is dropped, while a different one stays among the
        // others
        var cancel = actions.FirstOrDefault(action => action.style == ActionStyle.cancel);
        // up to two actions become the dialog's buttons; past two they all
        // move into the body as a list of buttons
        var others = actions.Where(action => action != cancel).ToList();
        // e.g. three non-cancel actions give an empty button row, so the dialog shows only the
        // close button and the three appear in the body
        var buttonRow = others.Count <= 2 ? others : new List<AlertAction>();
        AlertAction? picked = null;
        var dialog = new ContentDialog {
            XamlRoot = window.XamlRoot,
            Title = title,
            CloseButtonText = cancel?.title ?? ""
        };
        // ContentDialog ends up under a Popup that does not reliably inherit
        // the requested theme, so inherit it here; the default destructive
        // colour has too little contrast on a dark background
        if (window.XamlRoot.Content is FrameworkElement rootElement)
            dialog.RequestedTheme = rootElement.ActualTheme;
        if (dialog.RequestedTheme == ElementTheme.Dark && destructiveColor == ColorAcheron.rgb(0xc42b1c))
            destructiveColor = ColorAcheron.rgb(0xff99a4);
        dialog.PrimaryButtonText = buttonRow.ElementAtOrDefault(0)?.title ?? "";
        dialog.SecondaryButtonText = buttonRow.ElementAtOrDefault(1)?.title ?? "";
        // a destructive first button is not made the default; it gets its colour instead
        if (buttonRow.Count > 0 && buttonRow[0].style != ActionStyle.destructive)
            dialog.DefaultButton = ContentDialogButton.Primary;
        else if (buttonStyle(buttonRow.ElementAtOrDefault(0)) is { } first)
            dialog.PrimaryButtonStyle = first;
        if (buttonStyle(buttonRow.ElementAtOrDefault(1)) is { } second)
            dialog.SecondaryButtonStyle = second;
        if (buttonStyle(cancel) is { } close)
            dialog.CloseButtonStyle = close;
        // the alert's own tint wins over the window's; hover darkens it 10% toward black and
        // pressed darkens it 20%
        if ((tintColor ?? window.tintColor) is { } tint) {
            dialog.Resources["AccentButtonBackground"] = new SolidColorBrush(tint);
            dialog.Resources["AccentButtonBackgroundPointerOver"] =
                new SolidColorBrush(ColorAcheron.blend(tint, ColorAcheron.black, 0.1));
            dialog.Resources["AccentButtonBackgroundPressed"] =
                new SolidColorBrush(ColorAcheron.blend(tint, ColorAcheron.black, 0.2));
        }
        // fresh fields each time: a field cannot be in two views
        textFields.Clear();
        foreach (var configure in fieldConfigurations) {
            var field = new TextField(multiline: false);
            // pressing Return picks the first non-cancel action; Hide yields the None result, so
            // the switch below keeps this pick, and with no such action picked stays null and
            // falls back to cancel
            field.onReturn = () => { picked = others.FirstOrDefault(); dialog.Hide(); };
            configure(field);
            textFields.Add(field);
        }
        var body = new AlertBody(message, textFields);
        if (others.Count > 2)
            foreach (var action in others) {
                AlertAction capture = action;
                // unlike buttonStyle, body buttons fall back to the window tint when the alert has
                // none
                body.addButton(capture.title, capture.style == ActionStyle.destructive ? destructiveColor : tintColor ?? window.tintColor, () => {
                    picked = capture;
                    dialog.Hide();
                });
            }
        dialog.Content = body;
        // the first text field takes focus as soon as the dialog opens
        dialog.Opened += (_, _) => textFields.FirstOrDefault()?.becomeFirstResponder();
        var result = await dialog.ShowAsync();
        switch (result) {
            // Primary or Secondary can only come back when that button had text, which requires
            // buttonRow to hold that index
            case ContentDialogResult.Primary: picked = buttonRow[0]; break;
            case ContentDialogResult.Secondary: picked = buttonRow[1]; break;
            default: picked ??= cancel; break; // Escape or a dismissal
        }
        // the handler runs inside this task, so the next queued dialog waits for its synchronous
        // part
        picked?.handler?.Invoke();
    }

    Microsoft.UI.Xaml.Style? buttonStyle(AlertAction? action) {
        // a non-destructive action uses only the alert's own tint; with none, null keeps the
        // platform's default button style
        var color = action == null ? null : action.style == ActionStyle.destructive ? destructiveColor : tintColor;
        if (color == null)
            return null;
        var style = new Microsoft.UI.Xaml.Style(typeof(Button));
        style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(color.Value)));
        return style;
    }

    // an action sheet is a menu: title and message as disabled rows, then the
    // actions; the cancel action runs when the menu closes without a pick
    void presentSheet(AEWindow window) {
        // keeps the menu inside the window's bounds
        var flyout = new MenuFlyout { ShouldConstrainToRootBounds = true };
        // a null message is skipped, and the separator appears only if a title or message row was
        // added
        foreach (var line in new[] { title, message }.OfType<string>())
            flyout.Items.Add(new MenuFlyoutItem { Text = line, IsEnabled = false });
        if (flyout.Items.Count > 0)
            flyout.Items.Add(new MenuFlyoutSeparator());
        AlertAction? picked = null;
        foreach (var action in actions.Where(candidate => candidate.style != ActionStyle.cancel)) {
            var item = new MenuFlyoutItem { Text = action.title };
            var color = action.style == ActionStyle.destructive ? destructiveColor : tintColor;
            if (color != null)
                item.Foreground = new SolidColorBrush(color.Value);
            // picked is set before the handler so the Closed check sees that an item was chosen
            item.Click += (_, _) => { picked = action; action.handler?.Invoke(); };
            flyout.Items.Add(item);
        }
        var cancel = actions.FirstOrDefault(action => action.style == ActionStyle.cancel);
        // the check is posted to the main queue rather than run inside the Closed event; with no
        // item clicked, the cancel handler runs
        flyout.Closed += (_, _) => DispatchQueue.main.async(() => {
            if (picked == null)
                cancel?.handler?.Invoke();
        });
        if (sourceView == null) {
            // without a source view the menu opens at the last press point, or the window centre
            flyout.ShowAt(window, new FlyoutShowOptions { Position = pointer(window) });
            return;
        }
        // a source in the upper half of the window gets the menu below it,
        // one in the lower half gets it above
        var bounds = sourceView.TransformToVisual(window).TransformBounds(new Rect(0, 0, sourceView.width, sourceView.height));
        // e.g. window height 800 and a source centred at y 300: 300 < 400, so up is true and the
        // menu opens below the source
        bool up = bounds.Y + bounds.Height / 2 < window.height / 2;
        flyout.ShowAt(sourceView, new FlyoutShowOptions { Placement = up ? FlyoutPlacementMode.BottomEdgeAlignedLeft : FlyoutPlacementMode.TopEdgeAlignedLeft });
    }

    static Point pointer(AEWindow window) {
        // a missing press becomes (-1, -1), which lies outside the window rect and so falls back
        // to the centre, e.g. (500, 300) in a 1000×600 window
        Point point = window.lastPress ?? new Point(-1, -1);
        return new Rect(0, 0, window.width, window.height).Contains(point)
            ? point
            : new Point(window.width / 2, window.height / 2);
    }
}

// the body of a dialog: the message, the text fields and, past two actions,
// a button for each action
class AlertBody : AEView {
    readonly Label messageLabel;
    readonly List<FieldRow> fields;
    /// <summary>
    /// a null colour means the button text follows the theme ink
    /// </summary>
    readonly List<(AEButton button, Color? color)> buttons = new();

    public AlertBody(string? message, List<TextField> textFields) {
        messageLabel = new Label(text: message) { numberOfLines = 0 };
        fields = textFields.Select(field => new FieldRow(field)).ToList();
        this.addSubview(messageLabel);
        foreach (var row in fields)
            this.addSubview(row);
        colorSubviews();
        // recolour on theme change so the ink stays readable without rebuilding the body
        ActualThemeChanged += (_, _) => colorSubviews();
    }

    public void addButton(string title, Color? color, Action action) {
        var button = new AEButton(title) { radius = Units.s(6) };
        button.addAction(action);
        buttons.Add((button, color));
        this.addSubview(button);
        colorSubviews();
    }

    /// <summary>
    /// field rows come first, then buttons; this order is the index passed to rowTop
    /// </summary>
    UIElement[] rows => fields.Cast<UIElement>().Concat(buttons.Select(row => (UIElement)row.button)).ToArray();

    double messageHeight(double width) => messageLabel.text == null ? 0 : messageLabel.textHeight(width);

    /// <summary>
    /// rows sit at a fixed Units.s(44) pitch below the message plus a Units.s(16) gap, e.g. row 2
    /// starts at message height + Units.s(16) + 2·Units.s(44); with no message they start at 0
    /// </summary>
    double rowTop(double width, int index) => (messageLabel.text == null ? 0 : messageHeight(width) + Units.s(16)) + index * Units.s(44);

    // the ink follows the actual theme: white on dark, black on light
    void colorSubviews() {
        var ink = ActualTheme == ElementTheme.Dark ? ColorAcheron.white : ColorAcheron.black;
        messageLabel.pen = new Pen(Font.system(17 * Units.S), ColorAcheron.alpha(ink, 0.85));
        foreach (var row in fields)
            row.color(ink);
        foreach (var (button, color) in buttons) {
            button.pen = new Pen(Font.system(17 * Units.S), color ?? ink, Alignment.center);
            button.fillColor = ColorAcheron.alpha(ink, 0.06);
            button.highlightColor = ColorAcheron.alpha(ink, 0.12);
        }
    }

    protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize) {
        // the width is at least Units.s(320), or wider to fit the message on one line, capped by
        // the available width
        double wanted = Math.Max(Units.s(320), messageLabel.text == null ? 0 : messageLabel.pen.size(messageLabel.text).Width);
        double w = Math.Min(availableSize.Width, wanted);
        // height is the top of an imagined row past the last, so it includes the spacing after the
        // final row
        return new Windows.Foundation.Size(w, rowTop(w, rows.Length));
    }

    // the message takes the label's text height at the body's width, and the
    // rows follow below it
    public override void layoutSubviews() {
        var arrangement = rows;
        // with no message text the label is laid out zero tall
        messageLabel.topLeft(0, 0, this.width, messageHeight(this.width), false);
        for (int index = 0; index < arrangement.Length; index++)
            arrangement[index].topLeft(0, rowTop(this.width, index), this.width, Units.s(36), false);
    }

    // a text field on a rounded, faintly tinted row
    class FieldRow : AEView {
        readonly TextField field;

        public FieldRow(TextField field) {
            this.field = field;
            this.addSubview(field);
        }

        public void color(Color ink) {
            // the faint tint comes from the same ink as the text, so the row background flips with
            // the theme too
            this.backgroundColor = ColorAcheron.alpha(ink, 0.06);
            field.pen = new Pen(Font.system(17 * Units.S), ink);
            field.placeholderColor = ColorAcheron.alpha(ink, 0.4);
        }

        public override void layoutSubviews() {
            this.cornerRadius = Units.s(6);
            // the field is inset Units.s(10) on each side and spans the row's full height
            field.left(Units.s(10), 0, this.width - Units.s(20), this.height, false);
        }
    }
}
