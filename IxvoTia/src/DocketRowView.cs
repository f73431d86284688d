using Acheron;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using System;
using static Acheron.Units;

namespace IxvoTia;

/// <summary>
/// One docket row: a check on the leading edge, the title, an optional detail, and on the trailing
/// edge the local time, with a hairline beneath it. A tap anywhere on the row toggles the item; when
/// the item's state changes, the check fades back in.
/// </summary>
public class DocketRowView : AEView
{
    // The check: a ring, with a checkmark inside.
    readonly AEView checkRing = new();
    readonly ImageView checkMark = new(ImageDaltalia.daltalia("checkmark"))
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };
    readonly Label nameLabel = new(null) { numberOfLines = 0 };
    readonly Label detailLabel = new(null) { numberOfLines = 0 };
    readonly Label timeLabel = new(null);
    readonly ColorView dividerView = new(ColorAcheron.clear);

    bool isDone;
    bool isOverdue;
    Action? onTapped;

    public DocketRowView()
    {
        this.addSubview(checkRing);
        checkRing.addSubview(checkMark);
        foreach (UIElement label in new UIElement[] { nameLabel, detailLabel, timeLabel, dividerView })
            this.addSubview(label);

        this.addAction(() => onTapped?.Invoke());
        colorSubviews();
    }

    /// <summary>Loads one item; a check whose state changed fades in when asked to.</summary>
    public void load(TodoItem todo, bool showsDivider, bool animateCheck, Action onTapped)
    {
        // Compared before isDone is overwritten; this is true whenever the stored state differs
        // from the incoming one, in either direction, so reopening an item fades too.
        bool becameDone = isDone != todo.isDone;
        this.onTapped = onTapped;
        isDone = todo.isDone;
        nameLabel.text = todo.name;
        detailLabel.text = todo.detail;
        // An empty detail hides the label, and rowHeight and layoutSubviews then give it no
        // height.
        detailLabel.isHidden = todo.detail.Length == 0;
        if (todo.dueAt is Date due)
        {
            // A due time today shows only the clock time; any other day shows a relative day
            // instead.
            timeLabel.text = due.instant.LocalDateTime.Date == DateTime.Today ? due.shortTime : due.relativeDay(false);
            timeLabel.isHidden = false;
            // Only open items count as overdue, so completing a late item drops the highlight at
            // once.
            isOverdue = !todo.isDone && due < Date.now;
        }
        else
        {
            timeLabel.text = "";
            timeLabel.isHidden = true;
            isOverdue = false;
        }
        dividerView.isHidden = !showsDivider;
        AutomationProperties.SetName(this, todo.name);
        // Done items get no help text; open ones prefer the detail and fall back to the shown
        // time.
        AutomationProperties.SetHelpText(this, todo.isDone ? "" : todo.detail.Length != 0 ? todo.detail : timeLabel.text ?? "");
        AutomationProperties.SetItemStatus(this, todo.isDone ? "Done".localized : "");
        colorSubviews();
        // A first load also counts as a change for a done item, since isDone starts false.
        if (becameDone && animateCheck)
        {
            checkRing.alpha = 0.6;
            ViewAnimation.animate(0.2, () => checkRing.alpha = 1, null, 0, true);
        }
    }

    public void colorSubviews()
    {
        checkRing.backgroundColor = isDone ? Theme.backActive : ColorAcheron.clear;
        checkRing.BorderBrush = new SolidColorBrush(isDone ? Theme.backActive : Theme.textSubtle);
        checkMark.tintColor = Theme.textUser;
        checkMark.isHidden = !isDone;
        dividerView.backgroundColor = Theme.separator;
        setNeedsLayout();
    }

    /// <summary>The title's pen — subdued once the item is done.</summary>
    Pen namePen => new Pen(FontDaltalia.medium(13 * S), isDone ? Theme.textSubtle : Theme.textTitle,
                           Alignment.natural, null, s(2), 1, isDone, false);

    /// <summary>The detail's pen — subdued.</summary>
    Pen detailPen => new Pen(FontDaltalia.regular(12 * S), Theme.textSubtle,
                             Alignment.natural, null, s(2), 1, isDone, false);

    /// <summary>How tall this row is at a given width — the title and any detail that wraps within it.</summary>
    public double rowHeight(double rowWidth)
    {
        // This must use the same widths and pens as layoutSubviews, or the height the face
        // reserves won't match the labels laid out inside it.
        double nameHeight = Math.Ceiling(namePen.size(nameLabel.text ?? "", nameWidth(rowWidth, !timeLabel.isHidden)).Height);
        double detailHeight = detailLabel.isHidden ? 0 : s(6) + Math.Ceiling(detailPen.size(detailLabel.text ?? "", detailWidth(rowWidth)).Height);
        // The title takes at least the check's height, so a short title still leaves the check
        // room: 12 + max(18, title) + detail + 12, all scaled.
        return s(12) + Math.Max(s(18), nameHeight) + detailHeight + s(12);
    }

    /// <summary>The title's width — whatever the check and the trailing time leave.</summary>
    double nameWidth(double rowWidth, bool showsTime)
    {
        // Leading margin, check width and the gap after the check: 16 + 18 + 10.
        double leading = s(16) + s(18) + s(10);
        if (!showsTime) return rowWidth - leading - s(16);
        // A shown time also takes its 68-wide column, the 8 gap before it, and the 16 trailing
        // margin.
        return rowWidth - leading - s(8) - s(68) - s(16);
    }

    /// <summary>The detail's width — everything after the check, to the row's trailing margin.</summary>
    double detailWidth(double rowWidth) => rowWidth - s(16) - s(18) - s(10) - s(16);

    /// <summary>
    /// The pens are rebuilt here so theme and done-state changes reach the labels when
    /// colorSubviews asks for layout.
    /// </summary>
    public override void layoutSubviews()
    {
        nameLabel.pen = namePen;
        detailLabel.pen = detailPen;
        timeLabel.pen = new Pen(FontDaltalia.medium(13 * S), isOverdue ? Theme.textButton : Theme.textBold,
                                Screen.layoutIsRTL ? Alignment.left : Alignment.right);

        // The check, on the leading edge.
        checkRing.topLeft(s(16), s(12), s(18), s(18));
        checkRing.cornerRadius = s(9);
        // Both corner properties are set to the same radius.
        checkRing.CornerRadius = new CornerRadius(s(9));
        checkRing.BorderThickness = new Thickness(s(1.5));
        checkMark.center(0, 0, s(10), s(10));

        // The time, on the trailing edge, centered with the check: the check's height is the line's,
        // and the check's center is the line's center. A row without a time gives it no room.
        timeLabel.topRight(-s(16), checkRing.topEdge, timeLabel.isHidden ? 0 : s(68), checkRing.height);

        double bodyLeading = checkRing.trailingEdge + s(10);
        double bodyWidth = nameWidth(this.width, !timeLabel.isHidden);
        double nameHeight = Math.Ceiling(namePen.size(nameLabel.text ?? "", bodyWidth).Height);
        // A lone title is centered on the check; with a detail below, the title rises by a quarter
        // of its font size so its first line sits with the check.
        double top = detailLabel.isHidden ? checkRing.topEdge + Math.Max(0, (checkRing.height - nameHeight) / 2)
                                          : checkRing.topEdge - 13 * S * 0.25;
        nameLabel.topLeft(bodyLeading, top, bodyWidth, nameHeight);

        double dWidth = detailWidth(this.width);
        detailLabel.topLeft(bodyLeading, nameLabel.bottomEdge + s(6), dWidth,
                            detailLabel.isHidden ? 0 : Math.Ceiling(detailPen.size(detailLabel.text ?? "", dWidth).Height));
        dividerView.bottomLeft(bodyLeading, 0, this.width - bodyLeading - s(16), s(0.5));
    }
}
