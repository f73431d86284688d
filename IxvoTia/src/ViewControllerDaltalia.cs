using Acheron;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

using VC = Acheron.AEViewController;

namespace IxvoTia;

public static class ViewControllerDaltalia
{
	extension(VC controller)
	{
		// The safe-area top inset, except on a page carrying a desktop search bar,
		// whose navbar is 56 tall.
		public double navBarHeight =>
			controller is DMViewController { desktopSearchBar: not null } ? Units.s(56) : controller.safeAreaInsets.top;
		public double tabBarHeight => controller.safeAreaInsets.bottom;
	}

	// Whether the page's live search field has focus: the page's desktop search
	// bar when it has one, otherwise the given search bar.
	public static bool isPageSearchActive(this VC controller, SearchBar searchBar) =>
		((controller as DMViewController)?.desktopSearchBar ?? searchBar).textField.isFirstResponder;

	// Takes focus from the page's desktop search bar, if any, and from the given
	// search bar.
	public static void dismissPageSearch(this VC controller, SearchBar searchBar)
	{
		(controller as DMViewController)?.desktopSearchBar?.resignFirstResponder();
		// Both are resigned, since either may hold focus.
		searchBar.resignFirstResponder();
	}

	// Installs the search bar as the page's desktop search once the page is in
	// a navigation controller.
	public static void setPageSearchController(this VC controller, SearchBar searchBar)
	{
		// Before the page is in a navigation controller, nothing is installed and no later retry
		// happens here.
		if (controller is DMViewController dm && controller.navigationController is not null)
			dm.installDesktopSearch(searchBar);
	}

	// Applies the desktop field to the search bar and attaches it to its page.
	public static void configureSearchPlacement(this VC controller, SearchBar searchBar)
	{
		// The field is applied before installing, so the installed bar already has the desktop
		// field.
		SearchBarMitra.applyDesktopField(searchBar);
		controller.setPageSearchController(searchBar);
	}
}
