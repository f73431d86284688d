using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class AttachmentTests(ProgramFixture program)
{
	[Fact]
	public async Task DroppedFileIsUploadedAndSentWithTheMessage()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552003");
		var assistant = await ChatSession.NewAssistant(program, "Archie");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		// A fresh Guid gives each run its own file name.
		var file = Path.Combine(Path.GetTempPath(), $"notes-{Guid.NewGuid():N}.txt");
		await File.WriteAllTextAsync(file, "minutes of the meeting");

		await program.RunAsync(() => chat.controller.attach([new Uri(file)]));
		// Sends only once the attachment is listed and its upload is done.
		await ChatSession.Until(program, () => chat.controller.attachments.Count == 1 && Observers.attachments.areAllUploadsComplete(chat.controller.attachments));
		await Task.Delay(2000); // the open chat then diffs the server's rows instead of loading them whole
		await program.RunAsync(() => chat.controller.sendMessage(assistant.id, "Please read this"));
		// Archie's first exchange: the sent message shows once, with the reply.
		await ChatSession.Until(program, () => chat.chatSpace.visibleCells.OfType<MessageCell>().Any(cell => cell.message?.role == "assistant"));
		// Single: the sent message appears once, not once for the local row and again for the
		// server's.
		Assert.Single(await ChatSession.Main(program, () => chat.chatSpace.visibleCells.OfType<MessageCell>().Where(cell => cell.message?.message == "Please read this").ToList()));

		var sent = (await ChatSession.ServerMessages(program, assistant.id)).Single(m => m.message == "Please read this");
		var attachment = Assert.Single(sent.body.attachments);
		Assert.Equal(Path.GetFileName(file), AttachmentKindMitra.filename(attachment)); // the name the thread shows
		var path = AttachmentUploadObserver.gcsPath(attachment);
		var url = await program.OnMain<Uri>(done => DaltaliaAPI.signMediaURL(path, done));
		// The signed URL is fetched with no credentials, and it returns exactly the text that was
		// written.
		Assert.Equal("minutes of the meeting", await new HttpClient().GetStringAsync(url));
	}
}
