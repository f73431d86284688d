using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class ArchiveTests(ProgramFixture program)
{
	[Fact]
	public async Task ArchivedChatIsRestoredAndArchivedCallDeleted()
	{
		await ChatSession.Boot(program, "+14155552010");
		await ChatSession.NewAssistant(program, "Reception");
		var notes = await ChatSession.NewAssistant(program, "Notes");
		// An in-app call's history row, as the call service writes it when the call starts.
		var started = await program.OnMain<Dictionary<string, object>>(done => DaltaliaAPI.voipCall(new() { ["assistant_id"] = notes.id, ["direction"] = "outbound" }, done, error => throw new Exception(error)));
		await program.RunAsync(() => Daltalia.deltaPoller.poll());
		string callId = null;
		await ChatSession.Until(program, () => (callId = Observers.calls.index.Values.FirstOrDefault(c => c.raw.providersId == (string)started["call_id"])?.raw.id) != null);

		// The sidebar's Archive and the call list's Archive.
		await program.RunAsync(() => {
			Observers.assistants.archive(notes.id, true);
			new ActivityController().onArchiveCallTapped(Observers.calls.index[callId]);
		});

		// Settings > Archive: the archived chats and calls load from the server; the chat is restored, the call deleted.
		ArchivedChatsViewController chats = null;
		var calls = new ArchivedConversationsController();
		await program.RunAsync(() => { program.window.rootViewController = chats = new ArchivedChatsViewController(); calls.fetchArchivedCalls(); });
		await ChatSession.Until(program, () => Observers.assistants.archivedAssistants.Any(a => a.id == notes.id) && Observers.calls.archivedCalls.Any(c => c.raw.id == callId));
		// The sync has taken the archived rows (the delta carries no removal of a call, so a poll still out could bring it back).
		await program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));
		await program.RunAsync(() => calls.onDeleteCallTapped(Observers.calls.archivedCalls.Single().raw));
		// The row's right-click once it is on screen, its menu's Unarchive, then the confirmation sheet's.
		var row = new IndexPath(0, 0);
		await ChatSession.Until(program, () => chats.view.subviews.OfType<AETableView>().Single() is var table
			&& table.cellForRow(row) is { } cell && chats.longPressRow(table, row, cell));
		await program.Choose("Unarchive");
		await program.Choose("Unarchive");
		await ChatSession.Until(program, () => Observers.assistants.assistants.Any(a => a.id == notes.id) && !Observers.calls.index.ContainsKey(callId));

		Assert.Contains(await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchAssistants(0, done)), a => a.id == notes.id);
		Assert.Empty(await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchArchivedAssistants(done)));
		Assert.Empty(await program.OnMain<List<ConversationStruct>>(done => DaltaliaAPI.fetchArchivedCalls(done)));
	}
}
