using Acheron;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxvoTia
{
	public static class SharedConstants
	{
		// MARK: - Keys

		public const string appGroupSuite = "group.com.dalsatia.ixvotia";
		public const string lastLatKey = "shared_last_lat";
		public const string lastLonKey = "shared_last_lon";
		public const string lastLocTimestampKey = "shared_last_loc_timestamp";
		public const string lastLocNameKey = "shared_last_loc_name";
		public const string isSubscribedKey = "shared_is_subscribed";

		// Per-permission grant flags.
		public const string permLocationKey = "shared_perm_location";
		public const string permCalendarReadKey = "shared_perm_calendar_read";
		public const string permCalendarWriteKey = "shared_perm_calendar_write";
		public const string permCalendarSelectedIdsKey = "shared_perm_calendar_selected_ids";
		public const string permRemindersReadKey = "shared_perm_reminders_read";
		public const string permRemindersWriteKey = "shared_perm_reminders_write";
		public const string permHealthKey = "shared_perm_health";

		// Recorded todo responses.
		public const string completedTodosKey = "shared_completed_todos";
		private const int completedTodosLimit = 200;

		// Age in seconds after which a todo claim is treated as stale.
		public const double todoClaimExpiry = 120;

		// MARK: - Storage

		// The App Group defaults, created on first use.
		public static UserDefaults sharedDefaults => lazySharedDefaults.Value;
		static readonly Lazy<UserDefaults> lazySharedDefaults
			= new Lazy<UserDefaults>(() => new UserDefaults(appGroupSuite));

		// MARK: - Assistant avatars

		static string container => Path.Combine(Acheron.AcheronApp.directory, "AppGroup");

		// The container's `AssistantAvatars/<ID>.png` file for an assistant.
		public static string assistantAvatarURL(string assistantId)
		{
			// The id is upper-cased so ids differing only in case map to the same file.
			return Path.Combine(container, "AssistantAvatars", assistantId.ToUpperInvariant() + ".png");
		}

		// Writes an avatar PNG into the AssistantAvatars folder above. Best-effort, so a write
		// failure is ignored.
		public static void writeAssistantAvatar(byte[] png, string assistantId)
		{
			var url = assistantAvatarURL(assistantId);
			if (url == null) { return; }
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(url));
				File.WriteAllBytes(url, png);
			}
			catch (IOException)
			{
				// Best-effort.
			}
		}

		// Removes the whole avatar folder. Best-effort.
		public static void clearAssistantAvatars()
		{
			// The recursive delete also removes any files inside; a missing folder throws
			// DirectoryNotFoundException, which derives from IOException and is ignored.
			try { Directory.Delete(Path.Combine(container, "AssistantAvatars"), true); }
			catch (IOException)
			{
				// Best-effort.
			}
		}

		// MARK: - Identity

		/// <summary>Signed in when a userId is stored in the standard defaults.</summary>
		public static bool isSignedIn => !string.IsNullOrEmpty(UserDefaults.standard.@string("userId"));

		/// <summary>Writes `value` under `key` only when signed in; a null `value` removes
		/// the key.</summary>
		public static void setUserScoped(object value, string key, UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			// Signed-out writes and removals are both skipped, so a null value can't clear a key
			// while signed out.
			if (!isSignedIn || defaults == null) { return; }
			if (value != null) { defaults.@set(value, key); }
			else { defaults.removeObject(key); }
		}

		// MARK: - Subscription

		/// <summary>Records the subscription flag for the signed-in user.</summary>
		public static void setSubscribed(bool subscribed)
		{
			setUserScoped(subscribed, isSubscribedKey);
		}

		/// <summary>Reads the subscription flag; null when never set.</summary>
		public static bool? isSubscribed(UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			// contains separates "never set" (null) from a stored false.
			return defaults != null && defaults.contains(isSubscribedKey) ? defaults.@bool(isSubscribedKey) : (bool?)null;
		}

		// MARK: - Location snapshot

		/// <summary>One read of the latest stored location fix.</summary>
		public class LocationSnapshot
		{
			public readonly double latitude;
			public readonly double longitude;
			public readonly Date timestamp;
			public readonly string locationName;

			public LocationSnapshot(double latitude, double longitude, Date timestamp, string locationName)
			{
				this.latitude = latitude;
				this.longitude = longitude;
				this.timestamp = timestamp;
				this.locationName = locationName;
			}
		}

		/// <summary>The latest location snapshot, or null when latitude or longitude is
		/// missing or the stored timestamp isn't positive.</summary>
		public static LocationSnapshot readLocationSnapshot(UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			if (defaults == null || !defaults.contains(lastLatKey) || !defaults.contains(lastLonKey))
			{ return null; }
			var averageTimestamp = defaults.@double(lastLocTimestampKey);
			// A zero or negative timestamp, including the 0 read for a missing key, makes the
			// whole snapshot count as absent.
			if (averageTimestamp <= 0) { return null; }
			return new LocationSnapshot(
				defaults.@double(lastLatKey),
				defaults.@double(lastLonKey),
				new Date(averageTimestamp),
				/* locationName = */ defaults.@string(lastLocNameKey));
		}

		/// <summary>Stores a location fix and its name. Signed-out writes are skipped.</summary>
		public static void writeLocationSnapshot(double latitude, double longitude, Date timestamp, string locationName = null, UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			if (!isSignedIn || defaults == null) { return; }
			defaults.@set(latitude, lastLatKey);
			defaults.@set(longitude, lastLonKey);
			defaults.@set(timestamp.timeIntervalSince1970, lastLocTimestampKey);
			// This runs after the timestamp is written, because writeLocationName reads the
			// snapshot back and skips when it's missing.
			writeLocationName(locationName, defaults);
		}

		/// <summary>Stores the location's name, only while a snapshot is present.
		/// A null/empty name clears the key; signed-out writes skip.</summary>
		public static void writeLocationName(string locationName, UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			// The name is only written once lat, lon and a positive timestamp are stored, so a
			// name never exists without a fix.
			if (!isSignedIn || defaults == null || readLocationSnapshot(defaults) == null) { return; }
			if (!string.IsNullOrEmpty(locationName)) { defaults.@set(locationName, lastLocNameKey); }
			else { defaults.removeObject(lastLocNameKey); }
		}

		/// <summary>Removes the four location keys.</summary>
		public static void clearLocationSnapshot(UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			if (defaults == null) { return; }

			foreach (var key in new[] { lastLatKey, lastLonKey, lastLocTimestampKey, lastLocNameKey })
				defaults.removeObject(key);
		}

		/// <summary>Removes every user-scoped key, so user data doesn't survive a sign-out.</summary>
		public static void clearUserScopedData(UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			if (defaults == null) { return; }

			foreach (var key in userScopedKeys)
				defaults.removeObject(key);
		}

		/// <summary>The keys cleared by clearUserScopedData.</summary>
		public static readonly IReadOnlyList<string> userScopedKeys = new[]
		{
			lastLatKey, lastLonKey, lastLocTimestampKey, lastLocNameKey, isSubscribedKey,
			permLocationKey, permCalendarReadKey, permCalendarWriteKey, permCalendarSelectedIdsKey,
			permRemindersReadKey, permRemindersWriteKey, permHealthKey, completedTodosKey,
			// The widget's app-icon value.
			"widgetAppIcon"
		};

		#region Completed todos

		// MARK: - Completed todos

		/// <summary>A recorded todo response: the resolving status, the form values and when
		/// it was recorded.</summary>
		public class CompletedTodo
		{
			public readonly string status;
			public readonly Dictionary<string, string> response;
			public readonly Date at;

			public CompletedTodo(string status, Dictionary<string, string> response, Date at)
			{
				this.status = status;
				this.response = response;
				this.at = at;
			}
		}

		/// <summary>Every recorded completion; entries without a status or date are skipped
		/// and only string form values are kept.</summary>
		static Dictionary<string, CompletedTodo> completedTodoMap(UserDefaults defaults)
		{
			var map = new Dictionary<string, CompletedTodo>();
			var stored = defaults.dictionary(completedTodosKey);
			if (stored == null) { return map; }
			foreach (var (id, entry) in stored)
			{
				// Stored entries of another shape are skipped, not treated as errors, so one bad
				// entry doesn't hide the rest.
				if (!(entry is Dictionary<string, object> raw)) { continue; }
				var status = raw.@string("status");
				var at = raw.date("at");
				if (status == null || at == null) { continue; }
				var response = raw.map("response");
				map[id] = new CompletedTodo(status, response == null
					? null
					: response.Where(entry => entry.Value is string).ToDictionary(entry => entry.Key, entry => (string)entry.Value), at.Value);
			}
			return map;
		}

		/// <summary>What's recorded for a todo, or null.</summary>
		public static CompletedTodo completedTodo(string id, UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			return defaults == null ? null : completedTodoMap(defaults).GetValueOrDefault(id);
		}

		/// <summary>Records `status` plus its form values, keeping the most recent entries.</summary>
		public static void recordCompletedTodo(string id, string status, Dictionary<string, string> response, UserDefaults defaults = null)
		{
			defaults ??= sharedDefaults;
			// Signed-out writes are skipped.
			if (!isSignedIn || defaults == null) { return; }
			var map = completedTodoMap(defaults);
			// A repeated id replaces its earlier entry and takes the current time, so it moves to
			// the front of the recency order.
			map[id] = new CompletedTodo(status, response, Date.now);
			// Entries are ranked by recording time, newest first, and only the newest 200 are
			// kept; with 201 stored, the oldest is dropped on this write.
			var recent = map.OrderByDescending(entry => entry.Value.at).Take(completedTodosLimit).ToDictionary(entry => entry.Key, entry => (object)completedTodoEntry(entry.Value));
			defaults.@set(recent, completedTodosKey);
		}

		static Dictionary<string, object> completedTodoEntry(CompletedTodo todo)
		{
			var entry = new Dictionary<string, object> { ["status"] = todo.status, ["at"] = todo.at };
			if (todo.response != null) { entry["response"] = todo.response.ToDictionary(value => value.Key, value => (object)value.Value); }
			return entry;
		}

		#endregion

		#region Claims

		// MARK: - Cross-process claims

		/// <summary>The folder of claim files, created on access. A claim older than
		/// `todoClaimExpiry` is treated as stale.</summary>
		static string claimsDirectory
		{
			get
			{
				var path = Path.Combine(container, "todoClaims");
				// CreateDirectory does nothing when the folder already exists, so every access can
				// call it.
				Directory.CreateDirectory(path);
				return path;
			}
		}

		static bool createClaimFile(string path)
		{
			try
			{
				// CreateNew fails when the file already exists, so creating the file is the claim
				// itself: only one process can succeed for a given path.
				using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
				{ return true; }
			}
			catch (IOException)
			{ return false; }
		}

		/// <summary>Atomically claims `id`, false when another process already holds it;
		/// an existing claim older than `todoClaimExpiry` is replaced.</summary>
		public static bool claimTodo(string id)
		{
			var path = Path.Combine(claimsDirectory, id);
			if (createClaimFile(path)) { return true; }
			// If creation failed but no file exists, the failure wasn't a held claim (for example
			// the path couldn't be written), so nothing is claimed.
			if (!File.Exists(path)) { return false; }
			if ((DateTime.UtcNow - File.GetLastWriteTimeUtc(path)).TotalSeconds <= todoClaimExpiry) { return false; }
			try
			{
				// Sweeping is serialised by an exclusive handle on the stale claim itself, held until
				// the new claim exists, and staleness is checked again while it's held, so only one of
				// several processes sweeping the same stale claim gets true.
				using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					if ((DateTime.UtcNow - File.GetLastWriteTimeUtc(path)).TotalSeconds <= todoClaimExpiry) { return false; }
					try { File.Delete(path); }
					catch (IOException) { /* another sweeper won the race */ }
					return createClaimFile(path);
				}
			}
			catch (IOException)
			{ return false; }
		}

		/// <summary>Releases a claim early.</summary>
		public static void releaseTodoClaim(string id)
		{
			// Deleting a missing file doesn't throw, so releasing an unclaimed id does nothing.
			try { File.Delete(Path.Combine(claimsDirectory, id)); }
			catch (IOException)
			{
				// Missing is success; other failures fall back to expiry.
			}
		}

		#endregion
	}
}
