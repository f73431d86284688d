using Windows.Foundation;

namespace IxvoTia;

/// A `Contact`'s image (or a generated profile image) over the participant
/// avatar. Hidden unless the participant is a peer.
public sealed class PeerAvatarBadge : ImageView
{
    public PeerAvatarBadge() : base(null)
    {
        contentMode = ContentMode.scaleAspectFill;
        isHidden = true;
    }

    public void place(Rect avatarFrame, AssistantCollaboration.Participant participant)
    {
        image = participant.peerBadgeImage;
        // Non-peers return null, so the badge is hidden for them.
        isHidden = image is null;
        // Badge is 46% of the avatar width and overhangs its bottom-right corner by 18% of its own
        // size. For a 30-point avatar, the size rounds to 14.
        var size = Math.Round(avatarFrame.Width * 0.46);
        this.topLeft(avatarFrame.Right - size * 0.82, avatarFrame.Bottom - size * 0.82, size, size);
        cornerRadius = size / 2;
    }
}
