/*
 * Edits an assistant's topic in a text field, lists the user's earlier topics below it as tappable
 * suggestions, and reports every change through onChange. Suggestions are cleaned once, in the
 * constructor. current, the trimmed field text, drives both the checkmark on each row and the
 * value reported. When the field loses focus, endEditing snaps the typed text to a matching
 * suggestion's spelling and reloads the list. Tapping a row fills the field and reports that
 * value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Windows.UI;

namespace IxvoTia;

public class AssistantTopicEditorViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
{
	private readonly string initialTopic;
	private readonly List<string> suggestions;
	private readonly Action<string> onChange;
	private readonly AEView topicRow = new AEView();
	private readonly Label topicLabel = new Label(null, null);
	private readonly TextField topicField = TextFieldMitra.mitraInput();
	private readonly Label suggestionsLabel = new Label(null, null);
	private readonly AETableView tableView = new AETableView(AETableView.Style.plain);

	public AssistantTopicEditorViewController(string topic, List<string> suggestions, Action<string> onChange)
	{
		initialTopic = topic;
		HashSet<string> seen = new HashSet<string>();
		// Drops empty strings and keeps only the first of any entries that differ just by case,
		// then sorts ignoring case. For example, ["work", "Home", "", "Work"] becomes ["Home",
		// "work"].
		this.suggestions = suggestions
			.Where(suggestion => suggestion.Length > 0 && seen.Add(suggestion.ToLower(CultureInfo.CurrentCulture)))
			.OrderBy(suggestion => suggestion, StringComparer.CurrentCultureIgnoreCase)
			.ToList();
		this.onChange = onChange;
	}

	private string current => topicField.text.Trim();

	public override void setupSubviews()
	{
		base.setupSubviews();
		this.title = StringAcheron.get_localized("Topic");

		this.topicRow.set_backgroundColor(Theme.backControl);
		this.view.addSubview(this.topicRow);

		this.topicLabel.text = StringAcheron.get_localized("Topic");
		this.topicRow.addSubview(this.topicLabel);

		this.topicField.text = initialTopic;
		this.topicField.placeholder = StringAcheron.get_localized("What this assistant is for");
		// Fires on every edit with the trimmed text, so the caller sees partial input before
		// editing ends.
		this.topicField.onChange = (_ => this.onChange(this.current));
		this.topicField.onReturn = () => this.topicField.resignFirstResponder();
		this.topicField.onFocus = (focused) =>
		{
			if (!focused)
				this.endEditing();
		};
		this.topicRow.addSubview(this.topicField);

		this.suggestionsLabel.text = StringAcheron.get_localized("Your topics");
		// With no suggestions, both this heading and the list stay hidden.
		this.suggestionsLabel.set_isHidden(this.suggestions.Count == 0);
		this.view.addSubview(this.suggestionsLabel);

		this.tableView.dataSource = this;
		this.tableView.@delegate = this;
		this.tableView.set_backgroundColor(Theme.backControl);
		this.tableView.separatorColor = Theme.separator;
		this.tableView.set_isHidden(this.suggestions.Count == 0);
		this.view.addSubview(this.tableView);
	}

	public override void viewDidAppear(bool animated)
	{
		base.viewDidAppear(animated);
		// Focus moves to the field once the screen is shown, so typing can start at once.
		this.topicField.becomeFirstResponder();
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		this.topicLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.natural);
		this.topicField.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.natural);
		this.suggestionsLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textSubtle, Alignment.natural);

		this.topicRow.top(0,
			ViewControllerDaltalia.get_navBarHeight(this) + Units.s(24),
			Math.Min(this.view.width - Units.s(48), Units.s(520)), Units.s(68));
		ViewMitraTheme.applyFixedCorners(this.topicRow, Units.s(16));

		this.topicLabel.topLeft(Units.s(16), Units.s(8), this.topicRow.width - Units.s(32), Units.s(16));
		this.topicField.topLeft(Units.s(16), Units.s(28), this.topicRow.width - Units.s(32), Units.s(32));

		this.suggestionsLabel.topLeft(this.topicRow.leadingEdge + Units.s(16),
			this.topicRow.bottomEdge + Units.s(24), this.topicRow.width - Units.s(32), Units.s(18));

		this.tableView.rowHeight = Units.s(48);
		this.tableView.separatorInsetLeft = Units.s(20);
		// The list is as tall as its rows but stops 24 above the bottom of the view. Beyond that
		// it scrolls: 20 suggestions want 960 but get only the space left.
		this.tableView.topLeft(this.topicRow.leadingEdge,
			this.suggestionsLabel.bottomEdge + Units.s(8), this.topicRow.width,
			Math.Min(this.suggestions.Count * Units.s(48),
				this.view.height - this.suggestionsLabel.bottomEdge - Units.s(24)));
		ViewMitraTheme.applyFixedCorners(this.tableView, Units.s(16));
	}

	private void endEditing()
	{
		string typed = this.current;
		// A case-insensitive match takes the suggestion's own spelling, so typing " home " sets
		// the field to "Home". With no match, the trimmed text is kept.
		string picked = this.suggestions.FirstOrDefault(suggestion =>
			string.Compare(suggestion, typed, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase) == 0) ?? typed;

		this.topicField.text = picked;
		this.onChange(picked);
		// Reloading moves the checkmark to the row that now matches.
		this.tableView.reloadData();
	}

	// MARK: - Table view
	public int numberOfRows(AETableView tableView, int section)
	{
		return this.suggestions.Count;
	}

	public UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		var cell = tableView.dequeue("topic", () => new DMTableViewCell(AETableViewCell.Style.@default));

		string suggestion = this.suggestions[indexPath.row];
		cell.textLabel.text = suggestion;
		cell.textLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.natural);
		cell.accessoryTint = Theme.checkmarkTint;
		// The checkmark follows the field's current trimmed text, compared ignoring case, rather
		// than any stored selection.
		cell.accessoryType = string.Compare(suggestion, this.current, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase) == 0
			? AETableViewCell.Accessory.checkmark
			: AETableViewCell.Accessory.none;

		return cell;
	}

	public void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		this.topicField.text = this.suggestions[indexPath.row];
		this.topicField.resignFirstResponder();
		// Reports through current, so the value is the suggestion after trimming. The reload then
		// moves the checkmark to the tapped row.
		this.onChange(this.current);
		tableView.reloadData();
	}
}
