/*
 * Shows one centered, wrapping line that joins a relative day label for date with the short time
 * of the first message's timestamp.
 */
using Acheron;

namespace IxvoTia;

public class DateCell : ChatCell
{
    public readonly Label dateLabel = new() { numberOfLines = 0 };
    public DateCell() => contentView.addSubview(dateLabel);

    public void configure(Date date, long firstMessageTimestamp)
    {
        var time = new Date(firstMessageTimestamp);
        dateLabel.text = $"{date.relativeDay(true)} {time.shortTime}";
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        dateLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textChatMeta, Alignment.center);
        // Inset Units.s(32) in width and Units.s(20) in height around the cell's center.
        dateLabel.center(0, 0, contentView.width - Units.s(32), contentView.height - Units.s(20));
    }
}
