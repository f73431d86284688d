using System.Reflection;
using Acheron;
using IxvoTia;
using Windows.System;
using Windows.UI.Input.Preview.Injection;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class MemoriesTests(ProgramFixture program)
{
	static async Task<string> userMemory() => Acheron.JSON.stringify(((Dictionary<string, object>)(await Accounts.All("user"))[0]).GetValueOrDefault("body") is Dictionary<string, object> body ? body.GetValueOrDefault("memory") : null, false);

	/// <summary>The composer's send on the Memories screen (what pressing send in its accessory runs).</summary>
	static void send(MemoriesViewController vc, string text) =>
		typeof(MemoriesViewController).GetMethod("sendMemoryInstruction", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vc, [text]);

	[Fact]
	public async Task MemoryToldOnTheScreenShowsIsForgottenAndMovedToAnAssistantOnTheServer()
	{
		await program.SignUp("+14155552901", "Memory Owner");
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
		MemoriesViewController vc = null;
		// The first is typed into the screen's composer and sent with Enter (injected as the key is), which leaves the field empty.
		KeyboardField field = null;
		await program.RunAsync(() => {
			program.window.rootViewController = vc = new MemoriesViewController();
			field = ((KeyboardDanceController)typeof(MemoriesViewController).GetField("_dance", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(vc)).realAccessory.danceField;
			field.text = "Likes green tea";
			field.becomeFirstResponder();
		});
		await program.Until(() => field.textView.isFirstResponder);
		await program.RunAsync(() => InputInjector.TryCreate()!.InjectKeyboardInput([
			new() { VirtualKey = (ushort)VirtualKey.Enter }, new() { VirtualKey = (ushort)VirtualKey.Enter, KeyOptions = InjectedInputKeyOptions.KeyUp }]));
		await program.RunAsync(() => Assert.Equal("", field.text));
		// The second is sent once the first shows, as a person sees one note land before typing the next: the first
		// send's user refresh has then landed before the second write, so the two refreshes never cross.
		await program.Until(() => vc.memoryGroups.SelectMany(g => g.memories).Contains("Likes green tea"));
		await program.RunAsync(() => send(vc, "Allergic to peanuts"));
		await program.Until(() => vc.memoryGroups.SelectMany(g => g.memories).Count() == 2);

		await program.RunAsync(() => {
			var group = vc.memoryGroups.FindIndex(g => g.memories.Contains("Likes green tea"));
			vc.removeMemory(group, 0);
		});
		string memory = null;
		for (var i = 0; i < 50 && (memory == null || memory.Contains("green tea")); i++, await Task.Delay(100)) memory = await userMemory();
		Assert.DoesNotContain("green tea", memory);
		Assert.Contains("Allergic to peanuts", memory);
		// The move waits for the forget's own user refetch, so an older user cannot land after the move's refresh.
		await program.Until(() => !Observers.user.user_context.Contains("green tea"));

		// Move the peanuts document, not the first of the two (the screen's Move to menu on the one chosen).
		var chefId = (string)(await Accounts.Insert("assistant", new() { ["name"] = "Chef", ["body"] = new Dictionary<string, object>() }))["id"];
		await program.RunAsync(() => Observers.assistants.initialLoad(all => Observers.assistants.loadObserveds(all)));
		await program.Until(() => Observers.assistants.assistant(chefId) != null);
		await program.RunAsync(() => typeof(MemoriesViewController).GetMethod("transfer", BindingFlags.NonPublic | BindingFlags.Instance)!
			.Invoke(vc, [MemoryTransferSupport.items(vc.memoryGroups.Where(g => g.memories.Contains("Allergic to peanuts"))), MemoryTransferMode.move, Observers.assistants.assistant(chefId)]));
		await program.Until(() => !vc.memoryGroups.SelectMany(g => g.memories).Any());
		var chef = (await Accounts.All("assistant")).Cast<Dictionary<string, object>>().Single(a => (string)a["id"] == chefId);
		Assert.Contains("Allergic to peanuts", Acheron.JSON.stringify(chef["body"], false));
		Assert.DoesNotContain("peanuts", await userMemory());
	}

	[Fact]
	public async Task MemoryEditsAreRefusedWhileAccessIsPausedAndGoThroughOncePaid()
	{
		var uid = await program.SignUp("+14155552902", "Paused Memory");
		await program.Test("billing", new { uid, credits = 0 });
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
		MemoriesViewController vc = null;
		await program.RunAsync(() => { vc = new MemoriesViewController(); _ = vc.view; send(vc, "Likes jazz"); });
		await Task.Delay(1000);
		Assert.DoesNotContain("jazz", await userMemory() ?? "");
		await program.RunAsync(() => Assert.True(vc.presentedViewController is PaywallViewController { accessPaused: true, outOfCredits: true }));

		await program.Test("billing", new { uid, provider = "stripe", tier = "pro", plan = "pro_monthly", periodEnd = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds() });
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
		await program.RunAsync(() => send(vc, "Likes jazz"));
		await program.Until(() => vc.memoryGroups.SelectMany(g => g.memories).Contains("Likes jazz"));
	}

	/// <summary>The Memories screen of a new account whose saved memory on the server holds these documents.</summary>
	async Task<MemoriesViewController> screenWith(string phoneNumber, List<object> memory)
	{
		await program.SignUp(phoneNumber, "Memory Keeper");
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
		await DaltaliaAPI.userBodySet(["memory"], memory);
		await program.OnMain<bool>(done => DaltaliaAPI.fetchUsers(raws => DispatchQueue.main.async(() => { Observers.user.loadObserveds([new User(raws[0])]); done(true); })));
		MemoriesViewController vc = null;
		await program.RunAsync(() => program.window.rootViewController = vc = new MemoriesViewController());
		await program.Until(() => vc.store.knowledgeSources.Count > 0);
		return vc;
	}

	static Dictionary<string, object> file(string title, string content) => new() { ["memoryTitle"] = title, ["type"] = "file", ["content"] = content };

	[Fact]
	public async Task SourcesRemovedOneAfterTheOtherAreBothGoneFromTheServer()
	{
		var vc = await screenWith("+14155552903", [file("Lease.pdf", "Rent is due on the first"), file("Insurance.pdf", "Policy renews in May")]);
		// The second goes while the first removal's save is still on its way.
		await program.RunAsync(() => {
			vc.removeKnowledgeSource("Lease.pdf");
			vc.removeKnowledgeSource("Insurance.pdf");
		});
		Assert.True(await AccountSteps.Eventually(async () => !(await userMemory()).Contains(".pdf"), 10));
	}

	[Fact]
	public async Task SavingKeepsStoredDocumentsTheScreenDoesNotShow()
	{
		var vc = await screenWith("+14155552904", [file("Lease.pdf", "Rent is due on the first"),
			new Dictionary<string, object> { ["memoryTitle"] = "Sprint notes", ["type"] = "jira", ["content"] = "ABC-12 ships Friday" }]);
		await program.RunAsync(() => vc.removeKnowledgeSource("Lease.pdf"));
		Assert.True(await AccountSteps.Eventually(async () => !(await userMemory()).Contains("Lease.pdf"), 10));
		Assert.Contains("ABC-12 ships Friday", await userMemory());
	}
}
