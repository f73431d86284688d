using System.Text.Json.Nodes;
using Acheron;
using Windows.Storage;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The call jobs (jobs.md §2 C, J17–J27), each through the observers and controllers its screens use.</summary>
[Collection("Program")]
public class CallTests(ProgramFixture program)
{
	/// Signs up (phone sign-in, onboardUser) and loads the account's data as the boot does.
	async Task<string> signedUp(string phone)
	{
		var uid = await program.SignIn(phone);
		Assert.NotNull(await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Call Tester", "en", id => done(id ?? ""), _ => done(null))));
		await program.OnMain<bool>(done => { Daltalia.deltaPoller.stop(); Observers.reset(); Observers.initialLoad(() => done(true)); });
		await program.RunAsync(() => { Daltalia.deltaPoller.start(); return Observers.appStore.loadEntitlements(); });
		// The receptionist, who answers the calls, as the assistant screens make one.
		await program.RunAsync(async () => await DaltaliaAPI.setReceptionist((await DaltaliaAPI.createAssistant("Ada", null, [], null, "alloy")).id));
		await sync();
		await program.RunAsync(() => Daltalia.currentAssistantId = Observers.assistants.receptionistId);
		Assert.NotNull(Daltalia.currentAssistantId);
		return uid;
	}

	/// One poll of the program's sync loop, answered once the observers took the changes.
	Task sync() => program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));

	static async Task until(Func<bool> condition, int seconds = 15)
	{
		for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); await Task.Delay(100))
			if (DateTime.UtcNow > end) throw new TimeoutException("condition not met");
	}

	[Fact]
	public async Task InAppCallConnectsToTheRoomAndEnds()
	{
		await signedUp("+14155557001");
		ChatViewController chat = null;
		await program.RunAsync(() => { chat = new ChatViewController(); chat.loadViewIfNeeded(); chat.controller.onAudioCallTapped(); });
		await until(() => Observers.voip.isActive);
		Assert.Equal(LiveKit.Status.connected, LiveKit.status);
		var sid = Observers.voip.activeCallSID;
		Assert.True(Observers.room.isPrimaryAudioConnected(sid));
		await sync();
		var call = Assert.Single(Observers.calls.activeCalls, c => c.raw.body.provider?.callSid == sid);
		Assert.True(call.raw.body.isInAppVoip);

		await program.RunAsync(() => Observers.voip.deactivate());
		await until(() => !Observers.voip.isActive && LiveKit.status == LiveKit.Status.disconnected);
		await sync();
		Assert.Equal("ended", Observers.calls.call(call.raw.id).raw.status);
		Assert.Empty(Observers.calls.activeCalls);
	}

	[Fact]
	public async Task LiveCallIsHeardSteeredAndHungUp()
	{
		const string phone = "+14155557002";
		await signedUp(phone);
		await program.Test("incomingCall", new { phoneNumber = phone, from = "+14155550199" });
		await sync();
		var call = Assert.Single(Observers.calls.activeCalls);
		var sid = call.raw.body.provider.callSid;
		var note = Path.Combine(Path.GetTempPath(), $"gate-{Guid.NewGuid()}.txt");
		File.WriteAllText(note, "The gate code is 4411.");

		LiveCallViewController screen = null;
		await program.RunAsync(() => {
			screen = new LiveCallViewController(LiveCallContext.modal(call));
			program.window.rootViewController = screen;
			screen.controller.onAudioTapped();
		});
		await until(() => Observers.room.isAudioConnected(sid));
		Assert.Equal(LiveKit.Status.connected, LiveKit.status);

		var shared = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		await program.RunAsync(async () => screen.controller.importAndSendDocuments([await StorageFile.GetFileFromPathAsync(note)], shared.SetResult));
		await shared.Task.WaitAsync(TimeSpan.FromSeconds(30));
		await program.RunAsync(() => {
			screen.controller.onKeypadTapped();
			((KeypadViewController)screen.presentedViewController).onSendDigits("42#");
			screen.controller.onEndTapped();
		});
		await until(() => !Observers.room.isAudioConnected(sid) && LiveKit.status == LiveKit.Status.disconnected);

		var row = Assert.Single((await program.Test("calls", new { phoneNumber = phone })).AsArray());
		Assert.Equal("ended", (string)row["status"]);
		var controls = row["body"]["controls"].AsArray();
		Assert.Contains(controls, c => (string)c["function"] == "injectCallMessage" && c["attachments"].AsArray().Count == 1);
		Assert.Contains(controls, c => (string)c["function"] == "dialDigitsViaKeypad" && (string)c["tones"] == "42#");
		Assert.Contains(controls, c => (string)c["function"] == "manageCall" && (string)c["control"] == "end_call");
	}

	/// The URIs the program hands to the desktop (xdg-open) while body runs; a stand-in xdg-open on PATH records them.
	static async Task<string[]> opened(Func<Task> body)
	{
		var dir = Directory.CreateTempSubdirectory("xdg-open-").FullName;
		var log = Path.Combine(dir, "opened");
		File.WriteAllText(Path.Combine(dir, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> '{log}'\n");
		File.SetUnixFileMode(Path.Combine(dir, "xdg-open"), (UnixFileMode)0b111_101_101);
		var path = Environment.GetEnvironmentVariable("PATH");
		Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
		try
		{
			await body();
			await until(() => File.Exists(log));
			return File.ReadAllLines(log);
		}
		finally { Environment.SetEnvironmentVariable("PATH", path); }
	}

	[Fact]
	public async Task PhoneCallDialsTheAssistantNumber()
	{
		await signedUp("+14155557003");
		var uris = await opened(() => program.RunAsync(() => { var chat = new ChatViewController(); chat.loadViewIfNeeded(); chat.controller.onPhoneCallTapped(); }));
		Assert.Equal(["tel:" + Uri.EscapeDataString(Observers.user.voip_number)], uris);
		Assert.StartsWith("+1555", Observers.user.voip_number);
	}

	[Fact]
	public async Task CallHistoryListsCallsAndSchedulesReschedulesAndDeletes()
	{
		const string phone = "+14155557004";
		await signedUp(phone);
		await program.Test("incomingCall", new { phoneNumber = phone, from = "+14155550188", status = "ended" });
		await program.Test("scheduleCall", new { phoneNumber = phone, to = "+14155550177", dueAt = DateTime.UtcNow.AddDays(1).ToString("O"), message = "Book a table for two" });
		await sync();

		ActivityViewController list = null;
		await program.RunAsync(() => { list = new ActivityViewController(); list.loadViewIfNeeded(); });
		await until(() => list.controller.totalCount > 0);
		var call = ((ActivityRow.Call)Assert.Single(list.controller.sections.SelectMany(section => section.rows))).call;
		Assert.Equal("+14155550188", call.contactNumber);
		await program.RunAsync(() => list.controller.statusFilter = StatusFilter.scheduled);
		var scheduled = (Schedule)((ActivityRow.Call)Assert.Single(list.controller.sections.SelectMany(section => section.rows))).call;

		await program.RunAsync(() => {
			var detail = new CallViewController { call = scheduled };
			detail.loadViewIfNeeded();
			detail.controller.onScheduleInstruction("Make it for four people");
		});
		for (var polls = 0; polls < 20 && Observers.schedules.schedules.Single().raw.message != "Make it for four people"; polls++) await sync();
		Assert.Equal("Make it for four people", Observers.schedules.schedules.Single().raw.message);

		await program.RunAsync(() => { list.controller.onDeleteCallTapped(scheduled); list.controller.onDeleteCallTapped(call); });
		await until(() => Observers.calls.calls.Count == 0 && Observers.schedules.schedules.Count == 0);
		Assert.Empty((await program.Test("calls", new { phoneNumber = phone })).AsArray());
		await sync();
		Assert.Empty(Observers.schedules.schedules);
		Assert.True(list.controller.isEmpty);
	}
}
