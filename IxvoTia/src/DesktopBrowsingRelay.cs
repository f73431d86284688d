using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

// Keeps a WebSocket to the API open while the user is signed in, so that a
// computer the user owns can act as their proxy.
public class DesktopBrowsingRelay
{
	public static readonly DesktopBrowsingRelay shared = new DesktopBrowsingRelay();

	public enum State
	{
		off, connecting, computerOff, connected,
	}

	public const string stateDidChange = "DesktopBrowsingRelay.stateDidChange";

	public State state
	{
		get { lock (gate) return _state; }
		private set
		{
			bool changed;
			lock (gate)
			{
				changed = _state != value;
				_state = value;
			}
			if (changed) DispatchQueue.main.async (delegate
			{
				NotificationCenter.post (stateDidChange, null);
			});
		}
	}

	public bool isActive => runner != null;

	public void refresh()
	{
		var wanted = Observers.userDefaults.browseFromThisMacEnabled;
		var signedIn = Firebase.isSignedIn;
		var configured = VaultEnclaveService.isConfigured;
		var should = wanted && signedIn && configured;
		Log.print ($"Browse from this computer: enabled={wanted} signedIn={signedIn} configured={configured} active={isActive}");
		if (should) start();
		else stop();
	}

	public void stop()
	{
		// Cancelling ends run's loop; the socket abort below interrupts a receive that is waiting.
		runner?.Cancel ();
		runner = null;
		lock (gate)
		{
			socket?.Abort ();
			socket = null;
			closeAllStreamsLocked ();
		}
		state = State.off;
	}

	private void start()
	{
		// At most one run loop at a time.
		if (runner != null) return;
		var cancel = new CancellationTokenSource ();
		runner = cancel;
		_ = Task.Run (() => run (cancel.Token));
	}

	// Sessions end after 55 minutes.
	private const double sessionLimit = 3300;
	private const int maxChunk = 64 * 1024;

	private readonly object gate = new();
	private readonly Dictionary<uint, Dial> streams = new();
	// The streams whose upstream connection succeeded, i.e. those the
	// computer is reaching out to serve.
	private readonly HashSet<uint> opened = new();
	private CancellationTokenSource? runner;
	private System.Net.WebSockets.ClientWebSocket? socket;
	private State _state;
	// Sleep is held off while any stream is open.
	private const uint ES_CONTINUOUS = 0x80000000;
	private const uint ES_SYSTEM_REQUIRED = 0x00000001;
	private bool awake;
	private readonly SleepInhibitor inhibitor = new SleepInhibitor ("Browsing from this computer");

	private uint SetThreadExecutionState (uint flags)
	{
		inhibitor.set ((flags & ES_SYSTEM_REQUIRED) != 0);
		return 0;
	}

	// Keeps one relay connection alive, opening a fresh one when it dies.
	// The backoff doubles up to a minute and resets after a session that
	// lasted longer than a minute.
	private async Task run (CancellationToken cancel)
	{
		var backoff = 1.0;
		while (!cancel.IsCancellationRequested)
		{
			state = State.connecting;
			var started = Date.now;
			try { await session (cancel); }
			catch (Exception e)
			{
				if (!cancel.IsCancellationRequested) Log.print ("Relay session ended: " + e.Message);
			}
			if (cancel.IsCancellationRequested) break;
			// A session longer than a minute counts as healthy and resets the wait to 1 second;
			// otherwise it doubles, 1, 2, 4 … up to 60.
			backoff = Date.now.timeIntervalSince (started) > 60 ? 1 : Math.Min (backoff * 2, 60);
			state = State.connecting;
			try { await Task.Delay (TimeSpan.FromSeconds (backoff), cancel); }
			catch (TaskCanceledException) { }
		}
		state = State.off;
	}

	private async Task session (CancellationToken cancel)
	{
		// A missing token ends the session like any other failure, so run retries it with backoff.
		var token = await Firebase.idToken () ?? throw new InvalidOperationException ("signed out");
		var url = new UriBuilder (Config.aiServiceURLString + "/browser/desktop-tunnel");
		// The service URL's http scheme maps to ws and anything else to wss; its port is kept (a
		// default port stays the default, as ws and wss share http's and https's).
		url.Scheme = url.Scheme == "http" ? "ws" : "wss";
		var task = new System.Net.WebSockets.ClientWebSocket ();
		task.Options.SetRequestHeader ("Authorization", "Bearer " + token);
		Log.print ("Connecting relay to " + url.Host);
		// Stored under the lock so stop can abort a socket that is still connecting or receiving.
		lock (gate) socket = task;
		var outgoing = Channel.CreateUnbounded<byte[]> (new UnboundedChannelOptions { SingleReader = true });
		try
		{
			await task.ConnectAsync (url.Uri, cancel);
			// One writer keeps frames whole on the wire.
			_ = Task.Run (async () =>
			{
				try
				{
					await foreach (var frame in outgoing.Reader.ReadAllAsync (cancel))
						await task.SendAsync (new ArraySegment<byte> (frame), System.Net.WebSockets.WebSocketMessageType.Binary, true, cancel);
				}
				catch (Exception e)
				{
					if (!cancel.IsCancellationRequested) Log.print ("Relay send failed: " + e.Message);
				}
			});
			var deadline = Date.now + sessionLimit;
			// The 16 spare bytes let a 64 KiB chunk plus its 5-byte header arrive in one receive.
			var buffer = new byte[65536 + 16];
			while (!cancel.IsCancellationRequested && Date.now < deadline && task.State == System.Net.WebSockets.WebSocketState.Open)
			{
				using var message = new System.IO.MemoryStream ();
				System.Net.WebSockets.WebSocketReceiveResult result;
				do
				{
					result = await task.ReceiveAsync (new ArraySegment<byte> (buffer), cancel);
					// A close from the service ends the session without a close reply; the finally
					// block still tears down every stream.
					if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close) return;
					message.Write (buffer, 0, result.Count);
				} while (!result.EndOfMessage);
				if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
				{
					handle (System.Text.Encoding.UTF8.GetString (message.ToArray ()));
				}
				else handle (message.ToArray (), outgoing);
			}
			await task.CloseAsync (System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
		}
		finally
		{
			// Completing the channel ends the writer task; frames still queued are dropped.
			outgoing.Writer.TryComplete ();
			lock (gate)
			{
				if (socket == task) socket = null;
				// Streams belong to one socket, so none outlive it.
				closeAllStreamsLocked ();
			}
			task.Dispose ();
		}
	}

	private void handle (string status)
	{
		if (!(Acheron.JSON.parse (status) is Dictionary<string, object> json)) return;
		var value = json.@string ("status");
		if (value == null) return;
		Log.print ("Relay status: " + value);
		switch (value)
		{
			case "connected": state = State.connected; break;
			case "computerOff": case "waiting": case "standby": state = State.computerOff; break;
		}
	}

	// Each frame is a 4-byte big-endian stream identifier, a frame type,
	// then the payload.
	private enum Frame : byte
	{
		open = 1, data = 2, close = 3, openOK = 4, openFail = 5,
	}

	// A TCP connection to a page, with the frames the device sends it
	// waiting while the connect is still in flight.
	private sealed class Dial
	{
		public readonly System.Net.Sockets.TcpClient connection = new System.Net.Sockets.TcpClient ();
		public readonly Channel<byte[]> outbox = Channel.CreateUnbounded<byte[]> (new UnboundedChannelOptions { SingleReader = true });
	}

	private static byte[] encode (uint id, Frame type, ReadOnlySpan<byte> payload)
	{
		var frame = new byte[5 + payload.Length];
		System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian (frame, id);
		frame[4] = (byte) type;
		payload.CopyTo (frame.AsSpan (5));
		return frame;
	}

	private static void send (uint id, Frame type, byte[]? payload, Channel<byte[]> outgoing)
	{
		outgoing.Writer.TryWrite (encode (id, type, payload ?? Array.Empty<byte> ()));
	}

	private void handle (byte[] frame, Channel<byte[]> outgoing)
	{
		// Frames shorter than the 5-byte header, or with an unknown type, are ignored.
		if (frame.Length < 5 || !Enum.IsDefined (typeof (Frame), frame[4])) return;
		var id = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian (frame);
		var payload = frame[5..];
		switch ((Frame) frame[4])
		{
			case Frame.open: open (id, System.Text.Encoding.UTF8.GetString (payload), outgoing); break;
			case Frame.data:
				// Data for an id that is unknown or already closed is dropped.
				lock (gate) if (streams.TryGetValue (id, out var dial)) dial.outbox.Writer.TryWrite (payload);
				break;
			case Frame.close: lock (gate) closeStreamLocked (id); break;
		}
	}

	// Opens a connection, refusing any address a browsing connection has no
	// business reaching, such as a private network or the computer itself.
	private void open (uint id, string target, Channel<byte[]> outgoing)
	{
		// A repeated open for a live id is ignored rather than replacing its connection.
		lock (gate) if (streams.ContainsKey (id)) return;
		var parts = target.Split (':');
		var host = parts.Length == 2 ? parts[0] : "";
		// Only "name:443" with a dotted name of letters, digits, dots and hyphens passes; an IP
		// literal is refused so that every dial goes through the public-address check after
		// resolution.
		if (parts.Length != 2 || parts[1] != "443" || host.Length == 0 ||
			host.Length > 253 || !host.Contains ('.') ||
			System.Net.IPAddress.TryParse (host, out _) ||
			!host.All (c => char.IsLetterOrDigit (c) || c == '.' || c == '-'))
		{
			send (id, Frame.openFail, System.Text.Encoding.UTF8.GetBytes ("INVALID_TARGET"), outgoing);
			return;
		}
		var dial = new Dial ();
		var connection = dial.connection;
		lock (gate) streams[id] = dial;
		_ = Task.Run (async () =>
		{
			try
			{
				var addresses = await System.Net.Dns.GetHostAddressesAsync (host);
				// Only the first public address is dialled; a host that resolves only to private
				// or local addresses is refused even though its name passed the checks above.
				var address = addresses.FirstOrDefault (isPublic);
				if (address == null)
				{
					Log.print ("Refused a dial that resolved to a private address");
					send (id, Frame.openFail, System.Text.Encoding.UTF8.GetBytes ("PRIVATE"), outgoing);
					lock (gate) closeStreamLocked (id);
					return;
				}
				using var timeout = new CancellationTokenSource (TimeSpan.FromSeconds (15));
				await connection.ConnectAsync (address, 443, timeout.Token);
				lock (gate)
				{
					// A close frame can arrive during the 15-second connect; the stream is then
					// gone, so this task returns without sending openOK and without holding off
					// sleep.
					if (!streams.ContainsKey (id)) return;  // closed while connecting
					opened.Add (id);
					updateSleepPreventionLocked ();
				}
				send (id, Frame.openOK, null, outgoing);
				var writing = write (dial);
				await receive (id, connection, outgoing);
				await writing;
			}
			catch (Exception)
			{
				// A stream that had reached its host gets a close frame; one that never connected
				// gets openFail with a reason.
				bool reached;
				lock (gate) reached = opened.Contains (id);
				// Checked again because a close or reconnect may have removed this stream, or put
				// a new dial under the same id, while the connect failed; only the dial this task
				// owns may report the failure and close it.
				lock (gate) { if (!streams.TryGetValue (id, out var stream) || stream != dial) return; }
				send (id, reached ? Frame.close : Frame.openFail,
				      reached ? null : System.Text.Encoding.UTF8.GetBytes ("UNREACHABLE"), outgoing);
				lock (gate) closeStreamLocked (id);
			}
		});
	}

	private static async Task write (Dial dial)
	{
		var stream = dial.connection.GetStream ();
		await foreach (var chunk in dial.outbox.Reader.ReadAllAsync ())
			await stream.WriteAsync (chunk);
	}

	private async Task receive (uint id, System.Net.Sockets.TcpClient connection, Channel<byte[]> outgoing)
	{
		var buffer = new byte[maxChunk];
		var stream = connection.GetStream ();
		while (true)
		{
			var read = await stream.ReadAsync (buffer);
			// Stop once the stream has been closed or replaced.
			lock (gate) if (!streams.TryGetValue (id, out var current) || current.connection != connection) break;
			if (read == 0)
			{
				send (id, Frame.close, null, outgoing);
				lock (gate) closeStreamLocked (id);
				return;
			}
			send (id, Frame.data, buffer[..read], outgoing);
		}
	}

	private void closeStreamLocked (uint id)
	{
		// Removing an unknown id is a no-op, so several paths can close the same stream.
		if (!streams.Remove (id, out var dial)) return;
		opened.Remove (id);
		dial.outbox.Writer.TryComplete ();
		dial.connection.Dispose ();
		updateSleepPreventionLocked ();
	}

	private void closeAllStreamsLocked ()
	{
		foreach (var id in streams.Keys.ToList ()) closeStreamLocked (id);
	}

	private void updateSleepPreventionLocked ()
	{
		var wanted = opened.Count > 0;
		// The inhibitor is switched only when the count crosses zero, not on every open or close.
		if (wanted == awake) return;
		awake = wanted;
		// The call runs on the main queue; awake is updated under the lock first, so repeated
		// changes queue in order.
		DispatchQueue.main.async (() => SetThreadExecutionState (wanted ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS));
	}

	private static bool isPublic (System.Net.IPAddress address)
	{
		// An IPv4-mapped IPv6 address is checked as IPv4, so a mapped 10.x or 127.x address is
		// still refused.
		if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4 ();
		if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
		{
			var bytes = address.GetAddressBytes ();
			if (System.Net.IPAddress.IPv6Loopback.Equals (address) ||
				System.Net.IPAddress.IPv6Any.Equals (address)) return false;
			// The mask clears the low bit, so both fc and fd match.
			if ((bytes[0] & 0xfe) == 0xfc) return false;  // unique local
			if (bytes[0] == 0xfe && (bytes[1] & 0xc0) == 0x80) return false;  // link local
			if (bytes[0] == 0xff) return false;  // multicast
			return true;
		}
		var four = address.GetAddressBytes ();
		if (four[0] == 0 || four[0] == 10 || four[0] == 127) return false;
		// The mask keeps the top two bits of the second byte, so 64 through 127 match.
		if (four[0] == 100 && (four[1] & 0xc0) == 64) return false;  // 100.64.0.0/10
		if (four[0] == 169 && four[1] == 254) return false;
		// Masking to 16 matches 172.16 through 172.31.
		if (four[0] == 172 && (four[1] & 0xf0) == 16) return false;
		if (four[0] == 192 && four[1] == 168) return false;
		if (four[0] == 192 && four[1] == 0 && (four[2] == 0 || four[2] == 2)) return false;
		if (four[0] == 198 && (four[1] == 18 || four[1] == 19)) return false;
		if (four[0] >= 224) return false;
		return true;
	}
}
