using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Acheron;

/// <summary>
/// A settings store kept as a JSON file in the app's directory.
///
/// Values follow the property-list types the call sites already store: strings, numbers,
/// booleans, lists and dictionaries, and Date, which is given a tag of its own because a
/// bare decimal would read back as a number.
///
/// Every change is written to disk before the call returns.
/// </summary>
public class UserDefaults
{
	public static UserDefaults standard => lazyStandard.Value;
	static readonly Lazy<UserDefaults> lazyStandard = new(() => new UserDefaults("standard"));

	readonly string path;
	readonly Dictionary<string,object> values;

	public UserDefaults(string name)
	{
		path = Path.Combine(AcheronApp.directory, name + ".json");
		try
		{
			// Reading happens once; later changes live in memory and are written through on every
			// set.
			values = File.Exists(path) ? StringAcheron.toAttributes(File.ReadAllText(path)) : new();
		}
		catch(IOException) { values = new(); } // an unreadable file starts the store empty
	}

	object raw(string key)
	{
		// All access locks on the dictionary, so set, read and save from different threads see one
		// consistent map.
		lock(values) return values.GetValueOrDefault(key);
	}

	// Values stored as text carry a tag; the leading NUL keeps them apart from ordinary strings.
	const string dateTag = "\0date:";
	const string jsonTag = "\0json:";
	static bool tagged(string text, string tag) => text.StartsWith(tag, StringComparison.Ordinal);

	public string @string(string key)
		=> raw(key) is string text && !tagged(text, dateTag) && !tagged(text, jsonTag) ? text : null;

	/// <summary>
	/// Only a stored true counts; a missing key or any other type reads as false.
	/// </summary>
	public bool @bool(string key) => raw(key) is true;

	public int integer(string key) => (int) (JSON.integer(raw(key)) ?? 0);

	public long @long(string key) => JSON.integer(raw(key)) ?? 0;

	public double @double(string key) => raw(key) switch
	{
		string text => double.TryParse(tagged(text, jsonTag) ? text[jsonTag.Length..] : tagged(text, dateTag) ? text[dateTag.Length..] : text,
			NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0,
		null => 0,
		var other => JSON.number(other) ?? 0,
	};

	public Date? date(string key)
		=> raw(key) is string text && tagged(text, dateTag) &&
			double.TryParse(text[dateTag.Length..], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)
				? new Date(seconds) : null;

	/// <summary>
	/// Non-string elements are dropped rather than failing the whole list.
	/// </summary>
	public List<string> stringArray(string key) => @object(key) is List<object> list ? list.OfType<string>().ToList() : null;

	public Dictionary<string,object> dictionary(string key) => @object(key) as Dictionary<string,object>;

	public object @object(string key) => raw(key) switch
	{
		string text when tagged(text, dateTag) => date(key),
		string text when tagged(text, jsonTag) => JSON.parse(text[jsonTag.Length..]),
		var other => other,
	};

	public bool contains(string key) { lock(values) return values.ContainsKey(key); }

	public void set(object value, string key)
	{
		// null removes the key, as removeObject does.
		object stored = value switch
		{
			null => null,
			string or bool or long => value,
			int i => (long) i,
			float f => (double) f,
			// Doubles and dates need the invariant round-trip-safe encoding, or a decimal
			// separator other than "." would not read back.
			double d => jsonTag + StringAcheron.description(d),
			Date d => dateTag + d.timeIntervalSince1970.ToString("R", CultureInfo.InvariantCulture),
			IDictionary or IEnumerable => jsonTag + JSON.stringify(value, false),
			_ => value.ToString(),
		};
		lock(values)
		{
			if(stored == null) values.Remove(key);
			else values[key] = stored;
			// Saving inside the lock keeps the file in step with the map and stops two writers
			// from interleaving the temp file.
			save();
		}
	}

	public void removeObject(string key) => set(null, key);

	public void removeAll()
	{
		lock(values) { values.Clear(); save(); }
	}

	public List<string> keys { get { lock(values) return values.Keys.ToList(); } }

	void save()
	{
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path + ".tmp", StringAcheron.toJSON(values, true));
			File.Move(path + ".tmp", path, true);
		}
		catch(Exception e) when(e is IOException or UnauthorizedAccessException)
		{
			// A failed save is only logged; the in-memory value stays set for the rest of the run.
			Log.print("[Acheron] UserDefaults could not save " + path + ": " + e.Message);
		}
	}
}
