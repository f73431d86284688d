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
}
