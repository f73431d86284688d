/*
 * Presents a collaboration as a transcript: a header with participant avatars, title, status and a
 * Stop button sits above a scroll view of turn rows, date separators and a typing indicator for
 * the expected responder. setupSubviews builds the views, loads the initial collaboration and
 * starts CollaborationController, which calls load again whenever the observed collaboration
 * changes. load resizes the row and date-label pools and computes bubble grouping; layoutSubviews
 * stacks them and chooses the scroll position. Horizontal wheel input drives one timestamp reveal
 * shared by all rows, and stopping goes through a confirmation alert to the API.
 */
using Acheron;
using Windows.Foundation;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace IxvoTia;

public sealed class CollaborationViewController : DMViewController
{
	bool isStopping;
	/// <summary>
	/// The responder is the destination of the last turn, or the recipient when there are no turns
	/// yet; it is null unless the collaboration is active.
	/// </summary>
	AssistantCollaboration.Participant? responder
	{
		get
		{
			if ( this.collaboration.state is not AssistantCollaboration.State.active )
				return null;

			return this.collaboration.turns.LastOrDefault()?.destination ?? this.collaboration.recipient;
		}
	}
	readonly CollaborationController controller = new CollaborationController();
	AssistantCollaboration collaboration;
	readonly string assistantId;
	bool scrollsToEnd;
	readonly AEScrollView scrollView = new AEScrollView();
	readonly CollaborationParticipantsView participants = new CollaborationParticipantsView();
	readonly Label namesLabel = new Label { numberOfLines = 0 };
	readonly Label statusLabel = new Label();
	readonly AEButton stopButton = AEButtonMitra.mitraSystem();
	readonly List<CollaborationTurnView> turnViews = new List<CollaborationTurnView>();
	readonly List<Label> dateLabels = new List<Label>();
	readonly ImageView responderAvatar = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
	readonly PeerAvatarBadge responderBadge = new PeerAvatarBadge();
	readonly TypingDots responderDots = new TypingDots();
	bool isOpening = true;
	double timestampRevealProgress;
	double timestampWheel;
	DispatchWorkItem? timestampRelease;

	public CollaborationViewController( AssistantCollaboration collaboration, string assistantId )
	{
		// The stored model always passes through viewed with this assistant id, here and in load.
		this.collaboration = collaboration.viewed( assistantId );
		this.assistantId = assistantId;

		this.controller.vc = this;
	}

	/// <summary>
	/// True when the visible bottom is within 80 scaled units of the end of the content.
	/// </summary>
	bool isNearEnd => this.scrollView.contentOffset + this.scrollView.height >= this.scrollView.contentHeight - Units.s( 80 );

	public void load( AssistantCollaboration collaboration )
	{
		this.collaboration = collaboration.viewed( this.assistantId );

		// Before the view is loaded, only the model is stored; setupSubviews calls load again once
		// the views exist.
		if ( !isViewLoaded )
			return;

		// Only keep following when the watcher is already at the end; otherwise
		// a new message would drag them away mid-read.
		if ( !this.isOpening && this.isNearEnd )
			this.scrollsToEnd = true;

		this.participants.load( this.collaboration );
		this.namesLabel.text = this.collaboration.title;
		this.statusLabel.text = collaboration.statusText;
		this.stopButton.isHidden = !this.canStop;

		var hasResponder = this.responder is not null;
		this.responderAvatar.isHidden = !hasResponder;
		this.responderDots.isHidden = !hasResponder;

		if ( hasResponder )
			this.responderDots.start();
		else
		{
			this.responderDots.stop();
			this.responderBadge.isHidden = true;
		}

		// Rows are reused: surplus views are removed from the end and missing ones appended, so
		// both lists end with exactly one entry per turn.
		while ( this.turnViews.Count > collaboration.turns.Count )
		{
			this.turnViews[this.turnViews.Count - 1].removeFromSuperview();
			this.turnViews.RemoveAt( this.turnViews.Count - 1 );
		}

		while ( this.turnViews.Count < collaboration.turns.Count )
		{
			var turnView = new CollaborationTurnView();
			this.turnViews.Add( turnView );
			this.scrollView.contentView.addSubview( turnView );
		}

		while ( this.dateLabels.Count > collaboration.turns.Count )
		{
			this.dateLabels[this.dateLabels.Count - 1].removeFromSuperview();
			this.dateLabels.RemoveAt( this.dateLabels.Count - 1 );
		}

		while ( this.dateLabels.Count < collaboration.turns.Count )
		{
			var dateLabel = new Label();
			this.scrollView.contentView.addSubview( dateLabel );
			this.dateLabels.Add( dateLabel );
		}

		// A turn shows the date separator only when a new day starts; the
		// opening turn always carries one because it is the conversation start
		var turns = collaboration.turns;
		var opening = this.collaboration.openingTurn;
		// starts[i] is true for the first turn, the opening turn, and any turn on a different
		// calendar day from the one before. Example: three turns on one day with the opening turn
		// at index 1 give true, true, false.
		var starts = turns.Select( ( turn, index ) =>
			index == 0 || index == opening || !DateDaltalia.isSameDay( turn.date, turns[index - 1].date ) ).ToArray();

		for ( var i = 0; i < turns.Count; ++i )
		{
			var turn = turns[i];
			// starts[0] is always true, so turns[i - 1] is only read for later turns.
			var continuesSpeaker = !starts[i] && turns[i - 1].speaker.id == turn.speaker.id;
			var followedBySame = i + 1 < turns.Count && !starts[i + 1] && turns[i + 1].speaker.id == turn.speaker.id;
			// Three consecutive turns by one speaker on one day get first, middle and last, and a
			// lone turn gets single; a date break always starts a new group.
			var position = continuesSpeaker
				? ( followedBySame ? BubblePosition.middle : BubblePosition.last )
				: ( followedBySame ? BubblePosition.first : BubblePosition.single );

			this.turnViews[i].load( turn, !continuesSpeaker, position );
			this.dateLabels[i].isHidden = !starts[i];
			this.dateLabels[i].text = $"{DateDaltalia.relativeDay( turn.date, true )} {turn.date.shortTime}";
		}

		this.applyTimestampReveal();
		this.view.setNeedsLayout();
	}

	/// <summary>
	/// Movement is clamped at zero and progress reaches 1 after Units.s(200) of movement; if that
	/// is 200, a total of 100 gives 0.5.
	/// </summary>
	void handleTimestampWheel( int delta )
	{
		// Horizontal wheel movement adds up into the reveal; the direction
		// flips in right-to-left layouts
		this.timestampWheel = Math.Max( 0, this.timestampWheel + ( Screen.layoutIsRTL ? -delta : delta ) );
		this.timestampRevealProgress = Math.Min( 1, this.timestampWheel / Units.s( 200 ) );
		this.applyTimestampReveal();

		// Hide again once the wheel has been idle for a moment
		this.timestampRelease?.cancel();
		// Each wheel event cancels the pending release and schedules a new one 0.15 seconds out,
		// so the reveal only retracts after input stops.
		var release = new DispatchWorkItem( () =>
		{
			this.timestampWheel = 0;

			// Ease out to 0 in one motion: the tween reads the current
			// (live) progress the moment it starts, so an active reveal
			// animates back rather than snapping
			var from = this.timestampRevealProgress;

			Tween.run( 0.3, t =>
			{
				// Progress falls linearly in t from the captured value to zero, while the spring
				// curve shapes t.
				this.timestampRevealProgress = from * ( 1 - t );
				this.applyTimestampReveal();
			},
				curve: Tween.spring( damping: 0.7 ) );
		} );
		this.timestampRelease = release;
		DispatchQueue.main.asyncAfter( 0.15, release );
	}

	void applyTimestampReveal()
	{
		foreach ( var turnView in this.turnViews )
			turnView.updateTimestampReveal( this.timestampRevealProgress );
	}

	/// <summary>
	/// Stop is offered only for exchanges between two Mitras that are waiting or active and not
	/// already being stopped.
	/// </summary>
	bool canStop => this.collaboration.isMitraToMitra && !this.isStopping
		&& this.collaboration.state is AssistantCollaboration.State.waiting or AssistantCollaboration.State.active;

	void confirmStop()
	{
		new Alert( "Stop this conversation?".localized, "Neither Mitra can continue it. A new one can still start later.".localized )
			.addAction( "Cancel".localized, Alert.ActionStyle.cancel )
			.addAction( "Stop".localized, Alert.ActionStyle.destructive, stop )
			.present( this );
	}

	void stop()
	{
		// isStopping keeps canStop false until fail resets it; on success it stays set, and the
		// refreshed collaboration decides what is shown.
		this.isStopping = true;
		this.stopButton.isHidden = true;

		// Uses the exchange id when present, otherwise the collaboration id.
		DaltaliaAPI.stopDaltaliaExchange( this.collaboration.exchangeId ?? this.collaboration.id, () =>
		{
			// The observed timeline ends the conversation for real
			Observers.messages.refreshCollaborations( this.assistantId );
		}, fail );
	}

	public override void teardown()
	{
		base.teardown();
		// Cancels the collaboration subscription so no further loads reach this controller.
		this.controller.teardown();
	}

	public override void setupSubviews()
	{
		base.setupSubviews();

		this.navigationItem.rightBarButtonItem = new BarButtonItem( "Done".localized, null, null, BarButtonItem.Style.done,
			() => dismiss() );

		// The headline dwarfs the chat avatars, but the names stay beneath
		// them so the speakers are unambiguous.
		this.participants.avatarSize = 64;
		this.view.addSubview( this.scrollView );
		this.stopButton.title = "Stop".localized;
		this.stopButton.addAction( confirmStop );

		foreach ( var subview in new UIElement[] { this.participants, this.namesLabel, this.statusLabel, this.stopButton } )
			this.view.addSubview( subview );

		foreach ( var subview in new UIElement[] { this.responderAvatar, this.responderBadge, this.responderDots } )
			this.scrollView.contentView.addSubview( subview );

		// Timestamps stay hidden until revealed by horizontal wheel or
		// trackpad movement; vertical scrolling never reveals them.
		this.scrollView.AddHandler( UIElement.PointerWheelChangedEvent, new PointerEventHandler( ( _, e ) =>
		{
			if ( e.GetCurrentPoint( this.scrollView ).Properties.IsHorizontalMouseWheel )
				this.handleTimestampWheel( e.GetCurrentPoint( this.scrollView ).Properties.MouseWheelDelta );
		} ), true );

		// Fills the header and rows from the initial model before observed updates start arriving.
		this.load( this.collaboration );
		this.controller.observe( this.assistantId, this.collaboration.id );
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		var contentWidth = this.view.width;
		this.namesLabel.pen = new Pen( Font.boldSystem( 21 * Units.S ), Theme.textAssistant, alignment: Alignment.center );
		this.statusLabel.pen = new Pen( Font.system( 12 * Units.S ), Theme.textSubtle, alignment: Alignment.center );
		this.stopButton.pen = new Pen( Font.system( 15 * Units.S ), Menu.destructiveColor, alignment: Alignment.center );
		this.stopButton.fillColor = Menu.destructiveColor.alpha( 0.15 );
		this.stopButton.radius = Units.s( 17 );

		this.participants.top( 0, this.safeAreaInsets.top + Units.s( 28 ), this.participants.fittingWidth, Units.s( 64 ) );
		this.namesLabel.top( 0, this.participants.bottomEdge + Units.s( 16 ), contentWidth - Units.s( 40 ),
			this.namesLabel.textHeight( contentWidth - Units.s( 40 ) ) );
		this.statusLabel.top( 0, this.namesLabel.bottomEdge + Units.s( 12 ), contentWidth - Units.s( 40 ), Units.s( 20 ) );
		this.stopButton.top( 0, this.statusLabel.bottomEdge + Units.s( 12 ), Units.s( 96 ), Units.s( 34 ) );

		// The scroll view starts 16 units below the Stop button, or below the status line when
		// Stop is hidden.
		var header = ( this.stopButton.isHidden ? this.statusLabel.bottomEdge : this.stopButton.bottomEdge )
			+ Units.s( 16 );
		this.scrollView.topLeft( 0, header, contentWidth, Math.Max( 0, this.view.height - header ) );

		// Measure and lay out the turns directly (no view lifecycle)
		var y = 0.0;

		for ( var i = 0; i < this.turnViews.Count; ++i )
		{
			var dateLabel = this.dateLabels[i];
			var turnView = this.turnViews[i];

			dateLabel.pen = new Pen( FontDaltalia.medium( 14 * Units.S ), Theme.textChatMeta, alignment: Alignment.center );
			// A hidden date label collapses to zero height with no gap, so the turn below sits 14
			// units under the previous turn when it shows its speaker and 4 units when it does
			// not.
			dateLabel.topLeft( Units.s( 16 ), i == 0 ? 0 : this.turnViews[i - 1].bottomEdge
					+ ( dateLabel.isHidden ? 0 : Units.s( 8 ) ), contentWidth - Units.s( 32 ),
				dateLabel.isHidden ? 0 : Units.s( 34 ) );
			turnView.topLeft( 0, dateLabel.bottomEdge
					+ ( !dateLabel.isHidden ? Units.s( 6 )
						: turnView.showsSpeaker ? Units.s( 14 ) : Units.s( 4 ) ),
				contentWidth, turnView.fittingHeight( contentWidth ) );
		}

		// y is the bottom of the last turn, or zero with no turns, and seeds the responder row and
		// the content height.
		y = this.turnViews.Count > 0 ? this.turnViews[^1].bottomEdge : 0;

		var responder = this.responder;

		if ( responder is not null )
		{
			var avatarY = y + ( this.turnViews.Count == 0 ? Units.s( 20 ) : Units.s( 14 ) );
			this.responderAvatar.topLeft( Units.s( 16 ), avatarY, Units.s( 20 ), Units.s( 20 ) );
			this.responderAvatar.cornerRadius = Units.s( 10 );
			this.responderAvatar.image = ParticipantCollaborationCell.avatarImage( responder, Units.s( 20 ) )!;
			this.responderBadge.place( this.responderAvatar.frame, responder );
			this.responderDots.color = Theme.textAssistant;
			this.responderDots.topLeft( Units.s( 16 ) + Units.s( 28 ), avatarY + Units.s( 7 ), Units.s( 34 ), Units.s( 7 ) );
			y = this.responderAvatar.bottomEdge;
		}

		this.scrollView.contentHeight = y + Units.s( 32 );

		// A fresh scroll view lays out before its height is known; scrolling
		// waits until it has a real height.
		if ( this.isOpening && this.scrollView.height > 0 )
		{
			// Start the conversation at its beginning, not at the bottom like
			// a live chat: opening a collaboration shows when it happened
			this.isOpening = false;
			// The scroll target is the opening turn's date label when that index is in range;
			// otherwise top is null and the offset clamps to the end of the content.
			var top = this.collaboration.openingTurn is { } opening && opening < this.dateLabels.Count
				? this.dateLabels[opening].topEdge : (double?)null;

			// The offset is clamped between zero and the largest scroll position, and is applied
			// asynchronously on the main queue.
			DispatchQueue.main.async( () =>
				this.scrollView.contentOffset = Math.Max( 0, Math.Min( top ?? double.MaxValue,
					this.scrollView.contentHeight - this.scrollView.height ) ) );
		}
		else if ( this.scrollsToEnd && this.scrollView.height > 0 )
		{
			// Cleared here so a later layout does not scroll again unless load sets it.
			this.scrollsToEnd = false;
			DispatchQueue.main.async( () => this.scrollView.contentOffset
				= Math.Max( 0, this.scrollView.contentHeight - this.scrollView.height ) );
		}
	}

	void fail()
	{
		// Shows Stop again when the collaboration still qualifies.
		this.isStopping = false;
		this.stopButton.isHidden = !this.canStop;
		new Alert( "Couldn’t stop the conversation".localized, "Try again in a moment.".localized ).addAction( "OK".localized ).present( this );
	}
}
