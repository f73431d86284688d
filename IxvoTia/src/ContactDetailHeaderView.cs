/*
 * A header that shows a contact's avatar and name centred, with fixed geometry: a 144-unit
 * circular image 68 units from the top and the name at 236 units, inside a 346-unit height.
 */
using Acheron;

namespace IxvoTia
{
	public class ContactDetailHeaderView : AEView
	{

		public readonly Contact contact;
		public readonly ImageView imageView = new ImageView
		{
			contentMode = ImageView.ContentMode.scaleAspectFit
		};
		public readonly Label nameLabel = new Label();

		public ContactDetailHeaderView(Contact contact)
		{
			this.contact = contact;

			this.backgroundColor = ColorAcheron.clear;
			this.addSubview(imageView);
			this.addSubview(nameLabel);
			loadContactImage();

			nameLabel.text = contact.displayName;
		}

		private void loadContactImage()
		{
			Contact.setProfileImage(contact, imageView);
		}

		/// <summary>
		/// Reloads the image by the same route the constructor uses, so the avatar can be updated
		/// without rebuilding the header.
		/// </summary>
		public void refreshAvatar()
		{
			loadContactImage();
		}

		public override void layoutSubviews()
		{
			nameLabel.pen = new Pen(FontDaltalia.book(28 * Units.S), Theme.textTitle, Alignment.center);
			imageView.top(0, Units.s(68.0), Units.s(144.0), Units.s(144.0));
			// 72 is half of the 144-unit side, which makes the image a circle.
			imageView.cornerRadius = Units.s(72.0);
			nameLabel.top(0, Units.s(236.0), Units.s(388.0), Units.s(32.0));
		}

		public static double height => Units.s(346.0);
	}
}
