using Acheron;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PlatformDevice = Windows.Devices.Geolocation.Geocoordinate;

namespace IxvoTia
{
	public sealed class AppleEventsObserver
	{
		public static readonly AppleEventsObserver shared = new AppleEventsObserver ();

		private bool scanning;
		private CancellationTokenSource? retryTask;
		private bool sending;
		private bool started;
		private State state = new State ();
		private string userId = "";
		private readonly Scope scope = new Scope ();

		public void start ()
		{
			if (started) { return; }
			started = true;
			NotificationCenter.publisher (ApplicationLifecycle.didBecomeActive).sink
			(
				scope,
				activation => refresh ()
			);
			refresh ();
		}

		private bool allowed (string source)
		{
			// Nothing is allowed unless the loaded user is still the signed-in user. Calendar and
			// reminders also need full access and must not be locked.
			if (userId.Length == 0 || Observers.user.userId != userId) { return false; }
			return source switch
			{
				"calendar" => !PermissionType.calendar.isLocked && PermissionType.calendar.effectiveReadAccess == AccessLevel.always && Observers.permissions.calendarStatus == PermissionsObserver.AuthorizationStatus.fullAccess,
				"reminders" => !PermissionType.reminders.isLocked && PermissionType.reminders.effectiveReadAccess == AccessLevel.always && Observers.permissions.remindersStatus == PermissionsObserver.AuthorizationStatus.fullAccess,
				"location" => PermissionType.location.effectiveAccessLevel == AccessLevel.always && Observers.location.locationStatus.GetValueOrDefault () == LocationObserver.Authorization.authorizedAlways,
				_ => false
			};
		}

		private string statePath
		{
			get
			{
				// The file name uses a SHA-256 hex digest of the user id, so each user gets a
				// separate file.
				string hash = Convert.ToHexStringLower (SHA256.HashData (Encoding.UTF8.GetBytes (userId)));
				return Path.Combine (Acheron.AcheronApp.directory, $"apple-events-{hash}.json");
			}
		}

		private void loadUser ()
		{
			string current = Observers.user.userId;
			if (current == userId) { return; }
			// Switching users cancels any pending retry and starts from an empty state before
			// loading the new user's file.
			retryTask?.Cancel ();
			retryTask = null;
			userId = current;
			state = new State ();
			if (current.Length == 0) { return; }
			try
			{
				if (File.Exists (statePath))
				{
					state = State.from ((Dictionary<string, object>)StringAcheron.toAttributes (File.ReadAllText (statePath)));
				}
			}
			catch (IOException)
			{
			}
		}

		private void save ()
		{
			if (userId.Length == 0) { return; }
			try
			{
				Directory.CreateDirectory (Path.GetDirectoryName (statePath)!);
				// The state is written to a temporary file and then moved over the old one, so an
				// interrupted write never leaves a partial checkpoint.
				File.WriteAllText (statePath + ".tmp", StringAcheron.toJSON (state.toJSON (), false));
				File.Move (statePath + ".tmp", statePath, true);
			}
			catch (Exception error) when (error is IOException or UnauthorizedAccessException)
			{
				Log.print ("Apple event checkpoint could not be saved");
			}
		}

		public void reset (string owner)
		{
			// A reset only affects the user it names.
			if (userId != owner) { return; }
			retryTask?.Cancel ();
			retryTask = null;
			if (userId.Length > 0)
			{
				try { File.Delete (statePath); } catch (IOException) { }
			}
			state = new State ();
			userId = "";
		}

		public void refresh ()
		{
			loadUser ();
			if (userId.Length == 0) { return; }
			foreach (string source in new[] { "location", "calendar", "reminders" }.Where (source => !allowed (source)))
			{
				state.pending.RemoveAll (batch => batch.source == source);
				// Once location access is lost, the stored reference point is cleared. The first
				// fix after access returns only sets a new baseline and does not report a move
				// from an old position.
				if (source == "location") { state.latitude = null; state.longitude = null; }
			}
			// Batches with an unreadable timestamp or older than 86400 seconds (one day) are
			// dropped. The attempted ids are then trimmed to those still pending.
			state.pending.RemoveAll (batch => !Date.fromISOFormatted (batch.observedAt).HasValue || new Date ().timeIntervalSince (Date.fromISOFormatted (batch.observedAt)!.Value) > 86400);
			state.attempted.IntersectWith (state.pending.Select (batch => batch.eventId));
			save ();
			flush ();
			if (scanning) { return; }
			scanning = true;
			string owner = userId;
			// A single follow-up flush runs after 0.5 s. The owner check skips it if the user
			// changed in the meantime.
			DispatchQueue.main.asyncAfter (0.5, () =>
			{
				scanning = false;
				if (userId != owner) { return; }
				flush ();
			});
		}

		private void record (string source, List<Change> changes, Date? observedAt = null)
		{
			if (!allowed (source) || changes.Count == 0) { return; }
			string observed = iso (observedAt ?? new Date ());
			HashSet<string> attempted = state.attempted;
			Dictionary<string, Change> deferred = new ();
			// Batches not yet sent are reopened and merged with the new changes, so a later change
			// with the same id replaces the earlier one. Batches already in attempted are left
			// untouched, because the service may already have them under that event id.
			foreach (Batch candidate in state.pending.Where (candidate => candidate.source == source && !attempted.Contains (candidate.eventId)))
			{
				foreach (Change change in candidate.changes) { deferred[change.id] = change; }
			}
			foreach (Change change in changes)
			{
				Dictionary<string, string> details = new (change.details)
				{
					["observedAt"] = observed
				};
				deferred[change.id] = change with { details = details };
			}
			state.pending.RemoveAll (batch => batch.source == source && !attempted.Contains (batch.eventId));
			List<Change> combined = deferred.Values.OrderBy (change => change.id, StringComparer.Ordinal).ToList ();
			// Changes are split into batches of at most 30, sorted by id so the split is stable;
			// for example, 65 deferred changes become batches of 30, 30 and 5, each with a fresh
			// event id.
			for (int offset = 0; offset < combined.Count; offset += 30)
			{
				state.pending.Add (new Batch (DaltaliaAPI.deviceId, StringAcheron.uuid (), source, iso (new Date ()), combined.Skip (offset).Take (30).ToList ()));
			}
			save ();
			flush ();
		}

		public void locationChanged (PlatformDevice location)
		{
			loadUser ();
			if (!allowed ("location")) { return; }
			double accuracy = location.Accuracy;
			// Fixes with negative (invalid) accuracy or accuracy worse than 250 m are ignored, as
			// are fixes more than 600 seconds from the current time in either direction.
			if (accuracy < 0 || accuracy > 250) { return; }
			if (Math.Abs ((DateTimeOffset.UtcNow - location.Timestamp).TotalSeconds) >= 600) { return; }
			double latitude = location.Point.Position.Latitude;
			double longitude = location.Point.Position.Longitude;
			// Only a move of at least 500 m from the last recorded point counts as movement. The
			// first fix only stores the baseline, and smaller moves leave it unchanged, so slow
			// drift adds up until it passes 500 m.
			if (state.latitude is double previousLatitude && state.longitude is double previousLongitude)
			{
				if (distance (previousLatitude, previousLongitude, latitude, longitude) < 500) { return; }
				state.latitude = latitude;
				state.longitude = longitude;
				record ("location", [new Change ("deviceLocation", "movement", new Dictionary<string, string>
				{
					["latitude"] = text (latitude),
					["longitude"] = text (longitude),
					["horizontalAccuracy"] = text (accuracy),
					["previousLatitude"] = text (previousLatitude),
					["previousLongitude"] = text (previousLongitude)
				})], Date.fromInstant (location.Timestamp));
				return;
			}
			state.latitude = latitude;
			state.longitude = longitude;
			save ();
		}

		private void flush ()
		{
			if (sending || userId.Length == 0) { return; }
			Date now = new Date ();
			state.pending.RemoveAll (stale => now.timeIntervalSince (Date.fromISOFormatted (stale.observedAt) ?? Date.distantPast) > 86400);
			// Each source may send at most once every 300 seconds. A batch is picked only if its
			// source is still permitted and its last send is at least that old.
			Batch? batch = state.pending.FirstOrDefault (candidate => allowed (candidate.source) && now.timeIntervalSince (state.lastSent.GetValueOrDefault (candidate.source, Date.distantPast)) >= 300);
			if (batch == null)
			{
				// If batches remain but none are eligible because of the rate limit or
				// permissions, flush tries again later instead of spinning.
				if (state.pending.Count > 0) { scheduleRetry (); }
				return;
			}
			string owner = userId;
			sending = true;
			// The event id is marked as attempted and saved before the send. A relaunch mid-send
			// then keeps the batch whole instead of merging it under a new id.
			state.attempted.Add (batch.eventId);
			save ();
			DaltaliaAPI.sendAppleEvent (batch.toJSON (), success => DispatchQueue.main.async (() =>
			{
				sending = false;
				// The user may have signed out or switched while the request was in flight. The
				// reply is then dropped and refresh reloads the current user's state.
				if (userId != owner || Observers.user.userId != owner)
				{
					refresh ();
					return;
				}
				if (success)
				{
					state.pending.RemoveAll (pending => pending.eventId == batch.eventId);
					state.attempted.Remove (batch.eventId);
					state.lastSent[batch.source] = new Date ();
					save ();
					flush ();
				}
				else
				{
					scheduleRetry ();
				}
			}));
		}

		private void scheduleRetry ()
		{
			// Only one retry is pending at a time. The cancellation token lets a user change or
			// reset cancel it, and a cancelled timer does nothing when it fires.
			if (retryTask != null) { return; }
			CancellationTokenSource retry = new ();
			retryTask = retry;
			DispatchQueue.main.asyncAfter (300, () =>
			{
				if (retry.IsCancellationRequested) { return; }
				retryTask = null;
				refresh ();
			});
		}

		private static string iso (Date date)
		{
			return date.instant.ToString ("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}

		private static string text (double value)
		{
			// Round-trip format with the invariant culture, so coordinates parse back exactly
			// whatever the locale.
			return value.ToString ("R", CultureInfo.InvariantCulture);
		}

		private static double distance (double latitude1, double longitude1, double latitude2, double longitude2)
		{
			static double radians (double degrees) => degrees * Math.PI / 180;
			double latitude = radians (latitude2 - latitude1);
			double longitude = radians (longitude2 - longitude1);
			double a = Math.Sin (latitude / 2) * Math.Sin (latitude / 2)
				+ Math.Cos (radians (latitude1)) * Math.Cos (radians (latitude2))
				* Math.Sin (longitude / 2) * Math.Sin (longitude / 2);
			// Haversine distance in metres on a sphere of radius 6,371,000 m.
			return 6_371_000 * 2 * Math.Atan2 (Math.Sqrt (a), Math.Sqrt (1 - a));
		}

		public sealed record Change (string id, string change, Dictionary<string, string> details)
		{
			public Dictionary<string, object> toJSON ()
			{
				return new Dictionary<string, object>
				{
					["id"] = id,
					["change"] = change,
					["details"] = details
				};
			}

			public static Change from (Dictionary<string, object> atts)
			{
				return new Change
				(
					AttributesAcheron.@string (atts, "id") ?? "",
					AttributesAcheron.@string (atts, "change") ?? "",
					AttributesAcheron.map (atts, "details")?.Where (entry => entry.Value is string).ToDictionary (entry => entry.Key, entry => (string)entry.Value) ?? new Dictionary<string, string>()
				);
			}
		}

		public sealed record Batch (string deviceId, string eventId, string source, string observedAt, List<Change> changes)
		{
			public Dictionary<string, object> toJSON ()
			{
				return new Dictionary<string, object>
				{
					["deviceId"] = deviceId,
					["eventId"] = eventId,
					["source"] = source,
					["observedAt"] = observedAt,
					["changes"] = changes.Select (change => change.toJSON ()).ToList ()
				};
			}

			public static Batch from (Dictionary<string, object> atts)
			{
				return new Batch
				(
					AttributesAcheron.@string (atts, "deviceId") ?? "",
					AttributesAcheron.@string (atts, "eventId") ?? "",
					AttributesAcheron.@string (atts, "source") ?? "",
					AttributesAcheron.@string (atts, "observedAt") ?? "",
					AttributesAcheron.maps (atts, "changes")?.Select (Change.from).ToList () ?? new List<Change>()
				);
			}
		}

		private sealed class State
		{
			public List<Batch> pending = new ();
			public HashSet<string> attempted = new ();
			public Dictionary<string, Date> lastSent = new ();
			public double? latitude;
			public double? longitude;

			public Dictionary<string, object> toJSON ()
			{
				return new Dictionary<string, object>
				{
					["pending"] = pending.Select (batch => batch.toJSON ()).ToList (),
					["attempted"] = attempted.ToList (),
					["lastSent"] = lastSent.ToDictionary (entry => entry.Key, entry => (object)entry.Value.timeIntervalSince1970),
					["latitude"] = latitude,
					["longitude"] = longitude
				};
			}

			public static State from (Dictionary<string, object> atts)
			{
				State state = new ()
				{
					pending = AttributesAcheron.maps (atts, "pending")?.Select (Batch.from).ToList () ?? new List<Batch>(),
					attempted = AttributesAcheron.strings (atts, "attempted")?.ToHashSet () ?? new HashSet<string>()
				};
				Dictionary<string, object>? sent = AttributesAcheron.map (atts, "lastSent");
				state.lastSent = sent?.Keys.Where (source => AttributesAcheron.@double (sent, source).HasValue).ToDictionary (source => source, source => new Date (AttributesAcheron.@double (sent, source)!.Value)) ?? new Dictionary<string, Date>();
				state.latitude = AttributesAcheron.@double (atts, "latitude");
				state.longitude = AttributesAcheron.@double (atts, "longitude");
				return state;
			}
		}
	}
}
