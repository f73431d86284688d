/*
 * Handles taps from the settings screen. Most handlers push a detail controller through vc, some
 * open fixed web pages, and one toggles notifications. Sign-out shows a confirmation alert before
 * asking the API to end the session, and shows an error alert if that fails. vc must be assigned
 * before any handler runs, and a static flag shared by all instances lets only one sign-out
 * request run at a time.
 */
#nullable enable
using System;
using Acheron;

namespace IxvoTia;

public class SettingsController
{
	public SettingsViewController vc = null!;
	/// <summary>
	/// Set while a logout request is pending, and cleared on both success and failure so that
	/// sign-out can be retried.
	/// </summary>
	static bool signingOut;

	public void onSubscriptionTapped()
	{
		// Opens the paywall as a page sheet, in manage mode for current paid subscribers.
		new PaywallViewController { manageMode = Observers.appStore.isPaidSubscriber, modalPresentationStyle = ModalPresentationStyle.pageSheet }
			.show(vc);
	}
	public void onAccountTapped() { vc.showDetail(new AccountViewController(AccountViewController.Page.account)); }
	public void onUsageBillingTapped() { vc.showDetail(new AccountViewController(AccountViewController.Page.usageBilling)); }
	public void onAppearanceTapped() { vc.showDetail(new AppearanceViewController()); }
	public void onNotificationsToggled(bool on) { Observers.notifications.toggle(on); }
	public void onDataControlsTapped() { vc.showDetail(new DataControlsViewController()); }
	public void onArchiveTapped() { vc.showDetail(new ArchiveViewController()); }
	public void onMemoriesTapped() { vc.showDetail(new MemoriesViewController()); }
	public void onVaultTapped() { vc.showDetail(new VaultViewController()); }
	public void onCallsTapped() { vc.showDetail(new CallsViewController()); }
	public void onConnectorsTapped() { vc.showDetail(new ConnectorsViewController(false)); }
	public void onDevicesTapped() { vc.showDetail(new DevicesViewController()); }
	public void onContactsTapped()
	{
		vc.showDetail(new ContactsViewController());
	}
	public void onAssistantTapped(string id)
	{
		// Ids with no known assistant are ignored rather than opening a detail page.
		if (Observers.assistants.assistant(id) is null) return;
		var detailController = new AssistantDetailViewController(id);
		vc.showDetail(detailController);
	}

	public void onInviteFriendsTapped() { vc.showDetail(new ReferralViewController()); }
	/// <summary>
	/// These handlers open fixed external pages and never use vc.
	/// </summary>
	public void onGetStartedTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://www.product.example/#features"), null, null); }
	public void onHelpFAQTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://www.product.example/pricing#faq"), null, null); }

	public void onXTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://x.com/example_app"), null, null); }
	public void onInstagramTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://www.instagram.com/exampleapp/"), null, null); }
	public void onCommunityTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://community.product.example/latest"), null, null); }

	public void onTermsOfUseTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://www.product.example/terms-of-use"), null, null); }
	public void onPrivacyPolicyTapped() { ApplicationDaltalia.openDaltalia(new Uri("https://www.product.example/privacy-policy"), null, null); }

	public void onSignOutTapped(AEViewController? from = null)
	{
		// Checked here so no confirmation alert appears while a logout is already pending.
		if (signingOut) return;
		// Error alerts go to the controller supplied by the caller, or to vc when none is given.
		var presenter = from ?? vc;
		new Alert(
			"Sign Out".localized,
			"Are you sure you want to sign out?".localized)
			.addAction("Cancel".localized, Alert.ActionStyle.cancel, null)
			.addAction("Sign Out".localized, Alert.ActionStyle.destructive, () =>
			{
				// Checked again because several confirmation alerts can be open at once; the first
				// one confirmed claims the flag.
				if (signingOut) return;
				signingOut = true;
				// The flag is cleared before the local logout runs.
				Action done = () => { signingOut = false; Daltalia.logout(); };
				DaltaliaAPI.logoutSession(done, () =>
				{
					signingOut = false;
					var alert = new Alert(
						"Error".localized,
						"Something went wrong. Please try again.".localized)
						.addAction("OK".localized, Alert.ActionStyle.@default, null);
					if (presenter is not null)
						alert.present(presenter);
				});
			}).present();
	}
}
