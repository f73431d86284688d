/*
 * Handles account-screen actions for the view controller held in vc: syncing the carrier with a
 * loading state and alerts, opening credit top-up for paid subscribers only, and showing the
 * paywall to upgrade or manage a plan. A carrier sync runs a carrier lookup and then a user
 * refresh before the view is updated.
 */
using Acheron;

namespace IxvoTia
{
	public class AccountController
	{
		public AccountViewController vc;

		public bool canSyncCarrier => DaltaliaAPI.canSyncCarrier;

		/// <summary>
		/// Syncing is limited by DaltaliaAPI.canSyncCarrier, and the message describes it as once per
		/// 24 hours. Every step tolerates vc being null.
		/// </summary>
		public void onSyncCarrier ()
		{
			if (!canSyncCarrier) {
				if (vc != null) new Alert (StringAcheron.get_localized ("Note"), StringAcheron.get_localized ("Carrier can only be synced once every 24 hours"), Alert.Style.alert).addAction (StringAcheron.get_localized ("OK"), Alert.ActionStyle.@default, null).present (vc);
				return;
			}
			vc?.setSyncLoading (true);
			// On success the lookup refreshes the user first, so the reloaded table and the toast
			// reflect the new carrier; the loading indicator clears only after that refresh calls
			// back.
			DaltaliaAPI.lookupCarrier (() => Observers.user.refreshUser (() => {
				vc?.setSyncLoading (false);
				vc?.tableView.reloadData ();
				vc?.showToast (StringAcheron.get_localized ("Carrier updated"), false);
			}), () => {
				// The failure path switches to the main queue before it touches the view.
				DispatchQueue.main.async (() => {
					vc?.setSyncLoading (false);
					if (vc != null) new Alert (StringAcheron.get_localized ("Error"), StringAcheron.get_localized ("Failed to look up carrier. Please try again."), Alert.Style.alert).addAction (StringAcheron.get_localized ("OK"), Alert.ActionStyle.@default, null).present (vc);
				});
			});
		}

		public void onAddCreditsTapped ()
		{
			// Non-subscribers get the paywall instead of the top-up screen.
			if (!Observers.appStore.isPaidSubscriber) {
				onUpgradeTapped ();
				return;
			}
			vc?.navigationController?.pushViewController (new CreditTopUpViewController (), true);
		}

		public void onManageSubscriptionTapped ()
		{
			new PaywallViewController {
				manageMode = true,
				modalPresentationStyle = ModalPresentationStyle.pageSheet
			}.show (vc);
		}

		public void onUpgradeTapped ()
		{
			new PaywallViewController {
				modalPresentationStyle = ModalPresentationStyle.pageSheet
			}.show (vc);
		}
	}
}
