using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class TranscriptExportTests(ProgramFixture program)
{
	[Fact]
	public async Task ExportWritesTheThreadToTheChosenTextFile()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552009");
		var assistant = await ChatSession.NewAssistant(program, "Scribe");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		await program.RunAsync(() => chat.controller.sendMessage(assistant.id, "Note the date of the picnic."));
		await ChatSession.Until(program, () => Observers.messages.trailing(assistant.id).Any(m => m.role == "assistant"));

		// Ctrl+Shift+E; with no desktop portal the toolkit's GTK save dialog opens, where the user names the file.
		await program.RunAsync(() => MacTranscriptExport.exportCurrentThread());
		Gtk.FileChooserDialog dialog = null;
		await ChatSession.Until(async () => (dialog = await GtkThread.run(() => Gtk.Window.ListToplevels().OfType<Gtk.FileChooserDialog>().FirstOrDefault(d => d.Visible))) != null);
		var folder = Directory.CreateTempSubdirectory("transcript").FullName;
		// The dialog's path bar first loads its opening folder's icons; GTK aborts on a folder change while they load.
		await Task.Delay(1000);
		await GtkThread.run(() => {
			dialog.SetCurrentFolder(folder);
			dialog.CurrentName = "picnic";
			dialog.Respond(Gtk.ResponseType.Accept);
		});

		var file = Path.Combine(folder, "picnic.txt");
		await ChatSession.Until(() => Task.FromResult(File.Exists(file) && new FileInfo(file).Length > 0));
		var text = await File.ReadAllTextAsync(file);
		Assert.Contains("Messages: 2", text);
		Assert.Contains("You:\nNote the date of the picnic.", text);
		Assert.Contains("Mitra:\nScribe heard:", text);
		// Oldest first: the message before its reply, though both often share one whole second.
		Assert.True(text.IndexOf("You:\nNote the date") < text.IndexOf("Mitra:\nScribe heard:"));
	}
}
