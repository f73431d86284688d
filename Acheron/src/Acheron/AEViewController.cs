/*
 * Defines view controllers. Each creates its view on first access and registers itself as that
 * view's owner, so any element can find its controller by walking up its superviews. Appearance,
 * theme and teardown calls are passed down the child list. Presentation and dismissal go through
 * the current AEWindow. Changes to the sheet detent or preferred size ask that window to resize,
 * and changes to titles or bar items reload the enclosing navigation bar. SheetDetent maps a
 * maximum height to a sheet height, and NavigationItem and BarButtonItem hold what the bar
 * displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Acheron;

/// <summary>
/// A sheet height, resolved against the maximum height available; `fraction` scales with the
/// space given, `fixed` ignores it.
/// </summary>
public class SheetDetent
{
	/// <summary>
	/// With a maximum of 800, large resolves to 800 and medium to 400. fraction(0.3) gives 240, and
	/// fixed(300) gives 300 whatever the maximum.
	/// </summary>
	public static readonly SheetDetent large = new(maximum => maximum);
	public static readonly SheetDetent medium = new(maximum => maximum / 2);

	private readonly Func<double, double> resolver;

	private SheetDetent(Func<double, double> resolver)
	{
		this.resolver = resolver;
	}

	public static SheetDetent fraction(double value) => new(maximum => maximum * value);

	public static SheetDetent @fixed(double height) => new(_ => height);

	internal double resolve(double maximum) => resolver(maximum);
}

/// <summary>
/// Manages one screen's view, its child controllers and the controllers it presents.
/// </summary>
public class AEViewController
{
	readonly List<AEViewController> childList = [];
	AEView loadedView;

	/// <summary>
	/// The view is built once. prepareView stores it before calling viewDidLoad, so reading view
	/// inside viewDidLoad returns the same instance.
	/// </summary>
	public AEView view => loadedView ??= prepareView();

	AEView prepareView()
	{
		loadedView = loadView();
		// This registration is what parentViewController looks up.
		AEViewController.owners.AddOrUpdate(loadedView, this);
		viewDidLoad();
		return loadedView;
	}

	public bool isViewLoaded => loadedView != null;
	public void loadViewIfNeeded() => _ = view;
	string _title;

	public string title {
		get => _title;
		set {
			_title = value;
			// Only a navigation controller above this one is reloaded; without one the title is
			// just stored.
			navigationController?.navigationBar.reload();
		}
	}

	NavigationItem _navigationItem;

	public NavigationItem navigationItem => _navigationItem ??= new NavigationItem(this);

	public bool extendsUnderNavigationBar { get; set; }

	public bool isMovingFromParent { get; internal set; }

	public AEViewController parent { get; private set; }
	public IReadOnlyList<AEViewController> children => childList;

	public readonly Scope scope = new();

	public AEViewController presentingViewController { get; internal set; }
	public AEViewController presentedViewController { get; internal set; }

	/// <summary>
	/// The heights a sheet presentation of this controller may take.
	/// </summary>
	public IReadOnlyList<SheetDetent> sheetDetents = [SheetDetent.large];

	public ModalPresentationStyle modalPresentationStyle;
	SheetDetent _selectedSheetDetent;

	/// <summary>
	/// The detent the sheet rests at; setting it resizes the presentation.
	/// </summary>
	public SheetDetent selectedSheetDetent {
		get => _selectedSheetDetent;
		set {
			_selectedSheetDetent = value;
			// Unlike preferredContentSize, this setter does not compare values, so assigning the
			// current detent still asks the window to resize.
			AEWindow.current?.presentationResized();
		}
	}

	Windows.Foundation.Size _preferredContentSize;

	public Windows.Foundation.Size preferredContentSize {
		get => _preferredContentSize;
		set {
			if (_preferredContentSize == value) {
				return;
			}
			_preferredContentSize = value;
			AEWindow.current?.presentationResized();
		}
	}

	/// <summary>
	/// The view a popover presentation of this controller is anchored to.
	/// </summary>
	public UIElement popoverSourceView;

	public Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode popoverPlacement =
		Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom;

	/// <summary>
	/// Prevents the presentation from being dismissed interactively.
	/// </summary>
	public bool isModalInPresentation;

	public bool isBeingDismissed { get; internal set; }

	EdgeInsets _safeAreaInsets;

	/// <summary>
	/// Insets of the area left free by bars; a change notifies the controller and lays out
	/// its view again.
	/// </summary>
	public EdgeInsets safeAreaInsets {
		get => _safeAreaInsets;
		set {
			if (value == _safeAreaInsets) {
				return;
			}
			_safeAreaInsets = value;
			// Before the view is loaded the inset is only stored, and no hook runs.
			if (isViewLoaded) {
				viewSafeAreaInsetsDidChange();
				view.setNeedsLayout();
			}
		}
	}

	/// <summary>
	/// Keeps the controller from being torn down when it is released.
	/// </summary>
	public bool isKept;

	/// <summary>
	/// The default root view passes each layout pass to the controller's will-layout and did-layout
	/// hooks, in that order.
	/// </summary>
	public virtual AEView loadView() => new RootView(this);

	private class RootView: AEView
	{
		readonly AEViewController controller;

		public RootView(AEViewController controller)
		{
			this.controller = controller;
		}

		public override void layoutSubviews()
		{
			controller.viewWillLayoutSubviews();
			controller.viewDidLayoutSubviews();
		}
	}

	public virtual void viewDidLoad()
	{
	}

	public bool isTornDown { get; private set; }

	internal void release()
	{
		// A kept controller ignores release, but an explicit teardown call still tears it down.
		if (isKept) {
			return;
		}
		teardown();
	}

	internal void assertAlive()
	{
	}

	public virtual void viewWillAppear(bool animated)
	{
	}

	public virtual void viewDidAppear(bool animated)
	{
	}

	public virtual void viewWillDisappear(bool animated)
	{
	}

	public virtual void viewDidDisappear(bool animated)
	{
	}

	public virtual void viewWillLayoutSubviews()
	{
	}

	public virtual void viewDidLayoutSubviews()
	{
	}

	public virtual void viewSafeAreaInsetsDidChange()
	{
	}

	public virtual void themeDidChange()
	{
	}

	/// <summary>
	/// Children are asked from last to first, and the first that returns true stops the search.
	/// With no visible children the result is false.
	/// </summary>
	public virtual bool handleBack() => appearanceChildren.Reverse().Any(child => child.handleBack());

	public virtual void presentationControllerDidDismiss()
	{
	}

	/// <summary>
	/// Views are weak keys here, so registering a view does not keep it alive.
	/// </summary>
	internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UIElement, AEViewController>
owners = new();

	/// <summary>
	/// Children are torn down through teardown, not release, so their isKept is not consulted. A
	/// copy of the list is iterated so that changes to childList during teardown do not break the
	/// loop.
	/// </summary>
	public virtual void teardown()
	{
		isTornDown = true;
		scope.cancel();
		foreach (var child in childList.ToList()) {
			child.teardown();
		}
	}

	public void addChild(AEViewController child)
	{
		// Detaching first keeps a controller in one child list at most. Adding a child to its
		// current parent moves it to the end.
		child.removeFromParent();
		child.parent = this;
		childList.Add(child);
	}

	public void removeFromParent()
	{
		parent?.childList.Remove(this);
		parent = null;
	}

	public AENavigationController navigationController {
		get {
			// The walk skips the controller itself, so a navigation controller reports the one
			// enclosing it rather than itself.
			for (var c = this; c != null; c = c.parent) {
				if (c is AENavigationController navigation && c != this) {
					return navigation;
				}
			}
			return null;
		}
	}

	public AEWindow window => AEWindow.current;

	public void present(AEViewController viewController, bool animated = true, Action completion = null)
	{
		var presenter = this;
		// The walk goes to the end of the presentation chain, so the new controller is stacked on
		// the topmost one.
		while (presenter.presentedViewController != null) {
			presenter = presenter.presentedViewController;
		}
		AEWindow.current?.present(viewController, presenter, animated, completion);
	}

	public void dismiss(bool animated = true, Action completion = null)
	{
		// Whatever this controller presented is dismissed first. Otherwise the nearest controller
		// up the parent chain that was itself presented is dismissed, and if none exists nothing
		// happens.
		var target = presentedViewController;
		if (target == null) {
			target = this;
			while (target != null && target.presentingViewController == null) {
				target = target.parent;
			}
		}
		if (target == null) {
			return;
		}
		AEWindow.current?.dismiss(target, animated, completion);
	}

	internal void forwardAppearance(bool appearing, bool did = false, bool animated = false)
	{
		if (appearing) {
			if (did) {
				viewDidAppear(animated);
			} else {
				viewWillAppear(animated);
			}
		} else {
			if (did) {
				viewDidDisappear(animated);
			} else {
				viewWillDisappear(animated);
			}
		}
		// Only children whose views are loaded and in the view tree receive the call. A copy is
		// iterated in case a hook changes the child list.
		foreach (var child in appearanceChildren.ToList()) {
			child.forwardAppearance(appearing, did, animated);
		}
	}

	internal virtual IEnumerable<AEViewController> appearanceChildren =>
		childList.Where(c => c.isViewLoaded && c.view.superview != null);

	internal void forwardTheme()
	{
		if (isViewLoaded) {
			themeDidChange();
		}
		// Unloaded children still pass the call on to their own children and presented
		// controllers.
		foreach (var child in childList.ToList()) {
			child.forwardTheme();
		}
		presentedViewController?.forwardTheme();
	}
}

/// <summary>
/// The title and bar buttons a controller shows in the navigation bar.
/// </summary>
public class NavigationItem
{
	private readonly AEViewController controller;

	internal NavigationItem(AEViewController controller)
	{
		this.controller = controller;
	}

	string _title;

	public string title {
		get => _title;
		set {
			_title = value;
			reload();
		}
	}

	IReadOnlyList<BarButtonItem> _leftBarButtonItems = Array.Empty<BarButtonItem>();

	public IReadOnlyList<BarButtonItem> leftBarButtonItems {
		get => _leftBarButtonItems;
		set {
			_leftBarButtonItems = value;
			reload();
		}
	}

	IReadOnlyList<BarButtonItem> _rightBarButtonItems = Array.Empty<BarButtonItem>();

	public IReadOnlyList<BarButtonItem> rightBarButtonItems {
		get => _rightBarButtonItems;
		set {
			_rightBarButtonItems = value;
			reload();
		}
	}

	bool _hidesBackButton;

	public bool hidesBackButton {
		get => _hidesBackButton;
		set {
			_hidesBackButton = value;
			reload();
		}
	}

	UIElement _titleView;

	public UIElement titleView {
		get => _titleView;
		set {
			_titleView = value;
			reload();
		}
	}

	public BarButtonItem leftBarButtonItem {
		get => leftBarButtonItems.FirstOrDefault();
		// A null clears the list. Any other value replaces the list with one item, and the list
		// setter triggers the reload.
		set => leftBarButtonItems = value != null ? [value] : [];
	}

	public BarButtonItem rightBarButtonItem {
		get => rightBarButtonItems.FirstOrDefault();
		set => rightBarButtonItems = value != null ? [value] : [];
	}

	void reload()
	{
		// When the controller has no enclosing navigation controller, this does nothing.
		controller.navigationController?.navigationBar.reload();
	}
}

/// <summary>
/// A button with a label or glyph in the navigation bar.
/// </summary>
public class BarButtonItem
{
	public enum Style
	{
		plain, done
	}

	public string accessibilityLabel;
	public string title { get; set; }
	public Image image { get; set; }
	public string glyph { get; set; }
	public Style style { get; set; }
	public Windows.UI.Color? tintColor;
	public System.Action action { get; set; }
	public System.Action longPressAction;
	private bool _isEnabled;

	/// <summary>
	/// Set by the bar that lays the item out.
	/// </summary>
	internal UIElement button;

	public bool isEnabled {
		get => _isEnabled;
		set {
			_isEnabled = value;
			// Before a bar has created the button, only the flag is stored.
			if (button != null) {
				button.IsHitTestVisible = value;
				button.alpha = value ? 1 : 0.35;
			}
		}
	}

	public BarButtonItem(string title = null, Image image = null, string glyph = null,
		Style style = Style.plain, System.Action action = null)
	{
		this.title = title;
		this.image = image;
		this.glyph = glyph;
		this.style = style;
		// A null action becomes an empty one, so the action can be invoked without a null check.
		this.action = action ?? (() => { });
		_isEnabled = true;
	}

	public static BarButtonItem close(System.Action action) => new(
		glyph: "\xE711", action: action) { accessibilityLabel = "Close".localized };
}

public static class ViewControllerAcheron
{
	extension(UIElement view)
	{
		// The walk returns the first registered owner going up from the element. For a
		// controller's root view that is the controller itself, and the result is null if no
		// ancestor is registered.
		public AEViewController parentViewController {
			get {
				for (var element = view; element != null; element = element.superview) {
					if (AEViewController.owners.TryGetValue(element, out var owner)) {
						return owner;
					}
				}
				return null;
			}
		}
	}
}
