using System.Reflection;
using System.Text.Json.Nodes;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Sign-in, sign-up and the onboarding steps, driven through OnboardingController as its screens call it.</summary>
[Collection("Program")]
public class OnboardingTests(ProgramFixture program)
{
	OnboardingController onboarding;
	AENavigationController nav;

	/// <summary>The onboarding as the boot shows it: a fresh controller with its first screen in a navigation stack.</summary>
	Task startOnboarding() => program.RunAsync(() => {
		Firebase.signOut();
		Daltalia.userId = null;
		OnboardingController.State.clear();
		onboarding = new OnboardingController();
		nav = new AENavigationController(onboarding.o1VC);
	});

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

	[Fact]
	public async Task AppleSignInOfANewAppleIdSignsInToFirebaseAndAsksForThePhoneNumber()
	{
		await startOnboarding();
		await program.RunAsync(() => onboarding.onAppleSignInTapped());
		// Apple's page can't be had here: the stand-in's page signs the Apple ID in and returns to the app's scheme, where
		// the sheet's web view hands the callback to the flow.
		var sheet = await program.OnMain<AEViewController>(done => done(onboarding.o1VC.presentedViewController));
		var flow = sheet.GetType().GetField("flow", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(sheet)!;
		var authorize = (Uri)flow.GetType().GetProperty("authorizeURL", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(flow)!;
		using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		var location = $"{program.accountsURL}/auth/apple/authorize{authorize.Query}&login_hint=ada.apple%40example.com";
		while (!location.StartsWith("mitra:")) location = (await browser.GetAsync(location)).Headers.Location!.ToString();
		await program.RunAsync(() => flow.GetType().GetMethod("receive", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(flow, [location]));

		await showing(onboarding.o2VCPhoneNumber);
		Assert.True(Firebase.isSignedIn);
		Assert.Equal(Firebase.userId, Daltalia.userId);
		Assert.Equal(Firebase.SignInProvider.apple, onboarding.signInProvider);
		Assert.Equal("ada.apple@example.com", onboarding.email);
		Assert.True(onboarding.isNewUser);
	}

	[Fact]
	public async Task OnboardingSetupRecordsEmailAssistantCallerIdAndAnswerThenCompletes()
	{
		var completed = false;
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
		await program.SignIn(phone);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Eve Existing", "en", done, error => throw new Exception(error.ToString())));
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
		await program.RunAsync(() => Observers.reset());
		await program.SignIn(phone);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Paula Plan", "en", done, error => throw new Exception(error.ToString())));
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
		await program.Test("billing", new { phoneNumber = phone, provider = "stripe", tier = "pro", plan = "pro_monthly",
			periodEnd = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds() });
		var (_, paidFinished) = await planStep(() => true);
		await program.Until(paidFinished);
	}

	Task<DaltaliaAPI.UserStatus> onboardingStatus() => program.OnMain<DaltaliaAPI.UserStatus>(done => DaltaliaAPI.fetchUserStatus(done, error => throw new Exception(error)));
}
