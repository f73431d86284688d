using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class EmojiSheet: AEView, AETableViewDataSource, AETableViewDelegate
{
	/// <summary>Category slugs mapped to the quick-jump buttons at the bottom of the sheet; a category missing here shows its first emoji instead.</summary>
	private static readonly Dictionary<string, string> groupIcons = new()
	{
		["smileys_emotion"] = "😀",
		["people_body"] = "👋",
		["animals_nature"] = "🐻",
		["food_drink"] = "🍔",
		["travel_places"] = "🚗",
		["activities"] = "⚽",
		["objects"] = "💡",
		["symbols"] = "🔣",
		["flags"] = "🏁",
	};

	private record Group(string slug, List<(string, string)> emojis);

	// static: loaded once and shared by every sheet
	static List<Group> groups;
	static List<Dictionary<string, string>> names;

	/// <summary>Grouped emoji loaded from Emoji.json.</summary>
	static List<Group> load()
	{
		// Emoji.json is read only once; a failed read leaves an empty list, which is cached too,
		// so it is not retried.
		if (groups != null)
			return groups;
		try
		{
			using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Emoji.json")));
			groups = doc.RootElement.GetProperty("groups").EnumerateArray()
				.Select(group => new Group(
					group.GetProperty("slug").GetString() ?? "",
					group.GetProperty("emojis").EnumerateArray()
						.Select(e => (e[0].GetString() ?? "", e[1].GetString() ?? ""))
						.ToList()))
				.ToList();
		}
		catch (Exception e)
		{
			Console.WriteLine($"[EmojiSheet] could not load Emoji.json: {e.Message}");
			groups = new List<Group>();
		}
		return groups;
	}

	/// <summary>CLDR short names in the user's locale before English - searching either language then works everywhere. Never loaded before something is typed.</summary>
	static List<Dictionary<string, string>> loadNames()
	{
		if (names != null)
			return names;
		names = new List<Dictionary<string, string>>();
		// Distinct stops English being loaded twice when it is already the user's language; a
		// missing file just leaves that language out.
		foreach (var locale in new[] { Localization.language, "en" }.Distinct())
		{
			try
			{
				var path = Path.Combine(AppContext.BaseDirectory, "EmojiNames", $"{locale}.json");
				if (File.Exists(path))
					names.Add(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>());
			}
			catch (Exception e)
			{
				Console.WriteLine($"[EmojiSheet] could not load names for {locale}: {e.Message}");
			}
		}
		return names;
	}

	/// <summary>True when every word of the query appears somewhere in an emoji's name - e.g. "grinning face", or the same in another language, or just a keyword attached to the character.</summary>
	static bool matches(string emoji, string name, string[] words) =>
		words.All(word => name.ToLower(Localization.locale).Contains(word)
			|| loadNames().Any(table => table.TryGetValue(emoji, out var text) && text.ToLower(Localization.locale).Contains(word)));

	private readonly string chosen;
	private readonly Action<string> onPick;
	private readonly SearchBar searchBar = new SearchBar();
	private readonly AETableView table = new AETableView();
	private readonly Label empty = new Label { IsHitTestVisible = false };
	private readonly AEView separator = new AEView();
	private readonly List<AEButton> groupButtons = new List<AEButton>();
	private List<Group> shown;
	private int perRow = 8;
	public EmojiSheet(string chosen, Action<string> onPick)
	{
		ViewAcheron.set_backgroundColor(separator, new Windows.UI.Color?(Theme.separator));
		this.chosen = chosen;
		this.onPick = onPick;
		this.shown = EmojiSheet.load();
		ViewAcheron.set_backgroundColor(this, new Windows.UI.Color?(Theme.backPopup));
		ViewAcheron.set_borderColor(this, Theme.separator);
		// an action on the sheet swallows the click, so nothing under a gap in it - the rounded-corner fringe, the search bar's surroundings, the category row's padding - can close the popover
		ViewAcheron.addAction(this, delegate ()
		{
		});
		// nothing is drawn behind the entry: its own rounded field does, and a plain rectangle behind it was showing square corners through the sheet's rounding
		this.searchBar.placeholder = StringAcheron.get_localized("Search Emoji");
		this.searchBar.onTextChange = new Action<string>(this.filter);
		ViewAcheron.addSubview(this, this.searchBar);
		table.dataSource = this;
		table.@delegate = this;
		table.rowHeight = Units.s(42);
		ViewAcheron.set_backgroundColor(table, new Windows.UI.Color?(Acheron.ColorAcheron.clear));
		ViewAcheron.addSubview(this, table);
		empty.text = StringAcheron.get_localized("No Results");
		ViewAcheron.set_isHidden(empty, true);
		ViewAcheron.addSubview(this, empty);
		ViewAcheron.addSubview(this, separator);
		for (var i = 0; i < shown.Count; i++)
		{
			var section = i;
			// Falls back to the category's first emoji when its slug has no icon; an empty
			// category gets an empty title rather than a null.
			var button = new AEButton(EmojiSheet.groupIcons.GetValueOrDefault(shown[i].slug, shown[i].emojis.FirstOrDefault().Item1 ?? ""));
			// The button's section index only matches while every category is shown, which is why
			// filter hides these buttons whenever a search is active.
			button.addAction(() => table.scrollToRow(new IndexPath(section, 0), AETableView.ScrollPosition.top, false));
			ViewAcheron.addSubview(this, button);
			groupButtons.Add(button);
		}
	}
	public void focusSearch()
	{
		searchBar.textField.becomeFirstResponder();
	}


	/// <summary>Shows every emoji the words select, whatever category each sits in; with nothing typed, back to the categories.</summary>
	private void filter(string query)
	{
		// Lower-cased with the user's locale, so "Smile  face " becomes the words ["smile",
		// "face"]; only spaces separate words and empty pieces are dropped.
		var words = query.Trim().ToLower(Localization.locale).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// A search always yields exactly one "results" group, possibly empty, so shown[0] exists
		// whenever words is non-empty.
		shown = words.Length == 0
			? load()
			: new List<Group> { new Group("results", load().SelectMany(g => g.emojis).Where(e => matches(e.Item1, e.Item2, words)).ToList()) };
		var searching = words.Length > 0;
		// The "No Results" label shows only during a search that matched nothing; with no query it
		// stays hidden even if Emoji.json failed to load.
		ViewAcheron.set_isHidden(empty, !searching || shown[0].emojis.Count > 0);
		foreach (var button in groupButtons)
			ViewAcheron.set_isHidden(button, searching);
		ViewAcheron.set_isHidden(separator, searching);
		table.reloadData();
		// The old scroll offset may lie past the end of the new, shorter list, so the table is
		// returned to the top.
		table.scrollToTop(false);
		setNeedsLayout();
	}

	public int numberOfSections(AETableView tableView) => shown.Count;

	/// <summary>
	/// Rounds up so a partial last row is kept, e.g. 19 emoji at 8 per row gives 3 rows; an empty
	/// group gives 0 rows.
	/// </summary>
	public int numberOfRows(AETableView tableView, int section) => (shown[section].emojis.Count + perRow - 1) / perRow;

	public UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		var cell = tableView.dequeue("emoji", () => new EmojiRow(onPick));
		// Row r holds the emoji from r*perRow up to perRow of them; the last row may be shorter
		// and EmojiRow hides the unused buttons.
		cell.load(shown[indexPath.section].emojis.Skip(indexPath.row * perRow).Take(perRow).Select(e => e.Item1).ToList(), perRow, chosen);
		return cell;
	}

	public bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;

	/// <summary>No headers, but no gap under the search bar either.</summary>
	public double heightForHeader(AETableView tableView, int section) => section == 0 ? Units.s(4) : Units.s(10);

	public override void layoutSubviews()
	{
		base.layoutSubviews();
		ViewAcheron.set_cornerRadius(this, Units.s(16));
		ViewAcheron.set_borderWidth(this, Units.s(0.5));
		// The table is extended by the 44-unit strip of category buttons when they are hidden
		// during a search.
		var category = groupButtons.Count > 0 && !ViewAcheron.get_isHidden(groupButtons[0]) ? Units.s(44) : 0;
		ViewAcheron.topLeft(searchBar, Units.s(12), Units.s(12), ViewAcheron.get_width(this) - Units.s(24), Units.s(36));
		// Columns are 42 units wide to match EmojiRow's buttons, after 8 units of margin on each
		// side; e.g. a width of 352 units gives 8. At least one column is kept so the row
		// arithmetic never divides by zero.
		var columns = Math.Max(1, (int)((ViewAcheron.get_width(this) - Units.s(16)) / Units.s(42)));
		if (columns != perRow)
		{
			// the rows hold this many cells; group buttons are untouched
			perRow = columns;
			// Changing perRow changes how many rows each section has and which emoji each row
			// holds, so the table must reload or its rows would be stale.
			table.reloadData();
		}
		ViewAcheron.topLeft(table, Units.s(8), Units.s(56), ViewAcheron.get_width(this) - Units.s(16), ViewAcheron.get_height(this) - Units.s(56) - category);
		empty.pen = new Pen(Font.system(15 * Units.S), new Windows.UI.Color?(Theme.textSubtle), Alignment.center, null, 0, 1, false, false);
		ViewAcheron.topLeft(empty, 0, Units.s(80), ViewAcheron.get_width(this), Units.s(24));
		ViewAcheron.bottomLeft(separator, 0, -category, ViewAcheron.get_width(this), Units.s(0.5));
		// one category per equal segment, like a tab bar
		var segment = groupButtons.Count > 0 ? (ViewAcheron.get_width(this) - Units.s(16)) / groupButtons.Count : 0;
		for (var i = 0; i < groupButtons.Count; i++)
		{
			ViewAcheron.bottomLeft(groupButtons[i], Units.s(8) + segment * i + (segment - Units.s(34)) / 2, -Units.s(5), Units.s(34), Units.s(34));
			ViewAcheron.set_cornerRadius(groupButtons[i], Units.s(8));
			groupButtons[i].pen = new Pen(Font.system(18 * Units.S), new Windows.UI.Color?(Theme.textAssistant), Alignment.center, null, 0, 1, false, false);
		}
	}
}

/// <summary>A fixed number of emoji buttons across the row - the cells are recycled, so the buttons are created once and just filled.</summary>
internal class EmojiRow: AEView
{
	private readonly Action<string> onPick;
	private readonly List<AEButton> buttons = new List<AEButton>();
	private readonly List<string> emojis = new List<string>();
	public EmojiRow(Action<string> onPick)
	{
		this.onPick = onPick;
	}
	public void load(List<string> emojis, int perRow, string chosen)
	{
		// Buttons are only ever added: a row reused after the column count drops keeps its extra
		// buttons, which stay hidden because no emoji fill them.
		while (buttons.Count < perRow)
		{
			var index = buttons.Count;
			var button = new AEButton();
			// Reads the row's current contents at click time, because the cell is recycled and the
			// list is refilled on each load; the index check ignores a stale button.
			button.addAction(() => { if (index < this.emojis.Count) onPick(this.emojis[index]); });
			ViewAcheron.addSubview(this, button);
			buttons.Add(button);
		}
		this.emojis.Clear();
		this.emojis.AddRange(emojis);
		for (var i = 0; i < buttons.Count; i++)
		{
			var has = i < emojis.Count;
			ViewAcheron.set_isHidden(buttons[i], !has);
			buttons[i].title = has ? emojis[i] : null;
			// The emoji currently chosen is tinted so it stands out in the grid.
			ViewAcheron.set_backgroundColor(buttons[i], has && emojis[i] == chosen ? ColorAcheron.alpha(Theme.linkTint, 0.35) : ColorAcheron.clear);
		}
		setNeedsLayout();
	}
	public override void layoutSubviews()
	{
		base.layoutSubviews();
		for (var i = 0; i < buttons.Count; i++)
		{
			ViewAcheron.topLeft(buttons[i], Units.s(42) * i, 0, Units.s(42), Units.s(42));
			ViewAcheron.set_cornerRadius(buttons[i], Units.s(10));
			buttons[i].pen = new Pen(Font.system(26 * Units.S), new Windows.UI.Color?(Theme.textAssistant), Alignment.center, null, 0, 1, false, false);
		}
	}
}
