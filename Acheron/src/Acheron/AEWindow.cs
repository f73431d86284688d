/*
 * Hosts an app's root view controller as the content of a XAML Window and stacks modal
 * presentations and popovers above it. When a title bar view is set, the content extends into the
 * system title bar and the class draws its own caption buttons and edge resize grips, which hand
 * drags to X11.beginDrag. present and dismiss keep the presentations list, the controllers'
 * presenting and presented links and the two-phase forwardAppearance calls in step around a short
 * fade, while popovers finish their bookkeeping in the Flyout's Closed handler. Escape, Alt+Left
 * and the mouse back button route to dismissTop and goBack, which act on the last presentation.
 * layoutSubviews gives the title bar the top strip and the root and every presentation the area
 * below it, and theme changes recolor and mark every AEView for layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.System;
using Windows.UI;

namespace Acheron;


/// <summary>
/// Becomes the Window's Content and the static current, so it is the root of the visual tree that
/// relayout and themeChanged walk.
/// </summary>
public class AEWindow : AEView
{
	/// <summary>
	/// When this yields null, the resize grips leave presses unhandled and start no drag.
	/// </summary>
	public X11.Native? native => X11.native(window);
	/// <summary>
	/// Created on the first showFrame(true) and kept after the frame is hidden, so a later title
	/// bar reuses the same buttons.
	/// </summary>
	internal CaptionButtons? captions;
	public Color? tintColor;

	public readonly Window window;
	/// <summary>
	/// One grip per X11.Drag value other than move, built once by installFrame and only attached or
	/// detached afterwards by showFrame.
	/// </summary>
	private readonly List<ResizeGrip> grips = [];

	/// <summary>
	/// Set on every pointer press anywhere in the window, including presses a child marked handled,
	/// in this view's coordinates.
	/// </summary>
	internal Point? lastPress;

	/// <summary>
	/// Points at the most recently constructed window.
	/// </summary>
	public static AEWindow? current { get; private set; }

	/// <summary>
	/// Grip z-index 10 000 sits above the caption buttons' 9 999, so where a corner or top grip
	/// overlaps the caption strip, the grip gets the press.
	/// </summary>
	private void installFrame()
	{
		// Add our own resizing mechanism rather than relying on title bar
		foreach (var drag in Enum.GetValues<X11.Drag>().Where(drag => drag != X11.Drag.move))
		{
			var grip = new ResizeGrip(this, drag);
			Canvas.SetZIndex(grip, 10_000);
			grips.Add(grip);
		}

		window.AppWindow.Changed += (_, change) =>
		{
			// Moves and other changes are ignored; only a presenter change, such as maximize or
			// restore, or a resize updates the caption glyph and the layout.
			if (!change.DidPresenterChange && !change.DidSizeChange) return;
			captions?.refresh();
			setNeedsLayout();
		};
	}

	/// <summary>
	/// False for any presenter other than OverlappedPresenter.
	/// </summary>
	internal bool maximized => window.AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Maximized };

	internal void toggleMaximized()
	{
		// Other presenter kinds have no maximize state, so the caption button does nothing under
		// them.
		if (window.AppWindow.Presenter is not OverlappedPresenter presenter) return;
		if (presenter.State == OverlappedPresenterState.Maximized) presenter.Restore();
		else presenter.Maximize();
	}

	/// <summary>
	/// The Parent checks make repeated calls harmless, which matters because swapping one title bar
	/// for another calls this with true again.
	/// </summary>
	private void showFrame(bool shown)
	{
		if (shown)
		{
			captions ??= new(this);
			Canvas.SetZIndex(captions, 9_999);
			if (captions.Parent is null) addSubview(captions);
			foreach (var grip in grips) if (grip.Parent is null) addSubview(grip);
		}
		else
		{
			captions?.removeFromSuperview();
			foreach (var grip in grips) grip.removeFromSuperview();
		}
	}

	/// <summary>
	/// Edges are 5 thick and inset 12 from each corner, with 12 by 12 squares at the corners. In an
	/// 800 by 600 window the top grip is 776 wide starting at x 12, and the left grip is 576 tall
	/// starting at y 12.
	/// </summary>
	private void layoutFrame(double titleBarHeight)
	{
		var captions = this.captions;
		if (captions?.Parent is not null)
			captions.topRight(0, 0, captions.preferredWidth, titleBarHeight);

		var width = this.width;
		var height = this.height;
		foreach (var grip in grips)
		{
			// Grips stay laid out but hidden while maximized or detached, so a maximized window
			// cannot be resized from its edges.
			grip.isHidden = maximized || grip.Parent is null;
			switch (grip.drag)
			{
				case X11.Drag.top:
					grip.topLeft(12, 0, width - 24, 5, true);
					break;
				case X11.Drag.bottom:
					grip.bottomLeft(12, 0, width - 24, 5, true);
					break;
				case X11.Drag.left:
					grip.topLeft(0, 12, 5, height - 24, true);
					break;
				case X11.Drag.right:
					grip.topRight(0, 12, 5, height - 24, true);
					break;
				case X11.Drag.topLeft:
					grip.topLeft(0, 0, 12, 12, true);
					break;
				case X11.Drag.topRight:
					grip.topRight(0, 0, 12, 12, true);
					break;
				case X11.Drag.bottomLeft:
					grip.bottomLeft(0, 0, 12, 12, true);
					break;
				case X11.Drag.bottomRight:
					grip.bottomRight(0, 0, 12, 12, true);
					break;
			}
		}
	}

	/// <summary>
	/// Transparent hit area whose cursor shows the resize direction; a left press hands the whole
	/// drag to the window manager.
	/// </summary>
	internal sealed class ResizeGrip : AEView
	{
		public readonly X11.Drag drag;

		public ResizeGrip(AEWindow window, X11.Drag drag)
		{
			this.drag = drag;
			Background = new SolidColorBrush(Colors.Transparent); // apparently needed for cursor to show up
			// We really need to select these manually, rather than inferring,
			// because Uno maps `Ibeam` *and* `UpDown` to a vertical cursor.
			ProtectedCursor = InputSystemCursor.Create(drag switch
			{
				X11.Drag.right or X11.Drag.left => InputSystemCursorShape.SizeWestEast,
				X11.Drag.top or X11.Drag.bottom => InputSystemCursorShape.SizeNorthSouth,
				X11.Drag.topLeft or X11.Drag.bottomRight => InputSystemCursorShape.SizeNorthwestSoutheast,
				_ => InputSystemCursorShape.SizeNortheastSouthwest,
			});
			// pointer is captured by window manager, not routable anyways
			PointerPressed += (_, e) =>
			{
				// Right and middle presses fall through untouched.
				if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
				if (window.native is not { } native) return;
				// Marking the press handled does not hide it from the window's record handler,
				// which listens with handledEventsToo.
				e.Handled = true;
				X11.beginDrag(native, drag, 1);
			};
		}
	}

	/// <summary>
	/// Three round 24-unit buttons spaced 34 apart, centers included; their 104 units of margin,
	/// buttons and gaps fit within preferredWidth.
	/// </summary>
	internal sealed class CaptionButtons : AEView
	{
		private const double diameter = 24;
		private const double gap = 10;
		private const double margin = 12;

		private readonly AEWindow window;
		private readonly CaptionButton minimize;
		private readonly CaptionButton maximize;
		private readonly CaptionButton close;

		public double preferredWidth => 110;

		/// <summary>
		/// Write-only; pushes one color to all three buttons, each of which redraws its glyph and
		/// background.
		/// </summary>
		public Color tintColor
		{
			set
			{
				foreach (var button in (CaptionButton[]) [minimize, maximize, close])
					button.tintColor = value;
			}
		}

		public CaptionButtons(AEWindow window)
		{
			this.window = window;

			// Like toggleMaximized, this acts only under an OverlappedPresenter.
			minimize = new(CaptionButton.Glyph.minimize, "Minimize".localized, () =>
			{
				if (window.window.AppWindow.Presenter is OverlappedPresenter presenter) presenter.Minimize();
			});
			maximize = new(CaptionButton.Glyph.maximize, "Maximize".localized, window.toggleMaximized);
			close = new(CaptionButton.Glyph.close, "Close".localized, () => window.window.Close());

			addSubview(minimize);
			addSubview(maximize);
			addSubview(close);
		}

		/// <summary>
		/// Swaps the maximize glyph and its accessible name between maximize and restore; the
		/// AppWindow.Changed handler calls it after presenter or size changes.
		/// </summary>
		public void refresh()
		{
			maximize.glyph = window.maximized ? CaptionButton.Glyph.restore : CaptionButton.Glyph.maximize;
			AutomationProperties.SetName(maximize, window.maximized ? "Restore".localized : "Maximize".localized);
		}

		public override void layoutSubviews()
		{
			// Centers the buttons vertically; with a 48-high strip, top is (48 − 24) / 2 = 12.
			var top = (height - diameter) / 2.0;
			close.topRight(-margin, top, diameter, diameter);
			maximize.topRight(-(margin + diameter + gap), top, diameter, diameter);
			minimize.topRight(-(margin + 2 * (diameter + gap)), top, diameter, diameter);
		}
	}

	/// <summary>
	/// Round button with a 16 by 16 vector glyph. The background alpha shows idle, hover and press
	/// states, and the action runs only on a release that ends a press while the pointer is still
	/// over the button.
	/// </summary>
	internal sealed class CaptionButton : AEView
	{
		public enum Glyph
		{
			minimize,
			maximize,
			restore,
			close,
		}

		private bool hovered;
		private bool pressed;

		/// <summary>
		/// Hit testing is off, so pointer events reach the button rather than the glyph's shapes.
		/// </summary>
		private readonly Canvas canvas = new()
		{
			Width = 16,
			Height = 16,
			IsHitTestVisible = false,
		};

		/// <summary>
		/// Each assignment rebuilds the glyph shapes; the constructor's assignment draws the first
		/// glyph.
		/// </summary>
		public Glyph glyph
		{
			get;
			set
			{
				field = value;
				draw();
			}
		}

		private Color color = Colors.Black;
		/// <summary>
		/// Both steps are needed because the glyph's brush and the background are built from color
		/// at the time they are drawn.
		/// </summary>
		public Color tintColor
		{
			get => color;
			set
			{
				color = value;
				draw();
				paint();
			}
		}

		public CaptionButton(Glyph glyph, string label, Action action)
		{
			this.glyph = glyph;
			Background = new SolidColorBrush(Colors.Transparent);
			addSubview(canvas);

			AutomationProperties.SetName(this, label);
			ToolTipService.SetToolTip(this, label);

			PointerEntered += (_, _) =>
			{
				hovered = true;
				paint();
			};
			PointerExited += (_, _) =>
			{
				// Clearing pressed here means a release after the pointer has left does not run
				// the action.
				hovered = false;
				pressed = false;
				paint();
			};
			PointerPressed += (_, e) =>
			{
				pressed = true;
				paint();
				// Capture keeps the release coming to this button even if the pointer moves off
				// it.
				CapturePointer(e.Pointer);
				e.Handled = true;
			};
			PointerReleased += (_, e) =>
			{
				// Requires both flags, so press, move away, move back and release does nothing,
				// since leaving cleared pressed.
				var wasPressed = pressed && hovered;
				pressed = false;
				paint();
				ReleasePointerCapture(e.Pointer);
				if (wasPressed) action();
			};
			// Any lost capture cancels the press without running the action.
			PointerCaptureLost += (_, _) =>
			{
				pressed = false;
				paint();
			};

			paint();
		}

		private void paint()
		{
			// The window manager's buttons step by alpha rather than by color.
			Background = new SolidColorBrush(color.alpha(pressed ? 0.28 : hovered ? 0.16 : 0.08));
		}

		/// <summary>
		/// Clears and rebuilds the shapes with a fresh brush in the canvas's 16-unit coordinate
		/// space, so a color or glyph change never leaves stale shapes behind.
		/// </summary>
		private void draw()
		{
			canvas.Children.Clear();
			var brush = new SolidColorBrush(color);

			void line(double x1, double y1, double x2, double y2) => canvas.Children.Add(new Line
			{
				X1 = x1,
				Y1 = y1,
				X2 = x2,
				Y2 = y2,
				Stroke = brush,
				StrokeThickness = 1.5,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round,
			});

			void square(double x, double y, double side) => canvas.Children.Add(new Rectangle
			{
				Width = side,
				Height = side,
				Stroke = brush,
				StrokeThickness = 1.5,
				RadiusX = 1.5,
				RadiusY = 1.5,
				Margin = new(x, y, 0, 0), // this is position, not just margin
			});

			switch (glyph)
			{
				case Glyph.minimize:
					line(4.5, 11, 11.5, 11);
					break;
				case Glyph.maximize:
					square(4, 4, 8);
					break;
				case Glyph.restore:
					square(3.5, 5.5, 7);
					line(6, 3.5, 11.5, 3.5);
					line(12.5, 4.5, 12.5, 10);
					break;
				case Glyph.close:
					line(4.5, 4.5, 11.5, 11.5);
					line(11.5, 4.5, 4.5, 11.5);
					break;
			}
		}

		public override void layoutSubviews()
		{
			// Half the width makes the 24-unit square a circle with radius 12.
			cornerRadius = width / 2;
			canvas.center(0, 0, 16, 16);
		}
	}


	public AEWindow(Window window)
	{
		this.window = window;
		current = this;
		window.Content = this;
		backgroundColor = Color.white;

		// Seems important to do this early (probably needs to be before the
		// first layout) so that views know what colors to use right away.
		ActualThemeChanged += delegate { themeChanged(); };

		var goBack = new KeyboardAccelerator() { Key = VirtualKey.Left, Modifiers = VirtualKeyModifiers.Menu };
		// Handled mirrors whether a controller took the back action, so an unused Alt+Left keeps
		// routing.
		goBack.Invoked += (_, e) => e.Handled = this.goBack();
		KeyboardAccelerators.Add(goBack);

		var escape = new KeyboardAccelerator() { Key = VirtualKey.Escape };
		// Escape stays unhandled when dismissTop declines, so other handlers can still see it.
		escape.Invoked += (_, e) => e.Handled = dismissTop();
		KeyboardAccelerators.Add(escape);

		// Keeps the accelerators from being shown in tooltips.
		KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;

		// Remember where the pointer was last pressed; the back mouse button goes back.
		void record(object _, PointerRoutedEventArgs e)
		{
			lastPress = e.GetCurrentPoint(this).Position;
			// XButton1 is the mouse back button; it goes back only when a controller handles it.
			if (e.GetCurrentPoint(this).Properties.IsXButton1Pressed) e.Handled = this.goBack();
		}
		// Also observe presses that are marked handled.
		AddHandler(PointerPressedEvent, new PointerEventHandler(record), handledEventsToo: true);

		// The grips are built here but attached only once a title bar is set.
		installFrame();

		Loaded += (_, _) =>
		{
			// Falls back to scale 1 when the element has no XamlRoot yet.
			Screen.rasterScale = XamlRoot?.RasterizationScale ?? 1;
			Screen.isDark = ActualTheme == ElementTheme.Dark;
			if (XamlRoot is not null) XamlRoot.Changed += (_, _) =>
			{
				var scale = XamlRoot.RasterizationScale;
				// XamlRoot.Changed also fires for changes other than scale, so layout is redone
				// only when the scale really differs.
				if (scale == Screen.rasterScale) return;
				Screen.rasterScale = scale;
				setNeedsLayout();
			};
		};
	}

	/// <summary>
	/// Replacing the root hides open popovers and removes and tears down presentations from the
	/// topmost down before the old root is torn down.
	/// </summary>
	public AEViewController? rootViewController
	{
		set
		{
			// Meh. But in theory setting root VC multiple times could happen. Tear down old one first.
			if (_rootViewController is not null)
			{
				// The copies are enumerated because hiding and removing can change the collections
				// being walked.
				foreach (var popover in popovers.Values.ToList()) popover.Hide();
				foreach (var presentation in presentations.Reverse<Presentation>().AsEnumerable().ToList())
				{
					remove(presentation);
					presentation.controller.teardown();
				}

				_rootViewController.view.removeFromSuperview();
				_rootViewController.teardown();
			}

			_rootViewController = value;

			if (value is null)
				return;

			// Index 0 keeps the root below the title bar, the frame and every presentation.
			insertSubview(value.view, 0);
			// Appearance is forwarded in two phases: false now, then true on the next main-queue
			// turn, the same pattern present and dismiss use around their fades.
			value.forwardAppearance(true, false, false);
			setNeedsLayout();

			DispatchQueue.main.@async(() => value.forwardAppearance(true, true, false));
		}
		get => _rootViewController;
	}

	// View Controller Transitions
	// ===========================

	public static Action<AEViewController>? willPresent;

	/// <summary>
	/// Ordered bottom to top; the last entry is what dismissTop and goBack act on.
	/// </summary>
	private readonly List<Presentation> presentations = [];
	/// <summary>
	/// Holds each open Flyout by its controller until its Closed handler runs.
	/// </summary>
	private readonly Dictionary<AEViewController, Flyout> popovers = [];
	/// <summary>
	/// A controller's entry marks a programmatic dismissal and holds its completion; no entry means
	/// the user closed the popover.
	/// </summary>
	private readonly Dictionary<AEViewController, Action> popoverDismissals = [];
	/// <summary>
	/// Coalesces presentationResized calls into one relayout per main-queue turn.
	/// </summary>
	private bool resizeScheduled;

	internal void present(AEViewController controller, AEViewController presenter, bool animated, Action? completion)
	{
		// A presenter can hold only one presented controller; further requests are silently
		// dropped without running completion.
		if (presenter.presentedViewController is not null) return;
		controller.assertAlive();
		willPresent?.Invoke(controller);

		// A popover without a FrameworkElement source falls through and is shown as an ordinary
		// presentation.
		if (controller.modalPresentationStyle == ModalPresentationStyle.popover && controller.popoverSourceView is FrameworkElement popoverSource)
		{
			presentPopover(controller, presenter, popoverSource, completion);
			return;
		}

		controller.isBeingDismissed = false;
		controller.presentingViewController = presenter;
		presenter.presentedViewController = controller;

		var presentation = new Presentation(controller, this);
		presentations.Add(presentation);
		addSubview(presentation);
		setNeedsLayout();
		layoutPending();
		// Focus moves to the new presentation, which is a tab stop, so keyboard input goes there.
		presentation.Focus(FocusState.Programmatic);

		// Only fullScreen hides the presenter; sheets and other styles leave its appearance state
		// unchanged.
		var covers = controller.modalPresentationStyle == ModalPresentationStyle.fullScreen;
		if (covers) presenter.forwardAppearance(false, animated: animated);
		controller.forwardAppearance(true, animated: animated);
		presentation.alpha = 0;
		// A 0.2 s fade, or a duration of zero when not animated.
		ViewAnimation.animate(animated ? 0.2 : 0, () => presentation.alpha = 1, () =>
		{
			if (covers) presenter.forwardAppearance(false, true, animated);
			controller.forwardAppearance(true, true, animated);
			completion?.Invoke();
			// Set only after the fade completes, then one queued dismissal, if any, is run.
			presentation.presented = true;
			if (presentation.afterPresented is { } queued)
			{
				presentation.afterPresented = null;
				queued();
			}
		});
	}

	/// <summary>
	/// byUser is true only from dismissTop, which Escape and the sheet backdrop reach.
	/// </summary>
	internal void dismiss(AEViewController controller, bool animated, Action? completion, bool byUser = false)
	{
		// Triggered by both swipe dismissal and programmatic calls, which may race
		if (controller.isBeingDismissed) return;

		if (popovers.TryGetValue(controller, out var popover))
		{
			// The completion may be null; the Closed handler treats the entry's presence, not its
			// value, as proof of a programmatic dismissal.
			popoverDismissals[controller] = completion!;
			popover.Hide();
			return;
		}

		// Unwind everything stacked above `controller`, so that the whole unwind is
		// backed out of in one go when there are nested presentations.
		var presentationIndex = presentations.FindIndex(p => p.controller == controller);
		// A controller that is not presented completes at once.
		if (presentationIndex < 0)
		{
			completion?.Invoke();
			return;
		}
		// A keyboard shortcut can arrive before the presentation has animated in,
		// in which case it has nothing settled to fade out; wait for it to settle.
		if (!presentations[presentationIndex].presented)
		{
			// One slot per presentation, so a later early dismissal replaces an earlier queued
			// one.
			presentations[presentationIndex].afterPresented = () => dismiss(controller, animated, completion, byUser);
			return;
		}
		// Presentations above the target are removed at once, top down, without fades or
		// appearance calls; only the target fades out.
		foreach (var above in presentations.Skip(presentationIndex + 1).Reverse<Presentation>().AsEnumerable().ToList())
			remove(above);

		var presentation = presentations[presentationIndex];
		var presenter = controller.presentingViewController;
		var covers = controller.modalPresentationStyle == ModalPresentationStyle.fullScreen;
		// Stays true until the fade completes, so a racing second call returns early.
		controller.isBeingDismissed = true;
		controller.forwardAppearance(false, animated: animated);
		if (covers) presenter?.forwardAppearance(true, animated: animated);
		ViewAnimation.animate(animated ? 0.2 : 0, () => presentation.alpha = 0, () =>
		{
			remove(presentation);
			controller.forwardAppearance(false, true, animated);
			if (covers) presenter?.forwardAppearance(true, true, animated);
			if (byUser) controller.presentationControllerDidDismiss();
			// Released before the completion runs.
			controller.release();
			controller.isBeingDismissed = false;
			completion?.Invoke();
		});
	}

	/// <summary>
	/// Unlinks the presentation in both directions so its presenter can present again.
	/// </summary>
	private void remove(Presentation presentation)
	{
		presentations.Remove(presentation);
		presentation.removeFromSuperview();
		if (presentation.controller.presentingViewController is { } presenter) presenter.presentedViewController = null;
		presentation.controller.presentingViewController = null;
	}

	private void presentPopover(AEViewController controller, AEViewController presenter, FrameworkElement source, Action? completion)
	{
		controller.isBeingDismissed = false;
		controller.presentingViewController = presenter;
		presenter.presentedViewController = controller;

		var view = controller.view;
		// The Flyout sizes to these explicit dimensions taken from preferredContentSize.
		view.Width = controller.preferredContentSize.Width;
		view.Height = controller.preferredContentSize.Height;

		// Flyout hosts content within native chrome with its own padding and
		// size limits. Strip them, so the view controller is wholly what is drawn.
		var style = new Style(typeof(FlyoutPresenter));
		style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
		style.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, double.PositiveInfinity));
		style.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty, double.PositiveInfinity));

		var popover = new Flyout() { Content = view, Placement = controller.popoverPlacement, FlyoutPresenterStyle = style };
		popovers[controller] = popover;
		controller.forwardAppearance(true, animated: true);
		popover.Opened += (_, _) =>
		{
			controller.forwardAppearance(true, true, true);
			completion?.Invoke();
		};
		// Both hides requested by dismiss and light dismissals by the user end here, so all
		// popover cleanup lives in this handler.
		popover.Closed += (_, _) =>
		{
			var byUser = !popoverDismissals.ContainsKey(controller);
			var dismissAction = popoverDismissals.GetValueOrDefault(controller);
			popoverDismissals.Remove(controller);
			popovers.Remove(controller);
			// Detaching the content lets the controller's view be placed elsewhere later.
			popover.Content = null;
			controller.forwardAppearance(false, animated: true);
			controller.forwardAppearance(false, true, true);
			if (controller.presentingViewController is { } p) p.presentedViewController = null;
			controller.presentingViewController = null;
			if (byUser) controller.presentationControllerDidDismiss();
			controller.release();
			dismissAction?.Invoke();
		};
		popover.ShowAt(source);
	}

	// Called by the Escape accelerator: dismisses the topmost presented content.
	public bool dismissTop()
	{
		// Flyouts are not presentations, so they are not dismissed here.
		if (XamlRoot is { } xamlRoot && VisualTreeHelper.GetOpenPopupsForXamlRoot(xamlRoot).Count > 0) return false;
		if (presentations.LastOrDefault() is not { } last || last.controller.isModalInPresentation) return false;
		dismiss(last.controller, true, null, true);
		return true;
	}


	/// <summary>
	/// Several calls in one turn produce a single 0.25 s animated relayout of every presentation.
	/// </summary>
	internal void presentationResized()
	{
		if (resizeScheduled) return;
		resizeScheduled = true;
		DispatchQueue.main.@async(() =>
		{
			resizeScheduled = false;
			ViewAnimation.animate(0.25, () =>
			{
				foreach (var presentation in presentations) presentation.setNeedsLayout();
				UpdateLayout();
			});
		});
	}

	/// <summary>
	/// Asks the topmost presentation's controller, or the root when nothing is presented; false
	/// when neither exists.
	/// </summary>
	private bool goBack()
	{
		var responder = presentations.LastOrDefault()?.controller ?? rootViewController;
		return responder is not null && responder.handleBack();
	}

	private void themeChanged()
	{
		Screen.isDark = ActualTheme == ElementTheme.Dark;
		rootViewController?.forwardTheme();

		// Colors don't natively support being dynamic, so for something to recolor
		// itself as a theme changes, it needs to be told rather than figuring it out.
		DynamicColor.recolor(this, Screen.isDark);
		// Every AEView in the tree is marked for layout so views lay out again with the new
		// colors.
		relayout(this);
		if (XamlRoot is { } root)
			foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(root))
				if (popup.Child is { } child) { DynamicColor.recolor(child, Screen.isDark); relayout(child); }
	}

	/// <summary>
	/// Depth-first walk over the whole visual subtree, marking each AEView it meets.
	/// </summary>
	internal static void relayout(DependencyObject node)
	{
		if (node is AEView view) view.setNeedsLayout();
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
			relayout(VisualTreeHelper.GetChild(node, i));
	}

	private AETitleBar? _titleBar;

	/// <summary>
	/// Assigning the same view again does nothing. Setting null hands null to SetTitleBar, stops
	/// extending content into the title bar and hides the caption buttons and grips.
	/// </summary>
	public AETitleBar? titleBar
	{
		set
		{
			if (_titleBar == value) return;
			_titleBar?.removeFromSuperview();
			_titleBar = value;
			window.ExtendsContentIntoTitleBar = value is not null;
			if (value is not null)
			{
				var appTitleBar = window.AppWindow.TitleBar;
				appTitleBar.PreferredHeightOption = TitleBarHeightOption.Tall;
				appTitleBar.ButtonBackgroundColor = Colors.Transparent;
				appTitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
				addSubview(value);
			}
			window.SetTitleBar(value);
			showFrame(value is not null);
			setNeedsLayout();
		}
		get => _titleBar;
	}

	// The height the window manager reserves for the title bar.
	private double titleBarHeight
	{
		// The title bar's height is in pixels, so dividing by the raster scale gives layout units;
		// 72 pixels at scale 1.5 is 48. Zero when no title bar view is set.
		get => titleBar is not null ? window.AppWindow.TitleBar.Height / Screen.rasterScale : 0;
	}

	public override void layoutSubviews()
	{
		var titleBarHeight = this.titleBarHeight;
		// Screen gets the content area below the title bar, not the full window.
		Screen.resize(width, height - titleBarHeight);

		titleBar?.topLeft(0, 0, width, titleBarHeight);
		rootViewController?.view?.topLeft(0, titleBarHeight, width, height - titleBarHeight);
		foreach (var presentation in presentations)
			presentation.topLeft(0, titleBarHeight, width, height - titleBarHeight);

		// The frame is laid out last, using the same title bar height as the rest.
		layoutFrame(titleBarHeight);
	}
	private AEViewController? _rootViewController;

	/// <summary>
	/// Fills the content area and centers its controller's view. Only page sheets show the dimming
	/// backdrop, and a tap on it goes through dismissTop, so modal sheets and open popups block it.
	/// </summary>
	private class Presentation : AEView
	{
		public readonly AEViewController controller;
		/// <summary>
		/// False until the fade-in completes; dismiss defers through afterPresented while it is
		/// false.
		/// </summary>
		public bool presented;
		public Action? afterPresented;
		private readonly ColorView backdrop = new(Color.black.alpha(0.3));

		public Presentation(AEViewController controller, AEWindow window)
		{
			this.controller = controller;
			IsTabStop = true; // allow focus

			backdrop.isHidden = !sheet;
			backdrop.addAction(() => window.dismissTop());
			AutomationProperties.SetName(backdrop, "Close".localized);
			addSubview(backdrop);
			addSubview(controller.view);
		}

		private bool sheet => controller.modalPresentationStyle == ModalPresentationStyle.pageSheet;

		private Size sheetSize
		{
			get
			{
				// A navigation controller with no size hint of its own sizes to its
				// top controller's content instead.
				var content = controller.preferredContentSize is { Width: > 0 } or { Height: > 0 } ? controller.preferredContentSize
					: controller is AENavigationController navigation ? navigation.topViewController?.preferredContentSize ?? default
					: controller.preferredContentSize;
				// Height minus s(32), clamped between s(100) and s(700), is the space a detent
				// resolves against.
				var maxHeight = Math.Max(Units.s(100), Math.Min(Units.s(700), height - Units.s(32)));
				// The selected detent wins, then the first listed, then large.
				var detent = controller.selectedSheetDetent ?? controller.sheetDetents.FirstOrDefault() ?? SheetDetent.large;
				// A zero content dimension falls back to s(600) wide or to the detent's height;
				// either way the sheet keeps s(32) clear of the presentation's width and height.
				return new(
					Math.Min(content.Width > 0 ? content.Width : Units.s(600), width - Units.s(32)),
					Math.Min(content.Height > 0 ? content.Height : detent.resolve(maxHeight), height - Units.s(32))
				);
			}
		}

		public override void layoutSubviews()
		{
			backdrop.topLeft(0, 0, width, height);
			// Non-sheet styles fill the whole area with square corners; sheets are centered and
			// rounded by s(16).
			var size = sheet ? sheetSize : new(width, height);
			controller.view.center(0, 0, size.Width, size.Height);
			controller.view.cornerRadius = sheet ? Units.s(16) : 0;
		}
	}
}
