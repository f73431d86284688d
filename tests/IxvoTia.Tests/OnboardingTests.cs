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
		await program.RunAsync(() => {
			onboarding.onO1ContinueTapped();
			onboarding.o2VCPhoneNumber.phoneNumberField.text = nationalNumber;
			onboarding.onO2NextTapped(onboarding.o2VCPhoneNumber);
		});
		await showing(onboarding.o2VCValidate);
		var code = await codeSentTo(phoneNumber);
		await program.RunAsync(() => {
			onboarding.o2VCValidate.validateField.hiddenField.text = code;
			onboarding.onO2NextTapped(onboarding.o2VCValidate);
		});
	}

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
}
