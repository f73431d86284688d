namespace IxvoTia;

using System;
using System.Linq;
using Acheron;

// proactivity level names and detail copy.
public static class AssistantProactivityDaltalia
{
	extension(AssistantProactivity level)
	{
		//   rawValue : String          same name as the case
		public string rawValue => level.ToString();

		//   title : String          the selection screen's row title
		public string title => level switch {
			AssistantProactivity.off => "Off".localized,
			AssistantProactivity.chill => "Chill".localized,
			AssistantProactivity.standard => "Standard".localized,
			_ => "High".localized,
		};

		//   detail : String          the subtitle under the title
		public string detail => level switch {
			AssistantProactivity.off => "Only respond when I ask.".localized,
			AssistantProactivity.chill => "Bring me things I really need to know.".localized,
			AssistantProactivity.standard => "Stay on top of my life and bring me useful next steps.".localized,
			_ => "Actively help me stay ahead and keep track of loose ends.".localized,
		};
	}

	//   from : String? -> AssistantProactivity          missing, empty, or unrecognized is .standard
	public static AssistantProactivity from(string? raw) {
		AssistantProactivity level;
		// The text is lowercased before parsing, so the case names must stay lowercase for any
		// value to match. IsDefined rejects numeric strings such as "7" that TryParse would accept
		// as undeclared values.
		if (!Enum.TryParse<AssistantProactivity>((raw ?? "").Trim().ToLowerInvariant(), out level) || !Enum.IsDefined(level)) return AssistantProactivity.standard;
		return level;
	}
}

// the levels as a single checkmarked list.
public class AssistantProactivityViewController: DMViewController, AETableViewDataSource, AETableViewDelegate
{
	//   selected : AssistantProactivity
	//   onChange : (AssistantProactivity) -> Void          reports each new selection
	readonly AETableView tableView = new AETableView();
	readonly Label noteLabel = new Label(){numberOfLines = 0};

	AssistantProactivity selected;
    readonly Action<AssistantProactivity> onChange;

	//   selected : AssistantProactivity                          the current level, pre-checked
	//   onChange : (AssistantProactivity) -> Void                reports each new selection
	public AssistantProactivityViewController(AssistantProactivity selected, Action<AssistantProactivity> onChange): base() {
		this.selected = selected;
		this.onChange = onChange;
	}

	public override void setupSubviews() {
		base.setupSubviews();
		base.title = "Proactivity".localized;

		this.tableView.dataSource = this;
		this.tableView.@delegate = this;
		this.tableView.backgroundColor = Theme.backControl;
		this.tableView.separatorColor = Theme.separator;
		this.view.addSubview(this.tableView);

		this.noteLabel.text = "Unless it's off, urgent things always come through. You can also just tell your assistant in chat.".localized;
		this.view.addSubview(this.noteLabel);
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		this.noteLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);

		// list width capped at the same 520 units as the topic editor's card.
		double width = Math.Min(this.view.width - Units.s(48), Units.s(520));
		this.tableView.rowHeight = Units.s(72);
		this.tableView.separatorInsetLeft = Units.s(20);
        // The height is one 72-unit row per declared level, so the whole list shows without
        // scrolling; with four levels that is 288 units.
        this.tableView.top(0, this.navBarHeight + Units.s(24), width, ((AssistantProactivity[]) Enum.GetValues(typeof(AssistantProactivity))).Length * Units.s(72));
		ViewMitraTheme.applyFixedCorners(this.tableView, Units.s(16));

		this.noteLabel.topLeft(this.tableView.leadingEdge + Units.s(16), this.tableView.bottomEdge + Units.s(12), width - Units.s(32), this.noteLabel.textHeight(width - Units.s(32)));
	}

	// MARK: - AETableViewDataSource
	//   numberOfRows(tableView, section) : Int          one per level
	public int numberOfRows(AETableView tableView, int section) => ((AssistantProactivity[]) Enum.GetValues(typeof(AssistantProactivity))).Length;

	//   cell : (tableView, indexPath) -> AETableViewCell
	// a custom cell: title and detail stack, with a trailing checkmark on the selected level.
	public Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath) {
        AssistantProactivityCell cell = tableView.dequeue<AssistantProactivityCell>("level", () => new AssistantProactivityCell());
		AssistantProactivity level = ((AssistantProactivity[]) Enum.GetValues(typeof(AssistantProactivity)))[indexPath.row];
		cell.load(level, level == this.selected);
		return cell;
	}

	// MARK: - AETableViewDelegate
	//   didSelectRow(tableView, indexPath) : Void
	// the checkmark moves without a reload: the visible cells are updated in place.
	public void didSelectRow(AETableView tableView, IndexPath indexPath) {
		AssistantProactivity previous = this.selected;
		AssistantProactivity level = ((AssistantProactivity[]) Enum.GetValues(typeof(AssistantProactivity)))[indexPath.row];
		// Tapping the already selected level neither redraws nor reports a change.
		if (level == previous) return;
		this.selected = level;
		// Only visible cells are updated here; cells dequeued later get their checkmark from load.
		foreach (IndexPath visible in tableView.visibleIndexPaths) {
			(tableView.cellForRow(visible) as AssistantProactivityCell)?.setChecked(((AssistantProactivity[]) Enum.GetValues(typeof(AssistantProactivity)))[visible.row] == this.selected);
		}
		// The callback runs after the checkmarks move, so the screen matches the new level before
		// any save.
		this.onChange(level);
	}
}

// one level in the selection list: title and detail stacked on the left, the checkmark on the right.
// the cell is laid out by hand so its labels can wrap and stack.
sealed class AssistantProactivityCell: DMTableViewCell
{
	readonly Label titleLabel = new Label();
	readonly Label detailLabel = new Label(){numberOfLines = 2};
	readonly ImageView checkView = new ImageView(ImageDaltalia.daltalia("checkmark")) { contentMode = ImageView.ContentMode.scaleAspectFit };

	public AssistantProactivityCell(): base(AETableViewCell.Style.@default) {
		this.addSubview(this.titleLabel);
		this.addSubview(this.detailLabel);
		this.addSubview(this.checkView);
	}

	//   load(level, isSelected) : Void          both labels from the level, then the checkmark's visibility
	public void load(AssistantProactivity level, bool isSelected) {
		this.titleLabel.text = level.title;
		this.detailLabel.text = level.detail;
		this.setChecked(isSelected);
	}

	//   setChecked(isChecked) : Void
	public void setChecked(bool isChecked) { this.checkView.isHidden = !isChecked; }

	public override void layoutSubviews() {
		base.layoutSubviews();
		this.titleLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
		this.detailLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
		this.checkView.tintColor = Theme.checkmarkTint;

		// MARK: - Layout
		double inset = Units.s(20);
		// The text width leaves room on the right for the checkmark and its spacing. The three
		// subtractions are 72 units in all.
		double textRight = this.width - Units.s(40) - Units.s(24) - Units.s(8);
		this.titleLabel.topLeft(inset, Units.s(12), textRight, Units.s(20));
		// The detail starts 34 units down, below the 20-unit title that starts at 12 units. Its
		// two lines fit within the 72-unit row set by the controller.
		this.detailLabel.topLeft(inset, Units.s(34), textRight, Units.s(32));
		// The checkmark is placed 20 units from the right edge, matching the left inset of the
		// text.
		this.checkView.right(-inset, 0, Units.s(15), Units.s(15));
	}
}
