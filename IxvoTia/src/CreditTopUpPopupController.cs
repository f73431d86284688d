/*
 * Handles taps on the credit top-up popup: buying the selected pack, with a loading state around
 * the store call, and opening the terms and privacy pages.
 */
using Acheron;

namespace IxvoTia
{

public class CreditTopUpPopupController
{
	public CreditTopUpPopupViewController? vc;

	public async void onPurchaseTapped()
	{
		if (vc?.selectedPack is not {} pack)
			return;
		vc.setPurchaseLoading(true);
		var result = await Observers.appStore.purchaseCredits(pack);
		// The view controller may be gone after the await, so it is reached only through
		// null-conditional calls; a cancelled purchase leaves the popup open with no alert.
		vc?.setPurchaseLoading(false);
		switch (result)
		{
			case AppStoreObserver.PurchaseResult.Success: vc?.dismiss(animated: true); break;
			case AppStoreObserver.PurchaseResult.Cancelled: break;
			case AppStoreObserver.PurchaseResult.Failed failed: vc?.showAlert("Purchase Failed".localized, failed.message); break;
		}
	}

	public void onTermsOfUseTapped() =>
		ApplicationDaltalia.openDaltalia(new Uri("https://www.app-vendor.example/terms-of-use"));

	public void onPrivacyPolicyTapped() =>
		ApplicationDaltalia.openDaltalia(new Uri("https://www.app-vendor.example/privacy-policy"));
}

}
