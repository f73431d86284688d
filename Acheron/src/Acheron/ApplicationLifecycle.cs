using System.Linq;
using Microsoft.UI.Xaml;
using Windows.UI.Core;

namespace Acheron;

//	iOS lifecycle surface emulated from a Window, so NotificationCenter observers can treat foreground / background the same as on the original device.
//	Foreground = window is active (focused). Background = window hidden from the desktop.
//	UIApplicationWillResignActiveNotification fires only when from .active - transitions through an intermediate .background (a hidden-but-not-yet-unfocused window) emit only didEnterBackground, matching UIKit's "inactive is transient" model.
public static class ApplicationLifecycle {
	//	Notification-name accessors.
	public static string didBecomeActive => "UIApplicationDidBecomeActiveNotification";
	public static string willResignActive => "UIApplicationWillResignActiveNotification";
	public static string didEnterBackground => "UIApplicationDidEnterBackgroundNotification";
	public static string willEnterForeground => "UIApplicationWillEnterForegroundNotification";

	private static ApplicationState state = ApplicationState.active;
	private static Window? observed;

	public static ApplicationState applicationState => state;

	extension(Microsoft.UI.Xaml.WindowActivatedEventArgs e) {
		// Both CodeActivated and PointerActivated count as active; only Deactivated is inactive.
		public bool isActive => e.WindowActivationState != Microsoft.UI.Xaml.WindowActivationState.Deactivated;
	}
	
	public static void observe(Window window) {
		// Observing the same window again is a no-op so handlers aren't attached twice.
		if (observed == window)
			return;
		observed = window;
		window.Activated += (_, e)
			=> activated(e.isActive);
		window.VisibilityChanged += (_, e) => {
			// Becoming visible does nothing here; returning to foreground is signalled only by
			// activation.
			if (e.Visible == false && state != ApplicationState.background) {
				if (state == ApplicationState.active)
					NotificationCenter.post(willResignActive, null);
				state = ApplicationState.background;
				NotificationCenter.post(didEnterBackground, null);
			}
		};
	}
	
	private static void activated(bool active) {
		if (!active) {
			// Deactivation is ignored once already inactive or background, so willResignActive is
			// posted at most once per foreground period.
			if (state != ApplicationState.active)
				return;
			NotificationCenter.post(willResignActive, null);
			state = ApplicationState.inactive;
			return;
		}
		if (state == ApplicationState.active)
			return;
		// willEnterForeground is posted only when coming from background, not from a plain focus
		// loss.
		if (state == ApplicationState.background)
			NotificationCenter.post(willEnterForeground, null);
		state = ApplicationState.active;
		NotificationCenter.post(didBecomeActive, null);
	}
}
