/*
 * Lays out a row of circular call-header avatars: the main contact image, plus, for a Call with a
 * raw record, the user's avatar when joined and one avatar per displayed participant. load
 * rebuilds the participant views and the parallel avatarPhoneKeys list on each call. An app-icon
 * notification refreshes only the main image. Avatar size and spacing depend on how many are
 * shown, and the row is centred horizontally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class UnderView : AEView {
	public readonly ImageView imageView = new ImageView{contentMode = ImageView.ContentMode.scaleAspectFill};
	private readonly List<ImageView> _participantImageViews = new List<ImageView>();
	/// <summary>
	/// One key per avatar, in display order: index 0 for imageView, then one per participant view.
	/// The key is "" when the main avatar has no phone.
	/// </summary>
	private readonly List<string> _avatarPhoneKeys = new List<string>();
	private CallDelegate call;
	/// <summary>
	/// The notification subscription is registered with this scope.
	/// </summary>
	private readonly Scope scope = new Scope();

	public IReadOnlyList<ImageView> participantImageViews => _participantImageViews;
	public IReadOnlyList<string> avatarPhoneKeys => _avatarPhoneKeys;

	public UnderView() {
		AutomationProperties.SetAutomationId(imageView, "call-header-contact-avatar");
		addSubview(imageView);
		// The handler receives the view as a parameter rather than capturing this.
		NotificationCenter.publisher("IxvoTiaIconDidChange").sink<UnderView>(scope, this, (under, n) => {
			under.onAppIconChanged();
		});
	}

	private void onAppIconChanged() {
		// Before the first load there is no call whose image can be refreshed.
		if (call == null) return;
		Contact.setProfileImage(call, imageView);
	}

	public void load(CallDelegate call) {
		this.call = call;
		Contact.setProfileImage(call, imageView);
		AutomationProperties.SetName(imageView, call.resolvedName);
		// Removes the previous participant views so that repeated loads do not stack avatars.
		foreach (var avatar in _participantImageViews) avatar.removeFromSuperview();
		_participantImageViews.Clear();
		_avatarPhoneKeys.Clear();
		// A schedule that is not a phone call gets a "" key; otherwise the key is the contact
		// number in E.164 form, or "" when there is none.
		if (call is Schedule schedule && !schedule.isPhoneCall) _avatarPhoneKeys.Add("");
		else _avatarPhoneKeys.Add(call.contactNumber?.toE164() ?? "");

		if (call is Call { raw: { } record }) {
			// True when the call is over: its status is none of pending, ringing or ongoing, and a
			// missing status counts as over too. A finished call lists everyone who ever joined it.
			var isFinished = !new HashSet<string>{"pending", "ringing", "ongoing"}.Contains(record.status?.ToLowerInvariant() ?? "");
			var knownPhones = new HashSet<string>();
			// A joined user is shown first among participants. The raw phone number goes into
			// knownPhones, which is passed to displayedOtherParticipantPhones.
			if (record.body.flags?.joined == true) {
				var userAvatar = makeParticipantImageView();
				var userPhoneNumber = Observers.user.phoneNumber;
				var userE164 = userPhoneNumber.toE164() ?? userPhoneNumber;
				if (userPhoneNumber.Length > 0) knownPhones.Add(userPhoneNumber);
				var userContact = Observers.user.phoneNumber.toE164() is { } userPhoneE164 ? Observers.contacts.contact(userPhoneE164) : null;
				if (userContact != null) Contact.setProfileImage(userContact, userAvatar);
				else userAvatar.image = ProfileImages.userProfileImage();
				// Uses the user's name, or the formatted phone number when the name is empty.
				var accessibilityLabel = Observers.user.name.Length == 0 ? Daltalia.formatPhoneNumber(userPhoneNumber) : Observers.user.name;
				configureAccessibility(userAvatar, "call-header-user-avatar", accessibilityLabel);
				_participantImageViews.Add(userAvatar);
				_avatarPhoneKeys.Add(userE164);
			}

			var participantPhones = new Call(record).displayedOtherParticipantPhones(knownPhones, isFinished);
			for (var participantIndex = 0; participantIndex < participantPhones.Count; participantIndex++) {
				var participant = participantPhones[participantIndex];
				var participantE164 = participant.toE164() ?? participant;
				var participantAvatar = makeParticipantImageView();
				Contact.setProfileImage(participant, participantAvatar);
				var label = Observers.contacts.contact(participantE164)?.displayName ?? Daltalia.formatPhoneNumber(participant);
				// Participant automation IDs are numbered from 1.
				configureAccessibility(participantAvatar, $"call-header-human-{participantIndex + 1}", label);
				_participantImageViews.Add(participantAvatar);
				_avatarPhoneKeys.Add(participantE164);
			}
		}
		setNeedsLayout();
	}

	private static void configureAccessibility(ImageView imageView, string identifier, string label) {
		AutomationProperties.SetAutomationId(imageView, identifier);
		AutomationProperties.SetName(imageView, label);
	}

	private ImageView makeParticipantImageView() {
		var participantAvatar = new ImageView{contentMode = ImageView.ContentMode.scaleAspectFill};
		// Each new view is inserted at its anchor's index, placing it beneath that anchor. Later
		// avatars therefore sit under earlier ones, and imageView stays on top.
		var insertionAnchor = _participantImageViews.LastOrDefault() ?? imageView;
		insertSubview(participantAvatar, Children.IndexOf(insertionAnchor));
		return participantAvatar;
	}

	public override void layoutSubviews() {
		var avatars = new List<ImageView> { imageView }.Concat(_participantImageViews).ToList();
		// Sizes are 160, 120 or 100 for one, two or more avatars, and spacing is capped at
		// Units.s(96). For example, a width of 400 in scaled units with three avatars gives (400 −
		// 32 − 100) / 2 = 134, capped to 96. The total is 292 and the first x is 54. Avatars are
		// centred vertically on y = 96.
		var size = Units.s(avatars.Count == 1 ? 160 : (avatars.Count == 2 ? 120 : 100));
		var spacing = avatars.Count == 1 ? 0 : Math.Min(Units.s(24 * 4), (width - Units.s(16 * 2) - size) / (avatars.Count - 1));
		var totalSize = size + (avatars.Count - 1) * spacing;
		for (var avatarIndex = 0; avatarIndex < avatars.Count; avatarIndex++) {
			avatars[avatarIndex].topLeft((width - totalSize) / 2 + avatarIndex * spacing, Units.s(24 * 4) - size / 2, size, size);
			avatars[avatarIndex].cornerRadius = size / 2;
		}
	}
}
