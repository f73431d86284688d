using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

/// <summary>
/// The header over a folder of assistants in the chat list: a disclosure chevron, the folder's
/// name and how many assistants it holds, with an accent dot when a collapsed folder hides
/// something unread. Clicking toggles the folder; while search results show, every folder is open
/// and the chevron is hidden. A right click opens the folder's menu, when it has one.
/// </summary>
public class AssistantFolderHeader : AEButton
{
    public static double rowHeight => Units.s(36);

    public Action onToggle = () => { };
    public Func<Menu>? contextMenu;

    private readonly Label nameLabel = new();
    private readonly Label countLabel = new();
    private readonly FontIcon chevronIcon = new() { FontFamily = new FontFamily("Segoe Fluent Icons"), IsHitTestVisible = false };
    private readonly ColorView unreadDot = new(ColorMitra.mitraAccent);
    private bool expanded;

    public AssistantFolderHeader()
    {
        Background = null;
        highlightColor = ColorAcheron.clear;
        foreach (var view in new UIElement[] { chevronIcon, nameLabel, countLabel, unreadDot })
            this.addSubview(view);
        addAction(() => onToggle());
        this.addContextMenu(() => contextMenu?.Invoke());
    }

    public void load(string title, int count, bool expanded, bool searching, bool showsUnread)
    {
        this.expanded = expanded;
        nameLabel.text = title;
        countLabel.text = count.ToString(Localization.locale);
        // Segoe Fluent chevrons: down when open, toward the reading direction when closed.
        chevronIcon.Glyph = expanded ? "\uE70D" : Screen.layoutIsRTL ? "\uE76B" : "\uE76C";
        chevronIcon.isHidden = searching;
        unreadDot.isHidden = !showsUnread;
        AutomationProperties.SetName(this, title);
        AutomationProperties.SetItemStatus(this, expanded ? "Expanded".localized : "Collapsed".localized);
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        nameLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, Alignment.left);
        countLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.left);
        chevronIcon.FontSize = 10 * Units.S;
        chevronIcon.Foreground = new SolidColorBrush(Theme.textSubtle);
        unreadDot.backgroundColor = ColorMitra.mitraAccent;
        var x = Units.s(8);
        if (!chevronIcon.isHidden)
        {
            chevronIcon.left(x, 0, Units.s(16), Units.s(16));
            x += Units.s(22);
        }
        var nameWidth = Math.Min(Math.Ceiling(nameLabel.pen.size(nameLabel.text ?? "").Width), width - x - Units.s(60));
        nameLabel.left(x, 0, nameWidth, Units.s(20));
        var countWidth = Math.Ceiling(countLabel.pen.size(countLabel.text ?? "").Width);
        countLabel.left(nameLabel.trailingEdge + Units.s(6), 0, countWidth, Units.s(20));
        unreadDot.left(countLabel.trailingEdge + Units.s(8), 0, Units.s(8), Units.s(8));
        unreadDot.cornerRadius = Units.s(4);
    }
}
