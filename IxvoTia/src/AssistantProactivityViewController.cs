/*
 * Shows each AssistantProactivity level as a row with its title, a two-line description and a
 * checkmark on the current level, and reports a new choice through a callback. Rows map to levels
 * by index into Enum.GetValues, which numberOfRows, cell and didSelectRow each read afresh, so
 * they share one order. A tap on a different row updates selected, re-checks the visible cells,
 * then calls onChange.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml;
using Windows.UI;

namespace IxvoTia;

public class AssistantProactivityViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
{
	/// <summary>
	/// The checked level. Among the methods here, only didSelectRow changes it.
	/// </summary>
	private AssistantProactivity selected;
	private readonly Action<AssistantProactivity> onChange;
	private readonly AETableView tableView = new AETableView(AETableView.Style.plain);
	private readonly Label noteLabel = new Label(null, null) { numberOfLines = 0 };

	public AssistantProactivityViewController(AssistantProactivity selected, Action<AssistantProactivity> onChange)
	{
		this.selected = selected;
		this.onChange = onChange;
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		this.title = StringAcheron.get_localized("Proactivity");

		this.tableView.dataSource = this;
		this.tableView.@delegate = this;
		this.tableView.set_backgroundColor(Theme.backControl);
		this.tableView.separatorColor = Theme.separator;
		this.view.addSubview(this.tableView);

		this.noteLabel.text = StringAcheron.get_localized("Unless it's off, urgent things always come through. You can also just tell your assistant in chat.");
		this.view.addSubview(this.noteLabel);
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		this.noteLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.natural);

		double dialogWidth = Math.Min(this.view.width - Units.s(48), Units.s(520));
		this.tableView.rowHeight = Units.s(72);
		this.tableView.separatorInsetLeft = Units.s(20);
		// The table is as tall as all levels together at 72 per row, so every level fits without
		// scrolling.
		this.tableView.top(0,
			ViewControllerDaltalia.get_navBarHeight(this) + Units.s(24), dialogWidth,
			Enum.GetValues<AssistantProactivity>().Length * Units.s(72));
		ViewMitraTheme.applyFixedCorners(this.tableView, Units.s(16));

		this.noteLabel.topLeft(this.tableView.leadingEdge + Units.s(16),
			this.tableView.bottomEdge + Units.s(12), dialogWidth - Units.s(32),
			this.noteLabel.textHeight(dialogWidth - Units.s(32)));
	}

	// MARK: - Table view
	public int numberOfRows(AETableView tableView, int section)
	{
		return Enum.GetValues<AssistantProactivity>().Length;
	}

	public UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		var cell = tableView.dequeue("level", () => new AssistantProactivityCell());
		// Enum.GetValues returns values in ascending numeric order, so row 0 is the lowest-valued
		// level.
		AssistantProactivity level = Enum.GetValues<AssistantProactivity>()[indexPath.row];
		cell.load(level, level == this.selected);

		return cell;
	}

	public void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		AssistantProactivity picked = Enum.GetValues<AssistantProactivity>()[indexPath.row];
		// Re-tapping the current level returns early without calling onChange.
		if (picked == this.selected)
			return;

		this.selected = picked;
		// Visible cells are re-checked in place. Off-screen rows pick up the new state in cell()
		// when they are dequeued.
		foreach (IndexPath visible in tableView.visibleIndexPaths)
		{
			if (tableView.cellForRow(visible) is AssistantProactivityCell visibleCell)
				visibleCell.setChecked(Enum.GetValues<AssistantProactivity>()[visible.row] == this.selected);
		}

		this.onChange(picked);
	}
}

internal sealed class AssistantProactivityCell : DMTableViewCell
{
	private readonly Label titleLabel = new Label(null, null);
	private readonly Label detailLabel = new Label(null, null) { numberOfLines = 2 };
	private readonly ImageView checkView = new ImageView(ImageDaltalia.daltalia("checkmark")) { contentMode = ImageView.ContentMode.scaleAspectFit };

	public AssistantProactivityCell() : base(AETableViewCell.Style.@default)
	{
		this.addSubview(this.titleLabel);
		this.addSubview(this.detailLabel);
		this.addSubview(this.checkView);
	}

	public void load(AssistantProactivity level, bool isSelected)
	{
		this.titleLabel.text = AssistantProactivityDaltalia.get_title(level);
		this.detailLabel.text = AssistantProactivityDaltalia.get_detail(level);

		this.setChecked(isSelected);
	}

	public void setChecked(bool isChecked)
	{
		this.checkView.set_isHidden(!isChecked);
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		this.titleLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.natural);
		this.detailLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.natural);
		this.checkView.tintColor = Theme.checkmarkTint;

		double left = Units.s(20);
		// The text spans the cell minus 20 on each side and 32 for the checkmark column (24 + 8).
		// A 352-wide cell at unit scale leaves 280.
		double textWidth = this.width - Units.s(40) - Units.s(24) - Units.s(8);
		this.titleLabel.topLeft(left, Units.s(12), textWidth, Units.s(20));
		// The detail starts 2 below the title and gets 32 for the two lines numberOfLines allows.
		this.detailLabel.topLeft(left, Units.s(34), textWidth, Units.s(32));
		this.checkView.right(-Units.s(20), 0, Units.s(15), Units.s(15));
	}
}
