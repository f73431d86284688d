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
		Assert.Contains(thread, m => m.role == "user" && m.message == "What is the capital of France?");
		Assert.NotEmpty(thread.First(m => m.role == "assistant").message);
	}
}
