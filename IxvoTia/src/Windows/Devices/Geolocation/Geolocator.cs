using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Acheron;
using Tmds.DBus.Protocol;
using VariantValue = Tmds.DBus.Protocol.VariantValue;

namespace Windows.Devices.Geolocation;

using Windows.Foundation;

/// <summary>
/// Supplies the location by asking GeoClue2 (the freedesktop location service)
/// over the system bus. Where GeoClue is missing, or has no agent to ask the
/// user, the location is looked up over the network instead.
///
/// <para>
/// D-Bus messages are hand-marshalled through Tmds.DBus.Protocol, matching the
/// handling of the other freedesktop services in Acheron.
/// </para>
/// </summary>
internal sealed class Geolocator
{
	private const string service = "org.freedesktop.GeoClue2";

	const string managerPath = "/org/freedesktop/GeoClue2/Manager";

	/// <summary>Whether GeoClue last refused to supply a position.</summary>
	static bool refused;

	/// <summary>
	/// GeoClue has no agent to ask the user, so it is not asked again until a
	/// client it was slow to create shows otherwise.
	/// </summary>
	static bool agentless;

	/// <summary>The last position GeoClue or the network lookup supplied.</summary>
	static Geoposition latest;

	public double MovementThreshold { get; set; }
	public uint? DesiredAccuracyInMeters { get; set; }

	/// <summary>
	/// The GeoClue accuracy level matching the loosest accuracy the caller
	/// will accept.
	/// </summary>
	uint accuracyLevel => DesiredAccuracyInMeters switch {
		null => 4,
		<= 10 => 8,
		<= 100 => 6,
		<= 1000 => 5,
		_ => 4,
	};

	public async Task<Geoposition> GetGeopositionAsync(TimeSpan maximumAge, TimeSpan timeout)
	{
		// A cached position is reused only while it is no older than maximumAge; Lookups pass
		// zero, so each of their rounds asks afresh.
		if (latest is { } position && DateTimeOffset.UtcNow - position.Coordinate.Timestamp <= maximumAge)
			return position;
		if (await geoClue() is not { } bus)
			return latest = await NetworkLocation.locate(timeout);
		var clock = Stopwatch.StartNew();
		// Clamped at zero, so the waits and lookups below never get a negative timeout once the
		// budget is spent.
		TimeSpan remaining() => timeout > clock.Elapsed ? timeout - clock.Elapsed : TimeSpan.Zero;
		// Continuations run asynchronously, so the bus callback that sets the first fix never runs
		// the caller's code inline.
		var first = new TaskCompletionSource<Geoposition>(TaskCreationOptions.RunContinuationsAsynchronously);
		// A distance threshold of 0 lets the very first update through, whatever the caller's
		// movement threshold.
		var creating = Geolocator.Client.create(bus, accuracyLevel, 0, position => first.TrySetResult(position));
		// Checked before starting, so a creation stuck waiting for consent falls back to the
		// network within agentWait.
		if (!await answered(creating)) //  No authorization checker asked the user, and none will.
			return latest = await NetworkLocation.locate(remaining());
		async Task start()
		{
			try { await (await creating).start(); }
			catch (Exception error) { first.TrySetException(error); }
		}
		_ = start();
		try
		{
			return await first.Task.WaitAsync(remaining());
		}
		catch (NoAgentException) when (!agentDesktop)
		{
			noAgent();
			return latest = await NetworkLocation.locate(remaining());
		}
		finally
		{
			// The client is released however the wait ended, but only once its creation has
			// completed.
			_ = creating.ContinueWith(
				created => created.Result.DisposeAsync().AsTask(),
				TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap();
		}
	}

	/// <summary>
	/// Whether the user is in a desktop environment that runs a GeoClue agent,
	/// and so will see the consent prompt GeoClue asks for.
	/// </summary>
	static bool agentDesktop =>
		(Environment.GetEnvironmentVariable("XDG_CURRENT_DESKTOP") ?? "")
			.Split(':')
			.Any(name => name is "GNOME" or "Pantheon");

	static readonly TimeSpan agentWait = TimeSpan.FromSeconds(4);

	public event TypedEventHandler<Geolocator, PositionChangedEventArgs>? PositionChanged
	{
		add
		{
			lock (gate)
			{
				positionChanged += value;
				// Watching starts once, for the first subscriber; later subscribers share it.
				watching ??= watch();
			}
		}
		remove
		{
			lock (gate)
			{
				positionChanged -= value;
				// Watching stops only when the last subscriber leaves.
				if (positionChanged is not null || watching is not { } running)
					return;
				watching = null;
				_ = stop(running);
			}
		}
	}

	void report(Geoposition position) =>
		positionChanged?.Invoke(this, new PositionChangedEventArgs(position));

	readonly object gate = new();
	TypedEventHandler<Geolocator, PositionChangedEventArgs>? positionChanged;
	Task<IAsyncDisposable?>? watching;

	async Task<IAsyncDisposable?> watch()
	{
		try
		{
			if (await geoClue() is { } bus)
			{
				var creating = Geolocator.Client.create(bus, accuracyLevel, (uint)MovementThreshold, report);
				if (await answered(creating))
				{
					var client = await creating;
					var starting = client.start();
					// Without an agent desktop, Start is given up to agentWait to fail with no
					// agent; otherwise it is left to finish, since a prompt may take long.
					if (!agentDesktop) await Task.WhenAny(starting, Task.Delay(agentWait));
					if (starting.Exception?.InnerException is NoAgentException && !agentDesktop)
					{
						noAgent();
						await client.DisposeAsync();
						return new Lookups(this);
					}
					// Later failures of Start are only logged; the client stays as the watcher.
					starting.ContinueWith(
						started => Log.print($"{nameof(Geolocator)}: {started.Exception!.InnerException!.Message}"),
						TaskContinuationOptions.OnlyOnFaulted);
					return client;
				}
			}
			return new Lookups(this);
		}
		catch (Exception error)
		{
			Log.print($"{nameof(Geolocator)}: {error.Message}");
			// A null watcher is allowed; stop then has nothing to dispose.
			return null;
		}
	}

	static async Task stop(Task<IAsyncDisposable?> running)
	{
		if (await running is { } client)
			await client.DisposeAsync();
	}

	/// <summary>
	/// Asks GeoClue's manager about the accuracy of the location it can
	/// supply.
	/// </summary>
	static Task<VariantValue?> availableLevel() =>
		Bus.property(service, managerPath, "org.freedesktop.GeoClue2.Manager", "AvailableAccuracyLevel", false);

	/// <summary>
	/// A system bus on which the GeoClue manager answered, or null where GeoClue
	/// is not installed or does not run.
	/// </summary>
	static async Task<DBusConnection?> geoClue()
	{
		// Once GeoClue is marked agentless it is skipped entirely until a late client clears the
		// mark.
		if (agentless || await Bus.system is not { } bus) return null;
		// Any answer to the accuracy property counts as GeoClue being present; no answer means it
		// is absent.
		return await availableLevel() is VariantValue ? bus : null;
	}

	/// <summary>How often the network lookup is repeated while watching.</summary>
	static readonly TimeSpan lookupInterval = TimeSpan.FromMinutes(5);

	/// <summary>
	/// Whether the GeoClue client was created in time; where it was not, the
	/// client is disposed of once it is created after all.
	/// </summary>
	static async Task<bool> answered(Task<Client> creating)
	{
		// On agent desktops creation may wait on a consent prompt, so it is awaited without limit.
		if (agentDesktop || await Task.WhenAny(creating, Task.Delay(agentWait)) == creating) return true;
		noAgent();
		_ = creating.ContinueWith(
			async created =>
			{
				// A late creation shows that GeoClue does answer, so it is asked again next time.
				agentless = false;
				await (await created).DisposeAsync();
			},
			TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap();
		return false;
	}

	/// <summary>
	/// Notes that GeoClue has no agent to ask the user, so the network is
	/// asked instead.
	/// </summary>
	static void noAgent()
	{
		agentless = true;
		Log.print($"{nameof(Geolocator)}: GeoClue has no agent to ask; looking up the network");
	}

	/// <summary>
	/// Whether the location may be asked for; where GeoClue refused before,
	/// it is asked again so that the answer is current.
	/// </summary>
	public static async Task<GeolocationAccessStatus> RequestAccessAsync()
	{
		if (await availableLevel() is not { } level)
			return GeolocationAccessStatus.Allowed; //  No geoclue2 on this system.
		// An available level of 0 means GeoClue's location is switched off.
		if (level.GetUInt32() == 0)
			return GeolocationAccessStatus.Denied; //  GeoClue is off.
		// A fresh request resets refused, so the answer reflects the user's current choice; its
		// result and errors are ignored since only the flag matters.
		if (refused)
			try { await new Geolocator().GetGeopositionAsync(TimeSpan.Zero, TimeSpan.FromSeconds(5)); }
			catch { }
		return refused ? GeolocationAccessStatus.Denied : GeolocationAccessStatus.Allowed;
	}

	/// <summary>
	/// Looks up the location over the network at intervals, reporting it
	/// when it has moved by at least the movement threshold.
	/// </summary>
	sealed class Lookups : IAsyncDisposable
	{
		readonly CancellationTokenSource cancel = new();

		public Lookups(Geolocator owner)
		{
			_ = run(owner);
		}

		async Task run(Geolocator owner)
		{
			Geoposition? reported = null;
			while (!cancel.IsCancellationRequested)
			{
				try
				{
					var position = await owner.GetGeopositionAsync(TimeSpan.Zero, TimeSpan.FromSeconds(30));
					// Checked after the await, so nothing is reported once the lookups have been
					// disposed.
					if (cancel.IsCancellationRequested)
						break;
					// The first position is always reported; later ones only after moving at least
					// MovementThreshold metres.
					if (reported is null || distance(reported, position) >= owner.MovementThreshold)
					{
						reported = position;
						owner.report(position);
					}
				}
				catch (Exception error)
				{
					Log.print($"{nameof(Geolocator)}: {error.Message}");
				}
				try
				{
					await Task.Delay(lookupInterval, cancel.Token);
				}
				catch (OperationCanceledException)
				{
					break;
				}
			}
		}

		/// <summary>The distance in metres between two positions.</summary>
		static double distance(Geoposition from, Geoposition to)
		{
			static double radians(double degrees) => degrees * Math.PI / 180;
			var a = from.Coordinate.Point.Position;
			var b = to.Coordinate.Point.Position;
			var latitude = radians(b.Latitude - a.Latitude);
			var longitude = radians(b.Longitude - a.Longitude);
			var h = Math.Sin(latitude / 2) * Math.Sin(latitude / 2)
				+ Math.Cos(radians(a.Latitude)) * Math.Cos(radians(b.Latitude)) * Math.Sin(longitude / 2) * Math.Sin(longitude / 2);
			// Haversine formula. For example, one degree of latitude gives 12742000 × π / 360 ≈
			// 111195 metres.
			return 12742000 * Math.Asin(Math.Sqrt(h)); //  The Earth's diameter in metres.
		}

		public ValueTask DisposeAsync()
		{
			cancel.Cancel();
			return ValueTask.CompletedTask;
		}
	}

	/// <summary>
	/// A GeoClue client for this program, with the details of the D-Bus
	/// messages it sends.
	/// </summary>
	sealed class Client : IAsyncDisposable
	{
		public Client(DBusConnection bus, string path, Action<Geoposition> fix)
		{
			this.bus = bus;
			this.path = path;
			this.fix = fix;
		}

		DBusConnection bus;
		string path;
		Action<Geoposition> fix;
		IDisposable? updates;

		public static async Task<Client> create(
			DBusConnection bus, uint accuracy, uint distance, Action<Geoposition> fix)
		{
			const string manager = "Manager";
			string path;
			try
			{
				// Where the manager has no CreateClient, GetClient is asked instead.
				path = await bus.CallMethodAsync(
					call(bus, managerPath, manager, "CreateClient"), (Message message, object? _) =>
						message.GetBodyReader().ReadObjectPathAsString());
			}
			catch (DBusErrorReplyException error)
				when (error.ErrorName == "org.freedesktop.DBus.Error.UnknownMethod")
			{
				path = await bus.CallMethodAsync(
					call(bus, managerPath, manager, "GetClient"), (Message message, object? _) =>
						message.GetBodyReader().ReadObjectPathAsString());
			}
			var client = new Client(bus, path, fix);
			// If any setting or subscription fails, the client is stopped and deleted before the
			// error is rethrown, so GeoClue does not keep it.
			try
			{
				await client.set("DesktopId", Path.GetFileNameWithoutExtension(Microsoft.Windows.AppLifecycle.ActivationRegistrationManager.desktopFile));
				await client.set("RequestedAccuracyLevel", accuracy);
				await client.set("DistanceThreshold", distance);
				client.updates = await bus.AddMatchAsync(
					rule: new()
					{
						Type = MessageType.Signal,
						Sender = service,
						Path = path,
						Interface = "org.freedesktop.GeoClue2.Client",
						Member = "LocationUpdated",
					},
					(Message message, object? _) =>
					{
						var reader = message.GetBodyReader();
						// The first argument is the old location, which is skipped.
						reader.ReadObjectPathAsString();
						return reader.ReadObjectPathAsString(); //  The new location.
					},
					(exception, location, _, _) =>
					{
						if (exception is null)
							client.read(location);
					},
					ObserverFlags.None,
					emitOnCapturedContext: false);
			}
			catch
			{
				await client.DisposeAsync();
				throw;
			}
			return client;
		}

		public async Task start()
		{
			try
			{
				await bus.CallMethodAsync(call(bus, path, "Client", "Start"));
			}
			catch (DBusErrorReplyException error)
				when (error.ErrorName == "org.freedesktop.DBus.Error.AccessDenied")
			{
				// A denial that mentions no agent is told apart from a refusal by the user.
				if (error.Message.Contains("no agent", StringComparison.OrdinalIgnoreCase))
					throw new NoAgentException(error.Message);
				// A denial arriving after disposal is not taken as the user's refusal.
				if (!disposed) refused = true;
				throw new UnauthorizedAccessException(error.Message);
			}
			// A successful start clears any earlier refusal.
			refused = false;
			//  The client may already have a location that no signal will announce.
			if (await Bus.property(service, path, $"{service}.Client", "Location", false) is { } result
				&& result.GetObjectPathAsString() is { } already && already != "/")
			{
				_ = read(already);
			}
		}

		async Task read(string location)
		{
			try
			{
				var values = await bus.CallMethodAsync(
					getAll(bus, location, "org.freedesktop.GeoClue2.Location"),
					(Message message, object? _) => message.GetBodyReader().ReadDictionaryOfStringToVariantValue());
				double number(string name) =>
					values.TryGetValue(name, out var variant) ? variant.GetDouble() : double.NaN;
				var latitude = number("Latitude");
				var longitude = number("Longitude");
				// A location without both coordinates is dropped rather than reported.
				if (double.IsNaN(latitude) || double.IsNaN(longitude))
					return;
				double? altitude = number("Altitude");
				altitude = altitude > -1e300 ? altitude : null; //  GeoClue's -1.8E308.
				double? speed = number("Speed");
				// A negative speed or heading means it is unknown.
				speed = speed >= 0 ? speed : null;
				double? heading = number("Heading");
				heading = heading >= 0 ? heading : null;
				var timestamp = DateTimeOffset.UtcNow;
				if (values.TryGetValue("Timestamp", out var at))
				{
					var seconds = at.GetItem(0);
					var microseconds = at.GetItem(1);
					// Timestamp is seconds and microseconds; for example (10, 250000) gives 10.25
					// seconds after the Unix epoch.
					timestamp = DateTimeOffset
						.FromUnixTimeSeconds((long)seconds.GetUInt64())
						.AddTicks((long)microseconds.GetUInt64() * TimeSpan.TicksPerMicrosecond);
				}
				var point = new Geopoint(new()
				{
					Latitude = latitude,
					Longitude = longitude,
					Altitude = altitude ?? default,
				});
				var position = new Geoposition(
					new Geocoordinate(
						latitude, longitude, number("Accuracy"),
						timestamp, point, altitude, null, heading, speed,
						PositionSource.Unknown, null, null),
					null, null);
				// Stored before the callback, so a caller woken by it sees this position as the
				// latest.
				latest = position;
				this.fix(position);
			}
			catch (Exception error)
			{
				Log.print($"{nameof(Geolocator)}: {error.Message}");
			}
		}

		Task set(string property, string value)
		{
			using var writer = setting(property);
			writer.WriteVariantString(value);
			return bus.CallMethodAsync(writer.CreateMessage());
		}

		Task set(string property, uint value)
		{
			using var writer = setting(property);
			writer.WriteVariantUInt32(value);
			return bus.CallMethodAsync(writer.CreateMessage());
		}

		MessageWriter setting(string property)
		{
			var writer = bus.GetMessageWriter();
			writer.WriteMethodCallHeader(
				service, path, "org.freedesktop.DBus.Properties", "Set", "ssv");
			writer.WriteString($"{service}.Client");
			writer.WriteString(property);
			// Returned undisposed; the caller's using statement disposes it after adding the
			// value.
			return writer; //  The value is variant, written by the caller.
		}

		bool disposed;

		public async ValueTask DisposeAsync()
		{
			// Set first, so a Start denial that arrives during disposal does not mark the user as
			// refusing.
			disposed = true;
			updates?.Dispose();
			// Stop and delete errors are ignored, so disposal always goes through both steps.
			try { await bus.CallMethodAsync(call(bus, path, "Client", "Stop")); }
			catch { }
			try { await bus.CallMethodAsync(deletion()); }
			catch { }
		}

		MessageBuffer deletion()
		{
			using var writer = bus.GetMessageWriter();
			writer.WriteMethodCallHeader(
				service, managerPath, $"{service}.Manager", "DeleteClient", "o");
			writer.WriteObjectPath(path);
			return writer.CreateMessage();
		}

		static MessageBuffer call(DBusConnection bus, string path, string @interface, string method)
		{
			using var writer = bus.GetMessageWriter();
			writer.WriteMethodCallHeader(service, path, $"{service}.{@interface}", method);
			return writer.CreateMessage();
		}

		/// <summary>
		/// A request for all the properties of an interface on an object.
		/// </summary>
		static MessageBuffer getAll(DBusConnection bus, string path, string @interface)
		{
			using var writer = bus.GetMessageWriter();
			writer.WriteMethodCallHeader(
				service, path, "org.freedesktop.DBus.Properties", "GetAll", "s");
			writer.WriteString(@interface);
			return writer.CreateMessage();
		}
	}
}

/// <summary>
/// GeoClue refused to start a client because it has no agent to ask the user.
/// </summary>
internal sealed class NoAgentException(string message) : Exception(message);

internal sealed class PositionChangedEventArgs(Geoposition position)
{
	public Geoposition Position { get; } = position;
}
