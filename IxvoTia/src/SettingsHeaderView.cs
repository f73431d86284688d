/*
 * Shows the signed-in user's round profile picture and name. The constructor only adds the
 * subviews. load fills them from Observers.user and ProfileImages and then asks for an image
 * refresh, so it must be called before anything shows.
 */
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Acheron;

namespace IxvoTia
{
	public class SettingsHeaderView: AEView
	{
		public readonly SettingsController controller;
		public readonly ImageView imageView = new (null) { contentMode = ImageView.ContentMode.scaleAspectFill };
		public readonly Label nameLabel = new (null, null!);

		public SettingsHeaderView(SettingsController controller) {
			this.controller = controller;
			this.addSubview(imageView);
			this.addSubview(nameLabel);
		}

		public void load() {
			nameLabel.text = Observers.user.name;
			imageView.image = ProfileImages.userProfileImage();
			// The current image is shown at once, and the refresh callback assigns whatever image
			// is current when it finishes.
			ProfileImages.refreshUserProfileImage(() => imageView.image = ProfileImages.userProfileImage());
		}

		public override void layoutSubviews() {
			imageView.left(Units.s(24), 0, Units.s(48), Units.s(48));
			// Half the 48 side, which makes the image view a circle.
			imageView.cornerRadius = Units.s(24);
			nameLabel.left(Units.s(88), 0, this.width - Units.s(112), Units.s(28));
			nameLabel.pen = new Pen(FontDaltalia.medium(20 * Units.S), Theme.textTitle);
		}
	}
}
