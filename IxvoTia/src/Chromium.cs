using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Acheron;

namespace IxvoTia;

// Chrome DevTools Protocol over a browser's --remote-debugging-pipe: the browser reads commands on descriptor 3, writes replies on descriptor 4, each message followed by a null byte. Failure to work is `ChromiumException`.
internal sealed class Chromium
	{
	// Browser executables to look for, in order of preference.
	private static readonly string[] names = ["google-chrome-stable", "google-chrome", "chromium", "chromium-browser", "microsoft-edge-stable", "microsoft-edge", "brave-browser"];

	// The executable for the first browser found, or null when none is installed.
	public static string? find()
		{
		// Names are tried in the order listed, and the first one present anywhere on the search
		// path wins.
		return names.Select(which).FirstOrDefault(path => path != null);
		}

	private static string? which(string name)
		{
		// When PATH is unset, the two standard folders stand in for it. /snap/bin is always
		// searched last, so Snap installs are found even when PATH leaves it out.
		IEnumerable<string> folders = (Environment.GetEnvironmentVariable("PATH") ?? "/usr/bin:/bin").Split(':', StringSplitOptions.RemoveEmptyEntries).Append("/snap/bin");
		return folders.Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);
		}

	// The command to install Chromium with this computer's package tool through PolicyKit, or null when no reachable tool installs it. On apt without an installable Chromium, Snap is used instead.
	public static string[]? installer()
		{
		// Every command returned is run through pkexec, so without it nothing can be installed.
		if (which("pkexec") == null)
			return null;
		string? apt = which("apt-get");
		if (apt != null)
			{
			// Once apt-get is found, dnf, zypper and pacman are never tried. Only Snap can stand
			// in for an apt without Chromium.
			if (aptHasChromium())
				return [apt, "install", "-y", "chromium"];
			string? aptSnap = which("snap");
			return aptSnap == null ? null : new[] { aptSnap, "install", "chromium" };
			}
		string? dnf = which("dnf");
		if (dnf != null)
			return [dnf, "install", "-y", "chromium"];
		string? zypper = which("zypper");
		if (zypper != null)
			return [zypper, "--non-interactive", "install", "chromium"];
		string? pacman = which("pacman");
		if (pacman != null)
			return [pacman, "-S", "--noconfirm", "--needed", "chromium"];
		string? snap = which("snap");
		return snap == null ? null : new[] { snap, "install", "chromium" };
		}

	// Whether `apt` has an installable Chromium candidate.
	private static bool aptHasChromium()
		{
		try
			{
			ProcessStartInfo query = new ProcessStartInfo("apt-cache", new[] { "policy", "chromium" }) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using Process? process = Process.Start(query);
			if (process == null)
				return false;
			string policy = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			// "Candidate: (none)" means the package is known but can't be installed. No
			// "Candidate:" line at all means apt doesn't know the package.
			return policy.Contains("Candidate:", StringComparison.Ordinal) && !policy.Contains("Candidate: (none)", StringComparison.Ordinal);
			}
		catch (Exception)
			{
			// A failure to run apt-cache counts as no candidate, which leads to Snap.
			return false;
			}
		}

	// Installs with PolicyKit, logging the installer's output and returning its exit code.
	public static async Task<int> install(string[] tool)
		{
		ProcessStartInfo request = new ProcessStartInfo(which("pkexec")!, tool) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
		using Process process = Process.Start(request)!;
		// Both streams are drained at once before waiting, so a filled pipe can't stall the
		// installer. The log shows standard output first, then errors, not interleaved.
		Task<string> output = process.StandardOutput.ReadToEndAsync();
		Task<string> errors = process.StandardError.ReadToEndAsync();
		await process.WaitForExitAsync();
		Log.print($"Chromium: {string.Join(' ', tool)} exited {process.ExitCode}\n{await output}{await errors}");
		return process.ExitCode;
		}

	public Action<string, Dictionary<string, object?>, string?>? onEvent; // Protocol event with its session, on the process's reader thread.
	public Action? onExit;

	private readonly Process process;
	private readonly Channel<byte[]> outbox = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true }); // Commands are written by a single task, in order, so concurrent callers never interleave bytes on the pipe.
	/// <summary>
	/// Sent command ids mapped to their replies. An entry leaves when its reply arrives or when the
	/// browser closes.
	/// </summary>
	private readonly Dictionary<long, TaskCompletionSource<Dictionary<string, object?>>> waiting = [];
	private readonly object gate = new object();
	private long lastId;
	private bool closed;

	private Chromium(Process process)
	: base()
		{
		this.process = process;
		}

	// Starts a browser through a shell that maps its descriptors 3 and 4 onto this process's pipe.
	public static Chromium launch(string browser, IEnumerable<string> arguments)
		{
		ProcessStartInfo start = new ProcessStartInfo("/bin/sh") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		start.ArgumentList.Add("-c");
		// The descriptors 3 and 4 are duplicated before 0 and 1 are pointed at /dev/null. In the
		// other order they too would point at /dev/null. exec replaces the shell, so this process
		// is the browser itself. Only protocol bytes reach our standard output.
		start.ArgumentList.Add("exec \"$0\" \"$@\" 3<&0 4>&1 </dev/null >/dev/null 2>/dev/null");
		start.ArgumentList.Add(browser);
		foreach (string argument in arguments)
			start.ArgumentList.Add(argument);
		Chromium chromium = new Chromium(Process.Start(start) ?? throw new ChromiumException("The browser didn't start."));
		// Both loops are started before returning, so a `send` right away is queued and its reply
		// is read.
		chromium.write();
		chromium.read();
		return chromium;
		}

	public Task<Dictionary<string, object?>> send(string method, Dictionary<string, object?>? parameters = null, string? session = null)
		{
		// Completions run apart from the reader loop, so awaiting code can't stall reading
		// replies.
		TaskCompletionSource<Dictionary<string, object?>> reply = new TaskCompletionSource<Dictionary<string, object?>>(TaskCreationOptions.RunContinuationsAsynchronously);
		lock (gate)
			{
			if (closed)
				{
				reply.SetException(new ChromiumException("The browser has quit."));
				return reply.Task;
				}
			// Ids start at 1 and are unique within one browser.
			long id = ++lastId;
			Dictionary<string, object?> message = new Dictionary<string, object?>
				{
					["id"] = id,
					["method"] = method,
					["params"] = parameters ?? new Dictionary<string, object?>()
				};
			if (session != null)
				message["sessionId"] = session;
			// The entry is registered under the same lock as the write, so no reply can arrive
			// before its entry. While `closed` is false the outbox isn't completed yet, so
			// TryWrite on this unbounded channel succeeds.
			waiting[id] = reply;
			outbox.Writer.TryWrite(Encoding.UTF8.GetBytes(JSON.stringify(message, false) + '\0'));
			}
		return reply.Task;
		}

	// Kills the browser, whose exit carries `onExit` and fails what is pending.
	public void quit()
		{
		try
			{
			// Kill(true) ends the whole process tree. A process that has already exited throws,
			// and that is ignored.
			process.Kill(true);
			}
		catch { }
		}

	private async void write()
		{
		Stream pipe = process.StandardInput.BaseStream;
		try
			{
			// The loop ends when `close` completes the outbox.
			await foreach (byte[] message in outbox.Reader.ReadAllAsync())
				{
				await pipe.WriteAsync(message);
				await pipe.FlushAsync();
				}
			}
		catch (Exception exception)
			{
			Log.print($"Chromium: {exception.Message}");
			close();
			}
		}

	private async void read()
		{
		Stream pipe = process.StandardOutput.BaseStream;
		byte[] buffer = new byte[65536];
		MemoryStream message = new MemoryStream();
		try
			{
			while (true)
				{
				// With ConfigureAwait(false) the loop continues on pool threads, which is why
				// `onEvent` arrives off the UI thread.
				int count = await pipe.ReadAsync(buffer).ConfigureAwait(false);
				// Zero bytes means end of stream: the browser has exited.
				if (count <= 0)
					break;
				int from = 0;
				while (true)
					{
					// One read may hold several messages, or end mid-message. For example, a read
					// of "A\0B" delivers A and keeps "B" until the next null byte.
					int zero = Array.IndexOf(buffer, (byte)0, from, count - from);
					if (zero < 0)
						break;
					message.Write(buffer, from, zero - from);
					// Bytes are decoded only once a message is whole, so a UTF-8 character split
					// across reads stays intact.
					receive(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					message.SetLength(0);
					from = zero + 1;
					}
				message.Write(buffer, from, count - from);
				}
			}
		catch (Exception exception)
			{
			Log.print($"Chromium: {exception.Message}");
			}
		close();
		}

	private void receive(string text)
		{
		if (!(JSON.parse(text) is Dictionary<string, object?> message))
			return;
		// Replies carry an id, and events carry a method and no id. A reply whose entry is already
		// gone is dropped.
		if (message.@long("id") is { } id)
			{
			TaskCompletionSource<Dictionary<string, object?>>? reply;
			lock (gate)
				waiting.Remove(id, out reply);
			if (message.map("error") is { } error)
				reply?.TrySetException(new ChromiumException(error.@string("message") ?? "The browser refused."));
			else
				reply?.TrySetResult(message.map("result") ?? new Dictionary<string, object?>());
			}
		else if (message.@string("method") is { } name)
			onEvent?.Invoke(name, message.map("params") ?? new Dictionary<string, object?>(), message.@string("sessionId"));
		}

	private void close()
		{
		List<TaskCompletionSource<Dictionary<string, object?>>> abandoned;
		lock (gate)
			{
			// Both the reader and the writer can call this, and it acts only once.
			if (closed)
				return;
			closed = true;
			abandoned = waiting.Values.ToList();
			waiting.Clear();
			}
		outbox.Writer.TryComplete();
		quit();
		// Pending replies fail outside the lock, after the state is already cleared.
		foreach (TaskCompletionSource<Dictionary<string, object?>> reply in abandoned)
			reply.TrySetException(new ChromiumException("The browser has quit."));
		onExit?.Invoke();
		}
	}

internal sealed class ChromiumException : Exception
	{
	public ChromiumException(string message)
	: base(message) { }
	}
