using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Acheron;

namespace IxvoTia.Tests;

/// <summary>Steps the home, billing and referral tests share: an onboarded account loaded into the program, and
/// the server side's own rows (cards, to-dos, directives) read and written as the service does.</summary>
static class AccountSteps
{
	static readonly HttpClient http = new();

	/// <summary>A new account in a fresh session (ProgramFixture.SignUp), the observers' initial load and the
	/// entitlements, as the boot does them.</summary>
	public static async Task<string> OnboardedAccount(this ProgramFixture program, string phoneNumber, string name = "Test User")
	{
		var uid = await program.SignUp(phoneNumber, name);
		await program.LoadAccount();
		return uid;
	}

	/// <summary>The observers' initial load and the entitlements of the signed-in account.</summary>
	public static async Task LoadAccount(this ProgramFixture program)
	{
		await program.RunAsync(() => Observers.reset());
		await program.OnMain<bool>(done => Observers.initialLoad(() => done(true)));
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
	}

	/// <summary>A device/* row call of the signed-in user, as the service's other clients make it.</summary>
	public static async Task<JsonNode> Rows(this ProgramFixture program, string path, object body = null)
	{
		using var request = new HttpRequestMessage(HttpMethod.Post, $"{program.accountsURL}/device/{path}") {
			Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body ?? new { }), Encoding.UTF8, "application/json"),
		};
		request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await Firebase.idToken());
		using var response = await http.SendAsync(request);
		return JsonNode.Parse(await response.Content.ReadAsStringAsync());
	}

	/// <summary>Polls until a condition holds (the program's writes and polls are asynchronous).</summary>
	public static async Task<bool> Eventually(Func<Task<bool>> condition, double seconds = 20)
	{
		var deadline = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < deadline)
		{
			if (await condition()) return true;
			await Task.Delay(250);
		}
		return await condition();
	}

	/// <summary>A tap on a view, as the pointer's tap raises it (the view's Tapped handlers run).</summary>
	public static void Tap(Microsoft.UI.Xaml.UIElement view)
	{
		var raise = typeof(Microsoft.UI.Xaml.UIElement).GetMethod("SafeRaiseEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
		raise.Invoke(view, [Microsoft.UI.Xaml.UIElement.TappedEvent, new Microsoft.UI.Xaml.Input.TappedRoutedEventArgs(), Activator.CreateInstance(raise.GetParameters()[2].ParameterType)]);
	}

	/// <summary>Stands in for the desktop's browser and settings apps: the commands the program runs land in a
	/// file instead (PATH gets a folder of recording scripts, which xdg-open and the settings lookup use).</summary>
	public static string FakeDesktopApps()
	{
		var folder = Path.Combine(Path.GetTempPath(), "ixvotia-desktop-apps-" + Environment.ProcessId);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
			foreach (var app in new[] { "xdg-open", "gnome-control-center" })
			{
				var script = Path.Combine(folder, app);
				File.WriteAllText(script, $"#!/bin/sh\necho \"{app} $*\" >> \"{folder}/launched\"\n");
				File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			}
			Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
		}
		File.WriteAllText(Path.Combine(folder, "launched"), "");
		return Path.Combine(folder, "launched");
	}
}
