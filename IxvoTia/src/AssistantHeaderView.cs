/*
 * Displays an avatar beside a name. load stores both values, sets the label text and requests
 * layout. layoutSubviews then places the 48-unit image at the left with a 24-unit radius, which
 * makes it round, and places the label 84 units in.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Acheron;

namespace IxvoTia;

/// <summary>Avatar and name shown above the assistant fields.</summary>
public class AssistantHeaderView : AEView {
	public readonly ImageView imageView = new(null!) { contentMode = ImageView.ContentMode.scaleAspectFill };
	public readonly Label nameLabel = new();
	private string name = "";
	private string avatar = "";

	public AssistantHeaderView() {
		Background = null;
		addSubview(imageView);
		addSubview(nameLabel);
	}
	public void load(string name, string avatar) {
		this.name = name;
		this.avatar = avatar;
		nameLabel.text = name;
		setNeedsLayout();
	}
	public override void layoutSubviews() {
		nameLabel.pen = new Pen(FontDaltalia.medium(18 * Units.S), Theme.textTitle);
		imageView.left(Units.s(20), 0, Units.s(48), Units.s(48));
		imageView.cornerRadius = Units.s(24);
		// Rebuilt on every layout pass from the stored avatar and name.
		imageView.image = AssistantAvatar.image(avatar, name, Units.s(48));
		nameLabel.left(Units.s(84), 0, this.width - Units.s(104), Units.s(28));
	}
}
