namespace IxvoTia;

/// An item that represents a single message in a chat.
public class ChatItem
{
	/// <summary>
	/// dateHeader rows read date; other rows use the fields documented for their type.
	/// </summary>
	public enum ItemType
	{
		collaboration,
		userMessage,
		assistantMessage,
		assistantCard,
		attachments,
		assistantAttachments,
		thinking,
		dateHeader,
	}

	public ItemType itemType;

	public Message message;

	/// Date to show for dateHeader items
	public Date? date;

	/// The height of the message content.
	public double contentHeight;

	public double topPad;

	/// For .thinking rows: the Y center of the first bubble cell, used to position the swirl.
	public double swirlBaseY;

	/// For .user rows carrying a reply, the laid-out height of the quote pill it shows above the message.
	public double replyPreviewHeight;

	/// The intrinsic label size for the message text, used to avoid remeasuring in WinUI.
	public Windows.Foundation.Size intrinsicLabelSize = new Windows.Foundation.Size(0, 0);

	/// Image URLs embedded in the message for multi-part messages.
	public List<string>? embeddedImageURLs = null;

	/// Attachment GUIDs embedded in the message for multi-part messages.
	public List<string>? embeddedAttachmentURLs = null;

	/// Content of card
	public MessageCardContent? cardContent = null;

	/// <summary>
	/// Every row needs a message, even ones such as dateHeader that mainly use other fields.
	/// </summary>
	public ChatItem(Message message, ItemType itemType)
	{
		this.message = message;
		this.itemType = itemType;
	}

	/// <summary>
	/// Each access builds a new pen scaled by Units.S.
	/// </summary>
	public static Pen bodyPen => new Pen(FontDaltalia.regular(17 * Units.S), minimumLineHeight: 4.0.s());
	/// <summary>
	/// The body font's family at the same size, italic.
	/// </summary>
	public static Pen thinkingPen => new Pen(new Font(FontDaltalia.regular(17 * Units.S).family, 17 * Units.S, null, Windows.UI.Text.FontStyle.Italic), minimumLineHeight: 4.0.s());
	/// The reply quote above a message, smaller than the body so it reads as secondary.
	public static Pen quotePen => new Pen(FontDaltalia.regular(13 * Units.S));
	/// <summary>
	/// Same font and size as quotePen.
	/// </summary>
	public static Font previewFont => FontDaltalia.regular(13 * Units.S);
}
