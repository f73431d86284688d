namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

// topic editor: a single topic field above a list of previously used topics.
// header and history suggestions use the shared input and table widgets; only the selection
// behavior stays local to this editor.
public class AssistantTopicEditorViewController: DMViewController, AETableViewDataSource, AETableViewDelegate
{
	//   initialTopic : String                  topic as it lands on screen
	//   suggestions  : [String]                deduplicated, culture-aware sorted topic history
	//   onChange     : String -> Void          persists each edit. typing, suggestion selection, or end of editing
	readonly string? initialTopic;
	readonly List<string> suggestions;
	readonly Action<string> onChange;
    readonly AEView topicRow = new AEView();
	readonly Label topicLabel = new Label();
	readonly TextField topicField = TextFieldMitra.mitraInput();
    readonly Label suggestionsLabel = new Label();
    readonly AETableView tableView = new AETableView();

	//   topic                           the current topic, possibly nil
	//   suggestions                     empty entries and case-insensitive duplicates are dropped
	//   onChange                        persists each edit. typing, suggestion selection, or end of editing
	public AssistantTopicEditorViewController(string? topic, List<string> suggestions, Action<string> onChange): base() {
		this.initialTopic = topic;
		// Holds the lowercased form of each topic already kept, so Add returns false for a later
		// case variant and Where drops it; the first spelling in the input order wins, before
		// sorting.
		HashSet<string> seen = new HashSet<string>();
		// Empty strings are dropped but whitespace-only ones are kept. For "work", "Work", "",
		// "home" the list becomes "home", "work".
		this.suggestions = suggestions
            .Where(suggestion => suggestion.Length > 0 && seen.Add(suggestion.ToLower(System.Globalization.CultureInfo.CurrentCulture)))
            .OrderBy(suggestion => suggestion, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
		this.onChange = onChange;
	}

	//   current : String          the field text, trimmed
	string current => this.topicField.text.Trim();

	public override void setupSubviews() {
		base.setupSubviews();
		base.title = "Topic".localized;

		this.topicRow.backgroundColor = Theme.backControl;
		base.view.addSubview(this.topicRow);

		this.topicLabel.text = "Topic".localized;
		this.topicRow.addSubview(this.topicLabel);

		this.topicField.text = this.initialTopic;
		this.topicField.placeholder = "What this assistant is for".localized;
		// Every keystroke saves the trimmed text, so the saved value can briefly be a prefix of
		// the final topic until editing ends.
		this.topicField.onChange = (_) => { this.onChange(this.current); };
        this.topicField.onReturn = () => { this.topicField.resignFirstResponder(); };
		this.topicField.onFocus = (focused) => {
			// Only losing focus snaps the text, whether it came from return, a row tap or moving
			// away.
			if (!focused) this.endEditing();
		};
		this.topicRow.addSubview(this.topicField);

		this.suggestionsLabel.text = "Your topics".localized;
		this.suggestionsLabel.isHidden = this.suggestions.Count == 0;
		base.view.addSubview(this.suggestionsLabel);

		this.tableView.dataSource = this;
		this.tableView.@delegate = this;
		this.tableView.backgroundColor = Theme.backControl;
		this.tableView.separatorColor = Theme.separator;
		this.tableView.isHidden = this.suggestions.Count == 0;
		base.view.addSubview(this.tableView);
	}

	public override void viewDidAppear(bool animated) {
		base.viewDidAppear(animated);
		this.topicField.becomeFirstResponder();
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		this.topicLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		this.topicField.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
        this.suggestionsLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textSubtle);

		// card: width is capped at 520 units, with fixed 16-unit corners.
		this.topicRow.top(0, this.navBarHeight + Units.s(24), Math.Min(this.view.width - Units.s(48), Units.s(520)), Units.s(68));
        ViewMitraTheme.applyFixedCorners(this.topicRow, Units.s(16));
		this.topicLabel.topLeft(Units.s(16), Units.s(8), this.topicRow.width - Units.s(32), Units.s(16));
		this.topicField.topLeft(Units.s(16), Units.s(28), this.topicRow.width - Units.s(32), Units.s(32));

		// history list: same width as the topic row, height capped by the space left in the view
		this.suggestionsLabel.topLeft(this.topicRow.leadingEdge + Units.s(16), this.topicRow.bottomEdge + Units.s(24), this.topicRow.width - Units.s(32), Units.s(18));
		this.tableView.rowHeight = Units.s(48);
        this.tableView.separatorInsetLeft = Units.s(20);
		// The height is the smaller of all rows and the room left above a 24-unit bottom margin.
		// With 3 topics at 48 units each that is 144 units when space allows; longer histories
		// scroll.
		this.tableView.topLeft(this.topicRow.leadingEdge, this.suggestionsLabel.bottomEdge + Units.s(8), this.topicRow.width, Math.Min(this.suggestions.Count * Units.s(48), this.view.height - this.suggestionsLabel.bottomEdge - Units.s(24)));
        ViewMitraTheme.applyFixedCorners(this.tableView, Units.s(16));
	}

	//   endEditing : () -> Void          snap the typed text to a saved topic that matches it ignoring case, then save
	new private void endEditing() {
		string typed = this.current;
		// A case-insensitive match replaces the typed text with the saved spelling, so "WORK"
		// becomes "Work". With no match the trimmed text is kept as typed.
		string best = this.suggestions.FirstOrDefault(suggestion =>
			string.Compare(suggestion, typed, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase) == 0
		) ?? typed;
		this.topicField.text = best;
		this.onChange(best);
		// Reloads so the checkmark follows the snapped text.
		this.tableView.reloadData();
	}

	// MARK: - AETableViewDataSource
	//   numberOfRows(tableView, section) : Int          one row per saved topic
	public int numberOfRows(AETableView tableView, int section) => this.suggestions.Count;

	//   cell : (tableView, indexPath) -> AETableViewCell
	// a system-standard cell with the row's topic as text and a trailing checkmark on the current one.
	public Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath) {
		DMTableViewCell cell = tableView.dequeue<DMTableViewCell>("topic", () => new DMTableViewCell(AETableViewCell.Style.@default));
		string topic = this.suggestions[indexPath.row];
		cell.textLabel.text = topic;
		cell.textLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
		cell.accessoryTint = Theme.checkmarkTint;
		// Uses the same case-insensitive current-culture comparison as endEditing, so the checked
		// row is the one that typed text would snap to.
		cell.accessoryType = string.Compare(topic, this.current, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase) == 0 ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none;
		return cell;
	}

	// MARK: - AETableViewDelegate
	//   didSelectRow(tableView, indexPath) : Void          write the row's topic into the field, resign the keyboard, save it
	public void didSelectRow(AETableView tableView, IndexPath indexPath) {
		// The text is set before resigning; if resigning clears focus, endEditing runs on this
		// text, and the following onChange saves the same value again.
		this.topicField.text = this.suggestions[indexPath.row];
		this.topicField.resignFirstResponder();
		this.onChange(this.current);
		tableView.reloadData();
	}
}
