using System.Text.Json.Nodes;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Home/Today cards, to-dos, the setup checklist, and the server's directives (ToDoObserver).</summary>
[Collection("Program")]
public class HomeTests(ProgramFixture program)
{
	/// <summary>
	/// Each test uses its own number, so accounts, cards and to-dos never mix between tests in the
	/// shared program.
	/// </summary>
	const string phone = "+14155550341", checklistPhone = "+14155550342", directivesPhone = "+14155550343";

	/// <summary>
	/// Returns null once the row is gone, which is how a server-side delete is detected.
	/// </summary>
	async Task<JsonNode> row(string table, string id) =>
		(await program.Rows(table + "/all")).AsArray().FirstOrDefault(row => (string)row!["id"] == id);

	/// <summary>
	/// Scans section 0. Single throws if no card, or more than one, has the identity.
	/// </summary>
	static Card card(HomeViewController home, string identity) =>
		Enumerable.Range(0, home.numberOfRows(home.tableView, 0)).Select(i => (Card)home.cell(home.tableView, new IndexPath(0, i)))
			.Single(card => card.face.identity == identity);

	[Fact]
	public async Task TodayDismissesAServerCardAndCompletesAToDoOnTheServer()
	{
		await program.OnboardedAccount(phone);
		var cardId = (string)(await program.Rows("card/insert", new { row = new { title = "Welcome", message = "Your assistant is ready.", icon = "👋", source = "system" } }))["id"];
		// The assistant puts a to-do on today's docket, as the service's agent does.
		var todoId = (string)(await program.Test("todo", new { phoneNumber = phone, name = "Call the dentist", docketDate = DateTime.Now.ToString("yyyy-MM-dd") }))["id"];
		await program.LoadAccount();

		HomeViewController home = null;
		await program.RunAsync(() => program.window.rootViewController = home = new HomeViewController());
		// The screen names a server card "server:" plus its id in upper case, e.g. "abc" gives
		// "server:ABC".
		var serverIdentity = "server:" + cardId.ToUpperInvariant();
		Assert.Contains(serverIdentity, home.visibleCardIdentities);
		Assert.Contains("docket", home.visibleCardIdentities);

		// The card's only button dismisses it; Single fails the test if the card grows another.
		await program.RunAsync(() => card(home, serverIdentity).bubbleView.Children.OfType<AEButton>().Single().sendActions());
		Assert.True(await AccountSteps.Eventually(async () => await row("card", cardId) == null));
		Assert.DoesNotContain(serverIdentity, home.visibleCardIdentities);

		await program.RunAsync(() => AccountSteps.Tap(((DocketFace)card(home, "docket").face).Children.OfType<DocketRowView>().Single()));
		Assert.True(await AccountSteps.Eventually(async () => (string)(await row("todo", todoId))["status"] == "done"));
		// Cleared so the next test in the collection starts without this screen in the window.
		await program.RunAsync(() => program.window.rootViewController = null);
	}

	[Fact]
	public async Task OnlyTheIntroductionStepCanBeSkippedAndSkippingMarksItDone()
	{
		await program.OnboardedAccount(checklistPhone);
		HomeViewController home = null;
		await program.RunAsync(() => program.window.rootViewController = home = new HomeViewController());
		var face = (SetupChecklistFace)card(home, "setupChecklist").face;
		AEButton button(string title) => face.Children.OfType<AEButton>().Single(b => b.title == title.localized);
		async Task<JsonNode> setup() => (await program.Rows("user/rows")).AsArray().Single()!["body"]!["setup"];

		// The first step (turning on notifications) offers no Skip, and a Skip sent anyway writes nothing.
		await program.RunAsync(() => {
			Assert.True(button("Skip").isHidden);
			button("Skip").sendActions();
		});
		// A fixed wait, because what is checked is that nothing is written.
		await Task.Delay(500);
		Assert.Null(await setup());

		await program.RunAsync(() => {
			// Later steps through the checklist until one offers Skip. The limit of 8 stops the
			// loop if none does, and the assert then fails.
			for (var i = 0; i < 8 && button("Skip").isHidden; i++) button("Later").sendActions();
			Assert.False(button("Skip").isHidden);
			button("Skip").sendActions();
		});
		Assert.True(await AccountSteps.Eventually(async () => (bool?)(await setup())?["introduce"] == true));
		Assert.True(await AccountSteps.Eventually(() => Task.FromResult(ChecklistStep.introduceDaltalia.isComplete)));
		await program.RunAsync(() => program.window.rootViewController = null);
	}

	[Fact]
	public async Task DirectivesRunOnlyForThisDeviceAndAMalformedOneFails()
	{
		await program.OnboardedAccount(directivesPhone);
		async Task<string> directive(string deviceId, object command) =>
			(string)(await program.Rows("directive/insert", new { row = new { device_id = deviceId, status = "pending", body = new { command } } }))["id"];
		var otherDevice = await directive("another-device", new { type = "location", action = "read" });
		// No device and no action: the only one expected to be marked failed.
		var malformed = await directive(null, new { type = "location" });
		// This device, but no agent handles calendar, so it stays pending.
		var unknownAgent = await directive(DaltaliaAPI.deviceId, new { type = "calendar", action = "read" });

		// What the sync loop does with the delta's directives.
		var delta = await program.OnMain<Delta>(done => DaltaliaAPI.delta(new Date().addingTimeInterval(-300), done, () => done(null)));
		// The delta covers the last 300 s, so all three directives just inserted come back as
		// to-dos; the failure callback passes null.
		Assert.Equal(3, delta.todos.Count);
		await program.RunAsync(() => Observers.todos.execute(delta.todos));

		Assert.Equal("pending", (string)(await row("directive", otherDevice))["status"]);
		Assert.Equal("pending", (string)(await row("directive", unknownAgent))["status"]);
		var failed = await row("directive", malformed);
		Assert.Equal("failed", (string)failed["status"]);
		Assert.Equal("Missing type or action", (string)failed["body"]!["response"]!["error"]);
	}
}
