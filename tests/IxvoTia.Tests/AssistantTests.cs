using Acheron;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class AssistantTests(ProgramFixture program)
{
	[Fact]
	public async Task AssistantIsEditedPinnedFiledMadeReceptionistAndArchived()
	{
		const string phone = "+14155552007";
		await ChatSession.Boot(program, phone);
		// The receptionist the account was made with (onboarding names it), and another assistant.
		var ada = await ChatSession.Main(program, () => Observers.assistants.receptionist);
		Assert.NotNull(ada);
		var ben = await ChatSession.NewAssistant(program, "Ben");

		// One asks the other (an exchange): both show the collaboration, answered.
		await program.Test("collaboration", new { phoneNumber = phone, fromAssistantId = ada.id, toAssistantId = ben.id, question = "When is the team lunch?", answer = "Friday at noon." });
		var shown = new Dictionary<string, List<AssistantCollaboration>>();
		await program.RunAsync(() => { foreach (var id in new[] { ada.id, ben.id }) Observers.messages.subscribeToCollaborations(id).sink(new Scope(), list => shown[id] = list); });
		await ChatSession.Until(program, () => shown.Count == 2 && shown.Values.All(list => list.Count == 1));
		var collaboration = shown[ada.id].Single();
		Assert.Equal(AssistantCollaboration.State.completed, collaboration.state);
		Assert.Equal(["When is the team lunch?", "Friday at noon."], collaboration.turns.Select(turn => turn.text));
		Assert.Equal([ada.id, ben.id], collaboration.participants.Select(participant => participant.id));

		await program.RunAsync(async () => {
			// The editor's save, then the sidebar's menu: pin, new folder, set as receptionist, archive.
			Observers.assistants.update(ben.raw with { name = "Benjamin", body = ben.raw.body with { topic = "Work" } });
			await DaltaliaAPI.setAssistantPinned(ben.id, true);
			await DaltaliaAPI.setAssistantFolderName("folder-work", "Work");
			await Observers.assistants.setReceptionist(ben.id);
			Observers.assistants.archive(ada.id, true);
		});
		Assert.Equal(ben.id, await ChatSession.Main(program, () => Observers.assistants.receptionistId));
		Assert.Equal([ben.id], await ChatSession.Main(program, () => Observers.assistants.assistants.Select(a => a.id).ToList()));
		// Unpin from the pinned button's menu, while a sync brings Ben's move to the folder: the list unpins at once.
		var list = await ChatSession.Main(program, () => Daltalia.dashboardController!.chatViewController!.chatListVC);
		await program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));
		PinnedAssistantButton pinned = null;
		await ChatSession.Until(program, () => (pinned = (list.viewForHeader(null, 0) as AEView)?.subviews.OfType<PinnedAssistantButton>().Single())?.XamlRoot != null);
		await program.RunAsync(async () => {
			pinned.contextMenu!().present(pinned);
			await DaltaliaAPI.setAssistantFolder(ben.id, "folder-work");
		});
		await program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));
		await program.Choose("Unpin");
		await ChatSession.Until(program, () => list.viewForHeader(null, 0) == null, 5); // before the next regular sync

		// What the server now holds, as the next launch loads it.
		await ChatSession.Until(async () => (await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchArchivedAssistants(done))).Any(a => a.id == ada.id));
		var loaded = Assert.Single(await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchAssistants(0, done)));
		Assert.Equal(("Benjamin", false, "folder-work"), (loaded.name, loaded.isPinned, loaded.folderId));
		await program.RunAsync(() => Observers.user.refreshUser());
		Assert.Equal("Work", await ChatSession.Main(program, () => Observers.user.user!.raw.assistantFolders["folder-work"]));

		// The editor's Voice screen picks from the server's catalog by sex and accent, or a Live voice.
		Task chooseVoice(AssistantViewController editor, Action<VoiceLanguageViewController> choose) => program.RunAsync(() => {
			editor.didSelectRow(editor.tableView, new IndexPath(1, 0));
			var voices = (VoiceLanguageViewController)editor.navigationController!.topViewController;
			voices.loadViewIfNeeded();
			choose(voices);
			voices.controller.onApplyChangesTapped();
		});
		// Ben's voice changed in his detail is Ben's; Ctrl+N's new assistant saves once a voice is chosen.
		var detail = await ChatSession.Main(program, () => { var vc = new AssistantDetailViewController(ben.id); _ = new AENavigationController(vc); vc.loadViewIfNeeded(); return vc; });
		await chooseVoice(ChatSession.Find<AssistantViewController>(detail), voices => (voices.isUsingPremiumVoice, voices.premiumSex, voices.premiumEthnicity) = (true, "male", "British"));
		await program.RunAsync(() => list.createAssistant());
		var editor = await ChatSession.Main(program, () => ChatSession.Find<AssistantViewController>(list));
		VoiceLanguageViewController picked = null;
		await chooseVoice(editor, voices => {
			(voices.isUsingPremiumVoice, voices.tempSex, voices.tempEthnicity, voices.tempLanguage) = (false, "female", "Canadian", "English");
			(picked = voices).controller.onPlay();
		});
		// Its sample plays: signed, playing, and over at the player's MediaEnded.
		await ChatSession.Until(program, () => picked.isPlaying);
		await ChatSession.Until(program, () => !picked.isPlaying);
		// Its topic is Benjamin's, picked from "Your topics" on the Topic screen.
		await program.RunAsync(() => {
			editor.didSelectRow(editor.tableView, new IndexPath(0, 1));
			var topics = (AssistantTopicEditorViewController)editor.navigationController!.topViewController;
			topics.loadViewIfNeeded();
			topics.didSelectRow(topics.view.subviews.OfType<AETableView>().Single(), new IndexPath(0, 0));
		});
		await program.RunAsync(() => editor.navigationItem.rightBarButtonItem.action());
		var voiceIds = await ChatSession.Main(program, () => new[] { "male British (Live)", "female Canadian" }.Select(name => Observers.voices.voiceRow(name)?.raw.id).ToList());
		await ChatSession.Until(async () => (await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchAssistants(0, done)))
			.OrderBy(a => a.id != ben.id).Select(a => a.raw.voiceId).SequenceEqual(voiceIds));
		Assert.Equal("Work", (await program.OnMain<List<Assistant>>(done => DaltaliaAPI.fetchAssistants(0, done))).Single(a => a.id != ben.id).topic);
	}
}
