using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Acheron;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Uno.UI.Hosting;
using Windows.UI.Input.Preview.Injection;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The toolkit's application with no program window of its own, for running the program's code on its UI thread.</summary>
public sealed class TestApp : AEApplication
{
	internal static readonly TaskCompletionSource<AEWindow> Ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
	protected override void launched(AEWindow window) => Ready.TrySetResult(window);
}

/// <summary>
/// The program as it is started against the stand-ins: the stand-in server (stubs/Server) on free loopback ports, the
/// process's command line set to the program's -newData launch arguments, and the Uno X11 host with the toolkit's
/// application on a background thread (DISPLAY must be set: run under Xvfb).
/// </summary>
public sealed class ProgramFixture : IDisposable
{
	static readonly Lazy<ProgramFixture> shared = new(() => new ProgramFixture());
	public static ProgramFixture Shared => shared.Value;

	public readonly string accountsURL, aiURL, callsURL;
	public readonly AEWindow window;
	readonly Process server;
	readonly HttpClient http = new();

	public ProgramFixture()
	{
		// The program's settings (UserDefaults, the Firebase session) go to a folder of this run's own, not the one every
		// test host on the machine shares.
		AcheronApp.directory = Directory.CreateTempSubdirectory("ixvotia-tests-").FullName;
		var root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root)!;
		int[] ports = [freePort(), freePort(), freePort()];
		(accountsURL, aiURL, callsURL) = ($"http://127.0.0.1:{ports[0]}", $"http://127.0.0.1:{ports[1]}", $"http://127.0.0.1:{ports[2]}");
		server = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(root, "stubs/Server/bin/Debug/net10.0/Server.dll"),
			"--accounts", $"{ports[0]}", "--ai", $"{ports[1]}", "--calls", $"{ports[2]}"]) { RedirectStandardOutput = true })!;
		server.StandardOutput.ReadLine(); // the server prints its ports once it listens
		// The runtime keeps the command line the host gave it; the program reads its launch arguments from there.
		typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static)!
			.SetValue(null, new[] { "IxvoTia", "-newData", "-newDataAccountURL", accountsURL, "-newDataAIURL", aiURL, "-newDataCallsURL", callsURL });
		// The toolkit's file pickers, registered before the host as LinuxHost does (Uno keeps the first registration).
		typeof(AEApplication).Assembly.GetType("Acheron.FilePickers")!.GetMethod("register", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
		// The program's LinuxHost.run points LibVLCSharp at the system's libvlc.so.5 before any media is probed or played;
		// the host below starts without LinuxHost.run, so that step runs here.
		// It also points the WebKit binding at webkit2gtk-4.1 and registers the Uno extensions (the WebView stand-in among
		// them); those steps run here too. The stand-in web view loads Apple's pages from the stand-in server.
		foreach (var step in new[] { "findVLC", "findWebKit", "registerExtensions" })
			typeof(AEApplication).Assembly.GetType("Acheron.LinuxHost")!.GetMethod(step, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
		Environment.SetEnvironmentVariable("WEBVIEW_HOSTS", $"appleid.apple.com={accountsURL}");
		new Thread(() => {
			try { HostBuilder.UseX11(UnoPlatformHostBuilder.Create().App(() => new TestApp())).Build().Run(); }
			catch (Exception e) { TestApp.Ready.TrySetException(e); }
		}) { IsBackground = true, Name = "Uno UI (tests)" }.Start();
		window = TestApp.Ready.Task.WaitAsync(TimeSpan.FromSeconds(60)).GetAwaiter().GetResult();
	}

	static int freePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>Runs a body on the UI thread, where the program's main queue runs.</summary>
	public Task RunAsync(Func<Task> body)
	{
		var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		DispatchQueue.main.async(async () => {
			try { await body(); done.SetResult(); }
			catch (Exception e) { done.SetException(e); }
		});
		return done.Task.WaitAsync(TimeSpan.FromSeconds(60));
	}

	public Task RunAsync(Action body) => RunAsync(() => { body(); return Task.CompletedTask; });

	/// <summary>Waits on the UI thread for a completion-style call of the program's code.</summary>
	public Task<T> OnMain<T>(Action<Action<T>> call)
	{
		var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
		DispatchQueue.main.async(() => {
			try { call(value => result.TrySetResult(value)); }
			catch (Exception e) { result.TrySetException(e); }
		});
		return result.Task.WaitAsync(TimeSpan.FromSeconds(30));
	}

	/// <summary>Waits until a condition on the program's state holds, checking it on the UI thread.</summary>
	public async Task Until(Func<bool> condition, int seconds = 30)
	{
		var deadline = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			DispatchQueue.main.async(() => { try { done.SetResult(condition()); } catch (Exception e) { done.SetException(e); } });
			if (await done.Task) return;
			if (DateTime.UtcNow > deadline) throw new TimeoutException("the program's state did not reach the expected condition");
			await Task.Delay(100);
		}
	}

	/// <summary>
	/// Picks an action of the alert or action sheet (Acheron.Alert) the program shows, as the user's click does: waits for
	/// a button or menu item with that title in the window's open popups and invokes it.
	/// </summary>
	public Task Choose(string title) => Until(() => {
		foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(window.XamlRoot))
			foreach (var element in descendants(popup.Child))
				switch (element)
				{
					case Button { Content: string text, Visibility: Visibility.Visible } button when text == title:
						new ButtonAutomationPeer(button).Invoke();
						return true;
					case MenuFlyoutItem item when item.Text == title:
						new MenuFlyoutItemAutomationPeer(item).Invoke();
						return true;
				}
		return false;
	});

	/// <summary>
	/// A click of the mouse's left button on the middle of a view, as the pointer makes it (Uno's input injection): the
	/// press and release reach every element under the pointer, and the view's tap follows.
	/// </summary>
	public void Click(UIElement view)
	{
		var at = view.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point(view.ActualSize.X / 2, view.ActualSize.Y / 2));
		InputInjector.TryCreate()!.InjectMouseInput([
			new() { MouseOptions = InjectedInputMouseOptions.Move | InjectedInputMouseOptions.Absolute },
			new() { MouseOptions = InjectedInputMouseOptions.Move, DeltaX = (int)at.X, DeltaY = (int)at.Y },
			new() { MouseOptions = InjectedInputMouseOptions.LeftDown }, new() { MouseOptions = InjectedInputMouseOptions.LeftUp }]);
	}

	internal static IEnumerable<DependencyObject> descendants(DependencyObject root)
	{
		if (root == null) yield break;
		yield return root;
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
			foreach (var child in descendants(VisualTreeHelper.GetChild(root, i))) yield return child;
	}

	/// <summary>A call to the stand-in's test-only endpoints (the outside world a test plays).</summary>
	public async Task<JsonNode> Test(string path, object body = null)
	{
		using var response = body == null ? await http.GetAsync($"{accountsURL}/test/{path}")
			: await http.PostAsync($"{accountsURL}/test/{path}", new StringContent(System.Text.Json.JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
		var text = await response.Content.ReadAsStringAsync();
		return text.Length == 0 ? null : JsonNode.Parse(text);
	}

	/// <summary>Signs in through the program's Firebase client with a phone number and the code the stand-in sent.</summary>
	public async Task<string> SignIn(string phoneNumber)
	{
		var verificationID = await OnMain<string>(done => Firebase.verifyPhoneNumber(phoneNumber, (id, error) => done(id ?? throw error)));
		var codes = await Test("verificationCodes");
		var code = findCode(codes, phoneNumber);
		return await OnMain<string>(done => Firebase.signIn(verificationID, code, (uid, error) => done(uid ?? throw error)));
	}

	/// <summary>
	/// A session of the test's own: what an earlier test's session left goes as the program's logout takes it away (the
	/// sync loop stopped, the observers and their user defaults reset, the dashboard dropped, the Firebase user signed out,
	/// the user-scoped shared data cleared), without the boot logout starts again; and no onboarding is left half-way nor
	/// an earlier screen in the window.
	/// </summary>
	public Task FreshSession() => RunAsync(() => {
		typeof(Daltalia).GetMethod("endSession", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
		Firebase.signOut();
		SharedConstants.clearUserScopedData();
		// The onboarding step outlives a logout (it is one of the settings kept), so a half-way onboarding goes here.
		Observers.userDefaults.currentOnboardingStep = null;
		OnboardingController.State.clear();
		Daltalia.onboardingController = null;
		window.rootViewController = null;
	});

	/// <summary>A new account in a fresh session: the phone sign-in and the server's user row (onboardUser), as onboarding
	/// makes them; returns the user's id.</summary>
	public async Task<string> SignUp(string phoneNumber, string name = "Test User")
	{
		await FreshSession();
		var uid = await SignIn(phoneNumber);
		await OnMain<string>(done => DaltaliaAPI.onboardUser(phoneNumber, name, "en", done, error => throw new Exception($"onboardUser: {error}")));
		return uid;
	}

	static string findCode(JsonNode node, string phoneNumber)
	{
		foreach (var entry in node is JsonArray list ? list : node["verificationCodes"]!.AsArray())
			if (entry!["phoneNumber"]?.GetValue<string>() == phoneNumber) return entry["code"]!.GetValue<string>();
		throw new InvalidOperationException("no code for " + phoneNumber);
	}

	public void Dispose()
	{
		try { server.Kill(); } catch (InvalidOperationException) { }
	}
}

[CollectionDefinition("Program")]
public sealed class ProgramCollection : ICollectionFixture<ProgramFixture> { }
