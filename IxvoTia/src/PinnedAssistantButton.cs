using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// <summary>
/// A pinned assistant at the top of the chat list: its avatar with its name below, ringed in the
/// accent colour while it is the open assistant, with a dot while it shows as unread. In compact
/// desktop mode only the avatar shows. A right click opens the assistant's menu.
/// </summary>
public class PinnedAssistantButton : AEButton
{
    public readonly Assistant assistant;
    public Func<Menu>? contextMenu;

    private bool _isCompactDesktop;
    public bool isCompactDesktop
    {
        get => _isCompactDesktop;
        set
        {
            _isCompactDesktop = value;
            setNeedsLayout();
        }
    }

    private readonly ImageView avatarView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
    private readonly Label nameLabel = new();
    private readonly ColorView unreadDot = new(ColorMitra.mitraAccent);

    public PinnedAssistantButton(Assistant assistant)
    {
        this.assistant = assistant;
        radius = Units.s(12);
        foreach (var view in new AEView[] { avatarView, nameLabel, unreadDot })
            this.addSubview(view);
        var name = assistant.name.Length == 0 ? "Daltalia".localized : assistant.name;
        nameLabel.text = name;
        unreadDot.isHidden = !Observers.assistants.showsUnread(assistant);
        AutomationProperties.SetName(this, name);
        this.addContextMenu(() => contextMenu?.Invoke());
        updateSelection();
    }

    /// <summary>Re-reads which assistant is open and rings the avatar when it is this one.</summary>
    public void updateSelection()
    {
        var selected = assistant.id == Daltalia.currentAssistantId;
        avatarView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(selected ? ColorMitra.mitraAccent : ColorAcheron.clear);
        avatarView.BorderThickness = new Microsoft.UI.Xaml.Thickness(selected ? Units.s(2) : 0);
        AutomationProperties.SetItemStatus(this, selected ? "Selected".localized : "");
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        nameLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textTitle, Alignment.center);
        unreadDot.backgroundColor = ColorMitra.mitraAccent;
        nameLabel.isHidden = isCompactDesktop;
        var avatarSize = Units.s(isCompactDesktop ? 44 : 52);
        avatarView.image = AssistantAvatar.image(assistant.avatar, nameLabel.text ?? "", avatarSize);
        avatarView.cornerRadius = avatarSize / 2;
        // Without the name the avatar is centred in the button; with it, avatar and name are
        // centred together.
        var top = isCompactDesktop ? (height - avatarSize) / 2 : (height - avatarSize - Units.s(6) - Units.s(16)) / 2;
        avatarView.top(0, top, avatarSize, avatarSize);
        nameLabel.top(0, avatarView.bottomEdge + Units.s(6), width - Units.s(8), Units.s(16));
        unreadDot.topLeft((width + avatarSize) / 2 - Units.s(10), top, Units.s(10), Units.s(10));
        unreadDot.cornerRadius = Units.s(5);
    }
}
