/*
 * Lays out a desktop shell with an assistants sidebar, a central chat pane and a right-hand
 * inspector that shows either the home navigation stack or an embedded live call, plus a settings
 * workspace that fills the window and hides every pane while it is open. Section changes, panel
 * toggles, keyboard shortcuts and navigation callbacks only set flags and request layout;
 * viewDidLayoutSubviews turns those flags into pane frames. Width changes are animated by
 * updateWorkspace, which records starting widths and runs a display link that relays out each
 * frame while glided eases toward the target. Child controllers are attached through embed and
 * detached by closeSettings and endLiveCall. Files dropped on the chat pane are copied into the
 * app's Documents folder and passed to the chat controller on the main queue.
 */
using System;
using System.Linq;
using Uno.UI.Dispatching;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Windows.Networking;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.IO;
using Path = System.IO.Path;
using Acheron;
using Google.Protobuf;
using Windows.Foundation;
using Windows.System;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Automation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Streams;

namespace IxvoTia;

/// <summary>
/// viewDidLoad must run before activate(home) or activate(activity), since those force-unwrap
/// homeNavigationController, which viewDidLoad creates.
/// </summary>
public class DashboardViewController: AEViewController, DaltaliaRootShell
{
	public ShellSection activeSection { get; private set; } = ShellSection.chat;

	/// <summary>
	/// Starts from the persisted collapsed setting, inverted; toggleAssistants and searchAssistants
	/// write it back, so the collapsed state survives restarts.
	/// </summary>
	bool showsAssistants = !Observers.userDefaults.desktopSidebarCollapsed;
	bool showsToday = true;
	DesktopSettingsViewController? settingsWorkspace;
	/// <summary>
	/// Non-null only while a width animation runs; glided returns the target width directly when it
	/// is null.
	/// </summary>
	Acheron.DisplayLink? glide;
	double glideStart;
	/// <summary>
	/// sidebarFrom and detailFrom are the widths at the start of the current glide, taken from the
	/// last laid-out widths, so a glide that restarts mid-animation continues from where the panes
	/// are.
	/// </summary>
	double sidebarFrom;
	double detailFrom;
	double sidebarShown;
	double detailShown;
	const double glideDuration = 0.25;

	/// <summary>
	/// hidesAssistants removes the sidebar entirely and is not persisted, whereas showsAssistants
	/// only switches it between compact and full width.
	/// </summary>
	bool hidesAssistants;
	bool showsCalls;
	/// <summary>
	/// todayRequested and showsCalls let the inspector open on windows narrower than 1080 units; on
	/// wider windows showsToday alone decides.
	/// </summary>
	bool todayRequested;
	readonly DashboardPane liveCallPane = new(DashboardPane.Style.panel);
	readonly DesktopSidebarDivider sidebarBoundary = new();
	readonly ColorView detailBoundary = new(ColorAcheron.clear);
	readonly DashboardPane assistantsPane = new(DashboardPane.Style.sidebar);
	readonly DashboardPane chatPane = new(DashboardPane.Style.canvas);
	readonly DashboardPane homePane = new(DashboardPane.Style.inspector);
	public ChatViewController? chatViewController { get; private set; }
	public readonly HomeViewController homeViewController = new();
	DesktopDetailNavigationController? homeNavigationController;
	public ActivityViewController? activityViewController { get; private set; }
	public SettingsViewController? settingsViewController { get; private set; }
	LiveCallViewController? embeddedLiveCallVC;
	DesktopTitleBar? titleBar;

	public bool isChatVisible
	{
		// True only when settings is closed, the chat pane is shown, the chat view is in the
		// visual tree, and nothing is presented over this controller or over the chat controller.
		get => settingsWorkspace == null && !chatPane.isHidden
			&& chatViewController?.view.XamlRoot != null
			&& presentedViewController == null && chatViewController.presentedViewController == null;
	}

	public void activate(ShellSection section)
	{
		// Every section except settings closes the settings workspace first, so the keyboard
		// shortcuts also leave settings.
		if (section != ShellSection.settings)
			closeSettings();
		activeSection = section;
		switch (section)
		{
			case ShellSection.chat:
				chatViewController?.programmaticallyInvoke();
				break;
			case ShellSection.home:
				endLiveCall();
				showsToday = true;
				todayRequested = true;
				showsCalls = false;
				view.setNeedsLayout();
				homeNavigationController!.popToRootViewController(animated: true);
				homeViewController.tableView.scrollToTop(animated: true);
				break;
			case ShellSection.activity:
				endLiveCall();
				showsCalls = true;
				showsToday = true;
				todayRequested = true;
				view.setNeedsLayout();
				// Nothing happens when the activity list is already on top; if it is deeper in the
				// stack the stack is popped back to it instead of pushed a second time.
				if (homeNavigationController!.topViewController != activityViewController && activityViewController != null)
				{
					if (homeNavigationController.viewControllers.Contains(activityViewController))
						homeNavigationController.popToViewController(activityViewController, animated: true);
					else
						homeNavigationController.pushViewController(activityViewController, animated: true);
				}
				break;
			case ShellSection.settings:
				// Ignored while a modal is presented or settings is already open, so pressing
				// Ctrl+, twice does not stack workspaces.
				if (presentedViewController != null || settingsWorkspace != null)
					break;
				// Going back routes through activate(chat), which calls closeSettings.
				var workspace = new DesktopSettingsViewController { onBack = () => activate(ShellSection.chat) };
				settingsWorkspace = workspace;
				// Replaces the SettingsViewController created in viewDidLoad with the workspace's
				// own sidebar controller.
				settingsViewController = workspace.sidebar;
				if (titleBar != null)
					titleBar.showsPanelButtons = false;
				embed(workspace, view);
				// Set after embed, because embed clears the child's background.
				workspace.view.backgroundColor = Theme.backMain;
				view.setNeedsLayout();
				break;
		}
	}

	public void showSubscription(PaywallViewController paywall)
	{
		activate(ShellSection.settings);
		// If settings could not open because something is presented, settingsWorkspace stays null
		// and the paywall is not shown.
		settingsWorkspace?.showSubscription(paywall);
	}

	void closeSettings()
	{
		// No-op when settings is not open; otherwise the view is removed, the child detached and
		// torn down, then layout restores the panes.
		if (settingsWorkspace is not { } workspace)
			return;
		workspace.view.removeFromSuperview();
		workspace.removeFromParent();
		workspace.teardown();
		settingsWorkspace = null;
		if (titleBar != null)
			titleBar.showsPanelButtons = true;
		view.setNeedsLayout();
	}

	public override void teardown()
	{
		// Clears the window's title bar only if it is still the one this controller installed.
		if (AEWindow.current is { } currentWindow && currentWindow.titleBar == titleBar)
			currentWindow.titleBar = null;
		activityViewController?.teardown();
		base.teardown();
	}

	public void presentProfile(UIElement sourceView)
	{
		// Acts as a toggle: a second call while the profile popover is up dismisses it.
		if (presentedViewController is DesktopProfileViewController profile)
		{
			profile.dismiss(true, null);
			return;
		}
		// Also skipped when the source view is not in the visual tree, since the popover is
		// anchored to it.
		if (presentedViewController != null || sourceView.XamlRoot == null)
			return;
		// The menu is the source width minus 8 units but at least 220 units, e.g. a 300-unit
		// source gives 292.
		var popover = new DesktopProfileViewController
		{
			menuWidth = Math.Max(Units.s(220), sourceView.width - Units.s(8)),
			onSettings = () => activate(ShellSection.settings),
			onInvite = () =>
			{
				activate(ShellSection.settings);
				settingsWorkspace?.showReferral();
			},
			onSignOut = () => new SettingsController().onSignOutTapped(this),
			modalPresentationStyle = ModalPresentationStyle.popover,
			popoverSourceView = sourceView,
			popoverPlacement = FlyoutPlacementMode.Top
		};
		present(popover, animated: true);
	}

	public void presentLiveCall(LiveCallContext context)
	{
		// Switches the layout to the activity inspector before deciding whether the call
		// controller itself must be replaced.
		closeSettings();
		showsToday = true;
		todayRequested = true;
		showsCalls = true;
		activeSection = ShellSection.activity;
		view.setNeedsLayout();
		// Any embedded VoIP call is kept when another VoIP context arrives, and a modal call is
		// kept when the new context has the same call id; other cases tear down and replace it.
		if (embeddedLiveCallVC is { context: LiveCallContext.Voip } && context is LiveCallContext.Voip)
			return;
		if (embeddedLiveCallVC?.context is LiveCallContext.Modal current && context is LiveCallContext.Modal next
			&& current.call.raw.id == next.call.raw.id)
			return;
		endLiveCall();
		var liveCall = new LiveCallViewController(context);
		embeddedLiveCallVC = liveCall;
		// The identity check ignores dismissals from a controller that has already been replaced
		// by a newer call.
		liveCall.onEmbeddedDismiss = () =>
		{
			if (embeddedLiveCallVC != liveCall)
				return;
			returnToCallList();
		};
		embed(liveCall, liveCallPane.contentView);
	}

	void returnToCallList()
	{
		if (activityViewController != null)
			homeNavigationController!.setViewControllers([homeViewController, activityViewController], false);
		activeSection = ShellSection.activity;
		showsCalls = true;
		showsToday = true;
		todayRequested = true;
		// Removing the call and relaying out inside the 0.2 s transition animates the swap from
		// the call pane back to the home pane.
		ViewAnimation.transition(view, 0.2, () =>
		{
			endLiveCall();
			view.setNeedsLayout();
		});
	}

	void endLiveCall()
	{
		if (embeddedLiveCallVC is not { } liveCall)
			return;
		liveCall.view.removeFromSuperview();
		liveCall.removeFromParent();
		liveCall.teardown();
		embeddedLiveCallVC = null;
		view.setNeedsLayout();
	}

	/// <summary>
	/// The child is sized to the container's current frame only; viewDidLayoutSubviews re-frames
	/// each embedded view on later layouts.
	/// </summary>
	void embed(AEViewController child, AEView container)
	{
		addChild(child);
		child.view.backgroundColor = ColorAcheron.clear;
		container.addSubview(child.view);
		child.view.topLeft(0, 0, container.width, container.height);
	}

	public void toggleAssistantsPanel()
	{
		hidesAssistants = !hidesAssistants;
		updateWorkspace();
	}

	public void toggleInspectorPanel()
	{
		showsToday = !showsToday;
		if (showsToday)
			todayRequested = true;
		updateWorkspace();
	}

	/// <summary>
	/// Expanding the sidebar on a window narrower than 1080 units also clears todayRequested and
	/// showsCalls, which collapses the inspector there.
	/// </summary>
	public void toggleAssistants()
	{
		showsAssistants = !showsAssistants;
		Observers.userDefaults.desktopSidebarCollapsed = !showsAssistants;
		if (showsAssistants && view.width < Units.s(1080))
		{
			todayRequested = false;
			showsCalls = false;
		}
		updateWorkspace();
	}

	public void toggleDetails() => activate(showsCalls ? ShellSection.chat : ShellSection.activity);

	/// <summary>
	/// While the call list shows, this returns to home instead; on narrow windows it toggles only
	/// the request, on wide windows the inspector itself.
	/// </summary>
	public void toggleToday()
	{
		if (showsCalls)
		{
			activate(ShellSection.home);
			return;
		}
		if (view.width < Units.s(1080))
			todayRequested = !todayRequested;
		else
			showsToday = !showsToday;
		updateWorkspace();
	}

	void updateWorkspace()
	{
		// Desktop Daltalia animates its content panes together with the row width, keeping the
		// sidebar and inspector gap synchronized during collapse and expansion.
		double fromSidebar = sidebarShown, fromDetail = detailShown;
		// Starts the glide from the widths of the last layout pass.
		var started = DisplayLink.timestamp;
		sidebarFrom = fromSidebar;
		detailFrom = fromDetail;
		glideStart = started;
		// Reuses a running display link; resetting glideStart restarts the 0.25 s clock.
		glide ??= new DisplayLink(glideTick);
		// Ticks once immediately so the first frame is laid out without waiting for the display
		// link.
		glideTick();
	}

	void glideTick()
	{
		// The link is cleared before the final layout so glided returns exact target widths on
		// that pass.
		if (DisplayLink.timestamp - glideStart >= glideDuration)
		{
			glide?.invalidate();
			glide = null;
		}
		view.setNeedsLayout();
		view.layoutIfNeeded();
	}

	double glided(double from, double to)
	{
		if (glide == null)
			return to;
		var progress = Math.Min(1, (DisplayLink.timestamp - glideStart) / glideDuration);
		// Cubic ease-out: from 0 to 292 at progress 0.5 gives 292 × (1 − 0.5³) = 255.5.
		return from + (to - from) * (1 - Math.Pow(1 - progress, 3));
	}

	void newAssistant()
	{
		// Leaves settings first so the new assistant appears in the visible chat list.
		if (settingsWorkspace != null)
			activate(ShellSection.chat);
		chatViewController?.chatListVC.createAssistant();
	}

	public void searchAssistants()
	{
		// Inside settings the shortcut searches settings; otherwise it forces the full sidebar
		// open, persists that, collapses the inspector on narrow windows, and focuses the
		// assistants search.
		if (settingsWorkspace is { } workspace)
		{
			workspace.focusSearch();
			return;
		}

		hidesAssistants = false;
		showsAssistants = true;
		Observers.userDefaults.desktopSidebarCollapsed = false;
		if (view.width < Units.s(1080))
		{
			showsCalls = false;
			todayRequested = false;
		}
		updateWorkspace();
		chatViewController?.chatListVC.focusSearch();
	}

	void closeOverlay()
	{
		// Escape leaves settings if open, otherwise returns focus to the chat.
		if (settingsWorkspace != null)
		{
			activate(ShellSection.chat);
			return;
		}
		chatViewController?.view.Focus(FocusState.Programmatic);
	}

	void addKeyCommand(VirtualKey key, VirtualKeyModifiers modifiers, Action action)
	{
		var accelerator = new KeyboardAccelerator { Key = key, Modifiers = modifiers };
		accelerator.Invoked += (_, e) =>
		{
			// Shortcuts are ignored while a modal is presented, and the event is left unhandled so
			// other handlers can still see the key.
			if (presentedViewController != null)
				return;
			action();
			e.Handled = true;
		};
		view.KeyboardAccelerators.Add(accelerator);
	}

	#region View lifecycle

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		view.backgroundColor = Theme.backMain;
		// Hidden placement keeps accelerator hints out of tooltips.
		view.KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
		titleBar = new DesktopTitleBar(this);
		if (AEWindow.current is { } currentWindow)
			currentWindow.titleBar = titleBar;
		foreach (UIElement child in new UIElement[] { assistantsPane, chatPane, homePane, liveCallPane, sidebarBoundary, detailBoundary })
			view.addSubview(child);
		sidebarBoundary.onToggle = toggleAssistants;
		// Dragging only toggles when the drag result differs from the current state.
		sidebarBoundary.onDrag = expanded =>
		{
			if (showsAssistants != expanded)
				toggleAssistants();
		};
		detailBoundary.backgroundColor = Theme.separator;
		AutomationProperties.SetAutomationId(assistantsPane, "desktop.assistants");
		AutomationProperties.SetAutomationId(chatPane, "desktop.chat");
		AutomationProperties.SetAutomationId(homePane, "desktop.home");

		var chatController = new ChatViewController();
		chatViewController = chatController;
		chatController.usesDesktopSidebar = true;
		// The shell applies its own top inset to the chat pane in viewDidLayoutSubviews.
		chatController.safeTopHeight = 0;
		chatController.onScrolledToBottom = () => { };
		embed(chatController, chatPane.contentView);
		chatController.chatSpace.audioPlaybackManager = Observers.audioPlayback;
		// No assistant is set without a signed-in user; otherwise the current assistant, falling
		// back to the receptionist.
		chatController.chatSpace.apply([ChatCommand.setAssistant(
			Observers.user.user == null ? null : Daltalia.currentAssistantId ?? Observers.assistants.receptionistId)]);
		chatController.daltaliaView.pickerOnly = false;
		chatController.chatListButton.glyph = "\uE721";
		chatController.chatListButton.image = null;
		chatController.chatListButton.accessibilityLabel = "Show Assistants".localized;
		// In the chat header this button opens search in the sidebar rather than a separate chat
		// list.
		chatController.chatListButton.action = searchAssistants;
		// The chat list's navigation controller lives in the sidebar pane, not inside the chat
		// view, with its bar hidden.
		embed(chatController.chatListVC.navController, assistantsPane.contentView);
		chatController.chatListVC.navController.setNavigationBarHidden(true, animated: false);
		chatController.chatListVC.view.backgroundColor = ColorAcheron.clear;

		homeViewController.usesDesktopSummary = true;
		homeViewController.onVisibleCardsChanged = () => view.setNeedsLayout();
		homeNavigationController = new DesktopDetailNavigationController(homeViewController);
		// Keeps showsCalls and the inspector's navigation bar in step with the stack.
		homeNavigationController.willShow = navigationWillShow;
		embed(homeNavigationController, homePane.contentView);
		homeViewController.view.backgroundColor = ColorAcheron.clear;

		activityViewController = new ActivityViewController { title = null, isKept = true };
		settingsViewController = new SettingsViewController();

		chatPane.contentView.AllowDrop = true;
		// Only storage items are accepted, offered as a copy.
		chatPane.contentView.DragOver += (_, e) =>
		{
			if (e.DataView.Contains(StandardDataFormats.StorageItems))
				e.AcceptedOperation = DataPackageOperation.Copy;
		};
		chatPane.contentView.Drop += async (_, e) =>
		{
			if (!e.DataView.Contains(StandardDataFormats.StorageItems))
				return;
			// Captures the chat controller before awaiting, so all items of one drop go to the
			// same controller.
			var controller = chatViewController?.controller;
			foreach (var item in await e.DataView.GetStorageItemsAsync())
				ingestDroppedItem(item, controller);
		};
		// VirtualKey has no named comma member, so the key code is cast.
		const VirtualKey commaKey = (VirtualKey)188;
		addKeyCommand(VirtualKey.Number1, VirtualKeyModifiers.Control, () => activate(ShellSection.chat));
		addKeyCommand(VirtualKey.Number2, VirtualKeyModifiers.Control, () => activate(ShellSection.home));
		addKeyCommand(VirtualKey.Number3, VirtualKeyModifiers.Control, () => activate(ShellSection.activity));
		addKeyCommand(commaKey, VirtualKeyModifiers.Control, () => activate(ShellSection.settings));
		addKeyCommand(VirtualKey.N, VirtualKeyModifiers.Control, newAssistant);
		// Ctrl+F and Ctrl+L both open the assistants search.
		addKeyCommand(VirtualKey.F, VirtualKeyModifiers.Control, searchAssistants);
		addKeyCommand(VirtualKey.Escape, VirtualKeyModifiers.None, closeOverlay);
		addKeyCommand(VirtualKey.E, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, MacTranscriptExport.exportCurrentThread);
		addKeyCommand(VirtualKey.L, VirtualKeyModifiers.Control, searchAssistants);
	}

	public override void viewDidAppear(bool animated)
	{
		base.viewDidAppear(animated);
		// Re-focuses the chat each time the shell reappears on the chat section.
		if (activeSection == ShellSection.chat)
			chatViewController?.programmaticallyInvoke();
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
		if (chatViewController is not { } chatController)
			return;

		// Top inset is the safe area minus 8 units, floored at zero; the chat pane also leaves 12
		// units below.
		var topInset = Math.Max(0, safeAreaInsets.top - Units.s(8));
		var chatHeight = view.height - topInset - Units.s(12);
		var embeddedCall = embeddedLiveCallVC != null;
		// At 1280 units with showsToday set: inspector 372; 908 remains, so the sidebar shows and,
		// if expanded, is 292 wide; chat starts at 304 and is 1280 − 292 − 372 − 24 = 592 wide.
		var useInspector = showsToday && (view.width >= Units.s(1080) || todayRequested || showsCalls);
		var inspectorWidth = useInspector ? Units.s(372) : 0;
		var profileWidth = Units.s(360);
		// The sidebar disappears entirely when hidden by the panel toggle or when under 456 units
		// remain beside the inspector; under 660 it shrinks to 88.
		var canShowSidebar = !hidesAssistants && view.width - inspectorWidth >= Units.s(456);
		var useCompactSidebar = !showsAssistants || view.width - inspectorWidth < Units.s(660);
		var sidebarWidth = Units.s(useCompactSidebar ? 88 : 292);
		var sidebarCurrentWidth = canShowSidebar ? sidebarWidth : 0.0;
		sidebarShown = glided(sidebarFrom, sidebarCurrentWidth);
		detailShown = glided(detailFrom, inspectorWidth);
		chatController.chatListVC.setDesktopCompact(useCompactSidebar);
		var hasSettings = settingsWorkspace != null;
		// A live call replaces the home pane in the inspector slot; settings hides every pane.
		liveCallPane.isHidden = !embeddedCall || hasSettings;
		assistantsPane.isHidden = hasSettings;
		homePane.isHidden = embeddedCall || hasSettings;
		chatPane.isHidden = hasSettings;
		sidebarBoundary.isHidden = hasSettings;
		detailBoundary.isHidden = hasSettings;
		if (settingsWorkspace is { } workspace)
			workspace.view.topLeft(0, 0, view.width, view.height);
		// Placed at x = sidebarShown − sidebarWidth, so at zero shown width the pane sits fully
		// left of the view and slides in as the width grows.
		assistantsPane.topLeft(sidebarShown - sidebarWidth, 0, sidebarWidth, view.height);
		chatPane.topLeft(sidebarShown + Units.s(12), topInset,
			view.width - sidebarShown - detailShown - Units.s(24), chatHeight);
		// The offset is the 372-unit pane width minus detailShown: 372 when collapsed, 0 when
		// fully open.
		homePane.topRight(profileWidth + Units.s(12) - detailShown, 0, profileWidth + Units.s(12), view.height);
		liveCallPane.topRight(profileWidth + Units.s(12) - detailShown, 0, profileWidth + Units.s(12), view.height);
		// The 20-unit divider is centred on the sidebar's edge.
		sidebarBoundary.topLeft(sidebarShown - Units.s(10), 0, Units.s(20), view.height);
		sidebarBoundary.alpha = canShowSidebar ? 1 : 0;
		detailBoundary.topRight(-detailShown, 0, Units.s(0.5), view.height);
		detailBoundary.alpha = useInspector ? 1 : 0;
		// During a glide the chat row uses the narrower of start and end layouts, e.g. closing a
		// 372 inspector beside a 292 sidebar at 1280 keeps the row at 592 while the pane widens.
		chatController.rowWidth = glide == null ? null
			: view.width - Math.Max(sidebarFrom + detailFrom, sidebarCurrentWidth + inspectorWidth) - Units.s(24);
		chatController.view.topLeft(0, 0, chatPane.width, chatPane.height);
		// The sidebar pane is laid out first so its content view size is current before the list
		// is framed.
		assistantsPane.layoutIfNeeded();
		chatController.chatListVC.navController.view.topLeft(0, 0, assistantsPane.contentView.width, assistantsPane.contentView.height);
		homeNavigationController!.view.topLeft(0, 0, homePane.width, homePane.height);
		if (embeddedLiveCallVC is { } liveCall)
			liveCall.view.topLeft(0, 0, liveCallPane.width, liveCallPane.height);
		// Runs on a later main-queue turn, after this layout pass returns.
		DispatchQueue.main.async(alignHeaderControls);
	}

	void alignHeaderControls()
	{
		// Skipped until the call button is in the visual tree, since its position is read through
		// a visual transform.
		if (chatViewController is not { } chatController || chatController.desktopCallButton.XamlRoot == null)
			return;
		var call = chatController.desktopCallButton;
		var callBounds = call.TransformToVisual(homePane.contentView)
			.TransformBounds(new Rect(0, 0, call.width, call.height));
		var callCenterY = callBounds.Y + callBounds.Height / 2;
		homeNavigationController!.controlsCenterY = callCenterY;
		// The home header top sits 20 units above the call button's vertical centre, aligning both
		// headers.
		homeViewController.desktopHeaderTop = callCenterY - Units.s(20);
		var assistantsBounds = call.TransformToVisual(chatController.chatListVC.view)
			.TransformBounds(new Rect(0, 0, call.width, call.height));
		chatController.chatListVC.desktopHeaderCenterY = assistantsBounds.Y + assistantsBounds.Height / 2;
	}

	// MARK: Navigation

	void navigationWillShow(AEViewController viewController)
	{
		// The call list counts as shown for any pushed controller while the activity list is in
		// the stack.
		showsCalls = viewController != homeViewController && activityViewController != null
			&& homeNavigationController!.viewControllers.Contains(activityViewController);
		viewController.view.backgroundColor = ColorAcheron.clear;
		// Pushed controllers get a navigation bar, except the home root and ShareViewController.
		var overlays = viewController != homeViewController && viewController is not ShareViewController;
		homeNavigationController!.setNavigationBarHidden(!overlays, animated: false);
		homeNavigationController.applyPaneTitleStyle();
		view.setNeedsLayout();
	}

	// MARK: - File drop ingestion

	// One dropped item, copied into Daltalia's private storage and processed. A folder is expanded
	// into its top-level files.
	static async void ingestDroppedItem(IStorageItem item, ChatController? chatController)
	{
		// copyAndProcess is not awaited, so each file's copy runs independently and may finish in
		// any order.
		if (item is StorageFolder folder)
		{
			var files = await folder.GetFilesAsync();
			foreach (var file in files)
				copyAndProcess(file, chatController);
		}
		else if (item is StorageFile file)
			copyAndProcess(file, chatController);
	}

	static async void copyAndProcess(StorageFile file, ChatController? chatController)
	{
		// Copy into Daltalia's own Documents folder before handing the file to the chat.
		var documents = Path.Combine(Acheron.AcheronApp.directory, "Documents");
		Directory.CreateDirectory(documents);
		// The random id keeps two drops with the same file name from overwriting each other.
		var stable = Path.Combine(documents, "drop-" + StringAcheron.uuid() + "-" + file.Name);
		try
		{
			var folder = await StorageFolder.GetFolderFromPathAsync(documents);
			// The generated name is recovered from the path so the copy matches the URI processed
			// below.
			await file.CopyAsync(folder, Path.GetFileName(stable), NameCollisionOption.ReplaceExisting);
		}
		catch (Exception)
		{
			// A failed lookup or copy drops the file silently; nothing reaches the chat.
			return;
		}
		// The chat receives the copy's absolute path as a file URI on the main queue.
		DispatchQueue.main.async(() => chatController?.processFileURL(new Uri(stable)));
	}

	#endregion
}
