/*
 * Loads voices into the Observer index and splits the non-deleted ones into member voices, which
 * have a userId, and stock voices. Premium voices are stock voices with a liveVoice, and their
 * names are read as sex, accent and the " (Live)" suffix to list sexes and accents. Static helpers
 * choose the live variant of a name, localize voice names piece by piece and list subscriber
 * accents by sex. Lookups by name ignore case and check stock voices before member voices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

public class VoicesObserver : Observer<Voice> {
	public readonly Published<List<Voice>> voicesFlow = new(new());
	public readonly Published<List<Voice>> stockVoicesFlow = new(new());

	public List<Voice> voices { get => voicesFlow.value; private set => voicesFlow.value = value; }
	public List<Voice> stockVoices { get => stockVoicesFlow.value; private set => stockVoicesFlow.value = value; }
	/// <summary>
	/// Recomputed from stockVoices on every access.
	/// </summary>
	public List<Voice> premiumVoices => stockVoices.Where(voice => voice.raw.body.liveVoice != null).ToList();
	public List<string> premiumSexes {
		get {
			var sexes = new List<string>();
			// Null names are skipped and the first word is kept as written, e.g. "female British
			// (Live)" gives "female"; first-seen order is kept without duplicates.
			foreach (string name in premiumVoices.Select(voice => voice.raw.name).OfType<string>()) {
				var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				string sex = parts.FirstOrDefault() ?? "";
				if (!sexes.Contains(sex)) sexes.Add(sex);
			}
			return sexes;
		}
	}
	/// <summary>
	/// The prefix is lower-cased and compared ordinally, so names must start with a lower-case sex.
	/// Example: sex "Male" and name "male British (Live)" give "British"; names without the suffix
	/// are skipped.
	/// </summary>
	public List<string> premiumAccents(string sex) {
		string prefix = sex.ToLowerInvariant() + " ";
		return premiumVoices
			.Select(voice => voice.raw.name)
			.OfType<string>()
			.Where(name => name.StartsWith(prefix, StringComparison.Ordinal) && name.EndsWith(liveSuffix, StringComparison.Ordinal))
			.Select(name => name[prefix.Length..^liveSuffix.Length])
			.ToList();
	}

	/// <summary>
	/// Null when no voice has that name or the match has no liveVoice.
	/// </summary>
	public string? liveVoice(string named) => voiceRow(named)?.raw.body.liveVoice;

	public const string liveSuffix = " (Live)";

	/// <summary>
	/// Example: "female British" first looks for "female British (Live)" ignoring case and returns
	/// it only if it has a liveVoice; otherwise it returns the plain name's match or null.
	/// </summary>
	public static VoiceStruct? preferLive(string name, List<VoiceStruct> @in) {
		var find = (string wanted) => @in.FirstOrDefault(voice => string.Equals(voice.name ?? "", wanted, StringComparison.OrdinalIgnoreCase));
		VoiceStruct? live = find(name + liveSuffix);
		if (live?.body.liveVoice != null) return live;
		return find(name);
	}

	/// <summary>
	/// Example: "male British (Live)" loses the suffix and becomes localized "Male" plus a space
	/// and localizedAccent("British"). Names that don't start with male or female come back as
	/// given, minus any " (Live)" suffix.
	/// </summary>
	public static string localizedVoiceName(string voice) {
		if (voice.EndsWith(liveSuffix, StringComparison.Ordinal))
			return localizedVoiceName(voice[..^liveSuffix.Length]);
		var parts = voice.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length >= 2 && parts[0].ToLowerInvariant() is "male" or "female")
			return (parts[0].ToLowerInvariant() == "male" ? "Male".localized : "Female".localized)
				+ " " + localizedAccent(string.Join(" ", parts.Skip(1)));
		return voice;
	}

	/// <summary>
	/// Examples: "German 2" splits off " 2" and gives localized "German" followed by " 2"; "Spanish
	/// (Castilian)" localizes "Spanish" and "Castilian" separately and keeps the parentheses.
	/// </summary>
	public static string localizedAccent(string accent) {
		string core = accent;
		string count = "";
		var match = System.Text.RegularExpressions.Regex.Match(core, @" \d+$");
		if (match.Success) { count = core[match.Index..]; core = core[..match.Index]; }
		int open = core.IndexOf(" (", StringComparison.Ordinal);
		if (open >= 0 && core.EndsWith(')')) {
			string baseName = core[..open];
			string suffix = core[(open + 2)..^1];
			return $"{baseName.localized} ({suffix.localized}){count}";
		}
		return core.localized + count;
	}

	/// <summary>
	/// The female list adds "Arab" and "Korean 2"; getAccents gives the female list for any sex
	/// other than "male", ignoring case.
	/// </summary>
	public static readonly List<string> maleAccentsSubscribed = [
		"American", "American (Southern)", "American (West Coast)", "American (Midwestern)", "American (East Coast)",
		"Canadian", "Mexican", "Brazilian", "Brazilian 2", "British",
		"French", "Spanish", "Spanish (Peninsular)", "Spanish (Castilian)",
		"German", "German 2", "German 3", "German 4", "Dutch", "Italian", "Italian 2",
		"Swedish", "Swedish 2", "Polish", "Russian", "Russian 2",
		"Turkish", "Indian", "Indian 2", "Indian 3",
		"Chinese", "Chinese 2", "Japanese", "Japanese 2", "Japanese (Anime)",
		"Korean", "Australian",
	];

	public static readonly List<string> femaleAccentsSubscribed = [
		"American", "American (Southern)", "American (West Coast)", "American (Midwestern)", "American (East Coast)",
		"Canadian", "Mexican", "Brazilian", "Brazilian 2", "British",
		"French", "Spanish", "Spanish (Peninsular)", "Spanish (Castilian)",
		"German", "German 2", "German 3", "German 4", "Dutch", "Italian", "Italian 2",
		"Swedish", "Swedish 2", "Polish", "Russian", "Russian 2",
		"Arab", "Turkish", "Indian", "Indian 2", "Indian 3",
		"Chinese", "Chinese 2", "Japanese", "Japanese 2", "Japanese (Anime)",
		"Korean", "Korean 2", "Australian",
	];

	public static List<string> getAccents(string sex) =>
		sex.ToLowerInvariant() == "male" ? maleAccentsSubscribed : femaleAccentsSubscribed;

	/// <summary>
	/// Reset to 0 by initialLoad and raised to 1 on the main queue once the first page is
	/// delivered.
	/// </summary>
	public int pageNo;

	public override void initialLoad(Action<List<Voice>> complete) {
		pageNo = 0;
		// Only page 0 is fetched here; raw records are wrapped on the callback's thread, while
		// complete runs on the main queue.
		DaltaliaAPI.fetchVoices(pageNo, (raws) => {
			var voices = raws.Select(raw => new Voice(raw)).ToList();
			DispatchQueue.main.async(() => {
				pageNo++;
				complete(voices);
			});
		});
	}

	/// <summary>
	/// Member voices sort by name descending and stock voices ascending, both ordinal, with null
	/// names sorted as "".
	/// </summary>
	public override void onIndexLoaded() {
		var items = index.Values.Where(voice => !voice.raw.deleted).ToList();
		var members = items.Where(voice => voice.raw.userId != null).ToList();
		var stock = items.Where(voice => voice.raw.userId == null).ToList();
		voices = members.OrderByDescending(voice => voice.raw.name ?? "", StringComparer.Ordinal).ToList();
		stockVoices = stock.OrderBy(voice => voice.raw.name ?? "", StringComparer.Ordinal).ToList();
	}

	public Voice? voiceRow(string named) {
		if (named.Length == 0) return null;
		var lowered = named.ToLowerInvariant();
		return stockVoices.FirstOrDefault(voice => (voice.raw.name ?? "").ToLowerInvariant() == lowered)
			?? voices.FirstOrDefault(voice => (voice.raw.name ?? "").ToLowerInvariant() == lowered);
	}

	/// <summary>
	/// Matches iden exactly; a null id, no match, or a match with no name all give null.
	/// </summary>
	public string? voiceName(string? id) {
		if (id == null) return null;
		return (stockVoices.FirstOrDefault(voice => voice.iden == id)
			?? voices.FirstOrDefault(voice => voice.iden == id)) is { } match
			? match.raw.name
			: null;
	}
}
