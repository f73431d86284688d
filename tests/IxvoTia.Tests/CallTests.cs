using System.Text.Json.Nodes;
using System.Reflection;
using Acheron;
using Windows.Storage;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The call flows, each through the observers and controllers its screens use.</summary>
[Collection("Program")]
public class CallTests(ProgramFixture program)
{
	/// Signs up (phone sign-in, onboardUser) and loads the account's data as the boot does.
	async Task<string> signedUp(string phone)
	{
		var uid = await program.SignUp(phone, "Call Tester");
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

	/// Waits until the program's state, read on the UI thread, or an asynchronous check of the server holds.
	Task until(Func<bool> condition, int seconds = 15) => program.Until(condition, seconds);

	static Task until(Func<Task<bool>> condition, int seconds = 15) => ChatSession.Until(condition, seconds);

	/// The user row on the stand-in server.
	Task<JsonNode> serverUser(string phone) => program.Test("user", new { phoneNumber = phone });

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
		// The caller is one of the user's contacts: the call comes with the name.
		await Accounts.Insert("contact", new() { ["name"] = "Grace Hopper", ["phone_no"] = "+14155550199", ["body"] = new Dictionary<string, object>() });
		await program.Test("incomingCall", new { phoneNumber = phone, from = "+14155550199" });
		await sync();
		var call = Assert.Single(Observers.calls.activeCalls);
		Assert.Equal("Grace Hopper", call.resolvedName);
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

		// Mitra muted and the user joined: the call's own state, so the buttons keep their labels through the next sync.
		await program.RunAsync(() => screen.controller.onMuteTapped());
		await until(() => screen.controller.isMuted);
		await program.RunAsync(() => screen.controller.onJoinTapped());
		await until(() => !screen.controlsView.joinButton.isInFlight);
		await sync();
		await until(() => Observers.calls.call(call.raw.id).raw.body.flags?.mute == true);
		Assert.Equal(("Unmute Mitra".localized, "Leave".localized), await ChatSession.Main(program, () => (screen.controlsView.muteButton.label.text, screen.controlsView.joinButton.label.text)));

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
			await until(() => Task.FromResult(File.Exists(log)));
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

	[Fact]
	public void MonthlyScheduleNamesItsDayByOrdinal()
	{
		// The recurrence a scheduled call's details show.
		Assert.Equal("Monthly on the 15th", RRuleFormatter.friendlyRecurrencePattern("FREQ=MONTHLY;BYMONTHDAY=15"));
	}

	[Fact]
	public async Task SnippetStartedAsTheLastOneEndsPlaysToItsOwnEnd()
	{
		// Each snippet's completion starts the next on the same recording: the first ends at its end time, the second at the media's end.
		var url = new Uri(Path.Combine(Path.GetTempPath(), $"call-{Guid.NewGuid()}.wav"));
		File.WriteAllBytes(url.LocalPath, tone(3));
		var ended = new List<int>();
		AudioPlaybackObserver audio = null;
		void next(string callId, int index)
		{
			ended.Add(index);
			if (index == 0) audio.playSegment(url, 2.5, 10.0, callId, 1, next);
			else if (index == 1) audio.playSegment(url, 0.5, 1.0, callId, 2, next);
		}
		await program.RunAsync(() => { audio = new AudioPlaybackObserver(); audio.playSegment(url, 0.0, 0.5, "call", 0, next); });
		await until(() => ended.Count == 3);
		Assert.Equal([0, 1, 2], ended);
		await program.RunAsync(() => audio.stopAllPlaybacksAndCleanUp());
	}

	/// A mono 16 kHz WAV of a 440 Hz tone.
	static byte[] tone(double seconds)
	{
		var samples = (int)(16000 * seconds);
		using var wav = new MemoryStream();
		using var w = new BinaryWriter(wav);
		w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
		w.Write(16000); w.Write(32000); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(samples * 2);
		for (var i = 0; i < samples; i++) w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 16000)));
		w.Flush();
		return wav.ToArray();
	}

	[Fact]
	public async Task SharedCallBecomesAnMp4ClipOfTheRecording()
	{
		const string phone = "+14155557005";
		await signedUp(phone);
		await program.OnMain<bool>(done => DaltaliaAPI.setRecordingEnabled(true, () => done(true), () => done(false)));
		await program.Test("incomingCall", new {
			phoneNumber = phone, from = "+14155550166", status = "ended", recording = Convert.ToBase64String(tone(3)),
			transcript = new object[] {
				new { role = "assistant", text = "Hello, this is Ada.", timeRange = new[] { 0.0, 1.5 } },
				new { role = "user", text = "Hi Ada, a table for two please.", timeRange = new[] { 1.5, 3.0 } },
			},
		});
		await sync();
		// The user's settings record calls: the call's recording is offered for playback.
		Assert.True(Observers.calls.calls.Single().hasRecording);

		ShareViewController share = null;
		await program.RunAsync(() => { share = new ShareViewController(Observers.calls.calls.Single().raw); share.loadViewIfNeeded(); });
		await until(() => share.shareButton.isEnabled || share.errorLabel.text?.Length > 0, 120);
		Assert.Null(share.errorLabel.text);

		var probe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
			["-v", "error", "-show_entries", "stream=codec_type,width,height:format=duration", "-of", "json", share.controller.videoURL.LocalPath]) { RedirectStandardOutput = true });
		var info = JsonNode.Parse(await probe.StandardOutput.ReadToEndAsync());
		var streams = info["streams"].AsArray();
		Assert.Contains(streams, s => (string)s["codec_type"] == "video" && (int)s["width"] == 1080 && (int)s["height"] == 1920);
		Assert.Contains(streams, s => (string)s["codec_type"] == "audio");
		Assert.InRange(double.Parse((string)info["format"]["duration"], System.Globalization.CultureInfo.InvariantCulture), 2.5, 3.5);
	}

	[Fact]
	public async Task ClipCompositionKeepsTheClipsOwnSound()
	{
		// A two-second clip with a tone, joined with no background audio.
		var source = Path.Combine(Path.GetTempPath(), $"clip-{Guid.NewGuid():N}.mp4");
		var output = Path.ChangeExtension(source, ".out.mp4");
		using (var make = System.Diagnostics.Process.Start("ffmpeg", ["-loglevel", "error", "-f", "lavfi", "-i", "testsrc=size=320x240:duration=2", "-f", "lavfi", "-i", "sine=duration=2", source]))
			await make.WaitForExitAsync();
		File.WriteAllBytes(output, []);
		var assembly = typeof(ShareVideoExporter).Assembly;
		var clip = (Task)assembly.GetType("Windows.Media.Editing.MediaClip").GetMethod("CreateFromFileAsync").Invoke(null, [await StorageFile.GetFileFromPathAsync(source)]);
		await clip;
		var composition = Activator.CreateInstance(assembly.GetType("Windows.Media.Editing.MediaComposition"), true);
		((System.Collections.IList)composition.GetType().GetProperty("Clips").GetValue(composition)).Add(clip.GetType().GetProperty("Result").GetValue(clip));
		var profile = assembly.GetType("Windows.Media.MediaProperties.MediaEncodingProfile").GetMethod("CreateMp4").Invoke(null, [Windows.Media.MediaProperties.VideoEncodingQuality.Vga]);
		var render = composition.GetType().GetMethod("RenderToFileAsync").Invoke(composition, [await StorageFile.GetFileFromPathAsync(output), Windows.Media.Editing.MediaTrimmingPreference.Precise, profile]);
		Assert.Equal(Windows.Media.Transcoding.TranscodeFailureReason.None, await field<Task<Windows.Media.Transcoding.TranscodeFailureReason>>(render, "task"));

		var probe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
			["-v", "error", "-show_entries", "stream=codec_type", "-of", "json", output]) { RedirectStandardOutput = true });
		Assert.Contains(JsonNode.Parse(await probe.StandardOutput.ReadToEndAsync())["streams"].AsArray(), s => (string)s["codec_type"] == "audio");
	}

	[Fact]
	public void ShareClipStacksEachOverlappingBubbleAwayFromItsPartner()
	{
		// The caller, then Ada over the caller's end, then the caller again over Ada's end.
		var shown = shareClipBubbles((true, 0.0, 5.0), (false, 3.0, 8.0), (true, 6.0, 10.0));
		// No two bubbles on screen at once share a slot.
		Assert.DoesNotContain(shown, a => shown.Any(b => b != a && a.slot == b.slot && a.appear < b.disappear && b.appear < a.disappear));
	}

	[Fact]
	public void ShareClipShowsABubbleWithTheLongerLineItOverlaps()
	{
		// Ada's short reply ends first, so it is listed before the caller's longer line that started earlier.
		var shown = shareClipBubbles((false, 2.0, 3.0), (true, 1.0, 6.0));
		// Both bubbles are on screen for their whole lines.
		Assert.Equal(new[] { (2.0, 3.0), (1.0, 6.0) }, shown.Select(bubble => (bubble.appear, bubble.disappear)));
	}

	/// The share clip's bubbles for lines of the given sides and times, as the exporter stacks and trims them.
	static List<(int slot, double appear, double disappear)> shareClipBubbles(params (bool user, double appear, double disappear)[] lines)
	{
		var type = typeof(ShareVideoExporter).GetNestedType("LineTiming", BindingFlags.NonPublic);
		var timings = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
		foreach (var (user, appear, disappear) in lines)
			timings.Add(Activator.CreateInstance(type, timings.Count, new TranscriptLine("Hello", user), appear, disappear, new Windows.Foundation.Size(200, 80)));
		typeof(ShareVideoExporter).GetMethod("detectOverlaps", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [timings]);
		return timings.Cast<object>().Select(t => (slot: (int)type.GetField("overlapSlot").GetValue(t), appear: (double)type.GetField("appearAt").GetValue(t), disappear: (double)type.GetField("disappearAt").GetValue(t))).ToList();
	}

	/// The call-answering screen's side of CallAnsweringController: every prompt is accepted, the dial codes it offers are kept.
	sealed class AnsweringScreen : CallAnsweringUI
	{
		public readonly List<string> codes = [];
		public bool wizard;
		public void refreshSelection() { }
		public void presentSetupWizard(Action onFinished) => wizard = true;
		public void presentCallAnsweringTest() { }
		public void presentDialCodePrompt(ForwardingDialPrompt prompt, Action<bool> onContinue) { codes.Add(prompt.code); onContinue(true); }
		public void presentCarrierSelection(string carrierName, Action<string> onSelected) => onSelected(carrierName);
		public void presentCarrierForwardingInstructions(AnsweringMode mode, Action onDismiss = null) => onDismiss?.Invoke();
		public void presentAnswerAllWarning(Action onContinue) => onContinue();
		public void presentCarrierNote(string message, Action onNext, Action onCancel) => onNext();
		public void presentGoogleFiVerification(Action onNext, Action onCancel) => onNext();
		public void showLoading(string message) { }
		public void hideLoading(Action completion) => completion();
		public void presentError(string title, string message) => throw new InvalidOperationException(message);
	}

	[Fact]
	public async Task AnsweringMissedCallsDialsTheCarrierCodeAndSetsTheMode()
	{
		const string phone = "+14155557006";
		await signedUp(phone);
		await program.OnMain<bool>(done => DaltaliaAPI.setCarrierName("Verizon Wireless", () => Observers.user.refreshUser(() => done(true)), () => done(false)));
		var screen = new AnsweringScreen();
		var controller = new CallAnsweringController { vc = screen };
		var uris = await opened(() => program.RunAsync(() => controller.onMissedTapped()));
		// The user comes back from the dialer.
		await program.RunAsync(() => NotificationCenter.post(ApplicationLifecycle.didBecomeActive, null));
		await until(() => screen.wizard);

		var number = Observers.user.voip_number[2..];
		Assert.Equal(["*71" + number], screen.codes);
		Assert.Equal(["tel:" + Uri.EscapeDataString("*71" + number)], uris);
		Assert.Equal("missed", Observers.userDefaults.callAnsweringMode);
		await until(async () => (string)(await serverUser(phone))["body"]["permissions"]?["call_answering_mode"] == "missed");
	}

	[Fact]
	public async Task TurningAnsweringOffWhileTheCodesAreDialedKeepsTheModeBeingSet()
	{
		const string phone = "+14155557401";
		await signedUp(phone);
		await program.OnMain<bool>(done => DaltaliaAPI.setCarrierName("Verizon Wireless", () => Observers.user.refreshUser(() => done(true)), () => done(false)));
		var screen = new AnsweringScreen();
		var controller = new CallAnsweringController { vc = screen };
		await opened(() => program.RunAsync(() => controller.onMissedTapped()));
		// Off is tapped while the dialer is still open, then the user comes back from it.
		await program.RunAsync(() => controller.onOffTapped());
		await program.RunAsync(() => NotificationCenter.post(ApplicationLifecycle.didBecomeActive, null));
		await until(() => screen.wizard);

		Assert.Equal("missed", Observers.userDefaults.callAnsweringMode);
		await until(async () => (string)(await serverUser(phone))["body"]["permissions"]?["call_answering_mode"] == "missed");
	}

	static AEViewController topmost(AEViewController screen)
	{
		while (screen.presentedViewController is { } shown) screen = shown;
		return screen;
	}

	static T field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

	[Fact]
	public async Task CallerIdIsVerifiedByTheCodeSpokenOnTheCall()
	{
		const string phone = "+14155557007";
		await signedUp(phone);
		var verified = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		VerifyCallerIdViewController sheet = null;
		await program.RunAsync(() => {
			var root = new AEViewController();
			program.window.rootViewController = root;
			sheet = VerifyCallerIdViewController.sheet(root);
			sheet.onVerified = verified.SetResult;
			root.present(sheet, false);
			field<AEButton>(sheet, "startButton").sendActions();
		});
		await until(() => field<Label>(sheet, "codeLabel").text?.Length == 6);

		// The verifying phone call, where the user types the code shown.
		await program.Test("phoneCall", new { code = field<Label>(sheet, "codeLabel").text });
		await verified.Task.WaitAsync(TimeSpan.FromSeconds(30));
		Assert.NotNull((await serverUser(phone))["number_verified_at"]);
		var again = await program.OnMain<CallerIdVerification>(done => DaltaliaAPI.validatePhoneNumberForOutbound("Call Tester", phone, done, () => done(null)));
		Assert.IsType<CallerIdVerification.AlreadyVerified>(again);
	}

	[Fact]
	public async Task CallSettingsAreStoredOnTheServer()
	{
		const string phone = "+14155557008";
		await signedUp(phone);
		ContextCompactionViewController rate = null;
		await program.RunAsync(async () => {
			var calls = new CallsViewController();
			var navigation = new AENavigationController(calls);
			program.window.rootViewController = navigation;
			calls.loadViewIfNeeded();
			((SettingsCell)calls.cell(calls.tableView, new IndexPath(2, 0))).onToggled(true);   // record calls
			((SettingsCell)calls.cell(calls.tableView, new IndexPath(3, 0))).onToggled(false);  // no voicemail
			calls.didSelectRow(calls.tableView, new IndexPath(6, 0));                            // hold music
			((CallAudioViewController)navigation.topViewController).pick(CallAudioChoice.off);

			var voices = new VoiceLanguageViewController(Observers.assistants.receptionist.raw, _ => { });
			voices.loadViewIfNeeded();
			(voices.tempSex, voices.tempEthnicity, voices.tempLanguage) = ("female", "British", "French");
			voices.controller.onApplyChangesTapped();

			// Call Rate: compaction turned on shows its target, one of those offered.
			rate = new ContextCompactionViewController(await DaltaliaAPI.fetchCallContext());
			rate.loadViewIfNeeded();
			Assert.Equal(1, rate.numberOfRows(rate.tableView, 2));
			((IntroductionSwitchCell)rate.cell(rate.tableView, new IndexPath(2, 0))).onToggled(true);
		});
		await until(() => rate.numberOfRows(rate.tableView, 2) == 2);
		var target = await program.OnMain<string>(done => { var cell = rate.cell(rate.tableView, new IndexPath(2, 1)); done(((AEButton)cell.GetType().GetField("button").GetValue(cell)).title); });
		Assert.Equal(StringAcheron.format("Up to %@".localized, NumberFormatter.compact(8000, Daltalia.appLocale)) + "  ▾", target);

		await until(async () => {
			var settings = (await serverUser(phone))["body"]["settings"];
			return (bool?)settings["recording"] == true && (bool?)settings["voicemail"] == false && (string)settings["holdMusic"]?["mode"] == "off"
				&& (string)settings["voice"] == "female British" && (string)settings["agentLanguage"] == "fr" && (bool?)settings["contextCompaction"]?["on"] == true;
		});
	}

	[Fact]
	public async Task RecordedVoiceBecomesAVoiceClone()
	{
		await signedUp("+14155557009");
		var recording = Path.Combine(Path.GetTempPath(), $"voice-{Guid.NewGuid()}.wav");
		File.WriteAllBytes(recording, tone(5));
		VoiceLanguageViewController voices = null;
		AENavigationController navigation = null;
		RecordVoiceViewController recorder = null;
		await program.RunAsync(() => {
			// The voice page's Custom tab and its Add New Voice.
			program.window.rootViewController = navigation = new AENavigationController(voices = new VoiceLanguageViewController(Observers.assistants.receptionist.raw, _ => { }));
			voices.loadViewIfNeeded();
			voices.voiceTabCell.radioControl.Children.OfType<AEButton>().Single(button => button.title == "Custom".localized).sendActions();
			Assert.NotNull(voices.viewForFooter(voices.tableView, 2));
			voices.controller.onAddVoiceTapped();
		});
		// Each screen once its slide is over (a push during a slide is dropped): the recorder with a take (no microphone here:
		// a file), then the confirmation.
		await until(() => voices.view.Parent == null);
		await program.RunAsync(() => {
			recorder = (RecordVoiceViewController)navigation.topViewController;
			(recorder.recordedURL, recorder.selectedLanguage) = (recording, "Spanish");
			recorder.controller.onNextTapped();
		});
		await until(() => recorder.view.Parent == null);
		await program.RunAsync(() => {
			var confirm = (ConfirmVoiceViewController)navigation.topViewController;
			confirm.controller.onCheckboxTapped();
			confirm.controller.onSubmitTapped();
		});
		// Back on the voice page with the new voice chosen.
		await until(() => navigation.topViewController == voices && voices.selectedCustomVoice == "Call Tester", 30);
		var clone = Assert.Single(Observers.voices.voices, voice => voice.raw.name == "Call Tester");
		Assert.NotNull(clone.raw.providerId);
		// The new voice previews on the page: its clip is signed and plays.
		await program.RunAsync(() => voices.controller.onPlay());
		await until(() => voices.isPlaying);
	}

	/// A 16 kHz mono WAV of the text spoken (espeak-ng, resampled by ffmpeg).
	static string spoken(string text)
	{
		var file = Path.Combine(Path.GetTempPath(), $"spoken-{Guid.NewGuid()}");
		System.Diagnostics.Process.Start("espeak-ng", ["-w", file + ".raw.wav", text]).WaitForExit();
		System.Diagnostics.Process.Start("ffmpeg", ["-loglevel", "error", "-y", "-i", file + ".raw.wav", "-ar", "16000", "-ac", "1", file + ".wav"]).WaitForExit();
		return file + ".wav";
	}

	static void set(object owner, string name, object value) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);

	[Fact]
	public async Task IntroductionsAreSetPerAudienceWithARecordedIntro()
	{
		const string phone = "+14155557010";
		await signedUp(phone);
		var saved = new TaskCompletionSource<IntroductionRecordingValue>(TaskCreationOptions.RunContinuationsAsynchronously);
		var take = spoken("Hello, you have reached Ada. I answer calls for my owner.");
		await program.RunAsync(() => {
			var introductions = new IntroduceMitraViewController();
			var navigation = new AENavigationController(introductions);
			program.window.rootViewController = navigation;
			introductions.loadViewIfNeeded();
			introductions.controller.onDefaultToggled(true);
			new IntroductionRuleController(IntroductionAudience.unknownCallers).select(IntroductionMode.off);

			// A take of the unknown callers' own introduction (no microphone here: a recorded file).
			var recorder = new IntroRecordingViewController(IntroductionScope.unknownCallers, saved.SetResult);
			navigation.pushViewController(recorder, false);
			set(recorder, "recordedURL", take);
			set(recorder, "recordedDuration", 3.0);
			set(recorder, "didDetectVoice", true);
			recorder.GetType().GetMethod("updateUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(recorder, null);
			field<AEButton>(recorder, "saveButton").sendActions();
		});
		var recording = await saved.Task.WaitAsync(TimeSpan.FromSeconds(30));
		Assert.NotEmpty(recording.transcript);

		await until(async () => {
			var settings = (await serverUser(phone))["body"]["settings"];
			return (bool?)settings["introduceDaltalia"] == true && (string)settings["unknownIntroduction"]?["mode"] == "custom"
				&& (string)settings["unknownIntroduction"]?["path"] == recording.path;
		});
	}

	[Fact]
	public async Task WhatsAppBridgeHoldsTheLockAndRefusesACallForAConnectionItDoesNotCarry()
	{
		const string phone = "+14155557011";
		await signedUp(phone);
		// One Daltalia process per computer carries the bridge: this one holds the lock, a second claimant is refused.
		if (!DesktopMessaging.shared.isBridge)
		{
			// Another Daltalia process on this computer (a developer's, another test run) holds it: claim one in a data home of our own.
			var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("data-home-").FullName);
			try { Assert.True(DesktopMessaging.shared.isBridge); }
			finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", home); }
		}
		var lockFile = field<FileStream>(DesktopMessaging.shared, "bridgeLock").Name;
		Assert.Throws<IOException>(() => new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None).Dispose());
		// The page scripts the WhatsApp host injects are beside the program.
		foreach (var script in new[] { "MitraCallAudio", "WhatsAppCallAudio", "wppconnect-wa", "WhatsAppBridge", "livekit-client", "MitraCallSeat" })
			Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "DesktopMessaging", script + ".js")), script);

		// The assistant asks this computer to place a WhatsApp call over a connection it does not carry.
		var directive = await program.Test("directive", new { phoneNumber = phone, command = new Dictionary<string, string> {
			["type"] = "desktop_messaging", ["action"] = "call", ["connector_id"] = Guid.NewGuid().ToString(), ["generation"] = "1",
			["provider"] = "whatsapp", ["expires_at"] = DateTime.UtcNow.AddMinutes(5).ToString("O"), ["arguments"] = "{\"phone\":\"+14155550155\"}",
		} });
		await sync();
		await until(async () => (string)(await program.Test("directives", new { phoneNumber = phone })).AsArray().Single()["status"] == "denied");
		var row = (await program.Test("directives", new { phoneNumber = phone })).AsArray().Single();
		Assert.Equal((string)directive["id"], (string)row["id"]);
		Assert.Contains("expired", row["body"]["response"].ToJsonString());
	}

	/// Reloads the account's entitlements and credits, as the program does after a billing change.
	async Task reloadAccess(double credits)
	{
		await program.RunAsync(() => Observers.appStore.loadEntitlements());
		await program.RunAsync(() => Observers.user.refreshCredits());
		await until(() => Observers.user.creditsLeft == credits);
	}

	[Fact]
	public async Task CallsNeedAccessAndCredits()
	{
		const string phone = "+14155557012";
		await signedUp(phone);
		await program.Test("billing", new { phoneNumber = phone, credits = 0 });
		await reloadAccess(0);
		Assert.True(Observers.appStore.isAccessPaused);

		// Unpaid and out of credits: calls and a voice clone are refused with the paywall (each screen stacks on the last).
		ChatViewController chat = null;
		await program.RunAsync(() => {
			chat = new ChatViewController();
			program.window.rootViewController = chat;
			chat.loadViewIfNeeded();
			chat.controller.onAudioCallTapped();
			Assert.True(Assert.IsType<PaywallViewController>(topmost(chat)).accessPaused);
			chat.controller.onPhoneCallTapped();
			var paywall = Assert.IsType<PaywallViewController>(topmost(chat));
			var confirm = new ConfirmVoiceViewController { recordedURL = Path.GetTempFileName() };
			paywall.present(confirm, false);
			confirm.controller.onCheckboxTapped();
			confirm.controller.onSubmitTapped();
			Assert.False(confirm.isSubmitting);
			Assert.IsType<PaywallViewController>(topmost(chat));
		});

		// A subscriber out of credits is offered a top-up instead, and still no call is placed.
		await program.Test("billing", new { phoneNumber = phone, provider = "stripe", tier = "pro", plan = "pro_monthly", periodEnd = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds() });
		await reloadAccess(0);
		Assert.False(Observers.appStore.isAccessPaused);
		await program.RunAsync(() => {
			chat.controller.onAudioCallTapped();
			Assert.IsType<CreditTopUpPopupViewController>(topmost(chat));
		});
		await Task.Delay(500);
		Assert.False(Observers.voip.isActive);
		Assert.Empty((await program.Test("calls", new { phoneNumber = phone })).AsArray());
	}

	[Fact]
	public async Task HangingUpWhileTheCallIsPlacedEndsItWithoutJoining()
	{
		const string phone = "+14155557013";
		await signedUp(phone);
		var statuses = new List<LiveKit.Status>();
		var observer = LiveKit.onStatusChange;
		LiveKit.onStatusChange = (from, to) => { lock (statuses) statuses.Add(to); observer?.Invoke(from, to); };
		try
		{
			// A double tap on the call button, then the end button before the call is up.
			await program.RunAsync(() => { Observers.voip.activate(); Observers.voip.activate(); Observers.voip.deactivate(); });
			await until(async () => (await program.Test("calls", new { phoneNumber = phone })).AsArray().Any(call => (string)call["status"] == "ended"));
			await until(() => !Observers.voip.isActive && Observers.room.self_call_sid.Length == 0);
		}
		finally { LiveKit.onStatusChange = observer; }
		Assert.Single((await program.Test("calls", new { phoneNumber = phone })).AsArray());
		Assert.DoesNotContain(LiveKit.Status.connected, statuses);
	}

	[Fact]
	public async Task MuteTheServerRefusesLeavesTheMuteButtonUsable()
	{
		const string phone = "+14155557402";
		await signedUp(phone);
		await program.Test("incomingCall", new { phoneNumber = phone, from = "+14155550155" });
		await sync();
		var call = Assert.Single(Observers.calls.activeCalls);
		LiveCallViewController screen = null;
		await program.RunAsync(() => {
			screen = new LiveCallViewController(LiveCallContext.modal(call));
			program.window.rootViewController = screen;
		});
		// The call is hung up on another device before this screen hears of it, so the server refuses the mute.
		Assert.True(await program.OnMain<bool>(done => DaltaliaAPI.manageCall(new() { ["control"] = "end_call", ["call_id"] = call.raw.providersId }, () => done(true), _ => done(false))));
		await program.RunAsync(() => screen.controller.onMuteTapped());
		await until(() => !screen.controlsView.muteButton.isInFlight);
		Assert.False(screen.controller.isMuted);
	}
}
