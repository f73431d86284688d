using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class BootTests(ProgramFixture program)
{
	const string phone = "+14155550111";

	[Fact]
	public async Task BootOfAnOnboardedUserLoadsTheAccountAndShowsTheDashboard()
	{
		// A session of its own: what an earlier sign-in left goes, as on a sign-out, and no onboarding is under way.
		await program.RunAsync(() => {
			Observers.reset();
			Observers.userDefaults.currentOnboardingStep = null;
		});
		var uid = await program.SignIn(phone);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Boot Tester", "en", done, error => throw new Exception(error.ToString())));

		BootPond boot = null;
		await program.RunAsync(() => {
			Daltalia.userId = uid; // as the sign-in step stores it
			Daltalia.createWindowIfNeeded(program.window);
			boot = new BootPond();
			boot.start();
		});
		try { await program.Until(() => boot.loadUserInterface.completed || boot.showLoadFailure.completed || !boot.showOnboarding.skipped, 40); }
		catch (TimeoutException) { Console.WriteLine("LOG>>>" + File.ReadAllText(Log.path)); throw; }

		await program.RunAsync(() => {
			Assert.True(boot.loadUserInterface.succeeded);
			Assert.Equal(uid, Daltalia.userId);
			Assert.True(Daltalia.isOnboardingComplete);
			Assert.Equal("Boot Tester", Observers.user.user.raw.name);
			// The receptionist the account was made with became the open assistant.
			Assert.Equal(Observers.assistants.receptionistId, Daltalia.currentAssistantId);
			Assert.IsType<DashboardViewController>(program.window.rootViewController);
		});
	}

	/// <summary>Starts the boot as Daltalia.launch does, in the test's window.</summary>
	async Task<BootPond> boot()
	{
		BootPond pond = null;
		await program.RunAsync(() => {
			Daltalia.createWindowIfNeeded(program.window);
			pond = new BootPond();
			pond.start();
		});
		return pond;
	}

	[Fact]
	public async Task BootSignsOutALeftoverSessionAndRetriesAMissingAccountUntilItLoads()
	{
		// First launch of an install that finds a Firebase session but no stored user: the session goes, onboarding shows.
		await program.RunAsync(() => {
			Observers.reset();
			Observers.userDefaults.currentOnboardingStep = null;
			UserDefaults.standard.removeObject("hasLaunchedBefore");
		});
		await program.SignIn("+14155550112");
		var first = await boot();
		await program.Until(() => first.showOnboarding.state == Pebble.State.running);
		Assert.True(first.isLoggedIn.failed);
		Assert.False(Firebase.isSignedIn);

		// A user marked onboarded here whose account the service doesn't have: the load fails and offers to try again,
		// which boots anew and gets to the dashboard once the account is there.
		const string phone = "+14155550113";
		var uid = await program.SignIn(phone);
		await program.RunAsync(() => {
			Daltalia.userId = uid;
			Daltalia.isOnboardingComplete = true;
		});
		var second = await boot();
		await program.Until(() => second.showLoadFailure.state == Pebble.State.running);
		Assert.True(second.connectToDaltaliaAndPullData.failed);
		Assert.True(second.loadUserInterface.skipped);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Late Loader", "en", done, error => throw new Exception(error.ToString())));
		await program.Choose("Try Again");
		await program.Until(() => program.window.rootViewController is DashboardViewController && Observers.user.user?.raw.name == "Late Loader");
	}
}
