using System.Text.Json.Nodes;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The smaller settings jobs: appearance (theme, kept in UserDefaults) and notification settings
/// (NotificationsObserver.toggle, reported to the server with the device's permissions).</summary>
[Collection("Program")]
public class SettingsTests(ProgramFixture program)
{
	const string phone = "+14155550371";

	[Fact]
	public async Task ThemeChoiceIsKeptForTheNextLaunch()
	{
		AppearanceViewController screen = null;
		await program.RunAsync(() => program.window.rootViewController = screen = new AppearanceViewController());
		AEButton option(Theme.Option choice) => screen.themeCell.Children.OfType<AEButton>().Single(b => b.title == choice.displayName);
		try
		{
			await program.RunAsync(() => option(Theme.Option.dark).sendActions());
			Assert.Equal(Theme.Option.dark, Theme.option);
			Assert.Equal("dark", new UserDefaults("standard").@string("theme")); // what the next launch reads
			// The next launch: nothing read yet and a new window, which the program takes in the saved Dark.
			await program.RunAsync(() => {
				typeof(Theme).GetField("_option", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
				typeof(Daltalia).GetProperty("window")!.SetValue(null, null);
				program.window.RequestedTheme = Microsoft.UI.Xaml.ElementTheme.Default;
				Daltalia.createWindowIfNeeded(program.window);
				Assert.Equal(Microsoft.UI.Xaml.ElementTheme.Dark, program.window.ActualTheme);
			});
		}
		finally
		{
			await program.RunAsync(() => { option(Theme.Option.system).sendActions(); program.window.rootViewController = null; });
		}
		Assert.Equal("system", new UserDefaults("standard").@string("theme"));
	}

	[Fact]
	public async Task NotificationToggleReportsTheDevicesBannersToTheServer()
	{
		await program.OnboardedAccount(phone);
		async Task<string> reported() =>
			(string)(await program.Rows("user/rows"))[0]!["body"]!["permissions"]?["devices"]?[DaltaliaAPI.deviceId]?["notifications"];
		// What the Notifications row's switch calls (DesktopNotificationSettingsViewController).
		Task toggle(bool on) => program.RunAsync(() => Observers.notifications.toggle(on));

		await toggle(false);
		Assert.True(await AccountSteps.Eventually(async () => await reported() == "never"));
		await toggle(true);
		Assert.Equal(NotificationsObserver.Status.enabled, Observers.notifications.status);
		Assert.True(await AccountSteps.Eventually(async () => await reported() == "always"));
		await toggle(false);
		Assert.Equal(NotificationsObserver.Status.disabled, Observers.notifications.status);
		Assert.True(await AccountSteps.Eventually(async () => await reported() == "never"));
	}
}
