using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class MessageActionTests(ProgramFixture program)
{
	[Fact]
	public async Task ReactionReplyMentionAndCardChoiceReachTheAssistant()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552004");
		var assistant = await ChatSession.NewAssistant(program, "Cleo");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		await program.RunAsync(() => chat.controller.sendMessage(assistant.id, "Lunch at noon?"));
		await ChatSession.Until(program, () => Observers.messages.trailing(assistant.id).Any(m => m.role == "assistant"));
		var answer = await ChatSession.Main(program, () => Observers.messages.trailing(assistant.id).First(m => m.role == "assistant"));

		// A tapback is saved on the server's message row.
		await program.RunAsync(() => chat.controller.onTapback(Tapback.love, answer));
		await ChatSession.Until(async () => (await ChatSession.ServerMessages(program, assistant.id)).Single(m => m.id == answer.raw.id).body.rating == "love");

		// A reply names the message it answers.
		await program.RunAsync(async () => { chat.controller.onReply(answer); await chat.controller.sendMessage(assistant.id, "Make it one."); });
		Assert.Equal(answer.raw.id, (await ChatSession.ServerMessages(program, assistant.id)).Single(m => m.message == "Make it one.").replyToId);

		// A contact picked from the @ mention list completes the name in the composer and goes out with the message.
		var jo = new Contact(new ContactStruct { id = "contact-jo", userId = Firebase.userId, name = "Jo Smith", phoneNo = "+14155550199",
			body = new ContactBody(), createdAt = new Date(), updatedAt = new Date() });
		await program.RunAsync(async () => {
			chat.controller.inputMessage = "Invite @jo";
			chat.controller.insertContactMention(jo);
			await chat.controller.sendMessage(assistant.id);
		});
		Assert.Contains(await ChatSession.ServerMessages(program, assistant.id), m => m.message == "Invite @Jo Smith");

		// A card button's choice goes to the assistant, which answers it.
		await program.RunAsync(() => chat.controller.handleCardAction(new MessageCardSelection("card-lunch", "yes", "Yes, book it"), assistant.id));
		await ChatSession.Until(program, () => Observers.messages.trailing(assistant.id).Any(m => m.message.StartsWith("You chose \"yes\"")));
	}

	[Fact]
	public async Task MentionAfterAnEmailAddressKeepsTheAddress()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552032");
		var assistant = await ChatSession.NewAssistant(program, "Mia");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		var jo = new Contact(new ContactStruct { id = "contact-jo", userId = Firebase.userId, name = "Jo Smith", phoneNo = "+14155550199",
			body = new ContactBody(), createdAt = new Date(), updatedAt = new Date() });
		// The name completes the @ being typed, not the one in the address before it.
		await program.RunAsync(() => {
			chat.controller.inputMessage = "Copy ann@example.com and @jo";
			chat.controller.insertContactMention(jo);
		});
		Assert.Equal("Copy ann@example.com and @Jo Smith ", await ChatSession.Main(program, () => chat.controller.inputMessage));
	}

	[Fact]
	public async Task CardAnsweredTwiceKeepsTheFirstChoice()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552005");
		var assistant = await ChatSession.NewAssistant(program, "Dora");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		await program.RunAsync(() => chat.controller.handleCardAction(new MessageCardSelection("card-trip", "train", "By train"), assistant.id));
		await ChatSession.Until(program, () => Observers.messages.trailing(assistant.id).Any(m => m.message.StartsWith("You chose \"train\"")));

		// The second answer (from another window, or a double click) is refused with already_selected: its bubble goes
		// and its delivery to the assistant is dropped, not retried.
		await program.RunAsync(() => chat.controller.handleCardAction(new MessageCardSelection("card-trip", "plane", "By plane"), assistant.id));
		Assert.DoesNotContain(await ChatSession.Main(program, () => Observers.messages.trailing(assistant.id)), m => m.message == "By plane");
		await Task.Delay(TimeSpan.FromSeconds(4));
		var rows = await ChatSession.ServerMessages(program, assistant.id);
		Assert.DoesNotContain(rows, m => m.message == "By plane" || m.message.StartsWith("You chose \"plane\""));
	}
}
