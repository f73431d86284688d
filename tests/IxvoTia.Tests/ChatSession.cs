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
		var uid = await program.SignIn(phoneNumber);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phoneNumber, "Tess Tester", "en", done, error => throw new Exception(error.ToString())));
		await program.RunAsync(() => {
			Daltalia.createWindowIfNeeded(program.window);
			Daltalia.currentAssistantId = null;
			// The program signed in on an earlier launch (its first launch drops a Firebase session it finds).
			UserDefaults.standard.@set(true, "hasLaunchedBefore");
			Daltalia.restartBoot();
		});
		try { await Until(program, () => Daltalia.dashboardController is { } d && Daltalia.window?.rootViewController == d && Observers.user.userId == uid); } catch {
			var boot = typeof(Daltalia).GetField("boot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null);
			var text = string.Join(", ", boot!.GetType().GetFields().Where(f => f.FieldType == typeof(Pebble)).Select(f => f.Name + "=" + ((Pebble)f.GetValue(boot)!).state));
			throw new Exception(text + " user=" + Observers.user.userId + " uid=" + uid);
		}
		return await Main(program, () => Daltalia.dashboardController!);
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

	/// <summary>Reads program state on the UI thread.</summary>
	public static async Task<T> Main<T>(ProgramFixture program, Func<T> read)
	{
		T value = default;
		await program.RunAsync(() => { value = read(); });
		return value;
	}

	/// <summary>Waits until a condition, read on the UI thread, holds.</summary>
	public static async Task Until(ProgramFixture program, Func<bool> condition, double seconds = 30)
	{
		var deadline = DateTime.UtcNow.AddSeconds(seconds);
		while (!await Main(program, condition)) {
			Assert.True(DateTime.UtcNow < deadline, "timed out waiting for the program");
			await Task.Delay(100);
		}
	}
}
