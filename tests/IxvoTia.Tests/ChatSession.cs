using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>
/// A signed-in account booted the way the program boots it: the phone sign-in, the server's user row (onboardUser),
/// then the program's boot (BootPond) up to the dashboard in the fixture's window.
/// </summary>
public static class ChatSession
{
	public static async Task<DashboardViewController> Boot(ProgramFixture program, string phoneNumber)
	{
		var uid = await program.SignUp(phoneNumber, "Tess Tester");
		await program.RunAsync(() => {
			Daltalia.createWindowIfNeeded(program.window);
			// The open assistant of an earlier test's account is not this account's.
			Daltalia.currentAssistantId = null;
			// The program signed in on an earlier launch (its first launch drops a Firebase session it finds).
			UserDefaults.standard.@set(true, "hasLaunchedBefore");
			// The once-a-launch e-mail verification sheet was seen and closed, and "how did you hear about us" was
			// answered in onboarding (either would cover the chat).
			EmailVerificationSheetViewController.markSatisfiedThisLaunch();
			HeardAboutSheetViewController.markAnswered();
			Daltalia.restartBoot();
		});
		try { await Until(program, () => Daltalia.dashboardController is { } d && Daltalia.window?.rootViewController == d && Observers.user.userId == uid); }
		catch (Exception timeout) { throw new Exception("boot stopped: " + await Main(program, bootState), timeout); }
		return await Main(program, () => Daltalia.dashboardController!);
	}

	/// <summary>Each step of the program's boot with its state, for a boot that never reached the dashboard.</summary>
	static string bootState()
	{
		var boot = typeof(Daltalia).GetField("boot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
		return string.Join(", ", boot.GetType().GetFields().Where(f => f.FieldType == typeof(Pebble)).Select(f => $"{f.Name}={((Pebble)f.GetValue(boot)!).state}"));
	}

	/// <summary>Creates an assistant the way the sidebar's New Assistant sheet does, and makes it the receptionist.</summary>
	public static async Task<Assistant> NewAssistant(ProgramFixture program, string name)
	{
		Assistant assistant = null;
		await program.RunAsync(async () => {
			assistant = await DaltaliaAPI.createAssistant(name, "", [], "Be brief.", "voice-1");
			Observers.assistants.add(assistant);
			if (Observers.assistants.receptionistId == null) await Observers.assistants.setReceptionist(assistant.id);
		});
		return assistant;
	}

	/// <summary>The messages the server holds for an assistant, fetched through the program's client.</summary>
	public static Task<List<MessageStruct>> ServerMessages(ProgramFixture program, string assistantId) =>
		program.OnMain<List<MessageStruct>>(done => DaltaliaAPI.fetchMessages(assistantId, 0, done));

	/// <summary>The first view controller of a type in the tree under a root (children, navigation stacks, presented ones).</summary>
	public static T Find<T>(AEViewController root) where T : AEViewController
	{
		if (root == null) return null;
		if (root is T found) return found;
		var next = root.children.Concat(root is AENavigationController nav ? nav.viewControllers : []).Append(root.presentedViewController);
		return next.Select(Find<T>).FirstOrDefault(vc => vc != null);
	}

	/// <summary>The title of the alert dialog the program shows, or null; closes it.</summary>
	public static string TakeAlert(ProgramFixture program)
	{
		var dialog = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetOpenPopupsForXamlRoot(program.window.XamlRoot)
			.Select(popup => popup.Child).OfType<Microsoft.UI.Xaml.Controls.ContentDialog>().FirstOrDefault();
		dialog?.Hide();
		return dialog?.Title as string;
	}

	/// <summary>Reads program state on the UI thread.</summary>
	public static async Task<T> Main<T>(ProgramFixture program, Func<T> read)
	{
		T value = default;
		await program.RunAsync(() => { value = read(); });
		return value;
	}

	/// <summary>Waits until a condition, read on the UI thread, holds (ProgramFixture.Until).</summary>
	public static Task Until(ProgramFixture program, Func<bool> condition, double seconds = 30) => program.Until(condition, (int)seconds);

	/// <summary>Waits until an asynchronous check (e.g. of the server's rows) holds.</summary>
	public static async Task Until(Func<Task<bool>> condition, double seconds = 30)
	{
		var deadline = DateTime.UtcNow.AddSeconds(seconds);
		while (!await condition()) {
			Assert.True(DateTime.UtcNow < deadline, "timed out waiting for the program");
			await Task.Delay(100);
		}
	}
}
