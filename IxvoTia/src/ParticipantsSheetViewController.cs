/*
 * Popover content listing participants, each row with a round avatar, a name, a formatted phone
 * number and a separator under every row but the last. Views are built once in viewDidLoad from
 * the supplied list and positioned in viewDidLayoutSubviews inside a scroll view whose content
 * height grows by one row per participant.
 */
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class ParticipantsSheetViewController(IReadOnlyList<ParticipantInfo> participants) : AEViewController
{
	private readonly AEScrollView scroll = new();
	private readonly Label titleLabel = new();
	private readonly List<(ImageView avatar, Label name, Label phone, ColorView? separator)> rows = [];

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		view.backgroundColor = Theme.backMain;
		view.addSubview(scroll);
		titleLabel.text = "Participants".localized;
		scroll.contentView.addSubview(titleLabel);
		for (int i = 0; i < participants.Count; i++)
		{
			var participant = participants[i];
			var avatar = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
			// Reuses the participant's own closure, so the avatar matches the one in the combined
			// view.
			participant.configure(avatar);
			var name = new Label { text = participant.name };
			// An empty phone, as for an assistant, shows an empty line instead of a formatted
			// number.
			var phone = new Label { text = participant.phone.Length == 0 ? "" : Daltalia.formatPhoneNumber(participant.phone) };
			var separator = i < participants.Count - 1 ? new ColorView(Theme.textTitle.alpha(0.08)) : null;
			// OfType drops the null separator of the last row.
			foreach (var view in new UIElement?[] { avatar, name, phone, separator }.OfType<UIElement>())
				scroll.contentView.addSubview(view);
			rows.Add((avatar, name, phone, separator));
		}
	}

	public override void viewDidLayoutSubviews()
	{
		// Everything but row height and content height is scaled by 80 percent of the unit scale.
		var c = Units.S * 0.8;
		var rowHeight = Units.s(52);
		var avatarSize = 42d * c;
		var avatarLeft = 20d * c;
		var textLeft = avatarLeft + avatarSize + 14 * c;
		scroll.topLeft(0, 0, view.width, view.height);
		// Same 58 + 52 per row used to size the popover, so the list scrolls only once that height
		// is capped.
		scroll.contentHeight = Units.s(58) + rowHeight * participants.Count;
		titleLabel.pen = new Pen(FontDaltalia.medium(18 * c), Theme.textTitle, Alignment.center);
		titleLabel.topLeft(0, 16 * c, view.width, 28 * c);
		for (int i = 0; i < rows.Count; i++)
		{
			var (avatar, name, phone, separator) = rows[i];
			var y = 52 * c + rowHeight * i;
			avatar.topLeft(avatarLeft, y + (rowHeight - avatarSize) / 2, avatarSize, avatarSize);
			avatar.cornerRadius = avatarSize / 2;
			name.pen = new Pen(FontDaltalia.medium(16 * c), Theme.textTitle, Alignment.left);
			name.topLeft(textLeft, y + 12 * c, view.width - textLeft - avatarLeft, 20 * c);
			phone.pen = new Pen(FontDaltalia.regular(13 * c), Theme.textSubtle, Alignment.left);
			phone.topLeft(textLeft, y + 34 * c, view.width - textLeft - avatarLeft, 18 * c);
			if (separator is { })
				separator.topLeft(textLeft, y + rowHeight - 0.5, view.width - textLeft - avatarLeft, 0.5);
		}
	}
}
