using Acheron;

namespace IxvoTia
{

/// <summary>
/// Drives the paywall: loads the plan prices, starts the checkout for the chosen plan (or, for a
/// subscriber billed here, opens the subscription management page) and opens the legal pages.
/// The purchase itself is confirmed later by the billing status, which refreshes the screen
/// through the subscription notification.
/// </summary>
public class PaywallController
{
	public PaywallViewController? vc;

	/// <summary>The cards show the prices once the catalog has loaded (productsDidLoad).</summary>
	public async void loadPrices()
	{
		await Observers.appStore.ensureProductsLoaded();
	}

	public async void onSubscribeTapped()
	{
		if (vc is not { } screen)
			return;
		// With billing managed on the Stripe portal the button opens it, whatever plan is chosen.
		if (Observers.appStore.usesExternalBillingManagement)
		{
			await Observers.appStore.manageSubscription();
			return;
		}
		var period = screen.monthlySelect.isSelected ? SubscriptionPlan.Period.monthly :
			screen.annualSelect.isSelected ? SubscriptionPlan.Period.annual : (SubscriptionPlan.Period?)null;
		// Nothing happens with no card selected; the button is disabled then anyway.
		if (period is null || SubscriptionPlan.plan(screen.selectedTier, period.Value) is not { } plan)
			return;
		screen.setSubscribeLoading(true);
		var result = await Observers.appStore.subscribeTo(plan);
		// vc is read again after the await because the screen may have closed meanwhile.
		vc?.setSubscribeLoading(false);
		if (result is AppStoreObserver.PurchaseResult.Failed failed)
			vc?.showAlert("Purchase Failed".localized, failed.message);
	}

	public void onTermsOfUseTapped() =>
		ApplicationDaltalia.openDaltalia(new Uri("https://www.app-vendor.example/terms-of-use"));

	public void onPrivacyPolicyTapped() =>
		ApplicationDaltalia.openDaltalia(new Uri("https://www.app-vendor.example/privacy-policy"));
}

}
