using System.Reflection;
using System.Text.Json.Nodes;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Sign-in, sign-up and the onboarding steps, driven through OnboardingController as its screens call it.</summary>
[Collection("Program")]
public class OnboardingTests(ProgramFixture program) : IDisposable
{
	OnboardingController onboarding;
	AENavigationController nav;

	/// <summary>The test's onboarding stops its work; the step it left goes with the next test's fresh session.</summary>
	public void Dispose() => program.RunAsync(() => onboarding?.teardown()).GetAwaiter().GetResult();

	/// <summary>The onboarding as the boot shows it: a fresh controller with its first screen in a navigation stack.</summary>
	async Task startOnboarding()
	{
		await program.FreshSession();
		await program.RunAsync(() => {
			onboarding = new OnboardingController();
			nav = new AENavigationController(onboarding.o1VC);
		});
	}

	Task showing(AEViewController screen) => program.Until(() => nav.topViewController == screen);

	async Task<string> codeSentTo(string phoneNumber)
	{
		var codes = await program.Test("verificationCodes");
		var list = codes is JsonArray array ? array : codes["verificationCodes"]!.AsArray();
		return list.Last(entry => entry!["phoneNumber"]!.GetValue<string>() == phoneNumber)!["code"]!.GetValue<string>();
	}

	/// <summary>Number, SMS code: the phone sign-in steps up to the screen after the code.</summary>
	async Task signInByPhone(string nationalNumber, string phoneNumber)
	{
		await askForCode(nationalNumber);
		await enterCode(await codeSentTo(phoneNumber));
	}

	async Task askForCode(string nationalNumber)
	{
		await program.RunAsync(() => {
			onboarding.onO1ContinueTapped();
			onboarding.o2VCPhoneNumber.phoneNumberField.text = nationalNumber;
			onboarding.onO2NextTapped(onboarding.o2VCPhoneNumber);
		});
		await showing(onboarding.o2VCValidate);
	}

	Task enterCode(string code) => program.RunAsync(() => {
		onboarding.o2VCValidate.validateField.hiddenField.text = code;
		onboarding.onO2NextTapped(onboarding.o2VCValidate);
	});

	[Fact]
	public async Task PhoneSignUpCreatesTheAccountAndGoesOnToTheAssistantStep()
	{
		await startOnboarding();
		await signInByPhone("415 555 0121", "+14155550121");
		await showing(onboarding.o3VCEmail);
		await program.RunAsync(() => onboarding.onO3SkipTapped(onboarding.o3VCEmail));
		await showing(onboarding.o2VCFullName);
		await program.RunAsync(() => {
			onboarding.o2VCFullName.fullNameField.text = "Sam Signup";
			onboarding.onO2NextTapped(onboarding.o2VCFullName);
		});
		await showing(onboarding.o3VCAssistant);

		Assert.Equal(Firebase.userId, Daltalia.userId);
		Assert.True(onboarding.accountExists);
		var status = await program.OnMain<DaltaliaAPI.UserStatus>(done => DaltaliaAPI.fetchUserStatus(done, error => throw new Exception(error)));
		Assert.True(status.exists);
		Assert.Equal("Sam Signup", status.name);
		Assert.Equal("+14155550121", status.phoneNumber);
		// The step to resume at is kept for a restart.
		Assert.Equal("assistant", OnboardingController.State.load().step);
	}

	/// <summary>The sign-in flow's private parts: the sheet's web view hands a mitra: callback to receive.</summary>
	static Uri authorizeURL(object flow) => (Uri)flow.GetType().GetProperty("authorizeURL", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(flow)!;
	static void receive(object flow, string callback) => flow.GetType().GetMethod("receive", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(flow, [callback]);

	/// <summary>Apple's page can't be had here: the stand-in's page signs the Apple ID in and returns to the app's scheme.</summary>
	async Task<string> appleCallback(Uri authorize, string appleId)
	{
		using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		var location = $"{program.accountsURL}/auth/apple/authorize{authorize.Query}&login_hint={Uri.EscapeDataString(appleId)}";
		while (!location.StartsWith("mitra:")) location = (await browser.GetAsync(location)).Headers.Location!.ToString();
		return location;
	}

	[Fact]
	public async Task AppleSignInOfANewAppleIdSignsInToFirebaseAndAsksForThePhoneNumber()
	{
		await startOnboarding();
		// In the window, so the sheet's web view shows.
		await program.RunAsync(() => program.window.rootViewController = nav);
		AEViewController sheet = null;
		Microsoft.UI.Xaml.Controls.WebView2 web = null;
		// "Continue with Apple": the stand-in's Apple page shows in the sheet's web view, its form asking for the Apple ID.
		async Task applePage()
		{
			await program.RunAsync(() => onboarding.onAppleSignInTapped());
			sheet = await program.OnMain<AEViewController>(done => done(onboarding.o1VC.presentedViewController));
			web = (Microsoft.UI.Xaml.Controls.WebView2)sheet.GetType().GetField("web", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(sheet)!;
			await program.Until(() => web.CoreWebView2?.DocumentTitle == "Sign in with Apple" && web.Source.AbsoluteUri.StartsWith(program.accountsURL)); // loaded
		}
		// Closing the sheet cancels: no error, the first page as it was.
		await applePage();
		await program.RunAsync(() => sheet.dismiss());
		await program.Until(() => onboarding.o1VC.presentedViewController == null && onboarding.o1VC.appleButton.isEnabled);
		await program.RunAsync(() => Assert.Empty(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetOpenPopupsForXamlRoot(program.window.XamlRoot)));
		// The form filled and sent as the user does; the sheet catches the mitra: return it redirects to.
		await applePage();
		await program.RunAsync(async () => await web.ExecuteScriptAsync("document.querySelector('input[name=login_hint]').value = 'ada.apple@example.com'; document.forms[0].submit()"));

		await showing(onboarding.o2VCPhoneNumber);
		Assert.True(Firebase.isSignedIn);
		Assert.Equal(Firebase.userId, Daltalia.userId);
		Assert.Equal(Firebase.SignInProvider.apple, onboarding.signInProvider);
		Assert.Equal("ada.apple@example.com", onboarding.email);
		Assert.True(onboarding.isNewUser);
	}

	[Fact]
	public async Task AppleCallbackIsRefusedForAnotherFlowsStateOrNonceAndACancelIsNoError()
	{
		async Task<AppleSignIn.SignInError.Kind?> outcome(Func<object, object, Task<string>> callbackFor)
		{
			var result = new TaskCompletionSource<AppleSignIn.SignInError.Kind?>(TaskCreationOptions.RunContinuationsAsynchronously);
			object flow(Action<AppleSignIn.Credentials, Exception> done) => Activator.CreateInstance(typeof(AppleSignIn),
				BindingFlags.NonPublic | BindingFlags.Instance, null, [done], null)!;
			var mine = flow((credentials, error) => result.TrySetResult((error as AppleSignIn.SignInError)?.kind));
			var other = flow((_, _) => { });
			var callback = await callbackFor(mine, other);
			await program.RunAsync(() => receive(mine, callback));
			return await result.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}
		string state(object flow) => System.Web.HttpUtility.ParseQueryString(authorizeURL(flow).Query)["state"];

		// A callback another sign-in started.
		Assert.Equal(AppleSignIn.SignInError.Kind.invalidCallback, await outcome((mine, other) => appleCallback(authorizeURL(other), "eve@example.com")));
		// This flow's state, but a token made for another flow's nonce.
		Assert.Equal(AppleSignIn.SignInError.Kind.missingIdentityToken, await outcome(async (mine, other) => {
			var forOther = await appleCallback(authorizeURL(other), "eve@example.com");
			return forOther.Replace(Uri.EscapeDataString(state(other)), Uri.EscapeDataString(state(mine)));
		}));
		// The user cancelled on Apple's page.
		Assert.Equal(AppleSignIn.SignInError.Kind.cancelled, await outcome((mine, _) =>
			Task.FromResult($"mitra://apple-sign-in#state={Uri.EscapeDataString(state(mine))}&error=user_cancelled_authorize")));
		// The callback the flow asked for signs in.
		Assert.Null(await outcome((mine, _) => appleCallback(authorizeURL(mine), "ada.apple@example.com")));
	}

	[Fact]
	public async Task OnboardingSetupRecordsEmailAssistantCallerIdAndAnswerThenCompletes()
	{
		var completed = false;
		AccountSteps.FakeDesktopApps(); // the verification link the service's dev mode hands to the browser
		await startOnboarding();
		// In the window, as the boot shows it, so each screen appears (the caller-code screen listens once it does).
		await program.RunAsync(() => {
			onboarding.onComplete = () => completed = true;
			program.window.rootViewController = nav;
		});
		await signInByPhone("415 555 0131", "+14155550131");
		await showing(onboarding.o3VCEmail);
		await program.RunAsync(() => onboarding.onSendEmailVerification("sam.setup@example.com"));
		await showing(onboarding.o2VCFullName);
		await program.RunAsync(() => {
			onboarding.o2VCFullName.fullNameField.text = "Sam Setup";
			onboarding.onO2NextTapped(onboarding.o2VCFullName);
		});
		await showing(onboarding.o3VCAssistant);
		var assistantName = "";
		await program.Until(() => (assistantName = onboarding.o3VCAssistant.assistantName).Length > 0);
		await program.RunAsync(() => onboarding.onO3NextTapped(onboarding.o3VCAssistant));
		await showing(onboarding.o3VCSaveNumber);
		await program.RunAsync(() => onboarding.onO3NextTapped(onboarding.o3VCSaveNumber));
		await program.Until(() => nav.topViewController == onboarding.o3VCOutbound || nav.topViewController == onboarding.o3VCNotifications);
		await program.RunAsync(() => {
			if (nav.topViewController == onboarding.o3VCNotifications) onboarding.onO3SkipTapped(onboarding.o3VCNotifications);
		});
		await showing(onboarding.o3VCOutbound);
		await program.RunAsync(() => onboarding.onO3NextTapped(onboarding.o3VCOutbound));
		await showing(onboarding.o3VCCallerCode);
		// The service calls the user's phone and speaks the code; the user doc then says the caller ID is verified.
		await program.Test("phoneCall", new { code = onboarding.callerCode });
		await showing(onboarding.planChoiceVC);
		await program.RunAsync(() => onboarding.planChoiceVC.controller.continueFree());
		await showing(onboarding.o3VCHeardAbout);
		await program.RunAsync(() => onboarding.onO3SkipTapped(onboarding.o3VCHeardAbout));
		await program.Until(() => completed);

		// The answer is written in the background as onboarding ends.
		DaltaliaUser user = null;
		for (var tries = 0; user?.source == null && tries < 50; tries++, await Task.Delay(100))
			user = await program.OnMain<DaltaliaUser>(done => { var users = Observers.user; users.refreshUser(() => done(users.user.raw)); });
		Assert.Equal("Sam Setup", user.name);
		Assert.Equal("sam.setup@example.com", user.email);
		Assert.Equal("skipped", user.source.source);
		Assert.True((await onboardingStatus()).verified);
		var assistants = await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchAssistants(0, done));
		Assert.Equal(assistantName, assistants.Single(a => a.id == user.receptionistAssistantId).name);
	}

	[Fact]
	public async Task PhoneSignInRefusesAWrongCodeAndEndsOnboardingAtOnceForAnExistingAccount()
	{
		const string phone = "+14155550141";
		await program.SignUp(phone, "Eve Existing");
		var completed = false;
		await startOnboarding();
		await program.RunAsync(() => onboarding.onComplete = () => completed = true);

		await askForCode("415 555 0141");
		var code = await codeSentTo(phone);
		await enterCode(code == "000000" ? "111111" : "000000");
		// The wrong code is cleared for another try; nobody is signed in.
		await program.Until(() => onboarding.o2VCValidate.validateField.code.Length == 0);
		Assert.False(Firebase.isSignedIn);
		Assert.Same(onboarding.o2VCValidate, nav.topViewController);

		await enterCode(code);
		await program.Until(() => completed);
		await program.RunAsync(() => {
			Assert.True(Daltalia.isOnboardingComplete);
			Assert.Equal("Eve Existing", Daltalia.userName);
			Assert.False(onboarding.isNewUser);
		});
	}

	[Fact]
	public async Task PlanStepOffersTheFreeTrialOnlyWhileAvailableAndLetsASubscriberThrough()
	{
		const string phone = "+14155550142";
		await program.SignUp(phone, "Paula Plan");
		await program.Test("billing", new { phoneNumber = phone, freeTrial = "expired" });
		async Task<(OnboardingPlanController plan, Func<bool> finished)> planStep(Func<bool> loaded)
		{
			var finished = false;
			var plan = await program.OnMain<OnboardingPlanController>(done => {
				var screen = new OnboardingPlanViewController();
				screen.controller.onComplete = () => finished = true;
				screen.controller.load();
				done(screen.controller);
			});
			await program.Until(loaded);
			return (plan, () => finished);
		}

		var (expired, expiredFinished) = await planStep(() => Observers.appStore.billingStatus?.freeTrial == "expired");
		await program.RunAsync(() => expired.continueFree());
		await Task.Delay(500);
		Assert.False(expiredFinished());

		// A finished checkout: the plan step sees the subscription and finishes by itself.
		await program.Test("billing", new { phoneNumber = phone, provider = "stripe", tier = "pro", plan = "proMonthly",
			periodEnd = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds() });
		var (_, paidFinished) = await planStep(() => true);
		await program.Until(paidFinished);
	}

	[Fact]
	public async Task EmailStepWaitsUntilTheVerificationLinkIsOpened()
	{
		const string phone = "+14155550143";
		var launched = AccountSteps.FakeDesktopApps();
		await startOnboarding();
		await program.SignIn(phone);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Una Mail", "en", done, error => throw new Exception(error.ToString())));
		// A returning user whose account exists resumes at the e-mail step, as the boot rebuilds it.
		await program.RunAsync(() => {
			onboarding.accountExists = true;
			nav.pushViewController(onboarding.o3VCEmail, false);
			var field = (TextField)typeof(EmailO3ViewController).GetField("emailField", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(onboarding.o3VCEmail)!;
			field.text = "una@example.com";
			onboarding.onO3NextTapped(onboarding.o3VCEmail);
		});
		await program.Until(() => onboarding.o3VCEmail.stage == EmailO3ViewController.Stage.awaitingVerification);

		// Continue before the link is opened: the step stays and no address is taken.
		await program.RunAsync(() => onboarding.onO3NextTapped(onboarding.o3VCEmail));
		await Task.Delay(1000);
		await program.RunAsync(() => {
			Assert.Same(onboarding.o3VCEmail, nav.topViewController);
			Assert.Equal("", onboarding.email);
		});

		// The user opens the link from the e-mail (the service's dev mode hands it to the browser).
		var link = File.ReadAllLines(launched).Select(line => line.Split(' ').Last()).Last(url => url.Contains("verifyEmail"));
		using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })) await browser.GetAsync(link);
		await program.RunAsync(() => onboarding.onO3NextTapped(onboarding.o3VCEmail));
		await showing(onboarding.o3VCAssistant);
		Assert.Equal("una@example.com", onboarding.email);
	}

	Task<DaltaliaAPI.UserStatus> onboardingStatus() => program.OnMain<DaltaliaAPI.UserStatus>(done => DaltaliaAPI.fetchUserStatus(done, error => throw new Exception(error)));
}
