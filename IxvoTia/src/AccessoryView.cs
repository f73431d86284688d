/*
 * Builds the chat input accessory: a message field with an attach/discard-dictation button over
 * its left edge, and an optional reply bar and usage-warning bar stacked above the field. Owners
 * drive it through setters (keyboard, dictation, reply, usage warning) that mark layout dirty, and
 * react to its buttons through the public callback actions. layoutSubviews places everything
 * relative to the field's top edge, and anticipatedHeight adds up the same offsets so a container
 * can size the view to match. Theme colors are applied at construction and again on every theme
 * change.
 */
using System;
using Acheron;

namespace IxvoTia;

public class AccessoryView : Acheron.AEView
{
    private bool _isKeyboardShowing;

    /// <summary>
    /// Lower bound applied in anticipatedHeight when the field and attachment strip together are
    /// short.
    /// </summary>
    public static double minHeight => Screen.s(70.0);

    public bool isKeyboardShowing
    {
        get => _isKeyboardShowing;
        set
        {
            // The equality check skips forwarding to the field and relayout when the value has not
            // changed.
            if (_isKeyboardShowing == value) return;
            _isKeyboardShowing = value;
            mitraField.isKeyboardShowing = value;
            setNeedsLayout();
        }
    }

    private bool _isDictating;

    public bool isDictating
    {
        get => _isDictating;
        set
        {
            // Besides the icon, this flag decides what attachTapped does, so the button acts as
            // "discard dictation" while it is true.
            if (_isDictating == value) return;
            _isDictating = value;
            var name = value ? "Discard dictation".localized : "Add attachment".localized;
            
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(attachButton, name);
            ViewAnimation.transition(attachButton, 0.25, () =>
            {
                attachmentIcon.image = ImageDaltalia.daltalia(value ? "xmark" : "plus");
            });
            // Relayout runs inside the animation block so frame changes animate over the same 0.25
            // seconds as the icon swap.
            ViewAnimation.animate(0.25, () =>
            {
                setNeedsLayout();
                layoutIfNeeded();
            });
        }
    }

    public readonly AEButton attachButton;
    public readonly MitraField mitraField;
    readonly ImageView attachmentIcon;
    readonly AEView replyBar;
    readonly Label replyTitle;
    readonly Label replyPreview;
    readonly AEButton cancelReplyButton;
    readonly AEView usageBar;
    readonly ImageView usageIcon;
    readonly Label usageText;
    readonly AEButton usageAction;
    readonly AEButton usageClose;
    /// <summary>
    /// Kept so layoutSubviews can choose the icon tint from isOut.
    /// </summary>
    UsageWarning? usageWarning;

    /// <summary>
    /// These two default to empty actions and are invoked without a null check; the nullable
    /// callbacks below are invoked with ?.
    /// </summary>
    public Action onAttachTapped = () => { };
    public Action onCancelDictation = () => { };
    public Action? onCancelReply;
    public Action? onUsageWarningAction;
    public Action? onUsageWarningClose;

    public AccessoryView()
    {
        attachButton = AEButtonMitra.mitraCustom();
        mitraField = new MitraField();
        attachmentIcon = new ImageView(ImageDaltalia.daltalia("plus"))
        {
            contentMode = ImageView.ContentMode.scaleAspectFit
        };
        replyBar = new AEView();
        replyTitle = new Label(null, null);
        replyPreview = new Label(null, null);
        cancelReplyButton = AEButtonMitra.mitraSystem();
        usageBar = new AEView();
        usageIcon = new ImageView(null)
        {
            contentMode = ImageView.ContentMode.scaleAspectFit
        };
        usageText = new Label(null, null)
        {
            numberOfLines = 2
        };
        usageAction = AEButtonMitra.mitraSystem();
        usageClose = AEButtonMitra.mitraSystem();

        Background = null;
        mitraField.placeholder = "Message".localized;
        this.addSubview(mitraField);
        replyBar.isHidden = true;
        this.addSubview(replyBar);
        replyBar.addSubview(replyTitle);
        replyBar.addSubview(replyPreview);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(cancelReplyButton, "Cancel".localized);
        cancelReplyButton.image = ImageDaltalia.daltalia("xmark");
        cancelReplyButton.addAction(() => onCancelReply?.Invoke());
        replyBar.addSubview(cancelReplyButton);
        usageBar.isHidden = true;
        this.addSubview(usageBar);
        usageBar.addSubview(usageIcon);
        usageBar.addSubview(usageText);
        usageAction.addAction(() => onUsageWarningAction?.Invoke());
        usageBar.addSubview(usageAction);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(usageClose, "Close".localized);
        usageClose.image = ImageDaltalia.daltalia("xmark");
        usageClose.addAction(() => onUsageWarningClose?.Invoke());
        usageBar.addSubview(usageClose);

        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(attachButton, "Add attachment".localized);
        attachButton.addSubview(attachmentIcon);
        attachButton.addAction(attachTapped);
        this.addSubview(attachButton);

        // Theme colors are assigned directly rather than bound, so they must be reapplied when the
        // theme switches.
        ActualThemeChanged += (_, _) =>
        {
            updateAppearance();
        };

        updateAppearance();
    }

    void attachTapped()
    {
        if (isDictating) onCancelDictation();
        else
            onAttachTapped();
    }

    public void reloadHeight()
    {
        setNeedsLayout();
    }

    public void setReply(Message? message)
    {
        replyBar.isHidden = message == null;
        if (message != null)
        {
            // Title falls back in order: "You" for user messages, else the assistant's name when
            // assistantId is set and the lookup finds it, else "Mitra".
            var role = message.isUser ? "You".localized :
                (message.assistantId == null ? null : Observers.assistants.assistant(message.assistantId)?.name) ??
                "Mitra".localized;
            replyTitle.text = StringAcheron.format("Reply to %@".localized,
                role);
            replyPreview.text = message.replyPreviewText().@string;
        }
        else
        {
            replyTitle.text = null;
            replyPreview.text = null;
        }

        setNeedsLayout();
    }

    public void setUsageWarning(UsageWarning? warning, string action)
    {
        usageWarning = warning;
        usageBar.isHidden = warning == null;
        // The phone icon is used only when a warning exists and isChat is false; a null warning
        // also gets the triangle, though the bar is hidden then.
        usageIcon.image = ImageDaltalia
            .daltalia(warning?.isChat == false ? "phone.fill" : "exclamationmark.triangle.fill")?
            .withRenderingMode(true);
        usageText.text = warning?.text;
        usageAction.title = action;
        // With no action text the button is hidden, and layoutSubviews then gives it zero width so
        // usageText takes the space.
        usageAction.isHidden = action == null;
        setNeedsLayout();
    }

    public double anticipatedHeight
    {
        get
        {
            var attachmentStrip = mitraField.attachments.Count > 0
                ? AttachmentsView.stripHeight : 0.0;
            // Each bar adds the same offset layoutSubviews stacks it at (60 for the reply bar, 52
            // for the usage bar), e.g. with only the reply bar shown the result is max(20 + field
            // + strip, minHeight) + 60, all passed through s().
            return Math.Max(
                20.0.s() + mitraField.anticipatedHeight + attachmentStrip,
                minHeight) +
                (replyBar.isHidden ? 0 : 60.0.s()) +
                (usageBar.isHidden ? 0 : 52.0.s());
        }
    }

    public void updateAppearance()
    {
        attachmentIcon.tintColor = Theme.textButton;
        cancelReplyButton.tintColor = Theme.textButton;
        replyBar.backgroundColor = Theme.backControl;
        usageBar.backgroundColor = Theme.backControl;
        usageClose.tintColor = Theme.textButton;
        mitraField.updateAppearance();
    }

    public override void layoutSubviews()
    {
        // The field is placed first because every other frame below depends on its topEdge or
        // width.
        var mitraHeight = mitraField.anticipatedHeight - 2.0.s() +
            (mitraField.attachments.Count > 0
                ? AttachmentsView.stripHeight : 0.0);
        mitraField.contentLeftInset = 44.0.s();
        mitraField.bottomLeft(21.0.s(), -4.0.s(), this.width - 42.0.s(), mitraHeight);
        // Centers the 44-high button on the field's control center by subtracting half its height;
        // contentLeftInset above keeps text clear of it.
        attachButton.topLeft(21.0.s(), mitraField.topEdge + mitraField.controlCenterY - 22.0.s(), 48.0.s(), 44.0.s());
        attachmentIcon.center(0, 0, 16.0.s(), 16.0.s());
        // The bar is 52 high but sits 60 above the field, leaving an 8-point gap; usageBar below
        // repeats this with 44 and 52.
        replyBar.topLeft(21.0.s(), mitraField.topEdge - 60.0.s(), mitraField.width, 52.0.s());
        ViewMitraTheme.applyFixedCorners(replyBar, 12.0.s());
        replyTitle.pen = new Pen(FontDaltalia.medium(12.0 * Units.S), Theme.textTitle);
        replyPreview.pen = new Pen(FontDaltalia.regular(12.0 * Units.S), Theme.textSubtle);
        replyTitle.topLeft(14.0.s(), 7.0.s(), replyBar.width - 60.0.s(), 18.0.s());
        replyPreview.topLeft(14.0.s(), 27.0.s(), replyBar.width - 60.0.s(), 18.0.s());
        cancelReplyButton.imageSize = 12.0.s();
        cancelReplyButton.right(-4.0.s(), 0.0, 40.0.s(), 44.0.s());
        // The usage bar stacks above the reply bar when one is shown, so replyBar must be laid out
        // before this line.
        usageBar.topLeft(21.0.s(), (replyBar.isHidden ? mitraField.topEdge : replyBar.topEdge) - 52.0.s(),
            mitraField.width, 44.0.s());
        ViewMitraTheme.applyFixedCorners(usageBar, 12.0.s());
        usageIcon.tintColor = usageWarning?.isOut == true ? ColorAcheron.rgb(0xFF9500) :
            Theme.textSubtle;
        usageIcon.left(14.0.s(), 0, 14.0.s(), 14.0.s());
        usageClose.imageSize = 12.0.s();
        usageClose.right(-4.0.s(), 0.0, 40.0.s(), 44.0.s());
        usageAction.pen = new Pen(FontDaltalia.medium(13.0 * Units.S), Theme.textButton);
        // Width is the measured title rounded up plus padding, or zero when hidden; the button
        // sits just left of the 44-wide close button.
        var actionWidth = usageAction.isHidden ? 0 :
            Math.Ceiling(usageAction.pen!.size(
                usageAction.title ?? "", double.MaxValue, 0).Width) + 12.0.s();
        usageAction.topLeft(usageBar.width - 44.0.s() - actionWidth, 0, actionWidth, 44.0.s());
        usageText.pen = new Pen(FontDaltalia.regular(13.0 * Units.S), Theme.textTitle);
        // Text fills what remains after the icon inset, close button, action and a 4-point gap,
        // clamped at zero so a long action title cannot make the width negative.
        usageText.left(36.0.s(), 0,
            Math.Max(usageBar.width - 36.0.s() - 44.0.s() - actionWidth - 4.0.s(), 0), 44.0.s());
    }
}
