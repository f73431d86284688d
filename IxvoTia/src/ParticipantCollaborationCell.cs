using Acheron;

namespace IxvoTia;

/// Encapsulates the assets of a collaboration's participants: their
/// avatar image and, for peer entries, the contact-photo badge laid over the avatar.
public static class ParticipantCollaborationCell
{
    public static Image avatarImage(this AssistantCollaboration.Participant participant, double size)
    {
        // A live assistant's avatar takes priority over the one stored on the participant; with
        // neither, an empty string is passed on.
        var avatar = Observers.assistants.assistant(participant.id)?.avatar ?? participant.avatar ?? "";
        return AssistantAvatar.image(avatar, participant.name, size);
    }

    extension(AssistantCollaboration.Participant participant)
    {
        public Image? peerBadgeImage
        {
            get
            {
                var peer = participant.peer;
                if (peer is null) return null;

                // A contact photo is used only when the peer's phone number normalises to E.164
                // and matches a known contact; otherwise a generated image is built from the name.
                if (peer.phoneNo is { } phoneNo
                 && StringDaltalia.toE164(phoneNo) is { } e164
                 && Observers.contacts.contact(e164) is { } contact)
                {
                    return Contact.profileImage(contact);
                }
                return ProfileImages.generateProfileImage(peer.name);
            }
        }
    }
}
