using System.Diagnostics;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>
/// Dictation through a real PulseAudio server whose default source is a pipe the test speaks into (a recording from
/// the pocketsphinx test data), so the program records, recognises and sends as it does with a microphone.
/// </summary>
[Collection("Program")]
public class DictationTests(ProgramFixture program)
{
	// libpulse reads the server address from the process environment, which Environment.SetEnvironmentVariable leaves alone.
	[System.Runtime.InteropServices.DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
	[System.Runtime.InteropServices.DllImport("libc")] static extern int unsetenv(string name);

	/// <summary>A private PulseAudio server whose microphone is the pipe `mic` in its folder.</summary>
	sealed class Sound : IDisposable
	{
		public readonly string folder = Directory.CreateTempSubdirectory("pulse").FullName;
		readonly Process server;

		public Sound()
		{
			server = Process.Start("pulseaudio", ["-n", "--daemonize=no", "--exit-idle-time=-1", "--use-pid-file=no", "--log-level=0",
				"-L", $"module-native-protocol-unix socket={folder}/native auth-anonymous=1",
				"-L", $"module-pipe-source file={folder}/mic format=s16le rate=16000 channels=1 source_name=mic"]);
			setenv("PULSE_SERVER", $"unix:{folder}/native", 1);
		}

		public Task Ready() => ChatSession.Until(() => Task.FromResult(File.Exists($"{folder}/native") && File.Exists($"{folder}/mic")), 10);

		public void Dispose()
		{
			unsetenv("PULSE_SERVER");
			server.Kill();
			server.Dispose();
		}
	}

	async Task<(ChatViewController chat, Assistant assistant)> OpenChat(string phone)
	{
		var dashboard = await ChatSession.Boot(program, phone);
		var assistant = await ChatSession.NewAssistant(program, "Echo");
		var chat = dashboard.chatViewController!;
		await program.RunAsync(() => chat.chatListVC.onAssistantSelected(assistant));
		return (chat, assistant);
	}

	[Fact]
	public async Task DictatedSpeechIsTranscribedIntoTheComposerAndSent()
	{
		var (chat, assistant) = await OpenChat("+14155552006");
		using var sound = new Sound();
		await sound.Ready();

		await program.RunAsync(() => chat.controller.onRecordTapped());
		await ChatSession.Until(program, () => Observers.speechRecognition.isDictating, 10);
		// The microphone says its sentence, then stays quiet (as a live one keeps sending) until dictation ends.
		using var speaking = new CancellationTokenSource();
		var microphone = Task.Run(async () => {
			await using var pipe = new FileStream($"{sound.folder}/mic", FileMode.Open, FileAccess.Write);
			await pipe.WriteAsync(await File.ReadAllBytesAsync("/usr/share/pocketsphinx/test/data/goforward.raw"));
			while (!speaking.IsCancellationRequested) {
				await pipe.WriteAsync(new byte[640]);
				await Task.Delay(20);
			}
		});
		await ChatSession.Until(program, () => chat.controller.dictationMessage.Contains("forward"));

		await program.RunAsync(() => chat.controller.onSendTapped());
		await ChatSession.Until(program, () => !Observers.speechRecognition.isDictating);
		speaking.Cancel();
		await microphone;
		await ChatSession.Until(async () => (await ChatSession.ServerMessages(program, assistant.id)).Any(m => m.role == "user" && m.message.Contains("go forward")));
	}
}
