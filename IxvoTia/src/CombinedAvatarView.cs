/*
 * Shows the people in a call or a list of phone numbers as one round avatar, or as a small ring of
 * overlapping avatars when there are several. Each participant is stored with its name, phone and
 * the closure that fills its image view, in a list kept parallel to the image views; the closures
 * are replayed when the app icon notification fires. Tapping opens a popover sheet listing the
 * participants when the view is expandable and there are at least two.
 */
using Acheron;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace IxvoTia;

public class ParticipantInfo(string name, string phone, Action<ImageView> configure)
{
	public readonly string name = name, phone = phone;
	/// <summary>
	/// Kept so the same image can be rebuilt later, both on icon change and in the participants
	/// sheet.
	/// </summary>
	public readonly Action<ImageView> configure = configure;
}

public class CombinedAvatarView : AEView
{
	private readonly List<ImageView> avatarViews = [];
	private readonly List<ParticipantInfo> _participants = [];
	/// <summary>
	/// Owns the icon-change subscription made in the constructor.
	/// </summary>
	private readonly Scope scope = new();
	public bool expandable;
	public readonly double avatarSize;

	public IReadOnlyList<ParticipantInfo> participants => _participants;

	public CombinedAvatarView(double? avatarSize = null, bool expandable = true)
	{
		this.avatarSize = avatarSize ?? Units.s(24);
		this.expandable = expandable;
		this.addAction(showParticipants);
		// The sink passes the view back in, so the closure does not capture this directly.
		NotificationCenter.publisher("IxvoTiaIconDidChange").sink<CombinedAvatarView>(scope, this, (avatar, _) => avatar.onAppIconChanged());
	}

	private void onAppIconChanged()
	{
		// Index i in both lists belongs to the same participant because addParticipant appends to
		// them together.
		for (int i = 0; i < Math.Min(avatarViews.Count, _participants.Count); i++)
			_participants[i].configure(avatarViews[i]);
	}

	public void load(CallDelegate call)
	{
		clear();
		// A schedule that is not a phone call shows one avatar for the assistant, with an empty
		// phone.
		if (call is Schedule { isPhoneCall: false } schedule)
		{
			addParticipant(schedule.assistantName, "", imageView => imageView.image = Contact.profileImage(schedule));
			setNeedsLayout();
			return;
		}
		// The call's counterpart is always added first, and so is drawn on top and first in the
		// ring.
		addParticipant(call.resolvedName, call.contactNumber ?? "", imageView => Contact.setProfileImage(call, imageView));
		if (call is Call { raw: { } } thisCall)
		{
			// Holds the user's number only when the user was added as a joined participant, and is
			// handed to displayedOtherParticipantPhones.
			var mePhones = new HashSet<string>();
			if (thisCall.raw.body.flags is { joined: true })
			{
				// With no profile name the user is shown by formatted phone number.
				var userName = Observers.user.name.Length == 0 ? Daltalia.formatPhoneNumber(Observers.user.phoneNumber) : Observers.user.name;
				addParticipant(userName, Observers.user.phoneNumber, imageView =>
				{
					// Uses the contact photo for the user's own number when the contacts have one,
					// else an image generated from the name.
					if (StringDaltalia.toE164(Observers.user.phoneNumber) is { } e164 && Observers.contacts.contact(e164) is { } contact)
						Contact.setProfileImage(contact, imageView);
					else
						imageView.image = ProfileImages.generateProfileImage(userName);
				});
				mePhones.Add(Observers.user.phoneNumber);
			}
			foreach (var participant in new Call(thisCall.raw).displayedOtherParticipantPhones(mePhones))
			{
				var (name, phone) = resolveParticipant(participant);
				addParticipant(name, phone, imageView => Contact.setProfileImage(participant, imageView));
			}
		}
		setNeedsLayout();
	}

	public void load(IReadOnlyList<string> phoneNumbers)
	{
		clear();
		foreach (var phoneNumber in phoneNumbers)
		{
			var (name, phone) = resolveParticipant(phoneNumber);
			addParticipant(name, phone, imageView => Contact.setProfileImage(phoneNumber, imageView));
		}
		setNeedsLayout();
	}

	/// <summary>
	/// Removes the old image views from the view tree before emptying both lists, so a reload
	/// leaves no stale avatars.
	/// </summary>
	private void clear()
	{
		foreach (var avatarView in avatarViews)
			avatarView.removeFromSuperview();
		avatarViews.Clear();
		_participants.Clear();
	}

	private static (string name, string phone) resolveParticipant(string phone)
	{
		// A number that converts to E.164 and matches a contact takes that contact's name and
		// number; otherwise the number is shown formatted.
		if (StringDaltalia.toE164(phone) is { } e164 && Observers.contacts.contact(e164) is { } contact)
			return (contact.displayName, contact.phoneNumber);
		return (Daltalia.formatPhoneNumber(phone), phone);
	}

	private void addParticipant(string name, string phone, Action<ImageView> configure)
	{
		var imageView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
		configure(imageView);
		this.addSubview(imageView);
		avatarViews.Add(imageView);
		_participants.Add(new ParticipantInfo(name, phone, configure));
	}

	public int participantCount => avatarViews.Count;

	public void showParticipants()
	{
		if (!expandable || _participants.Count < 2 || this.parentViewController is not { } viewController)
			return;
		var contentController = new ParticipantsSheetViewController(_participants)
		{
			modalPresentationStyle = ModalPresentationStyle.popover,
			preferredContentSize = new Size(Units.s(300), Math.Min(Units.s(420), Units.s(58) + Units.s(52) * _participants.Count)),
			popoverSourceView = this,
			popoverPlacement = FlyoutPlacementMode.Right
		};
		viewController.present(contentController, true);
	}

	public override void layoutSubviews()
	{
		int count = avatarViews.Count;
		// With the default 24-unit size, several avatars are 15.6 wide and their centres sit 4.8
		// from the middle.
		double size = count == 1 ? avatarSize : avatarSize * 0.65;
		double radius = count == 1 ? 0 : avatarSize * 0.2;
		for (int i = 0; i < count; i++)
		{
			var avatarView = avatarViews[i];
			// Starts at the top and spaces avatars evenly; two land at top and bottom, three form
			// a triangle.
			var angle = Math.Tau * i / count - Math.PI / 2;
			avatarView.center(radius * Math.Cos(angle), radius * Math.Sin(angle), size, size);
			avatarView.cornerRadius = size / 2;
			avatarView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(ColorAcheron.black.alpha(0.15));
			avatarView.BorderThickness = new Microsoft.UI.Xaml.Thickness(count == 1 ? 0 : 1.5);
			avatarView.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(size / 2);
			// Earlier participants get higher z-index, so the first one overlaps the rest.
			Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(avatarView, count - 1 - i);
		}
	}
}
