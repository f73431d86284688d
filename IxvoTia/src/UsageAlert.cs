/*
 * Shows the out-of-usage alert and its follow-up actions. presentOutOfUsage fetches the usage
 * summary, treating a failed fetch as null. It shows nothing if the presenter already has
 * something presented. present then chooses the message and buttons from trial status,
 * subscription and reset count. The buy-credits and free-reset actions call the billing service,
 * and failures are reported through a plain message alert.
 */
using Acheron;
using System;

namespace IxvoTia
{
	public static class UsageAlert
	{
		public static async void presentOutOfUsage (AEViewController presenter, Action upgrade)
		{
			UsageSummary usage;
			try {
				usage = await DaltaliaAPI.fetchUsage ();
			} catch (Exception e) {
				usage = null;
			}
			// This check comes after the await because another view may have been presented while
			// the fetch ran.
			if (presenter.presentedViewController != null)
				return;
			present (usage, presenter, upgrade);
		}

		static void present (UsageSummary usage, AEViewController presenter, Action upgrade)
		{
			// A null summary counts as not a trial. Trial users are never treated as subscribers,
			// even when isPaidSubscriber is true.
			var trial = (usage?.trial == true);
			var subscriber = Observers.appStore.isPaidSubscriber && !trial;
			string text;
			if (trial)
				text = StringAcheron.get_localized ("You’ve used the chat usage included with your free trial. Subscribe to keep chatting. Incoming calls still work.");
			else {
				// Without a reset date, which includes a failed fetch, the message leaves out when
				// usage resets.
				var resetDate = usage?.resetDate;
				text = resetDate != null
					? StringAcheron.format (StringAcheron.get_localized ("You’ve used this week’s chat usage. It resets %@. Incoming calls still work."), resetDate.Value.format (DateTemplate.bestPattern ("yMMMdjmm", Daltalia.appLocale), Daltalia.appLocale))
					: StringAcheron.get_localized ("You’ve used this week’s chat usage. Incoming calls still work.");
			}
			var alert = new Alert (StringAcheron.get_localized ("Out of Chat Usage"), text, Alert.Style.alert);
			// The free reset is offered only when the summary reports at least one reset; a null
			// summary counts as zero.
			if ((usage?.resets ?? 0) > 0)
				alert.addAction (StringAcheron.get_localized ("Use Free Reset"), Alert.ActionStyle.@default, () => useReset (presenter));
			// Exactly one of Upgrade or Buy Credits is added, depending on subscriber.
			if (!subscriber)
				alert.addAction (StringAcheron.get_localized ("Upgrade"), Alert.ActionStyle.@default, upgrade);
			if (subscriber)
				alert.addAction (StringAcheron.get_localized ("Buy Credits"), Alert.ActionStyle.@default, () => presentBuyCredits (presenter, () => say (StringAcheron.get_localized ("Something went wrong. Please try again."), presenter)));
			alert.addAction (StringAcheron.get_localized ("OK"), Alert.ActionStyle.cancel, null);
			alert.present (presenter);
		}

		public static void presentBuyCredits (AEViewController presenter, Action onFailure)
		{
			var amounts = new int[] { 100, 500, 1000, 5000, 10000 };
			var alert = new Alert (StringAcheron.get_localized ("Buy Credits"), StringAcheron.get_localized ("Credits are used automatically once your weekly chat usage runs out. They never expire."), Alert.Style.alert);
			// Each amount gets its own button. foreach gives every iteration a fresh amount, so
			// each lambda buys its own value, for example 500 for the second button.
			foreach (int amount in amounts) {
				alert.addAction (StringAcheron.format (StringAcheron.get_localized ("%lld credits"), amount), Alert.ActionStyle.@default, () => buy (amount, onFailure));
			}
			alert.addAction (StringAcheron.get_localized ("Cancel"), Alert.ActionStyle.cancel, null);
			alert.present (presenter);
		}

		/// <summary>
		/// Being async void, this method has no caller that could observe an exception, so failures
		/// are caught here and passed to onFailure.
		/// </summary>
		static async void buy (int amount, Action onFailure)
		{
			try {
				await StripeBilling.open (null, null, amount, null, false);
			} catch (Exception) {
				onFailure ();
			}
		}

		static async void useReset (AEViewController presenter)
		{
			bool ok;
			try {
				ok = await StripeBilling.useUsageReset ();
			} catch (Exception) {
				ok = false;
			}
			// An exception is reported the same way as a false result from the reset call.
			say (ok ? StringAcheron.get_localized ("Chat usage reset") : StringAcheron.get_localized ("Something went wrong. Please try again."), presenter);
		}

		static void say (string message, AEViewController presenter)
		{
			new Alert (null, message, Alert.Style.alert).addAction (StringAcheron.get_localized ("OK"), Alert.ActionStyle.@default, null).present (presenter);
		}
	}
}
