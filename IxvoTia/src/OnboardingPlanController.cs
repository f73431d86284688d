/*
 * Decides when the onboarding plan step is done. It loads entitlements and user state and finishes
 * at once for anyone already entitled. Otherwise it keeps the view refreshed until the user picks
 * the free trial or a subscription succeeds. The view controller sets vc and then calls load;
 * every completion goes through finish, which runs onComplete once and cancels the notification
 * subscription.
 */
using Acheron;

namespace IxvoTia
{

public sealed class OnboardingPlanController
{
	public OnboardingPlanViewController? vc;
	public bool isPreview = false;
	public bool busy { get; private set; } = false;
	private readonly Scope scope = new Scope();
	private bool completed = false;
	public Action onComplete = () => { };

	public async void load()
	{
		if (isPreview)
		{
			vc?.refresh();
			return;
		}
		// Subscribed before the awaits, so a subscription change that arrives while entitlements
		// load is not missed.
		NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ =>
		{
			if (Observers.appStore.isPaidSubscriber)
				finish();
			else
				vc?.refresh();
		});
		await Observers.appStore.loadEntitlements();
		await Observers.user.refreshUser();
		if (Observers.appStore.isPaidSubscriber || Observers.user.complimentaryProActive || Observers.user.referralProActive)
		{
			finish();
			return;
		}
		vc?.refresh();
		await Observers.appStore.ensureProductsLoaded();
		vc?.refresh();
	}

	/// <summary>
	/// Until a billing status arrives, the trial counts as available.
	/// </summary>
	public bool freeTrialAvailable => Observers.appStore.billingStatus?.freeTrialAvailable ?? true;

	public void continueFree()
	{
		if (busy || !freeTrialAvailable)
			return;
		finish();
	}

	public async void subscribe()
	{
		if (busy)
			return;
		if (isPreview)
		{
			finish();
			return;
		}
		busy = true;
		vc?.setBusy(true);
		var result = await Observers.appStore.subscribeTo(SubscriptionPlan.proMonthly);
		busy = false;
		vc?.setBusy(false);
		switch (result)
		{
			case AppStoreObserver.PurchaseResult.Success:
				finish();
				break;
			case AppStoreObserver.PurchaseResult.Failed failed:
				vc?.showError("Purchase Failed".localized, failed.message);
				break;
		}
	}

	private void finish()
	{
		// Both the notification handler and load can reach here; the flag limits onComplete to a
		// single call.
		if (completed)
			return;
		completed = true;
		scope.cancel();
		onComplete();
	}

	public void teardown() => scope.cancel();
}

}
