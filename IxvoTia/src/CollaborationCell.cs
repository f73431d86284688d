/*
 * Shows a multi-participant assistant conversation as a tappable rounded surface inside a chat
 * cell. The surface holds overlapping participant avatars, a title, and either the topic text or
 * animated typing dots. load fills the views from an AssistantCollaboration and requests layout;
 * layoutSubviews positions everything against the current topPad and reapplies theme colors and
 * fonts. Tapping the surface calls onOpen, and prepareForReuse clears the callback, message id,
 * avatars and dot animation so a recycled cell carries nothing over.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace IxvoTia;

/// Floating pill-style assistant event representing a multi-participant conversation.

public sealed class CollaborationCell : ChatCell
{
    double topPad;

    /// Callback invoked when the conversation is opened
    public Action onOpen;

    public static double contentHeight => Units.s(80);
    public long? messageId { get; private set; }

    readonly AEButton surface = AEButtonMitra.mitraCustom();
    readonly CollaborationParticipantsView participants = new();
    readonly Label titleLabel = new();
    readonly Label topicLabel = new();
    readonly TypingDots typing = new();
    readonly ImageView chevron = new(ImageDaltalia.daltalia("chevron.forward"))
    {
        contentMode = ImageView.ContentMode.scaleAspectFit,
    };

    public CollaborationCell()
    {
        surface.addAction(openConversation);

        // The chevron is drawn pointing forward in LTR; in RTL mirror it so it
        // keeps pointing "forward" in the reading direction. Use RenderTransform
        // instead of a Translation-equivalent so the existing right-edge anchor stays put.
        if (Screen.layoutIsRTL)
        {
            // Pivot at the center so the flip stays inside the chevron's own box.
            chevron.RenderTransformOrigin = new Point(0.5, 0.5);
            chevron.RenderTransform = new ScaleTransform { ScaleX = -1 };
        }

        contentView.addSubview(surface);
        foreach (var v in new UIElement[] { participants, titleLabel, topicLabel, typing, chevron })
            surface.addSubview(v);
    }

    public void load(AssistantCollaboration collaboration, long? messageId, double topPad)
    {
        this.messageId = messageId;
        this.topPad = topPad;
        participants.load(collaboration);
        titleLabel.text = collaboration.title;
        // Newlines become spaces so the topic reads as one run of text.
        topicLabel.text = collaboration.topic.Replace("\n", " ");

        // An active collaboration shows animated dots in place of the topic; otherwise the dots
        // are stopped and hidden.
        var active = collaboration.state == AssistantCollaboration.State.active;
        topicLabel.isHidden = active;
        typing.isHidden = !active;
        if (active) typing.start(); else typing.stop();

        // Screen readers hear title, status text and topic together, including status text that is
        // never drawn.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(surface, $"{collaboration.title}. {collaboration.statusText}. {collaboration.topic}");
        setNeedsLayout();
    }

    public void setTopPadding(double padding) { topPad = padding; setNeedsLayout(); }

    void openConversation() => onOpen?.Invoke();

    public override void prepareForReuse()
    {
        base.prepareForReuse();
        onOpen = null;
        messageId = null;
        participants.load(null);
        typing.stop();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        // Surface width is the content width minus Units.s(32), capped at Units.s(480); its top
        // follows topPad.
        surface.topLeft(Units.s(16), topPad + Units.s(4),
            Math.Min(contentView.width - Units.s(32), Units.s(480)), Units.s(68));
        surface.fillColor = Theme.textAssistant.alpha(0.045);
        surface.radius = Units.s(20);

        participants.left(Units.s(14), 0, Units.s(80), Units.s(32));
        // Labels start at Units.s(108), past the avatars, and stop Units.s(34) short of the
        // surface's right edge, leaving room for the chevron.
        titleLabel.topLeft(Units.s(108), Units.s(14), surface.width - Units.s(142), Units.s(20));
        topicLabel.topLeft(Units.s(108), Units.s(36), surface.width - Units.s(142), Units.s(18));
        typing.topLeft(Units.s(108), Units.s(42), Units.s(26), Units.s(6));
        chevron.right(-Units.s(12), 0, Units.s(18), Units.s(22));

        chevron.tintColor = Theme.textSubtle;
        typing.color = Theme.textSubtle;
        titleLabel.pen = new Pen(Font.boldSystem(14 * Units.S), Theme.textAssistant,
            Screen.layoutIsRTL ? Alignment.right : Alignment.left);
        topicLabel.pen = new Pen(Font.system(12 * Units.S), Theme.textSubtle,
            Screen.layoutIsRTL ? Alignment.right : Alignment.left);
    }
}
