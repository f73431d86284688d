using Tmds.DBus.Protocol;

namespace Acheron;

/// <summary>
/// A bus is a channel of communication that allows many processes to send and receive messages
/// 
/// Send messages and manage existing opened processes using DBus.
/// The way DBus works is that there's two "main buses" you can use, "session" (which communicates with the OS-level) and "system"
/// 
/// The bus models:
///     Service -> our interface (or DE) to informational processes
///     Path -> Instance of that interface (like getting the battery for a specific battery device)
///     Interface -> A process we may listen to
///     Member -> The events we can pointe see via the interface (is it plugged in/no)
///
/// EG:
///     org.bluez (Bluetooth device) -> a specific device path -> org.bluez.Battery1 (for communication with the battery layer) -> Percentage (U8.I F64.F for precision)
/// </summary>
public static class Bus {
	/// <summary>
	/// Caching the task means every caller shares one connection attempt, even a failed one that
	/// returned null; it is not retried.
	/// </summary>
	private static Task<DBusConnection?>? connectingSystem;
	private static Task<DBusConnection?>? connectingSession;

	/// <summary>
	/// System Bus shows system-level things "User A logged in"
	/// </summary>
	public static Task<DBusConnection?> system => connectingSystem ??= connect(DBusAddress.System, "system");

	/// <summary>
	/// Session topic: Shows user-firecracker "music paused"
	/// </summary>
	public static Task<DBusConnection?> session => connectingSession ??= connect(DBusAddress.Session, "session");

	private static async Task<DBusConnection?> connect(string? address, string name) {
		try {
			// A missing bus address yields null instead of throwing.
			if (address == null) return null;
			var connection = new DBusConnection(address);
			await connection.ConnectAsync();
			return connection;
		}
		catch (Exception e) {
			Log.print($"Bus: no {name} bus: {e.Message}");
			return null;
		}
	}

	/// <summary>
	/// Gets a property from a DBus path.
	/// We can use this to call certain methods on things, and return the response to use in the app.
	///
	/// Formats this into a Message buffer (a byte array) that the MessageBuffer can read for us
	/// </summary>
	public static async Task<VariantValue?> property(string service, string path, string @interface, string name, bool onSession = false) {
		// Reads go to the system bus unless onSession is set.
		var bus = await (onSession ? session : system);
		if (bus == null) return null;

		MessageBuffer buffer;
		using (var writer = bus.GetMessageWriter()) {
			// Property reads go through the standard Properties interface; its Get takes the
			// interface name and the property name.
			writer.WriteMethodCallHeader(
				destination: service,
				path: path,
				@interface: "org.freedesktop.DBus.Properties",
				member: "Get",
				signature: "ss"
			);
			writer.WriteString(@interface);
			writer.WriteString(name);
			buffer = writer.CreateMessage();
		}

		// A D-Bus error reply, such as an unknown property or service, becomes null rather than an
		// exception.
		try { return await bus.CallMethodAsync(buffer, static (Message message, object? _) => message.GetBodyReader().ReadVariantValue()); }
		catch (DBusExceptionBase) { return null; }
	}

	/// <summary>
	/// Watches for changes to the properties of a DBus object and fires an event if they get updated
	/// </summary>
	public static async Task<IDisposable?> watchProperties(string service, string path, Action changed) {
		// Only the system bus is watched, even for services that live on the session bus.
		if (await system is not {} bus) return null;

		var rule = new MatchRule {
			Type = MessageType.Signal,
			Sender = service,
			Path = path,
			Interface = "org.freedesktop.DBus.Properties",
			Member = "PropertiesChanged"
		};

		try {
			// Every matching signal triggers changed with no arguments; callers must read the
			// values again themselves.
			return await bus.AddMatchAsync(rule, static (Message m, object? s) => true,
				(Exception? error, bool _, object? _, object? _) => {
					// An error delivery, such as the connection closing, is ignored rather than
					// passed on as a change.
					if (error == null) changed();
				}, ObserverFlags.None, emitOnCapturedContext: false);
		}
		catch (DBusExceptionBase) {
			return null;
		}
	}
}
