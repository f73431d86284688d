using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Settings of the signed-in account: sign out, data controls, the account profile and linked devices.</summary>
[Collection("Program")]
public class AccountSettingsTests(ProgramFixture program)
{
	/// <summary>An onboarded account signed in on this device with its data loaded, as the boot leaves it.</summary>
	async Task<string> signedIn(string phone, string name)
	{
		var uid = await program.SignUp(phone, name);
		await program.OnMain<bool>(done => {
			Daltalia.userId = uid;
			Daltalia.isOnboardingComplete = true;
			Observers.initialLoad(() => done(true));
			Daltalia.deltaPoller.start();
		});
		return uid;
	}

	/// <summary>The user record as the server has it once a condition holds (writes land in the background).</summary>
	async Task<DaltaliaUser> userOnServer(Func<DaltaliaUser, bool> condition)
	{
		for (var tries = 0; ; tries++)
		{
			var user = await program.OnMain<DaltaliaUser>(done => { var users = Observers.user; users.refreshUser(() => done(users.user?.raw)); });
			if (user != null && condition(user) || tries == 50) return user;
			await Task.Delay(100);
		}
	}

	/// <summary>A view of a screen that the screen keeps to itself (its buttons, fields and labels).</summary>
	static T part<T>(object screen, string name) => (T)screen.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(screen)!;

	/// <summary>Clicks a button of a screen once it is on show and enabled.</summary>
	async Task tap(AEViewController screen, string button)
	{
		await program.Until(() => part<AEButton>(screen, button) is { isEnabled: true } shown && !shown.isHidden && shown.superview is { isHidden: false });
		await program.RunAsync(() => part<AEButton>(screen, button).sendActions());
	}

	/// <summary>Shows a sheet in the window as the settings screen presents it.</summary>
	Task present(AEViewController sheet) => program.RunAsync(() => {
		var host = new AEViewController();
		program.window.rootViewController = host;
		host.present(sheet, false);
	});

	/// <summary>What the accounts service answers a call made with an ID token (as another of the user's devices makes it).</summary>
	async Task<HttpStatusCode> statusWith(string idToken, string path, object body = null)
	{
		using var http = new HttpClient();
		using var request = new HttpRequestMessage(HttpMethod.Post, $"{program.accountsURL}/{path}") {
			Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body ?? new { }), System.Text.Encoding.UTF8, "application/json"),
		};
		request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
		return (await http.SendAsync(request)).StatusCode;
	}

	[Fact]
	public async Task SignOutEndsTheServerSessionAndLeavesNoSignedInUser()
	{
		await signedIn("+14155550151", "Sam Signout");
		var token = await Firebase.idToken();
		Assert.Equal(HttpStatusCode.OK, await statusWith(token, "device/user/rows"));

		await program.RunAsync(() => new SettingsController().onSignOutTapped());
		await program.Choose("Sign Out");
		await program.Until(() => !Firebase.isSignedIn);

		await program.RunAsync(() => {
			Assert.Null(Daltalia.userId);
			Assert.False(Daltalia.isOnboardingComplete);
			Assert.Null(Observers.user.user);
		});
		Assert.Equal(HttpStatusCode.Unauthorized, await statusWith(token, "device/user/rows"));
	}

	[Fact]
	public async Task DataControlsSaveTheTogglesArchiveAllChatsAndDeleteTheAccount()
	{
		var uid = await signedIn("+14155550161", "Dana Controls");
		var controls = await program.OnMain<DataControlsController>(done => done(new DataControlsViewController().controller));
		await program.RunAsync(() => {
			controls.onPersonalizeWithMemoriesToggled(false);
			controls.onContactsAutosaveToggled(false);
			controls.onArchiveAllChats();
		});
		await program.Until(() => Observers.assistants.index.Count > 0 && Observers.assistants.index.Values.All(assistant => assistant.archived));
		var user = await userOnServer(user => !user.personalization && !user.contacts_autosave_enabled);
		Assert.False(user.personalization);
		Assert.False(user.contacts_autosave_enabled);
		var archived = await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchArchivedAssistants(done));
		Assert.Contains(archived, assistant => assistant.id == user.receptionistAssistantId);

		await program.RunAsync(() => controls.onDeleteAccount());
		await program.Until(() => !Firebase.isSignedIn && Daltalia.userId == null);
		Assert.DoesNotContain((await program.Test("accounts"))!.AsArray(), account => account!["uid"]!.GetValue<string>() == uid);
	}

	[Fact]
	public async Task PhoneNumberSwitchIsVerifiedByTheCallAndUpdatesTheProfile()
	{
		var uid = await signedIn("+14155550171", "Pat Profile");
		var sheet = new ChangePhoneNumberViewController();
		await present(sheet);
		await program.RunAsync(() => part<TextField>(sheet, "phoneNumberField").text = "415 555 0172");
		await tap(sheet, "continueButton");
		await tap(sheet, "startVerifyButton");
		var code = "";
		await program.Until(() => (code = part<Label>(sheet, "codeLabel").text ?? "").Length > 0);
		// The service calls the new number and the user keys in the code shown.
		await program.Test("phoneCall", new { code });
		await program.Until(() => sheet.presentingViewController == null);

		await program.RunAsync(() => Assert.Equal("+14155550172", Observers.user.phoneNumber));
		Assert.Contains((await program.Test("accounts"))!.AsArray(), account => account!["uid"]!.GetValue<string>() == uid && account["phoneNumber"]!.GetValue<string>() == "+14155550172");
	}

	[Fact]
	public async Task PhoneNumberSwitchWontContinueWithTheCurrentNumber()
	{
		await signedIn("+14155550173", "Cole Current");
		var sheet = new ChangePhoneNumberViewController();
		await present(sheet);
		await program.RunAsync(() => part<TextField>(sheet, "phoneNumberField").text = "415 555 0173");
		await program.Until(() => part<Label>(sheet, "sameNumberLabel").text == "This is your current number".localized);
		await Task.Delay(500);
		await program.RunAsync(() => Assert.False(part<AEButton>(sheet, "continueButton").isEnabled));
	}

	[Fact]
	public async Task EmailVerificationLinkBackToTheProgramRefreshesTheUser()
	{
		var launched = AccountSteps.FakeDesktopApps();
		await program.SignUp("+14155550175", "Vera Link");
		await program.OnMain<bool>(done => Observers.user.refreshUser(() => done(true)));
		await program.OnMain<DaltaliaAPI.EmailVerificationSendResult>(done => DaltaliaAPI.requestEmailVerification("vera@example.com", done));
		await program.Until(() => File.ReadAllText(launched).Contains("verifyEmail"));

		// The user opens the link from the e-mail; the page sends the browser back to the program's link.
		var link = File.ReadAllLines(launched).Select(line => line.Split(' ').Last()).Last(url => url.Contains("verifyEmail"));
		using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		var back = (await browser.GetAsync(link)).Headers.Location!;
		await program.RunAsync(() => MitraDelegate.open(back));
		await program.Until(() => Observers.user.user?.raw.email_verified_at != null);
	}

	[Fact]
	public async Task EmailVerifiedOnReturnToTheProgramAndByContinueFinishesOnce()
	{
		var launched = AccountSteps.FakeDesktopApps();
		await signedIn("+14155550176", "Vera Twice");
		var verified = 0;
		EmailVerificationSheetViewController sheet = null;
		await program.RunAsync(() => {
			program.window.rootViewController = new AEViewController();
			EmailVerificationSheetViewController.presentForVerification(program.window.rootViewController, () => verified++);
			sheet = (EmailVerificationSheetViewController)program.window.rootViewController.presentedViewController;
		});
		await program.RunAsync(() => part<TextField>(sheet, "emailField").text = "vera.twice@example.com");
		await tap(sheet, "doneButton");
		await program.Until(() => File.ReadAllText(launched).Contains("verifyEmail"));
		using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		await browser.GetAsync(File.ReadAllLines(launched).Select(line => line.Split(' ').Last()).Last(url => url.Contains("verifyEmail")));

		// Back in the program after opening the link, the user clicks Continue before the program's own check answers.
		await program.Until(() => part<AEButton>(sheet, "doneButton").isEnabled);
		await program.RunAsync(() => NotificationCenter.post(ApplicationLifecycle.didBecomeActive, null));
		await program.RunAsync(() => part<AEButton>(sheet, "doneButton").sendActions());
		await program.Until(() => verified > 0);
		await Task.Delay(1000);
		Assert.Equal(1, verified);
	}

	[Fact]
	public async Task DevicesScreenRemovesAnotherDeviceAndMakesThisOnePrimary()
	{
		await signedIn("+14155550181", "Devi Ces");
		// This device reports itself as the boot does; the user's phone reports itself to the same account.
		await program.RunAsync(() => DaltaliaAPI.syncPermissions());
		Assert.Equal(HttpStatusCode.OK, await statusWith(await Firebase.idToken(), "syncDevicePermissions",
			new { deviceId = "phone-of-devi", devicePermissions = new { platform = "ios", device_name = "Devi's iPhone" } }));
		await userOnServer(user => user.devices.Count == 2);

		var devices = new DevicesViewController();
		await program.RunAsync(() => program.window.rootViewController = new AENavigationController(devices));
		// Rows are the devices most recently seen first; none is primary yet, so all are in one section.
		async Task choose(string deviceId, string action)
		{
			var row = new IndexPath(0, 0);
			await program.Until(() => {
				var rows = Observers.user.user.raw.devices.OrderByDescending(device => device.lastSeen ?? Date.distantPast).ToList();
				row = new IndexPath(0, rows.FindIndex(device => device.id == deviceId));
				return devices.tableView.cellForRow(row) != null;
			});
			await program.RunAsync(() => devices.didSelectRow(devices.tableView, row));
			await program.Choose(action);
		}
		await choose("phone-of-devi", "Remove");
		await program.Until(() => Observers.user.user.raw.devices.Count == 1);
		await choose(DaltaliaAPI.deviceId, "Make Primary");
		await program.Until(() => Observers.user.user.raw.primaryDeviceId == DaltaliaAPI.deviceId);
		await program.RunAsync(() => Assert.Equal(DaltaliaAPI.deviceId, Observers.user.user.raw.devices.Single().id));
	}
}
