/*
 * Supplies the notification name that is posted when credits change.
 */
using Acheron;

namespace IxvoTia
{
	public static class NotificationUserObserver
	{
		public static string creditsDidChange => "creditsDidChange";
	}
}
