namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

/// <summary>
/// Screen for one call: swipeable Summary/Transcript/Details pages under a fixed header, with
/// recording playback, sharing, a live-call button and, for scheduled calls, an instruction field
/// that edits the schedule in place.
/// </summary>
public class CallViewController : DMViewController
{
	public override bool showsFringeOnTabSwitch => true;
	public override bool showsFringeOnPop => false;

	public enum Page { summary, transcript, details }

	public CallViewController() { }

	public readonly CallController controller = new();
	public readonly UnderView underView = new();
	public OverView? overView;
	public CallDelegate? call;
	public readonly AudioControls audioControls = new();
	public readonly AEButton takeOverButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
	private readonly PagingView scrollView = new();
	public readonly SummaryTableView summaryTableView = new();
	public readonly TranscriptTableView transcriptTableView = new();
	public readonly DetailsTableView detailsTableView = new();
	public readonly Label transcriptNothingLabel = new();
	public readonly Dictionary<Page, double> contentOffsets = new();
	private bool needsInitialScroll = true;
	public bool isArchiveReadOnly;
	public Page page;

	/// <summary>
	/// The schedule editor instruction field, wrapped in keyboard-avoidance machinery.
	/// Created lazily the first time this screen shows a scheduled call; the composer's send handler is
	/// wired to <see cref="sendScheduleInstruction"/> and the accessory stays hidden unless the call is scheduled.
	/// </summary>
	private KeyboardDanceController? scheduleEditorDance;

	/// <summary>True while an in-place schedule edit is in flight; blocks re-entrant sends.</summary>
	private bool isEditingSchedule;

	/// <summary>
	/// The assistant name returned by the most recent schedule edit. A successful edit can switch the
	/// associated assistant before the loaded call reflects it. Keyed on the assistant id so it is only
	/// used while the call still belongs to that assistant, and dropped otherwise.
	/// </summary>
	private (string assistantId, string name)? scheduleAssistantNameOverride;

	/// <summary>
	/// Name of the assistant the editor instruction goes to, for the placeholder prompt. The name the last edit
	/// returned wins while the call's assistant matches it.
	/// </summary>
	private string schedulingAssistantName
	{
		get
		{
			// Reading the name can clear a stale override, so this getter has a side effect.
			if (scheduleAssistantNameOverride is { } nameOverride)
			{
				if (call?.assistantId == nameOverride.assistantId)
					return nameOverride.name;
				scheduleAssistantNameOverride = null;
			}

			var assistantId = call?.assistantId;
			var name = assistantId == null ? "" : Observers.assistants.assistant(assistantId)?.name.Trim() ?? "";
			// Falls back to the default name when the call has no assistant, the assistant is
			// unknown, or its name is blank.
			return name.Length > 0 ? name : "Daltalia";
		}
	}

	/// <summary>
	/// Placeholder prompt for the schedule editor field, addressed to the scheduling assistant.
	/// </summary>
	private string scheduleEditorPlaceholder =>
		StringAcheron.format(StringAcheron.get_localized("Tell %@ what to change or remove"), schedulingAssistantName);

	public AETableView tableView(Page page) => page switch
	{
		Page.summary => summaryTableView,
		Page.transcript => transcriptTableView,
		_ => detailsTableView,
	};

	public AETableView currentTableView => tableView(page);

	private List<Page> pages
	{
		get
		{
			// Page order here drives both the pager layout and swipe indexing. Scheduled calls
			// have no transcript page and active calls no summary page, so any index into this
			// list must be re-derived after a status change.
			if (call.call_status == "scheduled")
				return [Page.summary, Page.details];
			if (Call.isActive(call))
				return [Page.transcript, Page.details];
			return [Page.summary, Page.transcript, Page.details];
		}
	}

	
	// MARK: Update
	
	
	public void updateCall(CallDelegate call, string? previousStatus = null)
	{
		// A status change is only detected when a previous status is passed in. The first load and
		// schedule-flow updates pass none, so they never rebuild the pager.
		var statusChanged = previousStatus != null && previousStatus != call.call_status;
		var isActive = Call.isActive(call);

		underView.load(call);

		var titleLabel = navigationItem.titleView as Label ?? new Label();
		titleLabel.text = call.resolvedName;
		titleLabel.pen = new Pen(FontDaltalia.book(16 * Units.S), Theme.textTitle);
		navigationItem.titleView = titleLabel;

		summaryTableView.load(call);
		transcriptTableView.load(call);
		// Active calls reload the Details list only on the first load or a status change.
		if (!isActive || statusChanged || previousStatus == null)
			detailsTableView.load(call);

		overView!.load(call);
		updateTranscriptEmptyState();
		updateNavBarButtons();
		refreshScheduleEditorPlaceholder();
		updateScheduleEditorVisibility();

		// The set of pages depends on status, so a stale pager would offer options that no longer
		// match. Saved offsets are cleared because they belonged to the old page layout.
		if (statusChanged)
		{
			// Rebuild the pager so it follows the newly available pages.
			rebuildOverView(call, page);
			contentOffsets.Clear();
			ViewAnimation.animate(0.3, view.setNeedsLayout);
		}

		// Add the audio controls once the call has a recording.
		if (CallDelegateCall.get_hasRecording(call) && audioControls.superview == null)
		{
			audioControls.@delegate = controller;
			view.addSubview(audioControls);
			controller.loadAudioMetadata();
			view.setNeedsLayout();
		}
	}

	public void loadCall(CallDelegate call)
	{
		this.call = call;
		overView = new OverView(call);

		navigationItem.title = null;
		controller.loadAudioMetadata();

		updateCall(call);

		// dropFirst skips the value already on screen from the call just loaded. A null update
		// leaves the screen as it is.
		Observers.calls.publisher(call.call_id).dropFirst().sink(scope, updatedCall =>
		{
			if (updatedCall == null)
				return;

			// The old status is read before this.call is replaced; otherwise updateCall would
			// never see a change.
			var oldStatus = this.call.call_status;
			this.call = updatedCall;
			updateCall(updatedCall, oldStatus);
			// A published update can replace the full record with a list row again, so the full
			// body is fetched again.
			loadFullCall();
		});

		loadFullCall();

		// Scheduled calls publish via the schedules flow: if the record this screen shows
		// is gone from the refreshed list, leave the screen.
		if (call.call_status == "scheduled")
			Observers.schedules.schedulesFlow.dropFirst().sink(scope, schedules =>
			{
				// Scheduled records arrive through the schedules list rather than the calls
				// publisher, so a missing entry means the schedule was removed.
				var updatedSchedule = schedules.FirstOrDefault(schedule => schedule.call_id == this.call.call_id);
				if (updatedSchedule == null)
				{
					navigationController?.popViewController();
					return;
				}
				this.call = updatedSchedule;
				updateCall(updatedSchedule);
			});
	}

	private void loadFullCall()
	{
		var callId = call.call_id;
		// Only list rows need the full body. Once a call is full, nothing is fetched.
		if (callId == null || !Observers.calls.isListRow(callId))
			return;
		Observers.calls.loadFull(callId, full =>
		{
			// Ignore: not present, switched calls, or still list-only (no body).
			if (full is { isListRow: false } && call.call_id == callId)
			{
				var oldStatus = call.call_status;
				call = full;
				updateCall(full, oldStatus);
			}
		});
	}

	/// <summary>
	/// Create the schedule editor instruction field lazily — wrapped in keyboard-avoidance
	/// (<see cref="KeyboardDanceController"/>) like composers — and point its send at
	/// <see cref="sendScheduleInstruction"/>. Its hosting accessory is kept hidden unless
	/// <see cref="updateScheduleEditorVisibility"/> sees a scheduled call. No-op once created.
	/// </summary>
	private void setupScheduleEditorIfNeeded()
	{
		if (call.call_status != "scheduled" || scheduleEditorDance != null)
			return;
		// The accessory factory reads the placeholder at creation time. Later name changes reach
		// it only through refreshScheduleEditorPlaceholder.
		var dance = new KeyboardDanceController(this, summaryTableView, () => new ComposerAccessoryView(scheduleEditorPlaceholder));
		scheduleEditorDance = dance;
		dance.setup();
		// Both the real and the fake accessory can send, so both get the handler. An accessory of
		// another type is skipped.
		foreach (var accessory in new KeyboardDanceAccessory[] { dance.realAccessory, dance.fakeAccessory }.OfType<ComposerAccessoryView>())
			accessory.onSend = sendScheduleInstruction;
	}

	private void sendScheduleInstruction(string instruction)
	{
		controller.onScheduleInstruction(instruction);
	}

	/// <summary>
	/// Start an in-place schedule edit, clearing the editor. Returns
	/// false — the caller keeps the instruction for retry — while one is already in flight.
	/// </summary>
	public bool beginScheduleEdit()
	{
		if (isEditingSchedule)
			return false;
		isEditingSchedule = true;
		clearScheduleEditor();
		return true;
	}

	/// <summary>
	/// Apply a successful in-place edit: remember the returned assistant name, refresh the
	/// editor's prompt and announce the status message.
	/// </summary>
	public void finishScheduleEdit(ScheduledCallEditResponse response)
	{
		isEditingSchedule = false;
		var name = response.assistantName?.Trim();
		if (name != null && name.Length > 0)
			scheduleAssistantNameOverride = (call!.assistantId!, name);
		refreshScheduleEditorPlaceholder();
		// Sent as a notification so screen readers announce the result. ImportantMostRecent
		// replaces any announcement still pending.
		if (response.message.Length > 0)
			Microsoft.UI.Xaml.Automation.Peers.FrameworkElementAutomationPeer
				.CreatePeerForElement(view)?
				.RaiseNotificationEvent(Microsoft.UI.Xaml.Automation.Peers.AutomationNotificationKind.ActionCompleted, Microsoft.UI.Xaml.Automation.Peers.AutomationNotificationProcessing.ImportantMostRecent, response.message, "scheduleEdit");
	}

	/// <summary>
	/// Report a failed edit and put the instruction back for retry.
	/// </summary>
	public void failScheduleEdit(string instruction)
	{
		isEditingSchedule = false;
		restoreScheduleEditor(instruction);
		new Alert(
			StringAcheron.get_localized("Couldn’t Update"),
			StringAcheron.get_localized("Something went wrong. Please try again."),
			Alert.Style.alert
		).addAction(StringAcheron.get_localized("OK"), Alert.ActionStyle.@default, null)
		.present(this);
	}

	/// <summary>Refresh the editor's prompt when the addressed assistant changes.</summary>
	private void refreshScheduleEditorPlaceholder()
	{
		if (scheduleEditorDance == null)
			return;
		var placeholder = scheduleEditorPlaceholder;
		foreach (var accessory in new KeyboardDanceAccessory[] { scheduleEditorDance.realAccessory, scheduleEditorDance.fakeAccessory }.OfType<ComposerAccessoryView>())
			accessory.keyboardField.placeholder = placeholder;
	}

	/// <summary>
	/// Show the editor accessory only while this call is scheduled. Re-evaluated on every
	/// <see cref="updateCall"/> so a call that is no longer "scheduled" hides it.
	/// </summary>
	private void updateScheduleEditorVisibility()
	{
		if (scheduleEditorDance == null)
			return;
		scheduleEditorDance.isAccessoryHidden = call.call_status != "scheduled";
		view.setNeedsLayout();
	}

	/// <summary>
	/// Empty both editor copies (real + fake) and reload the accessory.
	/// </summary>
	private void clearScheduleEditor()
	{
		if (scheduleEditorDance == null)
			return;
		scheduleEditorDance.realAccessory.danceField.text = "";
		scheduleEditorDance.fakeAccessory.danceField.text = "";
		scheduleEditorDance.reloadAccessory();
	}

	/// <summary>Put the instruction back when the edit failed and the editor is still empty.</summary>
	private void restoreScheduleEditor(string instruction)
	{
		// The instruction is not restored if the user typed something after the send cleared the
		// field, so new input is never overwritten.
		if (scheduleEditorDance == null || scheduleEditorDance.realAccessory.danceField.text.Length > 0
				|| scheduleEditorDance.fakeAccessory.danceField.text.Length > 0)
			return;
		scheduleEditorDance.realAccessory.danceField.text = instruction;
		scheduleEditorDance.fakeAccessory.danceField.text = instruction;
		scheduleEditorDance.reloadAccessory();
	}

	
	// MARK: Swapping
	

	/// <summary>
	/// Replace the pager with a new OverView for the call's current status, keeping the
	/// Details page selected when it was and picking the status's default page otherwise.
	/// </summary>
	private void rebuildOverView(CallDelegate call, Page? preservingPage = null)
	{
		overView.removeFromSuperview();
		overView = new OverView(call);
		overView.load(call);
		view.addSubview(overView);

		configureOverViewCallbacks();

		// Lifecycle may change which pages exist. Prefer the status's default page,
		// but keep a deliberately selected Details page.
		if (Call.isActive(call))
			page = preservingPage == Page.details ? Page.details : Page.transcript;
		else if (call.call_status == "scheduled")
			page = preservingPage == Page.details ? Page.details : Page.summary;
		else
			page = preservingPage ?? Page.summary;
		overView.radioControl.setSelectedOption(optionTitle(page));
	}

	private string optionTitle(Page page) => page switch
	{
		Page.summary => call.call_status == "scheduled" ? StringAcheron.get_localized("Task") : StringAcheron.get_localized("Summary"),
		Page.transcript => StringAcheron.get_localized("Transcript"),
		_ => StringAcheron.get_localized("Details"),
	};

	private void configureOverViewCallbacks()
	{
		overView!.underView = underView;
		overView.onAvatarTapped = navigateToContact;
		overView.radioControl.onSelectionChanged = handleRadioSelectionChanged;
	}

	private void handleRadioSelectionChanged(string option)
	{
		// Use the page that is currently displayed for scroll snapshot/layout.
		contentOffsets[page] = tableView(page).contentOffset;
		alignTableOffsetsWithCurrent();
		// Pages are matched by their localized option title, so optionTitle must stay unique per
		// page within one status, and an option not in the current page list is ignored.
		var nextIndex = pages.FindIndex(candidate => optionTitle(candidate) == option);
		if (nextIndex < 0)
			return;
		page = pages[nextIndex];
		ViewAnimation.animate(0.25, view.setNeedsLayout);
	}

	// Moves by `step` pages, clamped to the available ones, and selects the matching option.
	private void swipe(int step)
	{
		// Clamped so swiping past either end stays on the first or last page. With three pages on
		// Details, a step of +1 gives index 2 again, so the early return below fires and nothing
		// is reselected.
		var index = Math.Clamp(pages.IndexOf(page) + step, 0, pages.Count - 1);
		var option = optionTitle(pages[index]);
		if (pages[index] == page)
			return;
		overView!.radioControl.setSelectedOption(option);
		handleRadioSelectionChanged(option);
	}

	public void alignTableOffsetsWithCurrent()
	{
		foreach (var page in pages)
			set(page);
	}

	private void set(Page page) => tableView(page).setContentOffset(contentOffsets.GetValueOrDefault(page), false);


	
	// MARK: States
	
	
	public void updateTranscriptEmptyState()
	{
		// Scheduled calls and calls with a disconnection reason never show the empty-transcript
		// label.
		var isEmpty = transcriptTableView.isEmpty && call!.call_status != "scheduled" && string.IsNullOrEmpty(call.disconnection_reason);
		transcriptNothingLabel.isHidden = !isEmpty;
	}

	private void updateNavBarButtons()
	{
		var rightButtons = new List<BarButtonItem>();
		if (CallDelegateCall.get_hasTranscript(call))
		{
			var shareButton = new BarButtonItem(
				null,
				Image.named("Share")?.withRenderingMode(true),
				null,
				BarButtonItem.Style.plain,
				onShareTapped
			)
			{
				accessibilityLabel = StringAcheron.get_localized("Share"),
				tintColor = Theme.textTitle,
			};
			rightButtons.Add(shareButton);
		}

		takeOverButton.isHidden = !shouldShowTakeOverButton(call.call_status);
		navigationItem.rightBarButtonItems = rightButtons;
	}

	private void styleTakeOverButton()
	{
		takeOverButton.title = StringAcheron.get_localized("Manage");
		takeOverButton.fillColor = Theme.backControl;
		takeOverButton.tintColor = Theme.textTitle;
	}

	/// <summary>
	/// Case-insensitive match; a null status hides the button.
	/// </summary>
	private static bool shouldShowTakeOverButton(string? status) => status?.ToLowerInvariant() is "pending" or "ringing" or "ongoing";


	
	// MARK: Outsourced
	
	
	private void onShareTapped() => controller.onShareTapped();
	
	public void navigateToContact(string phoneKey)
	{
		if (Observers.contacts.contact(phoneKey) is not { } contact)
			return;
		navigationController?.pushViewController(new ContactDetailViewController(contact, !isArchiveReadOnly));
	}

	/// <summary>
	/// Present the live call screen for this call through the app's root shell.
	/// </summary>
	private void onLiveTapped()
	{
		if (call.call_id is not { } callId || Observers.calls.call(callId) is not { } rowModel)
			return;
		var body = rowModel.raw.body;
		// VoIP calls open in the shared VoIP context, and other calls open modally on their row
		// model.
		var context = ConversationStructCall.get_isInAppVoip(body)
			? LiveCallContext.voip
			: LiveCallContext.modal(rowModel);
		// In-app VoIP calls: remember the provider call SID in the room.
		if (ConversationStructCall.get_isInAppVoip(body))
			Observers.room.self_call_sid = body.provider?.callSid ?? "";
		Daltalia.rootShell?.presentLiveCall(context);
	}

	/// <summary>
	/// For swiping between sections.
	/// </summary>
	private sealed class PagingView : AEView
	{
		public readonly AEView contentView;
		public double contentOffsetX
		{
			get => storedContentOffsetX;
			set { storedContentOffsetX = value; setNeedsLayout(); }
		}
		public double contentWidth
		{
			get => storedContentWidth;
			set { storedContentWidth = value; setNeedsLayout(); }
		}
		public System.Action<int>? onSwipe;
		/// <summary>Horizontal wheel travel since the last swipe.</summary>
		private double swipeTravel;

		public PagingView()
		{
			contentView = new AEView { Background = null };
			Background = null;
			this.addSubview(contentView);
			// Horizontal wheel deltas (trackpad swipes) accumulate into page swipes.
			PointerWheelChanged += (_, e) =>
			{
				var props = e.GetCurrentPoint(this).Properties;
				// Vertical wheel events pass through so the tables still scroll.
				if (!props.IsHorizontalMouseWheel)
					return;
				swipeTravel += props.MouseWheelDelta;
				// 120 is one wheel notch. Deltas add up until a full notch in either direction,
				// then one page is swiped and the total restarts at zero.
				if (Math.Abs(swipeTravel) < 120)
					return;
				onSwipe?.Invoke(Math.Sign(swipeTravel));
				swipeTravel = 0;
				e.Handled = true;
			};
		}

		public override void layoutSubviews()
		{
			// The clip follows the current size so the pages beside the visible one stay hidden.
			Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, this.width, this.height) };
			ViewAnimation.animate(0.25, () => contentView.topLeft(-contentOffsetX, 0, contentWidth, this.height));
		}
		private double storedContentOffsetX;
		private double storedContentWidth;
	}

	public override void colorSubviews()
	{
		audioControls.colorSubviews();
		summaryTableView.colorSubviews();
		transcriptTableView.reloadData();
		detailsTableView.reloadData();
		if (navigationItem.titleView is Label navTitle)
			navTitle.pen = new Pen(FontDaltalia.book(16 * Units.S), Theme.textTitle);
		if (call != null)
			updateNavBarButtons();
		styleTakeOverButton();
		view.setNeedsLayout();
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		controller.vc = this;
		title = StringAcheron.get_localized("Call Details");

		summaryTableView.controller = controller;
		transcriptTableView.controller = controller;
		detailsTableView.controller = controller;

		// Load the call before wiring the radio control.
		loadCall(call);
		overView.load(call);

		view.addSubview(underView);
		scrollView.contentView.addSubview(summaryTableView);
		scrollView.contentView.addSubview(transcriptTableView);
		scrollView.contentView.addSubview(detailsTableView);
		scrollView.onSwipe = swipe;
		view.addSubview(scrollView);
		transcriptNothingLabel.text = StringAcheron.get_localized("No transcript available.");
		scrollView.contentView.addSubview(transcriptNothingLabel);
		view.addSubview(overView);

		// This is the first page of the pages list for both active and non-active calls.
		page = Call.isActive(call) ? Page.transcript : Page.summary;
		overView.radioControl.setSelectedOption(optionTitle(page));
		configureOverViewCallbacks();

		updateNavBarButtons();

		// Audio controls are added here when the call already has a recording.
		if (CallDelegateCall.get_hasRecording(call))
		{
			audioControls.@delegate = controller;
			view.addSubview(audioControls);
		}

		styleTakeOverButton();
		takeOverButton.addAction(onLiveTapped);
		takeOverButton.isHidden = !shouldShowTakeOverButton(call.call_status);
		view.addSubview(takeOverButton);

		// The schedule editor instruction field, wrapped in keyboard-avoidance (KeyboardDanceController),
		// accessory hidden for non-scheduled calls.
		setupScheduleEditorIfNeeded();
		updateScheduleEditorVisibility();
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		// Typography deferred from setupSubviews.
		transcriptNothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
		takeOverButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textTitle);

		var dh = Units.s(262);
		var navBottom = this.navBarHeight;

		var pages = this.pages;
		underView.topLeft(0, navBottom, view.width, dh, false);
		overView.topLeft(0, navBottom, view.width, dh, false);
		scrollView.topLeft(0, navBottom + dh, view.width, view.height - navBottom - dh, false);

		scrollView.contentWidth = scrollView.width * pages.Count;
		// An unknown page index maps to 0 and shows the first page. With three pages and a width
		// of 400, Details sits at offset 800.
		scrollView.contentOffsetX = Math.Max(0, pages.IndexOf(page)) * scrollView.width;

		audioControls.bottom(0, Units.s(-14), view.width - Units.s(24), Units.s(44), false);

		// Bottom inset: room for the schedule editor, the audio controls, or a small margin.
		var bottomInset = call.call_status == "scheduled"
			? ComposerAccessoryView.minHeight + Units.s(12)
			: CallDelegateCall.get_hasRecording(call)
				? view.height - audioControls.topEdge + Units.s(8)
				: Units.s(12);
		foreach (var page in new[] { Page.summary, Page.transcript, Page.details })
		{
			var table = tableView(page);
			var index = pages.IndexOf(page);
			// Pages not available in this status are collapsed to zero size rather than removed.
			if (index < 0)
				table.topLeft(0, 0, 0, 0, true);
			else
				table.topLeft(index * scrollView.width, 0, scrollView.width, scrollView.height, true);
			table.contentInsetTop = 0;
			table.contentInsetBottom = bottomInset;
		}

		// Every table starts at the top once. Later layouts keep the user's scroll.
		if (needsInitialScroll)
		{
			foreach (var tableView in new AETableView[] { summaryTableView, transcriptTableView, detailsTableView })
				tableView.setContentOffset(0, false);
			needsInitialScroll = false;
		}

		takeOverButton.bottom(0, Units.s(-16), view.width - Units.s(32), Units.s(40), false);
		takeOverButton.radius = Units.s(20);

		// Waits until the transcript has a width, because scrolling to the bottom before layout
		// uses the wrong row heights.
		if (transcriptTableView.needsScrollToBottom && transcriptTableView.width > 0)
		{
			transcriptTableView.needsScrollToBottom = false;
			transcriptTableView.reloadData();
			transcriptTableView.scrollToBottom();
		}

		// The label stays on the transcript page's column. When that page is absent it moves to
		// column 0, where the summary table covers it.
		var transcriptPageLeft = Math.Max(0, pages.IndexOf(Page.transcript)) * scrollView.width;
		transcriptNothingLabel.topLeft(
			transcriptPageLeft + Units.s(16),
			Units.s(16),
			scrollView.width - Units.s(32),
			Units.s(24),
			true
		);
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		scheduleEditorDance?.hostViewWillAppear();
	}

	public override void viewDidAppear(bool animated)
	{
		base.viewDidAppear(animated);
		scheduleEditorDance?.hostViewDidAppear();
	}

	public override void viewWillDisappear(bool animated)
	{
		base.viewWillDisappear(animated);
		scheduleEditorDance?.hostViewWillDisappear();
		// Hide the top fringe when the current list is scrolled near the top.
		if (currentTableView.contentOffset < Units.s(200))
			topFringeView.alpha = 0;
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
		scheduleEditorDance?.hostViewDidLayoutSubviews();
	}

	public override void teardown()
	{
		base.teardown();
		controller.teardown();
		transcriptTableView.teardown();
		// Only pause this screen's recording, leaving other players alone.
		if (controller.resolvedRecordingURL is { } recordingURL
				&& Observers.audioPlayback.playerState(recordingURL) is { isPlaying: true })
			Observers.audioPlayback.pause(recordingURL);
	}
}
