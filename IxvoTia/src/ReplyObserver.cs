/*
 * Keeps the message being replied to in a published value, so subscribers see each set and clear.
 */
using Acheron;

namespace IxvoTia;

public class ReplyObserver {
	public readonly Published<Message?> replyingToFlow = new(null);

	public Message? replyingTo { get => replyingToFlow.value; set => replyingToFlow.value = value; }
	public long? replyToId => replyingTo?.id;

	public void clearReply() {
		replyingTo = null;
	}
}
