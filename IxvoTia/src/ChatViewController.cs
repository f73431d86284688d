/*
 * The chat screen controller connects the chat space, the composer accessories, the chat list and
 * the assistant header to a ChatController, whose back-reference is set in setupSubviews. User
 * actions flow from view callbacks into that controller, while observer flows (usage warnings,
 * replies, assistants) push state back into every accessory and trigger relayout. Welcome state
 * exists only as the welcome view's alpha, and greetings arrive asynchronously and are dropped if
 * the chat moved on meanwhile. layoutSubviews places the toolbar, header, chat and welcome view,
 * and layoutAll then reconciles chat insets and the scroll-to-bottom button against the composer
 * height.
 */
using Acheron;
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Automation;
using Windows.Foundation;
using Windows.System;
using Windows.UI;

namespace IxvoTia {

public partial class ChatViewController : DanceViewController, ChatTableViewDelegate {

	/// <summary>
	/// Receives user actions; its vc is assigned in setupSubviews, so anything it calls back on
	/// this controller needs setup to have run first.
	/// </summary>
	public readonly ChatController controller = new ChatController();
	public bool usesDesktopSidebar;
	/// <summary>
	/// A change only marks the view for layout; the width reaches the chat through layoutChat in
	/// layoutSubviews. Setting the same value, including null to null, does nothing.
	/// </summary>
	public double? rowWidth {
		get => _rowWidth;
		set {
			if (_rowWidth == value) return;
			_rowWidth = value;
			view.setNeedsLayout();
		}
	}
	double? _rowWidth;

	public override bool showsFringeOnTabSwitch => true;

	public bool isChatListOpen { get; private set; }

	/// <summary>
	/// Unlike rowWidth, a change relayouts at once, because chatTopInset and the toolbar offset
	/// both derive from it.
	/// </summary>
	public double safeTopHeight {
		get => _safeTopHeight;
		set {
			if (_safeTopHeight == value) return;
			_safeTopHeight = value;
			layoutAll();
		}
	}
	double _safeTopHeight = Screen.safeTop;

	/// <summary>
	/// Built fresh on each read; used to animate insets when the header height changes.
	/// </summary>
	static ChatAnimation defaultChatAnimation => new ChatAnimation(0.25, ChatAnimation.Curve.easeInOut);

	public readonly ChatListViewController chatListVC = new ChatListViewController();

	public readonly AEView frontView = new AEView { Background = null };
	readonly ColorView toolbarBackgroundView = new ColorView(ColorAcheron.clear);
	readonly AEView toolbar = new AEView { Background = null };

	public readonly AEButton desktopCallButton = AEButtonMitra.mitraGlass();
	readonly ColorView desktopHeaderSeparator = new ColorView(ColorAcheron.clear);
	readonly DesktopComposerFade desktopComposerFade = new DesktopComposerFade();
	public readonly BarButtonItem chatListButton;

	public readonly DaltaliaView daltaliaView = new DaltaliaView();

	/// <summary>
	/// The button's closure captures the instance field controller, which a field initializer
	/// cannot reference, so it is built here.
	/// </summary>
	public ChatViewController() {
		chatListButton = new BarButtonItem(null, Image.named("ArrowLeft"), null, BarButtonItem.Style.plain, () => {
			controller.onChatListTapped();
		});
	}

	/// <summary>
	/// Marks the current assistant read only when the chat is visible in the root shell, the chat
	/// list is closed, the chat is at the bottom, the app is active and there is something unread.
	/// atBottom lets a caller supply the position from before a change, as onMessagesChanged does
	/// with wasAtBottom; otherwise the live chat position is used.
	/// </summary>
	public void markVisibleMessagesAsRead(bool? atBottom = null) {
		// A null root shell yields null, which is not true, so it returns.
		if (Daltalia.rootShell?.isChatVisible != true || isChatListOpen) return;
		if (!(atBottom ?? chatSpace.isAtBottom)) return;
		if (ApplicationLifecycle.applicationState != Acheron.ApplicationState.active) return;

		var assistantId = chatSpace.currentAssistantId;
		if (assistantId == null || !Observers.assistants.hasUnread(assistantId)) return;

		Observers.assistants.markAsRead(assistantId);
	}

	public readonly WelcomeView welcomeView = new WelcomeView();
	public readonly ChatSpace chatSpace = new ChatSpace();

	public bool isBigEnough => chatSpace.isBigEnough;
	public bool isScrolledToBottom => chatSpace.isAtBottom;

	readonly ScrollToBottomButton scrollToBottomButton = new ScrollToBottomButton();
	/// <summary>
	/// Last alpha the button was animated toward, so repeated scroll events do not restart the same
	/// animation; 0 matches the alpha set in setupSubviews.
	/// </summary>
	double scrollToBottomButtonTarget;

	/// <summary>
	/// Forces the accessory to lay out so the composer field frame is current, then maps it into
	/// frontView coordinates. The fade runs from the field's vertical middle to the bottom: with
	/// frontView height 800 and the field at Y 700 and height 40, the fade is 800 - 720 = 80 high.
	/// The 32-point button sits 48 scaled points above the field top.
	/// </summary>
	void layoutScrollToBottomButton() {
		realAccessoryView.layoutIfNeeded();
		var field = realAccessoryView.mitraField;
		var topLeft = field.convert(new Rect(0, 0, field.width, field.height), frontView);
		desktopComposerFade.bottom(
			dx: 0,
			dy: 0,
			width: frontView.width,
			height: frontView.height - (topLeft.Y + (topLeft.Height / 2.0))
		);
		scrollToBottomButton.top(
			dx: 0.0,
			dy: topLeft.Y - 48.0.s(),
			width: 32.0.s(),
			height: 32.0.s()
		);

		// The button shows only when content overflows, the chat is not at the bottom and no
		// welcome screen is up.
		var alpha = isBigEnough && !isScrolledToBottom && !isInWelcomeState ? 1.0 : 0;
		if (scrollToBottomButtonTarget == alpha) return;
		scrollToBottomButtonTarget = alpha;

		ViewAnimation.animate(0.2, () => {
			scrollToBottomButton.alpha = alpha;
		});
	}

	/// <summary>
	/// Insets are reapplied only when the bottom drifts by more than one point or the top differs
	/// at all; a bottom inset of 100 against an accessory height of 100.6 sends no command.
	/// </summary>
	public override void layoutAll() {
		base.layoutAll();
		var bottom = accessoryHeight;
		if (Math.Abs(chatSpace.contentInset.bottom - bottom) > 1 || chatSpace.contentInset.top != chatTopInset) {
			applyChatInsets(bottom);
		}
		layoutScrollToBottomButton();
	}

	/// <summary>
	/// Header bottom plus 10 scaled points under the safe area, and 16 more with the desktop
	/// sidebar; with safe top 0, header offset 60, scale 1 and the sidebar, this is 86.
	/// </summary>
	double chatTopInset => safeTopHeight + daltaliaView.headerBottomOffset + 10.0.s() + (usesDesktopSidebar ? 16.0.s() : 0);

	/// <summary>
	/// The bottom comes from the caller, while the top is always recomputed from chatTopInset.
	/// </summary>
	void applyChatInsets(double bottom, ChatAnimation animation = null) {
		chatSpace.apply([ChatCommand.setInsets(
			chatTopInset,
			bottom,
			animation,
			true
		)]);
	}

	/// <summary>
	/// Fills the space between the toolbar and the composer, relying on screenHeight stored earlier
	/// in layoutSubviews.
	/// </summary>
	void layoutWelcomeView() {
		welcomeView.greetingAnchor = 0.45;
		welcomeView.topLeft(
			dx: 0.0,
			dy: toolbar.bottomEdge,
			width: view.width,
			height: screenHeight - accessoryHeight - toolbar.bottomEdge
		);
	}

	/// <summary>
	/// Returns silently when there is no current assistant or the assistant store does not know it.
	/// </summary>
	void presentAssistantDetail() {
		var assistantId = chatSpace.currentAssistantId;
		if (assistantId == null || Observers.assistants.assistant(assistantId) == null) return;
		var nav = new AENavigationController(new AssistantDetailViewController(assistantId));
		nav.modalPresentationStyle = ModalPresentationStyle.popover;
		nav.preferredContentSize = new Size(640.0.s(), 700.0.s());
		present(nav);
	}

	/// <summary>
	/// A single call opens directly; zero or several calls switch the shell to the activity
	/// section.
	/// </summary>
	public void showActiveCallsPopup(List<Call> calls) {
		if (calls.Count == 1) {
			controller.onActiveCallTapped(calls[0]);
		} else {
			Daltalia.rootShell?.activate(ShellSection.activity);
		}
	}

	public string popupAssistantName {
		get {
			var assistantId = chatSpace.currentAssistantId;
			var name = MitraWebPresenter.assistantName(assistantId);
			return name ?? "Daltalia".localized;
		}
	}

	/// <summary>
	/// Known speech errors are recognised by comparing description strings; any other message is
	/// shown verbatim.
	/// </summary>
	public void showRecordingError(string errorMessage) {
		string message;
		if (errorMessage == SpeechError.unavailable.errorDescription) {
			message = "%1$@ couldn't start dictation right now. This usually happens when the microphone or audio session is busy, like during a phone call. Please try again in a moment.".localized.format(popupAssistantName);
		} else if (errorMessage == SpeechError.modelUnavailable.errorDescription) {
			message = "%1$@ couldn't start dictation for the selected language right now. Try switching your microphone language or try again later.".localized.format(popupAssistantName);
		} else {
			message = errorMessage;
		}
		new Alert("Couldn't Start Dictation".localized, message)	
			.addAction("OK".localized)
			.present(this);
	}

	/// <summary>
	/// Skipped while another view controller is presented, so alerts do not stack.
	/// </summary>
	public void showServerError() {
		if (presentedViewController != null) return;
		new Alert("Server Error".localized, "Please try again later.".localized)
			.addAction("OK".localized)
			.present(this);
	}

	/// <summary>
	/// The retry uses the assistant id captured here, which may no longer be the open chat when
	/// tapped.
	/// </summary>
	public void showUndeliveredMessage(string assistantId) {
		if (presentedViewController != null) return;
		new Alert(null, "Daltalia couldn't send your message. Please try again.".localized)
			.addAction("Cancel".localized, Alert.ActionStyle.cancel)
			.addAction("Try Again".localized, Alert.ActionStyle.@default, () => Postman.retryUndeliveredTurn(assistantId))
			.present(this);
	}

	/// <summary>
	/// Always removes any existing picker first, then stops if there are no contacts or the @ that
	/// started the query is gone. One picker view is reused across calls, and a zero fitting height
	/// leaves it detached with the flag cleared.
	/// </summary>
	public void showContactMentionsView(List<Contact> contacts) {
		hideContactMentionsView();
		if (contacts.Count == 0 || !isAtInPlay) return;
		isMentionsShowing = true;
		var view = contactMentionPickerView ?? new ContactMentionPickerView();
		contactMentionPickerView = view;
		view.contacts = contacts;
		view.onSelect = contact => controller.insertContactMention(contact);

		// refresh the fitting height
		var height = view.fittingHeight(frontView.width);
		if (height <= 0) {
			isMentionsShowing = false;
			return;
		}

		frontView.addSubview(view);
		layoutContactMentionPickerFrameIfNeeded();
	}

	/// <summary>
	/// Runs only while the picker is showing, attached and non-empty; it is pinned to frontView's
	/// bottom, raised by the accessory height less 8 scaled points.
	/// </summary>
	void layoutContactMentionPickerFrameIfNeeded() {
		if (!isMentionsShowing || contactMentionPickerView is not { } view || view.superview == null || view.contacts.Count == 0) return;

		view.bottom(
			dx: 0,
			dy: -accessoryHeight + 8.0.s(),
			width: frontView.width,
			height: view.fittingHeight(frontView.width)
		);
	}

	/// <summary>
	/// Leaves isAtInPlay untouched, so the next edit containing @ can reopen the picker.
	/// </summary>
	public void hideContactMentionsView() {
		contactMentionPickerView?.removeFromSuperview();
		isMentionsShowing = false;
	}

	ContactMentionPickerView contactMentionPickerView;

	public void presentAttachmentPicker() {
		controller.onAttachFilesTapped();
	}

	public bool hasReply => Observers.replies.replyingTo != null;

	/// <summary>
	/// Reply state lives in the shared replies observer; the replyingToFlow sink in setupSubviews
	/// updates accessories and layout.
	/// </summary>
	public void dismissReply() {
		Observers.replies.replyingTo = null;
		programmaticallyInvoke();
	}

	public void onReplyStarted(Message message) {
		Observers.replies.replyingTo = message;
		programmaticallyInvoke();
	}

	public System.Action onScrolledToBottom;

	/// <summary>
	/// Focuses chat-list search only when opening; in both directions it marks the current
	/// assistant read.
	/// </summary>
	public void slide(bool open) {
		if (open) {
			chatListVC.focusSearch();
		}

		var assistantId = Daltalia.currentAssistantId;
		if (assistantId != null) {
			Observers.assistants.markAsRead(assistantId);
		}
	}

	/// <summary>
	/// Assistant for which composerHasHistory was last computed, so history is recounted only on an
	/// assistant change.
	/// </summary>
	string composerAssistantId;
	bool composerHasHistory;
	/// <summary>
	/// Assistant whose greeting was already requested; cleared by hideWelcomeState and
	/// animateWelcomeToChat so the next welcome fetches again.
	/// </summary>
	string greetingAssistantId;

	/// <summary>
	/// Anything that changes the welcome view's alpha also changes this state.
	/// </summary>
	public bool isInWelcomeState => welcomeView.alpha > 0;

	/// <summary>
	/// Hides chat content behind the welcome view; callers pass an empty greeting while the real
	/// one is fetched.
	/// </summary>
	public void showWelcomeState(string greeting) {
		welcomeView.configure(greeting);
		welcomeView.alpha = 1;
		chatSpace.apply([ChatCommand.setHidden(true)]);
		layoutScrollToBottomButton();
	}

	/// <summary>
	/// Clears greetingAssistantId even when already hidden, and restores the greeting label for the
	/// next showing.
	/// </summary>
	public void hideWelcomeState() {
		greetingAssistantId = null;
		if (welcomeView.alpha <= 0) return;
		welcomeView.alpha = 0;
		chatSpace.apply([ChatCommand.setHidden(false)]);
		welcomeView.greetingLabel.alpha = 1;
	}

	/// <summary>
	/// Sidebar selection is refreshed only in desktop layout; the header is loaded with null when
	/// no assistant is set.
	/// </summary>
	public void refreshAssistantHeader() {
		if (usesDesktopSidebar) {
			chatListVC.refreshSelection();
		}
		var assistantId = chatSpace.currentAssistantId;
		daltaliaView.load(assistantId != null ? Observers.assistants.assistant(assistantId) : null);
	}

	/// <summary>
	/// A null id falls back to the receptionist, and with none the call does nothing. History
	/// counts when stats report messages or trailing messages exist, and an explicit hasHistory
	/// overrides the cache: a new assistant with no messages reads "Chat with X", and a later call
	/// with hasHistory true turns it into "Reply to X". An empty or null name falls back to the
	/// localized app name.
	/// </summary>
	public void refreshComposerPlaceholder(string assistantId, bool? hasHistory = null) {
		assistantId ??= Observers.assistants.receptionistId;
		if (assistantId == null) return;

		if (composerAssistantId != assistantId) {
			composerAssistantId = assistantId;
			var stats = Observers.messages.stats(assistantId);
			composerHasHistory = (stats?.messageCount ?? 0) > 0 || Observers.messages.trailing(assistantId).Count > 0;
		}
		if (hasHistory is { } hasHistoryValue)
			composerHasHistory = hasHistoryValue;

		var assistant = Observers.assistants.assistant(assistantId);
		var name = assistant?.name;
		var placeholder = name is { Length: > 0 } ? name : "Daltalia".localized;
		var fullPlaceholder = (composerHasHistory ? "Reply to %@".localized : "Chat with %@".localized).format(placeholder);

		foreach (var accessory in accessories) {
			accessory.mitraField.placeholder = fullPlaceholder;
		}
	}

	/// <summary>
	/// Sets the global selection and composer first; the chat space and header change only if the
	/// assistant actually differs.
	/// </summary>
	void selectAssistant(string assistantId) {
		Daltalia.currentAssistantId = assistantId;
		refreshComposerPlaceholder(assistantId);
		hideWelcomeState();
		if (assistantId != chatSpace.currentAssistantId) {
			chatSpace.apply([ChatCommand.setAssistant(assistantId)]);
			refreshAssistantHeader();
		}
		Observers.assistants.markAsRead(assistantId, true);
	}

	/// <summary>
	/// Requests at most one greeting per assistant until greetingAssistantId is cleared. A pending
	/// first text for the receptionist consumes that flag and starts the first text through the API
	/// instead of showing a welcome.
	/// </summary>
	void presentGreeting(string assistantId) {
		if (greetingAssistantId == assistantId) return;

		if (Observers.userDefaults.pendingFirstText && assistantId != null && assistantId == Observers.assistants.receptionistId) {
			Observers.userDefaults.pendingFirstText = false;
			greetingAssistantId = assistantId;
			DaltaliaAPI.startFirstText(assistantId);
			return;
		}

		greetingAssistantId = assistantId;
		showWelcomeState("");
		// The label stays hidden until the fetched greeting fades it in.
		welcomeView.greetingLabel.alpha = 0;
		PrintGreeting();
		// Failures fall back to a localized greeting, so no exception leaves this async void.
		async void PrintGreeting() {
			var greeting = "";
			try {
				greeting = await DaltaliaAPI.generateWelcomeMessage();
			} catch (Exception) {
				greeting = "How can I help?".localized;
			}
			// Drops the greeting if the chat switched assistant or left the welcome state during
			// the fetch.
			if (chatSpace.currentAssistantId != assistantId || !isInWelcomeState) return;
			welcomeView.configure(greeting);
			ViewAnimation.animate(0.3, () => {
				welcomeView.greetingLabel.alpha = 1;
			});
		}
	}

	/// <summary>
	/// Readies the chat hidden-to-visible at alpha 0, scrolled to the bottom without animation, and
	/// forces layout so the 0.25 s crossfade starts from final positions. The greeting label is
	/// restored only in the completion block, after the welcome view has faded out.
	/// </summary>
	public void animateWelcomeToChat() {
		if (!isInWelcomeState) return;
		greetingAssistantId = null;
		chatSpace.apply([ChatCommand.refreshAppearance, ChatCommand.setHidden(false), ChatCommand.setAlpha(0), ChatCommand.scrollToBottom(false, null)]);
		chatSpace.layoutIfNeeded();
		ViewAnimation.animate(
			0.25,
			() => {
				welcomeView.alpha = 0;
				chatSpace.apply([ChatCommand.setAlpha(1)]);
			},
			() => {
				welcomeView.greetingLabel.alpha = 1;
			}
		);
	}

	/// <summary>
	/// Subview order sets stacking: welcome view, chat, fade, composer, scroll button, then fringe,
	/// toolbar background and toolbar on top, which layoutChatFringe reasserts later.
	/// </summary>
	public override void setupSubviews() {
		base.setupSubviews();

		controller.vc = this;

		desktopCallButton.image = ImageDaltalia.daltalia("phone.fill");
		AutomationProperties.SetName(desktopCallButton, "Start live call".localized);
		desktopCallButton.addAction(presentCallMenu);
		toolbar.addSubview(desktopCallButton);

		view.backgroundColor = Theme.backMain;
		frontView.backgroundColor = Theme.backMain;

		daltaliaView.onActiveCallTapped = () => controller.onActiveCallsTapped();

		welcomeView.alpha = 0;
		frontView.addSubview(welcomeView);

		// This controller receives the chat's scroll callbacks through ChatTableViewDelegate.
		chatSpace.setDelegate(this);
		chatSpace.addChat(frontView);
		frontView.addSubview(desktopComposerFade);

		chatSpace.onReplyToMessage = message => {
			controller.onReply(message);
		};

		chatSpace.onTapback = (message, bubble, items) => {
			TapbackPicker.present(message.tapback, items, bubble, view, tapback => {
				controller.onTapback(tapback, message);
			});
		};

		chatSpace.onCopyMessage = message => {
			Pasteboard.general.@string = message.raw.message;
		};

		chatSpace.onContextMenuForMessage = message => {
			controller.onContextMenu(message);
		};

		chatSpace.onCollaborationTapped = collaboration => {
			var assistantId = chatSpace.currentAssistantId;
			if (assistantId == null) return;
			var nav = new AENavigationController(new CollaborationViewController(collaboration, assistantId));
			nav.modalPresentationStyle = ModalPresentationStyle.popover;
			nav.preferredContentSize = new Size(640.0.s(), 700.0.s());
			present(nav);
		};

		chatSpace.onCallTapped = callId => {
			var call = Observers.calls.call(callId);
			if (call != null) {
				controller.onActiveCallTapped(call);
			}
		};

		// With no assistant the selection is cleared and nothing else happens. Non-browser actions
		// are resolved in the chat before the controller handles them, while browser actions stay
		// unresolved.
		chatSpace.onCardAction = selection => {
			var assistantId = chatSpace.currentAssistantId;
			if (assistantId == null) {
				chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId)]);
				return;
			}
			if (selection.kind != "browser") {
				chatSpace.apply([ChatCommand.resolveCard(selection.cardId, selection.actionId)]);
			}
			controller.handleCardAction(selection, assistantId);
		};

		// Forwards the pre-change bottom state to markVisibleMessagesAsRead.
		chatSpace.onMessagesChanged = wasAtBottom => {
			markVisibleMessagesAsRead(wasAtBottom);
			Observers.usageWarning.refresh(10);
		};

		// Ignored without an assistant. Leaving welcome hides it; a supplied greeting is shown
		// directly; otherwise one is fetched.
		chatSpace.onWelcomeStateChange = (isWelcome, greeting) => {
			if (chatSpace.currentAssistantId == null) return;
			refreshComposerPlaceholder(chatSpace.currentAssistantId, !isWelcome);
			if (!isWelcome) {
				hideWelcomeState();
			} else if (greeting != null) {
				showWelcomeState(greeting);
			} else {
				presentGreeting(chatSpace.currentAssistantId);
			}
		};

		chatSpace.onServerError = showServerError;

		frontView.addSubview(realAccessoryView);
		chatListVC.onClose = () => slide(false);
		chatListVC.onAssistantSelected = assistant => {
			selectAssistant(assistant.id);
			slide(false);
		};
		// The fetched greeting applies only while the chat still has no assistant, meaning the
		// draft thread is still open.
		chatListVC.onNewChat = () => {
			controller.enterDraftThread();
			showWelcomeState("");
			welcomeView.greetingLabel.alpha = 0;
			slide(false);
			PrintGreeting();

			async void PrintGreeting() {
				var greeting = "";
				try {
					greeting = await DaltaliaAPI.generateWelcomeMessage();
				} catch (Exception) {
					greeting = "How can I help?".localized;
				}
				if (chatSpace.currentAssistantId != null) return;
				welcomeView.configure(greeting);
				ViewAnimation.animate(0.3, () => {
					welcomeView.greetingLabel.alpha = 1;
				});
			}
		};

		view.addSubview(frontView);

		// Every accessory is wired the same way; textViewDidChange keeps their texts in sync.
		foreach (var accessory in accessories) {
			accessory.mitraField.textView.onChange = _ => {
				textViewDidChange(accessory);
			};
			accessory.mitraField.onSendTapped = () => {	
				controller.onSendTapped();
			};
			accessory.mitraField.onRecordTapped = () => {
				controller.onRecordTapped();
			};
			accessory.onAttachTapped = presentAttachmentPicker;
			accessory.onCancelDictation = () => controller.onCancelTapped();
			accessory.onCancelReply = dismissReply;
			accessory.mitraField.attachmentsView.onAttachmentRemoved = attachment => controller.onAttachmentRemoved(attachment);
			accessory.onUsageWarningAction = onUsageWarningAction;
			accessory.onUsageWarningClose = () => Observers.usageWarning.dismiss();
		}

		// A warning or its removal can change the composer height, so the accessory is reloaded
		// and insets recomputed.
		Observers.usageWarning.warningFlow.sink(scope, warning => {
			var title = warning == null ? null : usageWarningActionTitle(warning);
			foreach (var accessory in accessories) {
				accessory.setUsageWarning(warning, title);
			}
			reloadAccessory();
			layoutAll();
		});

		NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ => {
			Observers.usageWarning.refresh(60);
		});

		Observers.replies.replyingToFlow.sink(scope, message => {
			foreach (var accessory in accessories) {
				accessory.setReply(message);
			}
			reloadAccessory();
			layoutAll();
		});

		// Refreshes for the assistant the placeholder was built for, else the current one.
		Observers.assistants.assistantsFlow.sink(scope, _ => {
			refreshAssistantHeader();
			refreshComposerPlaceholder(composerAssistantId ?? chatSpace.currentAssistantId);
		});

		daltaliaView.onNameTapped = presentAssistantDetail;
		// Header height feeds both the fringe and the top inset, so both update, keeping the
		// current bottom inset.
		daltaliaView.onHeaderHeightChanged = () => {
			layoutChatFringe();
			applyChatInsets(chatSpace.contentInset.bottom, defaultChatAnimation);
		};
		// At setup, applies animated insets when the header already shows an active call.
		if (daltaliaView.isPresentingActiveCall) {
			applyChatInsets(chatSpace.contentInset.bottom, defaultChatAnimation);
		}

		// Scroll to bottom button
		scrollToBottomButton.alpha = 0;
		frontView.addSubview(scrollToBottomButton);
		scrollToBottomButton.button.addAction(() => {
			chatSpace.apply([ChatCommand.scrollToBottom(true, null)]);
		});

		// Added last so they sit above the chat and welcome view.
		frontView.addSubview(topFringeView);
		frontView.addSubview(toolbarBackgroundView);
		toolbarBackgroundView.addSubview(desktopHeaderSeparator);
		frontView.addSubview(toolbar);
		toolbar.addSubview(daltaliaView);
	}

	public override void colorSubviews() {
		base.colorSubviews();
		daltaliaView.colorSubviews();
		welcomeView.colorSubviews();
		scrollToBottomButton.colorSubviews();
		toolbarBackgroundView.backgroundColor = Theme.backMain;
		desktopHeaderSeparator.backgroundColor = Theme.separator;
		desktopComposerFade.colorSubviews();
		desktopCallButton.fillColor = Theme.backPopup;
		desktopCallButton.tintColor = Theme.textTitle;
		desktopCallButton.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Theme.separator);
		foreach (var accessory in accessories) {
			accessory.updateAppearance();
		}
	}

	/// <summary>
	/// frontView is sized before the base layout, and screenHeight is stored for layoutWelcomeView.
	/// With no safe area, the toolbar drops 16 scaled points. In sidebar layout the toolbar
	/// background extends to the header bottom plus 10, the same basis chatTopInset uses.
	/// </summary>
	public override void layoutSubviews() {
		frontView.topLeft(width: view.width, height: view.height);
		base.layoutSubviews();
		screenHeight = view.height;

		toolbar.top(
			dx: 0.0,
			dy: safeTopHeight + (safeTopHeight == 0 ? 16.0.s() : 0),
			width: view.width,
			height: 44.0.s()
		);
		desktopCallButton.right(-12.0.s(), 0, 48.0.s(), 36.0.s());
		desktopCallButton.radius = 10.0.s();
		desktopCallButton.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(10.0.s());
		desktopCallButton.BorderThickness = new Microsoft.UI.Xaml.Thickness(0.5.s());
		desktopCallButton.imageSize = 15.0.s();
		daltaliaView.top(
			dx: 0.0,
			dy: 2.0.s(),
			width: view.width,
			height: 108.0.s()
		);
		toolbarBackgroundView.topLeft(
			width: view.width,
			height: usesDesktopSidebar ? toolbar.topEdge + daltaliaView.headerBottomOffset + 10.0.s() : toolbar.bottomEdge
		);
		desktopHeaderSeparator.bottom(
			dx: 0,
			dy: 0,
			width: view.width,
			height: 0.5.s()
		);

		// The chat is laid out before the welcome view, picker and fringe, which stack over it.
		chatSpace.layoutChat(view.width, view.height, rowWidth);
		layoutWelcomeView();
		layoutContactMentionPickerFrameIfNeeded();
		layoutChatFringe();
	}

	/// <summary>
	/// Re-raises the fringe, toolbar background and toolbar on every call; the fringe reaches 14
	/// scaled points below the header, 4 past the chat's top inset margin.
	/// </summary>
	void layoutChatFringe() {
		frontView.bringSubviewToFront(topFringeView);
		frontView.bringSubviewToFront(toolbarBackgroundView);
		frontView.bringSubviewToFront(toolbar);
		topFringeView.top(
			dx: 0.0,
			dy: 0.0,
			width: view.width,
			height: toolbar.topEdge + daltaliaView.headerBottomOffset + 14.0.s()
		);
	}

	/// <summary>
	/// Each prompt helper checks its own conditions; the referral welcome is skipped if the email
	/// sheet was presented first.
	/// </summary>
	public override void viewDidAppear(bool animated) {
		base.viewDidAppear(animated);

		onScrolledToBottom?.Invoke();
		var assistantId = Daltalia.currentAssistantId;
		if (assistantId != null) {
			Observers.assistants.markAsRead(assistantId);
		}

		showMissingEmailIfNeeded();
		showReferralWelcomeIfNeeded();
		showHeardAboutIfNeeded();
		Observers.usageWarning.refresh();
	}

	/// <summary>
	/// Chooses the label from the same branches onUsageWarningAction follows: non-chat warnings,
	/// then free resets (null counts as 0), then subscription status.
	/// </summary>
	string usageWarningActionTitle(UsageWarning warning) {
		if (!warning.isChat) {
			return "Get More Time".localized;
		}
		if ((warning.resets ?? 0) > 0) {
			return "Use Free Reset".localized;
		}
		if (!Observers.appStore.isPaidSubscriber) {
			return "Upgrade".localized;
		}
		return "Buy Credits".localized;
	}

	/// <summary>
	/// Reads the warning current at tap time, not the one the title was built from. Non-chat
	/// warnings lead to a top-up for subscribers and to the paywall otherwise.
	/// </summary>
	void onUsageWarningAction() {
		var warning = Observers.usageWarning.warning;
		if (warning == null) return;

		if (!warning.isChat) {
			if (Observers.appStore.isPaidSubscriber) {
				controller.presentCreditTopUp();
			} else {
				presentUpgrade();
			}
			return;
		}

		if ((warning.resets ?? 0) > 0) {
			new Alert("Use a Free Reset?".localized, "Your chat usage goes back to full for the rest of this week.".localized)
				.addAction("Cancel".localized, Alert.ActionStyle.cancel)
				.addAction("Use Reset".localized, Alert.ActionStyle.@default, useUsageReset)
				.present(this);
		} else if (!Observers.appStore.isPaidSubscriber) {
			presentUpgrade();
		} else {
			UsageAlert.presentBuyCredits(this, () => {
				new Alert(null, "Something went wrong. Please try again.".localized)
					.addAction("OK".localized)
					.present(this);
			});
		}
	}

	/// <summary>
	/// A thrown error counts as failure; the warning is refreshed either way before any alert.
	/// </summary>
	async void useUsageReset() {
		bool success;
		try {
			success = await StripeBilling.useUsageReset();
		} catch (Exception) {
			success = false;
		}
		Observers.usageWarning.refresh();
		if (!success) {
			new Alert(null, "Something went wrong. Please try again.".localized)
				.addAction("OK".localized)
				.present(this);
		}
	}

	/// <summary>
	/// The paywall is flagged as out of credits when the balance is zero or negative.
	/// </summary>
	internal void presentUpgrade() {
		var vc = new PaywallViewController {
			outOfCredits = Observers.user.creditsLeft <= 0,
			modalPresentationStyle = ModalPresentationStyle.overFullScreen
		};
		vc.show(this);
	}

	void showMissingEmailIfNeeded() {
		if (Observers.user.user == null) return;
		EmailVerificationSheetViewController.presentIfNeeded(this);
	}

	/// <summary>
	/// The flag is set before presenting, so the question is asked at most once; it waits until the
	/// user record loads.
	/// </summary>
	void showHeardAboutIfNeeded() {
		if (Observers.userDefaults.hasPromptedHeardAbout) return;
		if (Observers.user.user == null) return; // wait until we load the user
		if (Observers.user.acquisitionSource != null) return; // already answered
		Observers.userDefaults.hasPromptedHeardAbout = true;
		HeardAboutSheetViewController.presentIfUnanswered(this);
	}

	/// <summary>
	/// Does nothing while something is presented, leaving both flags pending for the next
	/// appearance. Both flags are cleared before presenting, and partner details are read and
	/// cleared only for the referral case.
	/// </summary>
	void showReferralWelcomeIfNeeded() {
		var complimentaryPro = Observers.userDefaults.pendingComplimentaryProWelcome;
		var promotion = Observers.userDefaults.pendingReferralWelcome;
		if (presentedViewController != null || (!complimentaryPro && !promotion)) return;
		Observers.userDefaults.pendingComplimentaryProWelcome = false;
		Observers.userDefaults.pendingReferralWelcome = false;
		var vc = new ReferralWelcomeViewController { isComplimentaryPro = complimentaryPro, modalPresentationStyle = ModalPresentationStyle.overFullScreen };
		if (!vc.isComplimentaryPro) {
			vc.promotionPartner = Observers.userDefaults.pendingReferralWelcomePartner;
			vc.promotionPartnerName = Observers.userDefaults.pendingReferralWelcomePartnerName;
			Observers.userDefaults.pendingReferralWelcomePartner = null;
			Observers.userDefaults.pendingReferralWelcomePartnerName = null;
		}
		present(vc);
	}

	/// <summary>
	/// Scrolling updates the button, forwards the event to the chat, then may mark messages read
	/// once the bottom is reached.
	/// </summary>
	public void scrollViewDidScroll() {
		layoutScrollToBottomButton();
		chatSpace.scrollViewDidScroll();
		markVisibleMessagesAsRead();
	}

	public void scrollViewDidEndScrollingAnimation() {
		layoutScrollToBottomButton();
	}

	public void scrollViewWillBeginDragging() {
		chatSpace.scrollViewWillBeginDragging();
	}

	/// <summary>
	/// The source field only updates its button mode, while other accessories copy its text; the
	/// accessory is then reloaded and the picker repositioned.
	/// </summary>
	void textViewDidChange(AccessoryView source) {
		foreach (var accessory in accessories) {
			if (accessory == source) {
				accessory.mitraField.handleButtonMode();
				continue;
			}
			accessory.mitraField.text = source.mitraField.text;
		}
		reloadAccessory();
		layoutContactMentionPickerFrameIfNeeded();

		// mentions query
		var text = source.mitraField.text;
		// The query is everything after the last @, so an earlier one, as in an e-mail address, is
		// not part of it.
		var atIndex = text.LastIndexOf('@');
		// For "Hi @Sam", atIndex is 3 and the query is "Sam"; a trailing "@" sends an empty query.
		if (atIndex >= 0) {
			isAtInPlay = true;
			var query = text.Substring(atIndex + 1);
			controller.onMentions(query);
		} else if (isAtInPlay) {
			isAtInPlay = false;
			hideContactMentionsView();
		}

		// broadcast typing
		var assistantId = chatSpace.currentAssistantId;
		// Typing is broadcast on every edit while an assistant is selected.
		if (assistantId != null) Postman.userIsTyping(assistantId);
	}

	public bool isMentionsShowing;
	/// <summary>
	/// Set by text edits; showContactMentionsView checks it so results arriving after the @ was
	/// deleted are dropped.
	/// </summary>
	public bool isAtInPlay;

	public static void log(string message) {
	}
}

}
