/*
 * Renders one collaboration turn as a leading-side chat bubble, with an optional avatar and
 * speaker name above it and a timestamp that a progress value slides into view. load stores the
 * turn's fields and requests layout, and layoutSubviews rebuilds the body text and places every
 * subview. fittingHeight measures through the same label sizing as layout, so a parent can size
 * the row before placing it.
 */
using Acheron;
using Windows.Foundation;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public sealed class CollaborationTurnView : AEView
{
	public bool showsSpeaker { get; private set; } = true;
	AssistantCollaboration.Participant? speaker;
	string text = "";
	string? original;
	string? sourceLanguage;

	/// <summary>
	/// Built afresh on every read, so measurement and layout both reflect the last load; when there
	/// is no original, the processed body is returned as is.
	/// </summary>
	AttributedString bodyText
	{
		get
		{
			var body = MessageTextProcessor.process( this.text, MessageTextProcessor.style( false ) );

			if ( this.original is null )
				return body;

			var text = body.copy();
			var size = MessageTextProcessor.bodyFont.size;

			// Show the untranslated original beneath the translation.
			var label = "Original".localized;
			// With a source language, the prefix is two line breaks, the localized label, a middle
			// dot and the language name, then a line break before the original text.
			var prefix = this.sourceLanguage is null ? $"\n\n{label}\n"
				: $"\n\n{label} · {Daltalia.localizedLanguageName( this.sourceLanguage )}\n";

			// The label is two scale units smaller than the body font and the original is one unit
			// smaller, both in the timestamp colour.
			text.append( prefix, new TextAttributes
			{
				font = FontDaltalia.medium( size - 2 * Units.S ),
				color = Theme.textTimestamp
			} );
			text.append( this.original, new TextAttributes
			{
				font = FontDaltalia.regular( size - Units.S ),
				color = Theme.textTimestamp
			} );

			return text;
		}
	}
	/// <summary>
	/// Height reserved above the bubble for the avatar and name; zero for turns that continue the
	/// same speaker.
	/// </summary>
	double speakerHeight => showsSpeaker ? Units.s( 26.0 ) : 0;
	readonly ImageView avatar = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
	readonly PeerAvatarBadge badge = new PeerAvatarBadge();
	readonly Label nameLabel = new Label();
	readonly BubbleView bubble = new BubbleView();
	readonly AttributedLabel bodyLabel = new AttributedLabel { numberOfLines = 0 };
	readonly Label timestampLabel = new Label();

	public CollaborationTurnView()
	{
		this.Background = null;
		this.bubble.fillColor = Theme.backAssistant;
		this.bubble.borderColor = Theme.separator;

		// Route in-chat links through the shared handler
		this.bodyLabel.onLink = url => LinkTapHelper.handleTap( url, this.bodyLabel, this.speaker?.name );

		// Transcript timestamp: hidden until revealed by horizontal swipe
		TimestampHelper.configureTimestampLabel( this.timestampLabel );

		this.bubble.contentView.addSubview( this.bodyLabel );

		foreach ( var subview in new UIElement[] { this.avatar, this.badge, this.nameLabel, this.bubble, this.timestampLabel } )
			this.addSubview( subview );
	}

	public void load( AssistantCollaboration.Turn turn, bool showsSpeaker, BubblePosition position )
	{
		this.speaker = turn.speaker;
		this.text = turn.text;
		this.original = turn.original;
		this.sourceLanguage = turn.sourceLanguage;
		this.showsSpeaker = showsSpeaker;
		this.nameLabel.text = turn.speaker.name;
		this.avatar.isHidden = !showsSpeaker;
		this.nameLabel.isHidden = !showsSpeaker;
		this.timestampLabel.text = turn.date.shortTime;
		BubblePositionHelper.apply( position, this.bubble, BubblePositionHelper.Side.leading, null );
		this.setNeedsLayout();
	}

	public void updateTimestampReveal( double progress )
	{
		TimestampHelper.applyReveal( this.timestampLabel, progress, 60 );
	}

	/// <summary>
	/// The text width leaves out 96 plus 24 scaled units of horizontal space around the bubble;
	/// fittingHeight and layoutSubviews both measure through here.
	/// </summary>
	Size labelSize( double width ) => MessageTextProcessor.bodyLabelSize( this.bodyText, width
		- Units.s( 96 ) - Units.s( 24 ) );

	/// <summary>
	/// Speaker row plus text height plus 24 scaled units, matching the 12-unit inset on each side
	/// of the body label inside the bubble.
	/// </summary>
	public double fittingHeight( double width ) =>
		this.speakerHeight + this.labelSize( width ).Height + Units.s( 24 );

	public override void layoutSubviews()
	{
		this.bodyLabel.attributedText = this.bodyText;

		this.avatar.topLeft( Units.s( 16 ), 0, Units.s( 20 ), Units.s( 20 ) );
		this.avatar.cornerRadius = Units.s( 10 );
		this.avatar.image = this.speaker is null ? null : ParticipantCollaborationCell.avatarImage( this.speaker, Units.s( 20 ) );
		// The badge shows only when there is a speaker and the speaker row is visible.
		if ( this.speaker is not null && this.showsSpeaker )
			this.badge.place( this.avatar.frame, this.speaker );
		else
			this.badge.isHidden = true;
		this.nameLabel.topLeft( Units.s( 16 ) + Units.s( 28 ), Units.s( 2 ), this.width - Units.s( 32 ) - Units.s( 28 ), Units.s( 16 ) );
		this.nameLabel.pen = new Pen( Font.boldSystem( 12 * Units.S ), Theme.textSubtle,
			alignment: Screen.layoutIsRTL ? Alignment.right : Alignment.left );

		// The bubble is at least 60 scaled units wide and otherwise hugs the text plus 24 units of
		// padding.
		this.bubble.topLeft( Units.s( 16 ), this.speakerHeight, Math.Max( Units.s( 60 ), this.labelSize( this.width ).Width + Units.s( 24 ) ), this.labelSize( this.width ).Height + Units.s( 24 ) );
		this.bubble.borderWidth = Units.s( 0.5 );
		this.bodyLabel.topLeft( Units.s( 12 ), Units.s( 12 ), this.bubble.width - Units.s( 24 ), this.labelSize( this.width ).Height );

		// Timestamp at the trailing edge, vertically centred on the bubble
		this.timestampLabel.pen = new Pen( FontDaltalia.regular( 12 * Units.S ), Theme.textChatMeta, alignment: Alignment.right );
		var timestampSize = this.timestampLabel.pen.size( this.timestampLabel.text ?? "" );
		this.timestampLabel.topRight( -Units.s( 16 ), this.bubble.topEdge + this.bubble.height / 2
			- timestampSize.Height / 2, Math.Max( Units.s( 40 ), timestampSize.Width ),
			timestampSize.Height );
	}
}
