/*
 * Streams a remote browser page as encoded image frames and lets the user either watch it (zoom,
 * pan, scroll the page) or take manual control, turning pointer, wheel and keyboard input into
 * action dictionaries sent through BrowserControlController. The constructor links the controller
 * back to this instance, and the public show methods, clearFrame and isStopping let outside code
 * push frames, mode, focused-input and status changes into the view. setupSubviews builds the
 * hierarchy, starts in watch mode and calls controller.load. Leaving the app stops viewing, coming
 * back loads again, and dismissal stops the stream. Layout fits the remote viewport into the page
 * with aspect fit, and remotePoint inverts that same fit to map clicks back to remote coordinates.
 */
using System;
using System.Collections.Generic;
using Acheron;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.System;
using Windows.UI;

namespace IxvoTia
{
	/// <summary>A live frame of the assistant's browser page. Take control: the same frame goes interactive (tap, hold, scroll, type); out of manual you are watching and can zoom, scroll the page or Stop.</summary>
	public sealed class BrowserControlViewController : DMViewController
	{
		public readonly BrowserControlController controller;
		/// <summary>
		/// Sized in layoutSubviews to exactly the fitted rectangle, so aspect fit adds no margin of
		/// its own and the picture sits where remotePoint expects it.
		/// </summary>
		public readonly ImageView screen = new ImageView(null!) { contentMode = ImageView.ContentMode.scaleAspectFit };
		/// <summary>
		/// Zoom runs from 1x to 4x; double-tap zoom and reset only happen while watching.
		/// </summary>
		readonly ScrollViewer viewport = new ScrollViewer { ZoomMode = ZoomMode.Enabled, MinZoomFactor = 1f, MaxZoomFactor = 4f, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Auto, VerticalScrollMode = ScrollMode.Auto };
		/// <summary>
		/// Content of the viewport; every pointer position is read relative to it, and it is sized
		/// to the viewport in layoutSubviews.
		/// </summary>
		readonly AEView page = new AEView { Background = null };
		public readonly string assistantId, taskId;
		readonly AssistantAvatarMotionView avatar = new AssistantAvatarMotionView();
		readonly AEView avatarButton = new AEView { Background = null };
		readonly AEButton closeButton = AEButtonMitra.mitraSystem();
		double avatarImageSize;
		readonly Label status = new Label(null, null) { numberOfLines = 0 };
		readonly Label privacy = new Label(null, null) { numberOfLines = 0 };
		readonly AEButton endButton = AEButtonMitra.mitraSystem();
		readonly AEButton takeButton = AEButtonMitra.mitraSystem();
		/// <summary>
		/// True while the user has control; taps, holds and keyboard focus only act when it is set.
		/// </summary>
		bool manual;
		public readonly TextField keyboard = new TextField(false);
		/// <summary>
		/// Id of the remote text box the hidden keyboard field is editing; while null, local edits
		/// are not forwarded.
		/// </summary>
		string? focusId;
		/// <summary>The remote viewport the frames are reported in.</summary>
		public double remoteWidth = 1440, remoteHeight = 1000;
		/// <summary>
		/// Pending long-press work item; held is set once it fires so the Tapped event that follows
		/// the release is swallowed.
		/// </summary>
		DispatchWorkItem? holdTimer;
		bool held;
		public static Size desktopSize => new Size(Screen.s(900), Screen.s(700));

		public BrowserControlViewController(string assistantId, string taskId, bool needsUser = false)
		{
			this.assistantId = assistantId; this.taskId = taskId;
			controller = new BrowserControlController(assistantId, taskId, needsUser);
			controller.vc = this;
			modalPresentationStyle = ModalPresentationStyle.pageSheet;
			preferredContentSize = desktopSize;
		}

		public string assistantName
		{
			get
			{
				// An empty or whitespace-only name falls back to the localized default.
				var name = Observers.assistants.assistant(assistantId)?.name.Trim() ?? "";
				return name.Length > 0 ? name : "Daltalia".localized;
			}
		}

		string continueTitle => "Continue with %@".localized.format(assistantName);
		bool stopping;
		public bool isStopping
		{
			get => stopping;
			set
			{
				stopping = value;
				// Stop stays untappable while stopping, so stopTask is not sent again.
				endButton.isUserInteractionEnabled = !value;
				takeButton.isEnabled = !value;
				endButton.title = value ? "Stopping browser…".localized : "Stop".localized;
			}
		}

		public void showStatus(string text)
		{
			status.text = text;
			// An empty string hides the label; showFrame passes "" to clear any loading text.
			status.isHidden = (text.Length == 0);
			view.setNeedsLayout();
		}

		public void clearFrame() => screen.image = null;

		/// <summary>Private page contents never survive out of the browser surface.</summary>
		public void hidePrivateContents()
		{
			clearFrame();
			keyboard.resignFirstResponder();
			keyboard.text = "";
			focusId = null;
		}

		public async void showFrame(byte[] data)
		{
			var image = await Acheron.Image.decode(data);
			// The decode is awaited, so this check discards a frame if viewing ended in the
			// meantime.
			if (!controller.viewing) return; //it can land after we were hidden
			screen.image = image;
			// setupSubviews disables this button, and the first shown frame enables it unless a
			// stop is underway.
			takeButton.isEnabled = !isStopping;
			showStatus("");
			view.setNeedsLayout();
		}

		public void showMode(bool manual)
		{
			// Zoom is reset only when the mode actually flips, not on repeated calls with the same
			// mode.
			if (this.manual != manual) resetZoom();
			this.manual = manual;
			if (!manual)
			{
				keyboard.resignFirstResponder();
				keyboard.text = "";
				focusId = null;
			}
			takeButton.title = manual ? continueTitle : "Take control".localized;
			takeButton.image = manual ? ImageDaltalia.daltalia("play.fill") : Acheron.Image.named("TakeControl")?.withRenderingMode(true);
			privacy.isHidden = !manual;
			privacy.text = "Your vault details are encrypted.".localized;
			view.setNeedsLayout();
		}

		public void resetZoom() => viewport.ChangeView(0, 0, 1f, disableAnimation: true);

		/// <summary>The picture is fitted but not full-size, so where you clicked is usually not where the page is. Work that out and send remote points.</summary>
		Point? remotePoint(Point point)
		{
			// Example: page 900x600 and remote 1440x1000 give scale min(0.625, 0.6) = 0.6, a
			// 864x600 picture and an 18-point side margin. A click at (450, 300) maps to ((450 -
			// 18) / 0.6, 300 / 0.6) = (720, 500). A click at x = 10 lands in the margin, gives a
			// negative x and returns null.
			var scale = Math.Min(page.width / remoteWidth, page.height / remoteHeight);
			var x = (point.X - (page.width - remoteWidth * scale) / 2) / scale;
			var y = (point.Y - (page.height - remoteHeight * scale) / 2) / scale;
			if (x < 0 || x >= remoteWidth || y < 0 || y >= remoteHeight) return null;
			return new Point(x, y);
		}

		void tap(Point point, int count)
		{
			if (held) { held = false; return; } //the long press already did this
			if (!manual || screen.image == null) return;
			if (remotePoint(point) is not Point remote) return;
			// Clearing focus means a later showInput for the same box pre-fills the keyboard again
			// instead of being ignored.
			focusId = null;
			_ = controller.perform(new Dictionary<string, object> { ["action"] = "tap", ["x"] = remote.X, ["y"] = remote.Y, ["count"] = count });
		}

		void doubleTapped(Point point)
		{
			if (manual) { tap(point, 2); return; } //watching zooms instead
			if (screen.image == null) return;
			if (viewport.ZoomFactor > 1) resetZoom();
			else
			{
				var factor = Math.Min(viewport.MaxZoomFactor, 2.5f);
				// Page coordinates times the factor give the point in zoomed content, and
				// subtracting half the viewport centres it. Point (400, 300), factor 2.5 and a
				// 900x600 viewport give offsets (550, 450).
				viewport.ChangeView(point.X * factor - viewport.ViewportWidth / 2, point.Y * factor - viewport.ViewportHeight / 2, factor);
			}
		}

		//Holding inside a page is press, wait, release; tapping is still a tap.
		void pressed(Point point)
		{
			holdTimer?.cancel(); //a fresh press always gets its own hold
			if (!manual || screen.image == null || remotePoint(point) is not Point remote) return;
			// After 0.3 seconds on the main queue this marks the press as held and starts a hold
			// at the remote point captured at press time. A release before then cancels it,
			// leaving a plain tap.
			var timer = new DispatchWorkItem(() => { held = true; controller.beginHold(remote.X, remote.Y); });
			holdTimer = timer;
			DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 0.3, timer);
		}

		void released()
		{
			holdTimer?.cancel();
			holdTimer = null;
			// A hold is only ended if one was begun, so a short click sends nothing here.
			if (controller.holding) controller.endHold();
		}

		//Mouse wheel, reported in page points and coalesced.
		double wheelDelta;
		Point wheelPoint;
		DispatchWorkItem? wheelFlush;
		void wheeled(Point point, double delta)
		{
			if (screen.image == null) return;
			// The first event of a burst fixes the point; later deltas only add to the total.
			if (wheelDelta == 0) wheelPoint = point;
			wheelDelta += delta;
			// Each wheel event restarts a 0.15-second timer, so a burst goes out as one scroll.
			// Three notches of 120 arriving close together send a single delta of 360.
			wheelFlush?.cancel();
			var flush = new DispatchWorkItem(() =>
			{
				var dy = wheelDelta;
				wheelDelta = 0;
				scrollPage(dy, wheelPoint);
			});
			wheelFlush = flush;
			DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 0.15, flush);
		}

		void scrollPage(double dy, Point point)
		{
			var scale = Math.Min(page.width / remoteWidth, page.height / remoteHeight);
			if (manual)
			{
				// The wheel delta is negated and divided by the fit scale to get remote pixels,
				// then clamped. With scale 0.6 a delta of 120 becomes -200.
				_ = controller.perform(new Dictionary<string, object> { ["action"] = "scroll", ["dy"] = Math.Clamp(-dy / scale, -1688.0, 1688.0) });
				return;
			}
			// While watching, the pointer is mapped as in remotePoint but clamped onto the page
			// instead of dropped, so scrolling over the margin still scrolls the nearest edge.
			_ = controller.perform(new Dictionary<string, object>
			{
				["action"] = "watch",
				["viewScroll"] = new Dictionary<string, object>
				{
					["x"] = Math.Clamp((point.X - (page.width - remoteWidth * scale) / 2) / scale, 0, remoteWidth - 1),
					["y"] = Math.Clamp((point.Y - (page.height - remoteHeight * scale) / 2) / scale, 0, remoteHeight - 1),
					["dx"] = 0d,
					["dy"] = Math.Clamp(-dy / scale, -1688.0, 1688.0),
				},
			});
		}

		/// <summary>The page says what the cursor is on; a text box brings up the keyboard pre-filled, anything else puts it away.</summary>
		public void showInput(Dictionary<string, object>? input)
		{
			// Outside manual mode, or with no input or no id, the keyboard is put away and its
			// text and focus cleared.
			if (!manual || input?.@string("id") is not string id)
			{
				keyboard.resignFirstResponder();
				keyboard.text = "";
				focusId = null;
				return;
			}
			if (focusId == id) return; //still in the same box; never clobber what is being typed
			focusId = id;
			// Only an explicit true for "secure" masks the text.
			keyboard.isSecureTextEntry = input.@bool("secure") == true;
			keyboard.keyboardType = input.@string("type") == "email" ? TextField.KeyboardType.email : TextField.KeyboardType.@default;
			keyboard.text = input.@string("value") ?? "";
			keyboard.becomeFirstResponder();
		}

		void edited()
		{
			// Edits are forwarded only while a remote box is focused, tagged with its id.
			if (focusId is not string id) return;
			controller.edit(keyboard.text, id);
		}

		async void returned()
		{
			if (controller.editing != null) await controller.editing; //the last edit lands first
			await controller.perform(new Dictionary<string, object> { ["action"] = "key", ["key"] = "Enter" });
			// The local text is cleared after Enter has been sent.
			keyboard.text = "";
		}

		public override void setupSubviews()
		{
			base.setupSubviews();
			closeButton.image = ImageDaltalia.daltalia("xmark");
			AutomationProperties.SetName(closeButton, "Close".localized);
			closeButton.addAction(() => dismiss(true, null));
			AutomationProperties.SetName(avatarButton, "Computer".localized);
			// The avatar is decoration; it must not take clicks meant for the page beneath the
			// header.
			avatarButton.IsHitTestVisible = false;
			avatarButton.addSubview(avatar);
			page.addSubview(screen);
			viewport.Content = page;
			page.Tapped += (_, e) => tap(e.GetPosition(page), 1);
			page.DoubleTapped += (_, e) => doubleTapped(e.GetPosition(page));
			// Only a left-button press can start a hold.
			page.PointerPressed += (_, e) => { if (e.GetCurrentPoint(page).Properties.IsLeftButtonPressed) pressed(e.GetCurrentPoint(page).Position); };
			page.PointerReleased += (_, _) => released();
			// Losing capture is treated as a release so a hold never stays stuck on the remote
			// page.
			page.PointerCaptureLost += (_, _) => released();
			page.PointerWheelChanged += (_, e) =>
			{
				if (e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control)) return; //ctrl+wheel is left to the viewport's zoom
				var point = e.GetCurrentPoint(page);
				wheeled(point.Position, point.Properties.MouseWheelDelta);
				// Marked handled so the viewport does not also scroll locally.
				e.Handled = true;
			};
			keyboard.autocorrection = false;
			keyboard.onChange = _ => edited();
			keyboard.onReturn = returned;
			//Backspace in an empty box still reaches the page.
			keyboard.PreviewKeyDown += (_, e) =>
			{
				// An empty box produces no text change, so onChange would not fire; Backspace is
				// sent to the page directly.
				if (e.Key == VirtualKey.Back && keyboard.text.Length == 0)
					_ = controller.perform(new Dictionary<string, object> { ["action"] = "key", ["key"] = "Backspace" });
			};
			// The raw view keeps the tiny off-screen field out of the accessibility control tree.
			AutomationProperties.SetAccessibilityView(keyboard, AccessibilityView.Raw);
			takeButton.isEnabled = false; //enabled once the first frame arrives
			takeButton.addAction(async () =>
			{
				if (manual) await controller.resume(); else await controller.take();
			});
			endButton.title = "Stop".localized;
			endButton.image = ImageDaltalia.daltalia("stop.fill");
			endButton.addAction(() => controller.stopTask());
			foreach (var subview in new UIElement[] { viewport, status, keyboard, avatarButton, closeButton, takeButton, endButton, privacy }) view.addSubview(subview);
			showMode(false);
			// A cached preview frame for this task is shown at once; otherwise a loading status
			// shows until the first frame.
			if (BrowserPreviewFrames.frame(taskId) is Acheron.Image frame) screen.image = frame;
			else showStatus("Loading preview…".localized);
			//Leaving the app stops viewing; coming back opens it again fresh.
			NotificationCenter.publisher(ApplicationLifecycle.willResignActive).sink(scope, _ => controller.stopViewing());
			NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ => foregrounded());
			controller.load();
		}

		void foregrounded()
		{
			// A null XamlRoot means the view is no longer on screen; if viewing is already on
			// there is nothing to restart.
			if (view.XamlRoot == null || controller.viewing) return;
			controller.viewing = true;
			controller.load();
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			status.pen = new Pen(FontDaltalia.book(14 * Units.S), Theme.textTitle, Alignment.center);
			avatarButton.top(0, safeAreaInsets.top + Units.s(8), Units.s(64), Units.s(64));
			avatar.topLeft(0, 0, avatarButton.width, avatarButton.height);
			// The avatar image is rebuilt only when its size changes, not on every layout pass.
			if (avatarImageSize != avatar.width)
			{
				avatarImageSize = avatar.width;
				var identityAssistant = Observers.assistants.assistant(assistantId);
				avatar.load(identityAssistant?.avatar ?? "", AssistantAvatar.image(identityAssistant?.avatar ?? "", assistantName, avatar.width));
			}
			closeButton.topLeft(Units.s(12), safeAreaInsets.top + Units.s(12), Units.s(44), Units.s(44));
			closeButton.tintColor = Theme.textTitle;
			// 88 points at the top leave room for the avatar and close button; 24 + 112 at the
			// bottom leave room for the buttons and privacy line.
			viewport.top(0, safeAreaInsets.top + Units.s(88), view.width, view.height - safeAreaInsets.top - safeAreaInsets.bottom - Units.s(88 + 24 + 112));
			status.center(0, 0, view.width - Units.s(32), Units.s(32));
			var scale = Math.Min(viewport.width / remoteWidth, viewport.height / remoteHeight);
			page.Width = viewport.width;
			page.Height = viewport.height;
			// Uses the same fit scale and centring as remotePoint and scrollPage, which is what
			// keeps clicks aligned with the picture.
			screen.topLeft((viewport.width - remoteWidth * scale) / 2, (viewport.height - remoteHeight * scale) / 2, remoteWidth * scale, remoteHeight * scale, true);
			keyboard.topLeft(0, 0, Units.s(1), Units.s(1));
			keyboard.alpha = 0.01; //effectively invisible, but it still takes the keyboard
			// At most 320 points wide, sitting above the Stop button.
			takeButton.bottom(0, -safeAreaInsets.bottom - Units.s(76), Math.Min(view.width - Units.s(24), Units.s(320)), Units.s(48));
			takeButton.radius = Units.s(24);
			takeButton.fillColor = ColorMitra.mitraAccent;
			takeButton.pen = new Pen(FontDaltalia.book(16 * Units.S), ColorAcheron.white, Alignment.center);
			takeButton.imageSize = Units.s(20);
			takeButton.tintColor = ColorAcheron.white;
			endButton.bottom(0, -safeAreaInsets.bottom - Units.s(24), takeButton.width, Units.s(40));
			endButton.radius = Units.s(20);
			endButton.fillColor = ColorAcheron.alpha(Menu.destructiveColor, 0.15);
			endButton.pen = new Pen(FontDaltalia.book(16 * Units.S), Menu.destructiveColor, Alignment.center);
			endButton.imageSize = Units.s(20);
			endButton.tintColor = Menu.destructiveColor;
			privacy.pen = new Pen(FontDaltalia.book(11 * Units.S), Theme.textTitle, Alignment.center);
			privacy.bottom(0, -safeAreaInsets.bottom - Units.s(4), view.width - Units.s(32), Units.s(20));
		}

		//Being dismissed stops the stream.
		public override void viewDidDisappear(bool animated)
		{
			base.viewDidDisappear(animated);
			// Only a real dismissal stops viewing; other disappearances leave the stream running.
			if (base.isBeingDismissed) controller.stopViewing();
		}
	}
}
