/*
 * A list row that shows a contact group's display name beside a round image of the group's primary
 * contact; load fills the views and layoutSubviews places them.
 */
using Acheron;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;

namespace IxvoTia
{
	public class ContactCell : ListCell
	{

		public ContactsController controller;

		public readonly ImageView profileView = new ImageView
		{
			contentMode = ImageView.ContentMode.scaleAspectFit
		};

		public readonly Label nameLabel = new Label();

		public ContactCell() : base(false)
		{
			this.addSubview(profileView);
			this.addSubview(nameLabel);
		}

		public override void load(object data)
		{
			// The row data must be a ContactGroup, since this cast throws on any other type.
			var group = (ContactGroup)data;
			nameLabel.text = group.displayName;
			Contact.setProfileImage(group.primaryContact, profileView);
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();

			nameLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle, Alignment.left);

			profileView.left(ScreenSettings.rowInset, 0, Units.s(30.0), Units.s(30.0));
			// Half of the 30-unit height as corner radius turns the square image into a circle.
			profileView.cornerRadius = profileView.height / 2.0;

			// The label starts 20 units past the image, and its width subtracts 40 units, leaving
			// 20 units of space at the right edge as well.
			nameLabel.left(profileView.trailingEdge + Units.s(20.0), 0, this.width - profileView.trailingEdge - Units.s(40.0), Units.s(20.0));
		}
	}
}
