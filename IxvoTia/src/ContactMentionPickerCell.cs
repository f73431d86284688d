/*
 * Draws one row of the contact mention list, with a round avatar on the left and the contact's
 * name stacked above a formatted phone number. The static rowHeight is built from the same two
 * pens and the same 2-unit gap that layoutSubviews uses, so the table's row height and the label
 * placement stay in step.
 */
using System;

using Microsoft.UI;

using Acheron;
using static Acheron.ViewAcheron;
using static Acheron.GeometryAcheron;

namespace IxvoTia;

internal sealed class ContactMentionPickerCell : AEView {
	/// <summary>
	/// Adds 24 scaled units of padding to the taller of the 36-unit avatar and the two text lines
	/// plus their gap. For example, a name line rounded up to 20 and a phone line of 16 give 20 + 2
	/// + 16 = 38, which beats 36, so the row is 24 + 38 = 62.
	/// </summary>
	public static double rowHeight =>
		Units.s(24d) + Math.Max(Units.s(36d), Math.Ceiling(namePen.size("Ag").Height) + Units.s(2d) + Math.Ceiling(phonePen.size("Ag").Height));

	/// <summary>
	/// This is an expression-bodied property, so each access builds a new pen and reads the current
	/// theme colour.
	/// </summary>
	private static Pen namePen => new Pen(
		FontDaltalia.medium(16d * Units.S), Theme.plainText()
	);

	private static Pen phonePen => new Pen(
		FontDaltalia.regular(13d * Units.S), Theme.textSubtle
	);

	private readonly ImageView avatarImageView = new ImageView(null) {
		contentMode = ImageView.ContentMode.scaleAspectFill,
	};
	private readonly Label nameLabel = new Label();
	private readonly Label phoneLabel = new Label();

	public ContactMentionPickerCell() {
		Background = null;

		addSubview(avatarImageView);
		addSubview(nameLabel);
		addSubview(phoneLabel);
	}

	public void configure(Contact contact) {
		nameLabel.text = contact.displayName;
		phoneLabel.text = Daltalia.formatPhoneNumber(contact.phoneNumber);
		// Clears the image first so that a reused cell does not keep the previous contact's avatar
		// unless setProfileImage replaces it.
		avatarImageView.image = null;
		Contact.setProfileImage(contact, avatarImageView);
	}

	public override void layoutSubviews() {
		double s16 = Units.s(16d);
		double s36 = Units.s(36d);
		avatarImageView.left(s16, 0, s36, s36);
		avatarImageView.cornerRadius = Units.s(18d);

		nameLabel.pen = namePen;
		phoneLabel.pen = phonePen;

		double s64 = Units.s(64d);
		double nameH  = Math.Ceiling(namePen.size("Ag").Height);
		double phoneH = Math.Ceiling(phonePen.size("Ag").Height);
		double gap = Units.s(2d);
		// Each label is offset by half of the other line's height plus the gap, in opposite
		// directions. Taken as centre offsets, the name's bottom and the phone's top end up
		// exactly one gap apart, and the pair is centred as a block. The width leaves 64 units on
		// the left and 16 on the right.
		nameLabel.left(s64, -(gap + phoneH) / 2d, width - Units.s(80d), nameH);
		phoneLabel.left(s64, (gap + nameH) / 2d, width - Units.s(80d), phoneH);
	}
}
