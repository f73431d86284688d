/*
 * Holds the per-row data for a chat list and the base view that rows reuse. ChatItem pairs a
 * message with an item kind and caches layout numbers. ReplyContext carries a quoted preview.
 * ChatCell hosts subclass content in one contentView, which layoutSubviews stretches to the cell's
 * full bounds.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using Windows.Foundation;

#nullable enable

namespace IxvoTia {
	public class ReplyContext {
		public readonly AttributedString preview;
		public readonly bool quotesUser;

		public ReplyContext(
			AttributedString preview,
			bool quotesUser
		) {
			this.preview = preview;
			this.quotesUser = quotesUser;
		}
	}

	public class ChatItem {
		public enum ItemType {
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
		public Message? message;
		public Date? date;
		public double contentHeight = 0;
		public double topPad = 0;
		public double swirlBaseY = 0;
		public Size intrinsicLabelSize = new( 0, 0 );
		public double replyPreviewHeight;

		public List<string>? embeddedImageURLs;

		public List<string>? embeddedAttachmentURLs;

		public MessageCardContent? cardContent;

		public ChatItem(Message message, ItemType itemType) {
			this.message = message;
			this.itemType = itemType;
		}

		/// <summary>
		/// Each read builds a new Pen, so it picks up the Units.S scale in effect at that moment
		/// rather than a value fixed on first use.
		/// </summary>
		public static Pen bodyPen => new(
			FontDaltalia.regular( 17 * Units.S ),
			alignment: Alignment.natural,
			lineSpacing: Units.s( 4 )
		);

		/// <summary>
		/// Same size and spacing as bodyPen, but italic, reusing the family of the regular 17-point
		/// font.
		/// </summary>
		public static Pen thinkingPen => new(
			new Font( FontDaltalia.regular( 17 * Units.S ).family, 17 * Units.S, null, Windows.UI.Text.FontStyle.Italic ),
			alignment: Alignment.natural,
			lineSpacing: Units.s( 4 )
		);

		public static Pen quotePen => new(
			FontDaltalia.regular( 13 * Units.S ),
			alignment: Alignment.natural
		);

		public static Font previewFont => FontDaltalia.regular( 13 * Units.S );
	}

	public class ChatCell : AEView {
		public readonly AEView contentView = new() { Background = null };

		public ChatCell() {
			Background = null;
			this.addSubview( contentView );
		}

		/// <summary>
		/// Empty by default; subclasses override it to clear per-message state, as UserMessageCell
		/// does with its callbacks and badge.
		/// </summary>
		public virtual void prepareForReuse() { }

		public override void layoutSubviews() {
			contentView.topLeft( 0, 0, this.width, this.height );
		}
	}
}
