/*
 * Shows the user's own message as a trailing bubble with a tapback badge over its top leading
 * corner. load stores the copy and context-menu callbacks, passes the rest to loadBase and fills
 * the badge. showTapback refreshes the badge, and prepareForReuse clears it.
 */
using Acheron;
using System;
using Windows.Foundation;

namespace IxvoTia {
	public class UserMessageCell : MessageCell {
		public override BubblePositionHelper.Side bubbleSide => BubblePositionHelper.Side.trailing;
		public override double bubblePadH => Units.s( 12 );
		public override double bubblePadV => Units.s( 8 );

		public Action<Message>? onCopy;
		public Action<Message>? onContextMenu;
		readonly TapbackBadge tapbackBadge = new();

		public UserMessageCell() {
			tapbackBadge.addAction(handleTapbackBadgeTap);
			contentView.addSubview(tapbackBadge);
		}

		public void load(
			Message message,
			IndexPath indexPath,
			BubblePosition bubblePosition,
			System.Action<Message>? onReplyToMessage,
			System.Action<Message>? onCopyMessage,
			System.Action<Message>? onContextMenuForMessage,
			double topPad,
			Size? intrinsicLabelSize = null,
			ReplyContext? replyContext = null
		) {
			onCopy = onCopyMessage;
			onContextMenu = onContextMenuForMessage;
			loadBase(message, indexPath, bubblePosition,
				onReplyToMessage, topPad, intrinsicLabelSize, replyContext);
			tapbackBadge.load( message.tapback, message.id );
		}

		/// <summary>
		/// Tapping the badge calls onTapback for the current message with the bubble as anchor and
		/// an empty action list.
		/// </summary>
		void handleTapbackBadgeTap() {
			if (message is Message current) {
				onTapback?.Invoke( current, bubbleView, [] );
			}
		}

		public override void showTapback(Message message) {
			base.showTapback( message );
			tapbackBadge.load( message.tapback, message.id );
		}

		public override void didConfigure(Message message) {
			bubbleView.fillColor = Theme.backActive;
		}

		public override void updateTimestampReveal(double progress) {
			TimestampHelper.applyReveal( timestampView, progress, 60 );
		}

		public override void prepareForReuse() {
			base.prepareForReuse();
			onCopy = null;
			onContextMenu = null;
			// Nulls blank the badge, so a reused cell does not show the previous message's
			// reaction.
			tapbackBadge.load( null, null );
		}

		public override void layoutSubviews() {
			base.layoutSubviews();
			// The 36-square badge starts 14 before the bubble's leading edge and 22 above its top,
			// so it overhangs the corner.
			tapbackBadge.topLeft(
				bubbleView.leadingEdge - Units.s( 14 ),
				bubbleView.topEdge - Units.s( 22 ),
				Units.s( 36 ),
				Units.s( 36 ) );
		}
	}
}
