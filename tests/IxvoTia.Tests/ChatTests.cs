using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class ChatTests(ProgramFixture program)
{
	[Fact]
	public async Task SentMessageGetsTheAssistantsReplyThroughTheDelta()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552001");
		var assistant = await ChatSession.NewAssistant(program, "Ada");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.controller.sendMessage(assistant.id, "What is the capital of France?"));
		await ChatSession.Until(program, () => Observers.messages.trailing(assistant.id).Any(m => m.role == "assistant"));
		var thread = await ChatSession.Main(program, () => Observers.messages.trailing(assistant.id));
		// The pending bubble gave way to the server's row: one user message, not two.
		Assert.Single(thread, m => m.role == "user" && m.message == "What is the capital of France?");
		Assert.NotEmpty(thread.First(m => m.role == "assistant").message);
	}

	[Fact]
	public async Task LinkFollowedByAnEmptyLinkKeepsItsText()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552031");
		var assistant = await ChatSession.NewAssistant(program, "Linus");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		await program.RunAsync(() => chat.controller.sendMessage(assistant.id, "Read [the guide](https://example.com/guide)[]() today"));
		// The empty "[]()" goes; the link before it shows as its text.
		var shown = await ChatSession.Main(program, () => Observers.messages.trailing(assistant.id).Single(m => m.role == "user").processedAttributedText().@string);
		Assert.Equal("Read the guide today", shown);
	}
}

[Collection("Program")]
public class ChatSendGateTests(ProgramFixture program)
{
	const string phone = "+14155552002";

	[Fact]
	public async Task SendIsRefusedWhenAccessIsPausedOrUsageIsOut()
	{
		var dashboard = await ChatSession.Boot(program, phone);
		var assistant = await ChatSession.NewAssistant(program, "Gatekeeper");
		var chat = dashboard.chatViewController!;
		async Task send(string text) => await program.RunAsync(async () => { chat.controller.inputMessage = text; await chat.controller.sendMessage(assistant.id); });
		async Task<bool> onServer(string text) => (await ChatSession.ServerMessages(program, assistant.id)).Any(m => m.message == text);

		// The server refuses with access_locked (credits ran out elsewhere): the paywall shows, the composer keeps the text.
		await program.Test("billing", new { phoneNumber = phone, credits = 0 });
		await send("locked");
		Assert.Equal("locked", await ChatSession.Main(program, () => chat.controller.inputMessage));
		await ChatSession.Until(program, () => Observers.user.creditsLeft <= 0);
		Assert.True(await ChatSession.Main(program, () => ChatSession.Find<PaywallViewController>(dashboard)?.accessPaused == true));
		Assert.False(await onServer("locked"));

		// Now the program knows it is paused: it refuses a message or a card's answer before asking the server, even one
		// that would take it.
		await program.Test("billing", new { phoneNumber = phone, credits = 5 });
		await send("paused");
		Assert.False(await onServer("paused"));
		await program.RunAsync(() => chat.controller.handleCardAction(new MessageCardSelection("card-gate", "yes", "Yes please"), assistant.id));
		Assert.False(await onServer("Yes please"));

		// A subscriber out of usage: usage_exhausted marks chat as out and shows the out-of-usage alert.
		await program.Test("billing", new { phoneNumber = phone, provider = "stripe", tier = "pro", plan = "proMonthly",
			periodEnd = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds(), credits = 0 });
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
		Assert.True(await ChatSession.Main(program, () => Observers.user.creditsLeft <= 0 && !Observers.appStore.isAccessPaused));
		await send("exhausted");
		await ChatSession.Until(program, () => Observers.usageWarning.chatOut);
		string alert = null;
		await ChatSession.Until(program, () => (alert = ChatSession.TakeAlert(program)) != null);
		Assert.Equal("Out of Chat Usage", alert);

		// While still out, the re-check blocks the send; once usage is back it goes through.
		await send("still out");
		Assert.False(await onServer("still out"));
		await ChatSession.Until(program, () => ChatSession.TakeAlert(program) != null);
		await program.Test("billing", new { phoneNumber = phone, credits = 50 });
		await send("back");
		Assert.True(await onServer("back"));
		Assert.False(await ChatSession.Main(program, () => Observers.usageWarning.chatOut));
	}
}

[Collection("Program")]
public class ChatDeliveryTests(ProgramFixture program)
{
	const string phone = "+14155552011";

	[Fact]
	public async Task TurnTheAssistantRefusedIsRetriedUntilDelivered()
	{
		var dashboard = await ChatSession.Boot(program, phone);
		var assistant = await ChatSession.NewAssistant(program, "Patience");
		var chat = dashboard.chatViewController!;
		bool replied() => Observers.messages.trailing(assistant.id).Any(m => m.role == "assistant");

		// The message row is stored; before the outbox hands the turn to the assistant (after its short debounce),
		// the account runs dry, so the ai service refuses the turn.
		await program.RunAsync(async () => {
			await chat.controller.sendMessage(assistant.id, "Are you there?");
			await program.Test("billing", new { phoneNumber = phone, credits = 0 });
		});
		await Task.Delay(TimeSpan.FromSeconds(3));
		await program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));
		Assert.False(await ChatSession.Main(program, replied));

		// Credits are back: the outbox's retry delivers the same turn, and the reply arrives.
		await program.Test("billing", new { phoneNumber = phone, credits = 10 });
		await ChatSession.Until(program, replied);
		Assert.Single((await ChatSession.ServerMessages(program, assistant.id)).Where(m => m.role == "assistant"));
	}
}
