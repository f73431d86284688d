/*
 * Shows a list of contacts in a rounded glass panel and reports the tapped contact through
 * onSelect. Assigning contacts reloads the table. The table then asks this view for the row count
 * and for cells, each a reusable ContactMentionPickerCell filled from contacts at the row's index.
 * fittingHeight lets a caller size the panel to fit every row, and a theme change triggers another
 * reload.
 */
using System;
using System.Collections.Generic;

using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

using Acheron;
using static Acheron.ViewAcheron;
using static Acheron.GeometryAcheron;

namespace IxvoTia;

public sealed class ContactMentionPickerView : AEView, AETableViewDataSource, AETableViewDelegate {
	public Action<Contact>? onSelect;

	/// <summary>
	/// Only assigning a new list reloads the table. Adding to or removing from the current list in
	/// place does not refresh the rows.
	/// </summary>
	public List<Contact> contacts {
		get;
		set {
			field = value;
			tableView.reloadData();
		}
	} = [];

	private readonly GlassView container = GlassView.glass()!;
	private readonly AETableView tableView = new AETableView(AETableView.Style.plain);

	public ContactMentionPickerView() {
		Background = null;
		tableView.Background = null;
		tableView.dataSource = this;
		tableView.@delegate = this;

		addSubview(container);
		container.addSubview(tableView);

		ActualThemeChanged += (_, _) => tableView.reloadData();
	}

	/// <summary>
	/// The width is ignored and there is no cap. For example, 3 contacts at a row height of 62 need
	/// 186.
	/// </summary>
	public double fittingHeight(double width) => contacts.Count * ContactMentionPickerCell.rowHeight;

	public override void layoutSubviews() {
		double inset = Units.s(12d);
		// Insets the panel by 12 units on the left and right and gives it the full height of this
		// view.
		container.topLeft(inset, 0, width - inset * 2d, height);
		container.CornerRadius = new CornerRadius(Units.s(16d));
		container.cornerRadius = Units.s(16d);
		container.BorderThickness = new Thickness(Units.s(0.5));
		container.BorderBrush = new SolidColorBrush(Theme.separator.alpha(0.5));

		tableView.topLeft(0, 0, container.width, container.height);
		// Uses the same static value as fittingHeight, so the height that fitting reports matches
		// the rows actually drawn.
		tableView.rowHeight = ContactMentionPickerCell.rowHeight;
		tableView.separatorInsetLeft = Units.s(52d);
		tableView.separatorColor = Theme.separator.alpha(0.6);
	}

	// MARK: - TableViewDataSource

	public int numberOfRows(AETableView tableView, int section) => contacts.Count;

	public UIElement cell(AETableView tableView, IndexPath indexPath) {
		// Cells are dequeued under the "mention" identifier, and the factory creates a new cell
		// when there is none to reuse.
		ContactMentionPickerCell cell = tableView.dequeue<ContactMentionPickerCell>("mention", () => new ContactMentionPickerCell());
		cell.configure(contacts[indexPath.row]);
		return cell;
	}

	// MARK: - TableViewDelegate

	public void didSelectRow(AETableView tableView, IndexPath indexPath) => onSelect?.Invoke(contacts[indexPath.row]);
}
