/*
 * Shows a titled single-choice list built from caller-supplied AssistantOption records and reports
 * the chosen id through a callback. The selected id is the controller's only mutable state. cell()
 * draws each row from it, and didSelectRow updates it, re-checks the visible AssistantOptionCell
 * rows in place, then calls onChange. Layout sizes the table to fit every row and places the note
 * label directly below it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Acheron;
using Microsoft.UI.Xaml;
using Windows.UI;

namespace IxvoTia;

/// <summary>
/// One choice in <see cref="AssistantOptionViewController"/>.
/// </summary>
public record AssistantOption(string id, string title, string value)
{
	// Formats a multiplier such as "1.5x" in the current culture.
	public static string multiple(double multiple) => StringAcheron.format(StringAcheron.get_localized("%@x"), multiple.ToString("0.#", CultureInfo.CurrentCulture));
}

/// <summary>
/// A single choice picker: one option per row with its value at the end, a checkmark on the chosen one, and a note below the list.
/// </summary>
public class AssistantOptionViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
{
	private readonly string screenTitle;
	private readonly List<AssistantOption> options;
	/// <summary>
	/// Id of the checked option. It starts as the caller's value and may match no option, in which
	/// case no row shows a checkmark.
	/// </summary>
	private string selected;
	private readonly string note;
	private readonly Action<string> onChange;
	private readonly AETableView tableView = new AETableView(AETableView.Style.plain);
	private readonly Label noteLabel = new Label(null, null) { numberOfLines = 0 };

	public AssistantOptionViewController(string title, List<AssistantOption> options, string selected, string note, Action<string> onChange)
	{
		this.screenTitle = title;
		// The list is kept by reference, so the row count and row lookups read whatever it holds
		// at that moment.
		this.options = options;
		this.selected = selected;
		this.note = note;
		this.onChange = onChange;
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		this.title = this.screenTitle;

		this.tableView.dataSource = this;
		this.tableView.@delegate = this;
		this.tableView.backgroundColor = Theme.backControl;
		this.tableView.separatorColor = Theme.separator;
		this.view.addSubview(this.tableView);

		this.noteLabel.text = this.note;
		this.view.addSubview(this.noteLabel);
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		this.noteLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.natural);

		// The panel keeps 24 on each side and is capped at 520. At unit scale a 400-wide view
		// gives min(352, 520) = 352.
		double dialogWidth = Math.Min(this.view.width - Units.s(48), Units.s(520));
		this.tableView.rowHeight = Units.s(56);
		this.tableView.separatorInsetLeft = Units.s(20);
		// The height is the row count times 56, so every option fits without scrolling; three
		// options give 168.
		this.tableView.top(0, ViewControllerDaltalia.get_navBarHeight(this) + Units.s(24), dialogWidth, this.options.Count * Units.s(56));
		ViewMitraTheme.applyFixedCorners(this.tableView, Units.s(16));

		// The note is inset 16 on each side and sits 12 below the table. Its height is measured
		// for that inset width, so a multi-line note gets its full height.
		this.noteLabel.topLeft(this.tableView.leadingEdge + Units.s(16), this.tableView.bottomEdge + Units.s(12), dialogWidth - Units.s(32), this.noteLabel.textHeight(dialogWidth - Units.s(32)));
	}

	// MARK: - Table view
	public int numberOfRows(AETableView tableView, int section)
	{
		return this.options.Count;
	}

	public UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		// Cells are reused under the "option" key. load() resets both labels and the checkmark, so
		// a reused cell carries nothing over from its previous row.
		var cell = tableView.dequeue("option", () => new AssistantOptionCell());
		AssistantOption option = this.options[indexPath.row];
		cell.load(option, option.id == this.selected);

		return cell;
	}

	public void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		AssistantOption picked = this.options[indexPath.row];
		// Tapping the row that is already checked changes nothing and does not fire onChange.
		if (picked.id == this.selected)
			return;

		this.selected = picked.id;
		// Only on-screen cells are updated here. Rows out of view get the right checkmark from
		// cell() when they are next dequeued.
		foreach (IndexPath visible in tableView.visibleIndexPaths)
		{
			if (tableView.cellForRow(visible) is AssistantOptionCell visibleCell)
				visibleCell.setChecked(this.options[visible.row].id == this.selected);
		}

		// Runs after selected is updated and passes the option's id, not its title.
		this.onChange(picked.id);
	}
}

internal sealed class AssistantOptionCell : DMTableViewCell
{
	private readonly Label titleLabel = new Label(null, null);
	private readonly Label valueLabel = new Label(null, null);
	private readonly ImageView checkView = new ImageView(ImageDaltalia.daltalia("checkmark")) { contentMode = ImageView.ContentMode.scaleAspectFit };

	public AssistantOptionCell() : base(AETableViewCell.Style.@default)
	{
		this.addSubview(this.titleLabel);
		this.addSubview(this.valueLabel);
		this.addSubview(this.checkView);
	}

	public void load(AssistantOption option, bool isSelected)
	{
		this.titleLabel.text = option.title;
		this.valueLabel.text = option.value ?? "";

		this.setChecked(isSelected);
	}

	public void setChecked(bool isChecked)
	{
		this.checkView.isHidden = !isChecked;
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		this.titleLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.natural);
		this.valueLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle,
			Screen.layoutIsRTL ? Alignment.left : Alignment.right);
		this.checkView.tintColor = Theme.checkmarkTint;

		// The title width leaves room for the trailing parts: 20 leading + 72 value + 52 value
		// offset + 8 gap = 152.
		this.titleLabel.left(Units.s(20), 0, this.width - Units.s(152), Units.s(22));
		this.valueLabel.right(-Units.s(52), 0, Units.s(72), Units.s(20));
		this.checkView.right(-Units.s(20), 0, Units.s(15), Units.s(15));
	}
}
