using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Invite friends (ReferralViewController: the code, the share link, redeeming a friend's code).</summary>
[Collection("Program")]
public class ReferralTests(ProgramFixture program)
{
	/// <summary>
	/// A separate number for each account, since one account takes at most one redeemed code.
	/// </summary>
	const string referrerPhone = "+14155550361", friendPhone = "+14155550362", rulesPhone = "+14155550363", rulesFriendPhone = "+14155550364";

	/// <summary>
	/// Unlike the fixture's walk, this one leaves out root and also goes into a ContentDialog's
	/// Content, where the redeem field can sit.
	/// </summary>
	static IEnumerable<DependencyObject> descendants(DependencyObject root)
	{
		var children = root is Panel panel ? panel.Children.Cast<DependencyObject>()
			: Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(root)).Select(i => VisualTreeHelper.GetChild(root, i));
		if (root is ContentDialog { Content: DependencyObject content }) children = children.Append(content);
		foreach (var child in children)
		{
			yield return child;
			foreach (var below in descendants(child)) yield return below;
		}
	}

	async Task<ReferralViewController> showReferrals()
	{
		ReferralViewController screen = null;
		await program.RunAsync(() => program.window.rootViewController = screen = new ReferralViewController());
		// The screen counts as shown only once the program holds the user's referral code.
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult((Observers.userDefaults.myReferralCode ?? "").Length > 0)));
		return screen;
	}

	Task<Dictionary<string, object>> redeem(string code) =>
		program.OnMain<Dictionary<string, object>>(done => DaltaliaAPI.redeemReferralCode(code, done, error => done(new() { ["error"] = error })));

	[Fact]
	public async Task AFriendRedeemsTheSharedInviteCode()
	{
		var referrer = await program.OnboardedAccount(referrerPhone, "Ada Referrer");
		await showReferrals();
		var code = Observers.userDefaults.myReferralCode;
		// Send Invite puts the share text on the clipboard, which is read back on the UI thread
		// until it holds the join link.
		await program.RunAsync(() => descendants(program.window).OfType<AEButton>().First(b => b.title == "Send Invite".localized).sendActions());
		string shared = null;
		Assert.True(await AccountSteps.Eventually(async () => {
			await program.RunAsync(async () => shared = await Clipboard.GetContent().GetTextAsync());
			return shared?.Contains(ReferralShareItemSource.joinURL(code).AbsoluteUri) == true;
		}));
		// The link's shape: joinBaseURLString, "/", the code, then a query; for code "AB12" that
		// is ".../AB12?...".
		Assert.StartsWith(Config.joinBaseURLString + "/" + code + "?", ReferralShareItemSource.joinURL(code).AbsoluteUri);

		// The friend opens Invite a Friend, taps Redeem and enters the code.
		await program.OnboardedAccount(friendPhone, "Fay Friend");
		var screen = await showReferrals();
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(screen.navigationItem.rightBarButtonItem != null)));
		await program.RunAsync(() => screen.navigationItem.rightBarButtonItem.action());
		TextField field = null;
		Assert.True(await AccountSteps.Eventually(async () => {
			await program.RunAsync(() => field = VisualTreeHelper.GetOpenPopupsForXamlRoot(program.window.XamlRoot)
				.SelectMany(popup => descendants(popup.Child)).OfType<TextField>().FirstOrDefault());
			return field != null;
		}));
		// The code is typed in lower case, so redeeming must not depend on the letters' case.
		await program.RunAsync(() => { field.text = code.ToLowerInvariant(); field.onReturn(); });

		// The first user row must end up naming the referrer as referred_by_user_id.
		Assert.True(await AccountSteps.Eventually(async () => (string)(await program.Rows("user/rows"))[0]!["referred_by_user_id"] == referrer));
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(screen.navigationItem.rightBarButtonItem == null))); // one code per account
		await program.RunAsync(() => program.window.rootViewController = null);
	}

	[Fact]
	public async Task OwnOrSecondCodesAreRefusedAndAReferralUnlocksNoPlan()
	{
		await program.OnboardedAccount(rulesPhone);
		// A failed fetch passes null, which surfaces as a NullReferenceException on the next line.
		var info = await program.OnMain<Dictionary<string, object>>(done => DaltaliaAPI.fetchReferralInfo(done, error => done(null)));
		var code = (string)info["code"];
		// Redeeming your own code is refused.
		Assert.True((await redeem(code)).ContainsKey("error"));

		await program.OnboardedAccount(rulesFriendPhone);
		Assert.Equal(true, (await redeem(code))["applied"]);
		// The second redemption by the same account is refused.
		Assert.True((await redeem(code)).ContainsKey("error"));

		// After a reload the referral shows no pro access, no subscription and an allotment of 0.
		await program.LoadAccount();
		Assert.False(Observers.user.referralProActive);
		Assert.False(Observers.appStore.isSubscribed);
		Assert.Equal(0, Observers.appStore.monthlyAllotment);
	}
}
