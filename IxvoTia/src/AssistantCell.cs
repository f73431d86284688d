using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// <summary>
/// One assistant in the chat list: its avatar, its name, the latest message and when the thread
/// was last active, with an accent dot while it shows as unread. In compact desktop mode only the
/// avatar shows, centred. The separator under the row is drawn only when another row follows.
/// </summary>
public class AssistantCell : DMTableViewCell
{
    public static double rowHeight => Units.s(68);

    public Assistant? assistant { get; private set; }

    private bool _isCurrent;
    /// <summary>The open assistant's row shows its preview in the title colour.</summary>
    public bool isCurrent
    {
        get => _isCurrent;
        set
        {
            if (_isCurrent == value) return;
            _isCurrent = value;
            setNeedsLayout();
        }
    }

    private bool compact;
    private bool hasNext;
    private readonly ImageView avatarView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
    private readonly Label nameLabel = new();
    private readonly Label previewLabel = new();
    private readonly Label dateLabel = new();
    private readonly ColorView unreadDot = new(ColorMitra.mitraAccent);
    private readonly ColorView separator = new(Theme.separator);

    public AssistantCell() : base(AETableViewCell.Style.@default)
    {
        Background = null;
        foreach (var view in new AEView[] { avatarView, nameLabel, previewLabel, dateLabel, unreadDot, separator })
            this.addSubview(view);
    }

    public void setDesktopCompact(bool compact)
    {
        if (this.compact == compact) return;
        this.compact = compact;
        setNeedsLayout();
    }

    /// <summary>
    /// first is true for every row that has another row after it in its section; that row gets
    /// the separator.
    /// </summary>
    public void load(Assistant assistant, bool first)
    {
        this.assistant = assistant;
        hasNext = first;
        var name = assistant.name.Length == 0 ? "Daltalia".localized : assistant.name;
        nameLabel.text = name;
        previewLabel.text = assistant.lastMessage ?? "";
        // Today's activity shows the time, anything older the day.
        var date = Observers.assistants.lastActivityDate(assistant);
        dateLabel.text = date.isSameDay(new Date()) ? date.shortTime : date.relativeDay();
        var unread = Observers.assistants.showsUnread(assistant);
        unreadDot.isHidden = !unread;
        AutomationProperties.SetName(this, name);
        AutomationProperties.SetItemStatus(this, unread ? "Unread".localized : "");
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        nameLabel.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.left);
        previewLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), isCurrent ? Theme.textTitle : Theme.textSubtle, Alignment.left);
        dateLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.right);
        unreadDot.backgroundColor = ColorMitra.mitraAccent;
        separator.backgroundColor = Theme.separator;

        var avatarSize = Units.s(compact ? 40 : 44);
        // The avatar is drawn at its laid-out size, so it is rebuilt when the mode changes.
        avatarView.image = assistant == null ? null : AssistantAvatar.image(assistant.avatar, nameLabel.text ?? "", avatarSize);
        avatarView.cornerRadius = avatarSize / 2;
        foreach (var view in new AEView[] { nameLabel, previewLabel, dateLabel })
            view.isHidden = compact;
        separator.isHidden = compact || !hasNext;
        if (compact)
        {
            avatarView.top(0, (height - avatarSize) / 2, avatarSize, avatarSize);
            // In compact mode the unread dot sits on the avatar's top trailing corner.
            unreadDot.topLeft((width + avatarSize) / 2 - Units.s(8), (height - avatarSize) / 2, Units.s(8), Units.s(8));
            unreadDot.cornerRadius = Units.s(4);
            return;
        }

        avatarView.left(Units.s(12), 0, avatarSize, avatarSize);
        var textLeft = Units.s(12) + avatarSize + Units.s(12);
        var trailing = Units.s(12);
        var dateWidth = Math.Ceiling(dateLabel.pen.size(dateLabel.text ?? "").Width);
        var lineTop = height / 2 - Units.s(20);
        nameLabel.topLeft(textLeft, lineTop, width - textLeft - trailing - dateWidth - Units.s(8), Units.s(20));
        dateLabel.topRight(-trailing, lineTop, dateWidth, Units.s(20));
        // The preview leaves room for the unread dot on the trailing side.
        var dotSpace = unreadDot.isHidden ? 0 : Units.s(16);
        previewLabel.topLeft(textLeft, nameLabel.bottomEdge + Units.s(2), width - textLeft - trailing - dotSpace, Units.s(18));
        unreadDot.topRight(-trailing, previewLabel.topEdge + Units.s(5), Units.s(8), Units.s(8));
        unreadDot.cornerRadius = Units.s(4);
        separator.bottomLeft(textLeft, 0, width - textLeft, Units.s(0.5));
    }
}
