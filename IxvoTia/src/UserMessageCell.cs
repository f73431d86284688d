/*
 * Shows a user message in a trailing-side bubble with 12 by 8 padding, with a tapback badge over
 * the bubble's top leading corner. load stores the copy and context-menu callbacks, passes the
 * rest to loadBase, then refreshes the badge. prepareForReuse clears all three, so a reused cell
 * keeps nothing from its last message.
 */
namespace IxvoTia;

/// A cell that displays a message from the user.
public class UserMessageCell: MessageCell
{
	public Action<Message>? onCopy;

	public Action<Message>? onContextMenu;

	public override BubblePositionHelper.Side bubbleSide => BubblePositionHelper.Side.trailing;

	public override double bubblePadH => 12.0.s();

	public override double bubblePadV => 8.0.s();

	private readonly TapbackBadge tapbackBadge = new TapbackBadge();

	public UserMessageCell()
	{
		tapbackBadge.addAction(handleTapbackBadgeTap);
		contentView.addSubview(tapbackBadge);
	}

	public void load(Message message, IndexPath indexPath, BubblePosition bubblePosition, Action<Message>? onReplyToMessage, Action<Message>? onCopyMessage, Action<Message>? onContextMenuForMessage, double topPad, Windows.Foundation.Size? intrinsicLabelSize = null, ReplyContext? replyContext = null)
	{
		this.onCopy = onCopyMessage;
		this.onContextMenu = onContextMenuForMessage;
		base.loadBase(message, indexPath, bubblePosition, onReplyToMessage, topPad, intrinsicLabelSize, replyContext);
		tapbackBadge.load(message.tapback, message.id);
	}

	private void handleTapbackBadgeTap()
	{
		// A badge tap reopens the tapback flow for this message, anchored to the bubble, with no
		// extra menu items.
		if(this.message is { } message) this.onTapback?.Invoke(message, this.bubbleView, []);
	}

	public override void showTapback(Message message)
	{
		base.showTapback(message);
		tapbackBadge.load(message.tapback, message.id);
	}

	public override void didConfigure(Message message)
	{
		this.bubbleView.fillColor = Theme.backActive;
	}

	public override void updateTimestampReveal(double progress)
	{
		TimestampHelper.applyReveal(timestampView, progress, 60);
	}

	public override void prepareForReuse()
	{
		base.prepareForReuse();
		this.onCopy = null;
		this.onContextMenu = null;
		tapbackBadge.load(null, null);
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();
		// The 36-square badge starts 14 before the bubble's leading edge and 22 above its top, so
		// it overlaps the corner.
		tapbackBadge.topLeft(this.bubbleView.leadingEdge - 14.0.s(), this.bubbleView.topEdge - 22.0.s(), 36.0.s(), 36.0.s());
	}
}
