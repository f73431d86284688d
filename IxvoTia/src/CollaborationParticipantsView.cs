/*
 * Draws up to three overlapping round participant avatars, each with an optional peer badge, plus
 * a "+N" circle when there are more than three participants. load replaces the participant list,
 * grows or shrinks the pooled avatar and badge views to match, and sets the stacking order.
 * layoutSubviews then positions them and fetches each avatar image for its participant.
 */
using Acheron;

namespace IxvoTia;

public sealed class CollaborationParticipantsView : AEView
{
    public double avatarSize = 30;

    public double fittingWidth
    {
        get
        {
            if (participants.Count == 0) return 0;
            // Each extra slot adds five sixths of an avatar; with avatarSize 30 and three or more
            // participants that is 30 + 2 × 25 = 80 before scaling.
            return Units.s(avatarSize + (Math.Min(participants.Count, 3) - 1) * avatarSize * 5 / 6);
        }
    }

    readonly List<ImageView> avatars = new();
    readonly List<PeerAvatarBadge> badges = new();
    readonly Label overflow = new();
    List<AssistantCollaboration.Participant> participants = new();

    public CollaborationParticipantsView()
    {
        IsHitTestVisible = false;
        addSubview(overflow);
    }

    public void load(AssistantCollaboration collaboration)
    {
        participants = collaboration?.orderedParticipants ?? new();

        // More than three participants shows two avatars plus the overflow circle in the third
        // slot; e.g. five participants give two avatars and "+3".
        var visible = Math.Min(participants.Count, participants.Count > 3 ? 2 : 3);
        while (avatars.Count > visible) { avatars[^1].removeFromSuperview(); avatars.RemoveAt(avatars.Count - 1); }
        while (badges.Count > visible) { badges[^1].removeFromSuperview(); badges.RemoveAt(badges.Count - 1); }
        while (avatars.Count < visible)
        {
            var imageView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFill };
            addSubview(imageView);
            avatars.Add(imageView);
        }
        while (badges.Count < visible)
        {
            var badge = new PeerAvatarBadge();
            addSubview(badge);
            badges.Add(badge);
        }

        overflow.text = $"+{participants.Count - 2}";
        overflow.isHidden = participants.Count <= 3;
        // Reversing makes the first avatar the topmost, and every badge is raised above all
        // avatars.
        foreach (var avatar in avatars.AsEnumerable().Reverse()) bringSubviewToFront(avatar);
        foreach (var badge in badges) bringSubviewToFront(badge);
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        for (var i = 0; i < avatars.Count; i++)
        {
            var frame = avatars[i];
            frame.left(Units.s(i * avatarSize * 5 / 6), 0, Units.s(avatarSize), Units.s(avatarSize));
            frame.cornerRadius = Units.s(avatarSize / 2);
            frame.image = ParticipantCollaborationCell.avatarImage(participants[i], Units.s(avatarSize));
            badges[i].place(frame.frame, participants[i]);
        }

        overflow.left(Units.s(avatarSize * 5 / 3), 0, Units.s(avatarSize), Units.s(avatarSize));
        overflow.backgroundColor = Theme.backMain;
        overflow.cornerRadius = Units.s(avatarSize / 2);
        overflow.pen = new Pen(Font.boldSystem(avatarSize * 11 / 30 * Units.S), Theme.textAssistant, Alignment.center);
    }
}
