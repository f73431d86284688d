using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Plan, credits, usage and billing, auto-reload (AppStoreObserver, StripeBilling, the paywall gate).</summary>
[Collection("Program")]
public class BillingTests(ProgramFixture program)
{
	// One account per test, so no billing state carries over from another test.
	const string phone = "+14155550351", pausedPhone = "+14155550352", tiersPhone = "+14155550353", usagePhone = "+14155550354", hostsPhone = "+14155550355",
		planPhone = "+14155550356", subscriberPhone = "+14155550357", topUpPhone = "+14155550358", itemsPhone = "+14155550359";
	static long inDays(double days) => DateTimeOffset.UtcNow.AddDays(days).ToUnixTimeSeconds();

	Task Billing(object state) => program.Test("billing", state);
	Task Reload() => program.RunAsync(() => Observers.appStore.loadEntitlements());

	[Fact]
	public async Task SubscribingOpensStripeCheckoutAndTheFinishedCheckoutUnlocksPro()
	{
		var launched = AccountSteps.FakeDesktopApps();
		await program.OnboardedAccount(phone);
		Assert.False(Observers.appStore.isPaidSubscriber);
		Assert.Equal(0, Observers.appStore.monthlyAllotment);

		// Settings > Subscription: the paywall with Pro monthly chosen, and its Subscribe button.
		PaywallViewController paywall = null;
		await program.RunAsync(() => program.window.rootViewController = paywall = new PaywallViewController());
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(Observers.appStore.productsLoaded)));
		await program.RunAsync(() => paywall.subscribeButton.sendActions());
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(File.ReadAllText(launched).StartsWith("xdg-open https://checkout.stripe.com/"))));

		// The user pays in the browser; the program's poll after the checkout picks the plan up.
		await Billing(new { phoneNumber = phone, provider = "stripe", tier = "pro", plan = "proMonthly", periodEnd = inDays(30) });
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(Observers.appStore.isPaidSubscriber)));
		Assert.True(Observers.appStore.isSubscribed);
		Assert.Equal(300, Observers.appStore.monthlyAllotment);
		Assert.Equal("Pro", Observers.appStore.currentTierName);
		Assert.True(Observers.appStore.canManageSubscription);
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(paywall.subscribeButton.title == "Manage Subscription".localized)));
		await program.RunAsync(() => program.window.rootViewController = null);
	}

	[Fact]
	public async Task AccessPausesOnlyForALoadedUnpaidAccountWithoutCredits()
	{
		await program.OnboardedAccount(pausedPhone);
		await Billing(new { phoneNumber = pausedPhone, provider = (string)null, tier = (string)null, credits = 0 });

		// Before the entitlements are loaded, a free account is "unknown", not paused.
		await program.RunAsync(() => Observers.reset());
		await program.RunAsync(() => Observers.user.refreshUser());
		Assert.Equal(0, Observers.user.creditsLeft);
		Assert.False(Observers.appStore.isAccessPaused);

		await Reload();
		Assert.True(Observers.appStore.isAccessPaused);
		AEViewController presenter = null;
		await program.RunAsync(() => {
			program.window.rootViewController = presenter = new AEViewController();
			Assert.True(PaywallViewController.refuseIfAccessPaused(presenter));
		});
		var paywall = Assert.IsType<PaywallViewController>(presenter.presentedViewController);
		Assert.True(paywall.accessPaused);
		Assert.True(paywall.outOfCredits);
		await program.RunAsync(() => program.window.rootViewController = null);

		// Credits left, or a paid plan with none left, keep access open.
		await Billing(new { phoneNumber = pausedPhone, credits = 5 });
		await Reload();
		Assert.False(Observers.appStore.isAccessPaused);
		await Billing(new { phoneNumber = pausedPhone, provider = "apple", tier = "pro", credits = 0 });
		await Reload();
		Assert.Equal(0, Observers.user.creditsLeft);
		Assert.False(Observers.appStore.isAccessPaused);
		await program.RunAsync(() => Assert.False(PaywallViewController.refuseIfAccessPaused(new AEViewController())));
	}

	[Fact]
	public async Task TiersGiveTheirAllotmentsAndALapsedStripePeriodCountsAsFree()
	{
		await program.OnboardedAccount(tiersPhone);
		async Task<(bool paid, int allotment, string tier)> with(string provider, string tier, long? periodEnd)
		{
			await Billing(new { phoneNumber = tiersPhone, provider, tier, periodEnd });
			await Reload();
			return (Observers.appStore.isPaidSubscriber, Observers.appStore.monthlyAllotment, Observers.appStore.currentTierName);
		}

		Assert.Equal((true, 4800, "Prime"), await with("stripe", "prime", inDays(10)));
		Assert.Equal((true, 1200, "Premier"), await with("apple", "ultimate", null));
		Assert.Equal((true, 300, "Pro"), await with("google", "pro", null));
		Assert.Equal((false, 0, "Free"), await with("stripe", "pro", inDays(-1)));
		Assert.Equal((false, 0, "Free"), await with("stripe", "prime", null));
		Assert.False(Observers.appStore.isSubscribed);
	}

	[Fact]
	public async Task UsageResetNeedsAResetOutsideTheTrialAndAutoReloadNeedsACard()
	{
		await program.OnboardedAccount(usagePhone);
		UsageSummary usage = null;
		async Task<bool> reset()
		{
			bool used = false;
			await program.RunAsync(async () => { usage = await DaltaliaAPI.fetchUsage(); used = await StripeBilling.useUsageReset(); });
			return used;
		}

		await Billing(new { phoneNumber = usagePhone, resets = 0, credits = 3 });
		Assert.False(await reset());
		Assert.False(usage.canUseReset);
		await Billing(new { phoneNumber = usagePhone, resets = 1, freeTrial = "active" });
		Assert.False(await reset());
		Assert.False(usage.canUseReset);
		await Billing(new { phoneNumber = usagePhone, resets = 1, freeTrial = (string)null });
		Assert.True(await reset());
		Assert.True(usage.canUseReset);
		await program.RunAsync(() => Observers.user.refreshUser());
		Assert.Equal(120, Observers.user.creditsLeft);

		await program.RunAsync(() => Assert.ThrowsAsync<StripeBilling.NoCardException>(() => StripeBilling.setAutoReload(UsageSummary.defaultAutoReload)));
		await Billing(new { phoneNumber = usagePhone, card = new { brand = "visa", last4 = "4242" } });
		(UsageSummary, SavedCard) saved = default;
		var chosen = UsageSummary.defaultAutoReload with { credits = 2000, below = 200, monthlyCents = 30000 };
		await program.RunAsync(async () => saved = await StripeBilling.setAutoReload(chosen));
		Assert.True(saved.Item1.autoReload);
		Assert.Equal(new SavedCard("visa", "4242"), saved.Item2);

		// Settings > Usage & Billing (a Pro account's): the balance, with credits bought on top, and where the credits went.
		await Billing(new { phoneNumber = usagePhone, bought = 250, provider = "stripe", tier = "pro", periodEnd = inDays(30) });
		await Reload();
		var page = new AccountViewController(AccountViewController.Page.usageBilling);
		await program.RunAsync(() => program.window.rootViewController = new AENavigationController(page));
		await program.Until(() => Enumerable.Range(0, page.numberOfSections(page.tableView)).Any(section => page.titleForHeader(page.tableView, section) == "Where Your Credits Went".localized));
		await program.RunAsync(async () => usage = await DaltaliaAPI.fetchUsage());
		Assert.Equal((300d, 120d, 250d), (usage.balance.monthly, usage.balance.left, usage.balance.bought));
		Assert.Equal(chosen, usage.autoReloadSettings); // the saved automatic reload comes back as saved

		// Automatic reload: its row and its sheet price the saved 2,000 credits alike (at $10 for 100 credits), and a
		// clicked preset stays chosen, so Save writes it.
		AutoReloadViewController sheet = null;
		await program.RunAsync(() => {
			var row = Enumerable.Range(0, page.numberOfSections(page.tableView)).SelectMany(section => Enumerable.Range(0, page.numberOfRows(page.tableView, section)).Select(index => new IndexPath(section, index)))
				.Single(path => AutomationProperties.GetName(page.cell(page.tableView, path)).StartsWith("Automatic reload".localized));
			Assert.Equal("Automatic reload, $200 when under $20", AutomationProperties.GetName(page.cell(page.tableView, row)));
			page.didSelectRow(page.tableView, row);
			sheet = Assert.IsType<AutoReloadViewController>(page.presentedViewController);
		});
		AEView amount(string price) => (AEView)VisualTreeHelper.GetParent(ProgramFixture.descendants(sheet.view).OfType<Label>().Single(label => label.text == price));
		await program.RunAsync(() => Assert.Equal(["$50", " · 500 credits"], amount("$50").Children.OfType<Label>().Select(label => label.text)));
		await program.RunAsync(() => program.Click(amount("$100")));
		await Task.Delay(500); // the focus a click moves lands after it
		await program.RunAsync(() => ProgramFixture.descendants(sheet.view).OfType<AEButton>().Single(button => button.title == "Save".localized).sendActions());
		Assert.True(await AccountSteps.Eventually(async () => (await program.Test("billing", new { phoneNumber = usagePhone }))["autoReloadSettings"]?["credits"]?.GetValue<int>() == 1000));
		// Buy Credits prices the same amount alike.
		await program.RunAsync(() => program.window.rootViewController = new BuyCreditsViewController());
		await program.Until(() => ProgramFixture.descendants(program.window.rootViewController.view).Any(view => AutomationProperties.GetName(view) == "$50, 500 credits"));
		// Turned off, it comes back off.
		await program.RunAsync(async () => saved = await StripeBilling.setAutoReload(chosen with { chat = false }));
		Assert.False(saved.Item1.autoReload);
		await program.RunAsync(() => program.window.rootViewController = null);
	}

	[Fact]
	public async Task CheckoutOpensOnlyHttpsPagesOnTheBillingHosts()
	{
		var launched = AccountSteps.FakeDesktopApps();
		await program.OnboardedAccount(hostsPhone);
		async Task<AppStoreObserver.PurchaseResult> checkout(string url)
		{
			File.WriteAllText(launched, "");
			await Billing(new { phoneNumber = hostsPhone, checkoutUrl = url });
			AppStoreObserver.PurchaseResult result = null;
			await program.RunAsync(async () => result = await Observers.appStore.subscribeTo(SubscriptionPlan.proMonthly));
			return result;
		}

		Assert.IsType<AppStoreObserver.PurchaseResult.Failed>(await checkout("https://checkout.stripe.example/c/pay/x"));
		Assert.IsType<AppStoreObserver.PurchaseResult.Failed>(await checkout("http://checkout.stripe.com/c/pay/x"));
		Assert.IsType<AppStoreObserver.PurchaseResult.Failed>(await checkout("javascript:alert(1)"));
		Assert.Equal("", File.ReadAllText(launched));
		Assert.IsType<AppStoreObserver.PurchaseResult.Cancelled>(await checkout("https://billing.stripe.com/p/session/x"));
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(File.ReadAllText(launched) == "xdg-open https://billing.stripe.com/p/session/x\n")));
	}

	[Fact]
	public async Task SubscribersAreNeverSoldASecondPlan()
	{
		var launched = AccountSteps.FakeDesktopApps();
		await program.OnboardedAccount(subscriberPhone);
		async Task<AppStoreObserver.PurchaseResult> subscribeAgain(string provider)
		{
			await Billing(new { phoneNumber = subscriberPhone, provider, tier = "pro", plan = "proMonthly", periodEnd = inDays(20) });
			await Reload();
			AppStoreObserver.PurchaseResult result = null;
			await program.RunAsync(async () => result = await Observers.appStore.subscribeTo(SubscriptionPlan.premierMonthly));
			return result;
		}

		// Billed through Apple: no Stripe page at all. Billed through Stripe: the subscription's portal, not a checkout.
		Assert.IsType<AppStoreObserver.PurchaseResult.Cancelled>(await subscribeAgain("apple"));
		Assert.IsType<AppStoreObserver.PurchaseResult.Cancelled>(await subscribeAgain("stripe"));
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(File.ReadAllText(launched).StartsWith("xdg-open https://billing.stripe.com/"))));
		Assert.DoesNotContain("checkout.stripe.com", File.ReadAllText(launched));
	}

	[Fact]
	public async Task OnboardingPlanLetsAFreeAccountOnOnlyWhileItsTrialIsAvailable()
	{
		await program.OnboardedAccount(planPhone);
		async Task<(OnboardingPlanController plan, Func<bool> finished)> showPlan()
		{
			await program.LoadAccount(); // a fresh store: the plan screen's load ends with the catalog
			var finished = false;
			var plan = new OnboardingPlanController { onComplete = () => finished = true };
			await program.RunAsync(() => plan.load());
			Assert.True(await AccountSteps.Eventually(() => Task.FromResult(Observers.appStore.productsLoaded)));
			return (plan, () => finished);
		}

		await Billing(new { phoneNumber = planPhone, freeTrial = "expired" });
		var (used, usedFinished) = await showPlan();
		await program.RunAsync(() => used.continueFree());
		Assert.False(usedFinished());
		// Paying (the checkout finishing) lets the user on.
		await Billing(new { phoneNumber = planPhone, provider = "stripe", tier = "pro", periodEnd = inDays(30) });
		await Reload();
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(usedFinished())));

		await Billing(new { phoneNumber = planPhone, provider = (string)null, tier = (string)null, freeTrial = (string)null });
		var (fresh, freshFinished) = await showPlan();
		Assert.False(freshFinished());
		await program.RunAsync(() => fresh.continueFree());
		Assert.True(freshFinished());
	}

	[Fact]
	public async Task AddTimeSendsAFreeAccountToThePaywallAndASubscriberToTheTopUp()
	{
		await program.OnboardedAccount(topUpPhone);
		await Billing(new { phoneNumber = topUpPhone, credits = 0 });
		async Task<AEViewController> addTime()
		{
			HomeViewController home = null;
			await program.RunAsync(async () => {
				await Observers.appStore.loadEntitlements();
				program.window.rootViewController = home = new HomeViewController();
				var minutes = Enumerable.Range(0, home.numberOfRows(home.tableView, 0)).Select(i => ((Card)home.cell(home.tableView, new IndexPath(0, i))).face).OfType<MinutesFace>().Single();
				minutes.upgradeButton.sendActions();
			});
			return home.presentedViewController;
		}

		Assert.IsType<PaywallViewController>(await addTime());
		await Billing(new { phoneNumber = topUpPhone, provider = "google", tier = "pro" });
		Assert.True(Assert.IsType<CreditTopUpPopupViewController>(await addTime()).outOfCredits);
		await program.RunAsync(() => program.window.rootViewController = null);
	}

	[Fact]
	public async Task AFailedLaterPageOfUsageRowsIsNotAskedForAgainAndAgain()
	{
		await program.OnboardedAccount(itemsPhone);
		// A billing service that answers a folder's first page (one row, more to come), then stays unavailable.
		var service = new TcpListener(IPAddress.Loopback, 0);
		service.Start();
		var asked = 0;
		_ = Task.Run(async () => {
			try
			{
				while (true)
				{
					using var client = await service.AcceptTcpClientAsync();
					var buffer = new byte[4096];
					var head = Encoding.ASCII.GetString(buffer, 0, await client.GetStream().ReadAsync(buffer));
					var body = head.Contains("usage/items") && Interlocked.Increment(ref asked) == 1
						? """{"items":[{"id":"u1","kind":"messages","at":"2026-01-01T00:00:00Z","credits":1,"items":[]}],"next":"1"}""" : "";
					await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {(body.Length > 0 ? "200 OK" : "503 Service Unavailable")}\r\n"
						+ $"Content-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
				}
			}
			catch (Exception) { } // stopped
		});
		var args = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static)!;
		var launchArgs = Environment.GetCommandLineArgs();
		args.SetValue(null, launchArgs.Select(arg => arg == program.accountsURL ? $"http://127.0.0.1:{((IPEndPoint)service.LocalEndpoint).Port}" : arg).ToArray());
		try
		{
			var page = new UsageItemsViewController("messages", "Messages");
			await program.RunAsync(() => program.window.rootViewController = new AENavigationController(page));
			await program.Until(() => page.numberOfRows(page.tableView, 0) == 1 && asked >= 2);
			await Task.Delay(2000);
			// The first page, and the second once: the failed page waits for the user to scroll to it again.
			Assert.Equal(2, asked);
		}
		finally
		{
			args.SetValue(null, launchArgs);
			service.Stop();
			await program.RunAsync(() => program.window.rootViewController = null);
		}
	}

	[Fact]
	public async Task TheUsageRibbonKeepsAWarningAboutCalls()
	{
		// The usage-warning answer with a warning about call minutes, as the observer takes it in.
		var observer = new UsageWarningObserver();
		var calls = UsageWarningState.from(new() { ["warning"] = new Dictionary<string, object> { ["kind"] = "calls", ["level"] = "low", ["minutesLeft"] = 12d }, ["chatOut"] = false });
		await program.RunAsync(() => typeof(UsageWarningObserver).GetMethod("apply", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(observer, [calls]));
		Assert.Equal("calls", observer.warning?.kind);
	}
}
