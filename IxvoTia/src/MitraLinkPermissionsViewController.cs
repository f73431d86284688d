/*
 * Two settings table screens. MitraLinkPermissionsViewController lets the user pick a permission
 * mode for each link step, writing it to the step at once and syncing it with
 * DaltaliaAPI.syncPermissions; if the sync reports a reason, the old value is restored and an
 * alert is shown. SetupRowViewController shows one configurable row whose title, header, note and
 * enabled state can be changed from outside. It calls onTap only when the row is enabled.
 */
using System;
using System.Collections.Generic;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	/// <summary>
	/// Settings screen with one section per DaltaliaLinkStep and one checkmark row per
	/// BrowserPermissionMode, so sections follow steps.allCases order and rows follow
	/// modes.allCases order.
	/// </summary>
	public class MitraLinkPermissionsViewController : SettingsTableViewController
	{
		readonly IReadOnlyList<DaltaliaLinkStep> steps = DaltaliaLinkStep.allCases;
		readonly IReadOnlyList<BrowserPermissionMode> modes = BrowserPermissionMode.allCases;

		public MitraLinkPermissionsViewController () : base (true)
		{
		}

		/// <summary>
		/// Skips only when mode is already effective and explicitly stored, so a step with nothing
		/// stored gets even its default written. The sync key is the step's rawValue and the value
		/// is the mode's rawValue.
		/// </summary>
		void select (BrowserPermissionMode mode, DaltaliaLinkStep step)
		{
			var previous = step.mode;
			if (mode == step.effectiveMode && previous.HasValue)
				return;

			step.mode = mode;
			tableView.reloadData ();

			DaltaliaAPI.syncPermissions (new Dictionary<string, string> { [step.rawValue] = mode.rawValue }, reason => {
				// Restores previous, which may be null, leaving the step unset again; the reload
				// then moves the checkmark back.
				step.mode = previous;
				tableView.reloadData ();
				new Alert ("Mitra Link".localized, reason).addAction ("OK".localized)
					.present (this);
			});
		}

		/// <summary>
		/// Only the receiving step has its own note; every other step shares the second text.
		/// </summary>
		static string note (DaltaliaLinkStep step) => step switch {
			DaltaliaLinkStep.receiving => "Other people’s Mitras can reach yours. With Ask each time, you approve each new conversation first. Off by default. To customize for specific people, open their contact or just tell Mitra.".localized,
			_ => "When it helps, Mitra can ask the Mitra of someone you know, like checking whether a client can meet Thursday afternoon. With Ask each time, you approve each new conversation first. It only reaches people who allow it.".localized,
		};

		public override void setupSubviews ()
		{
			base.setupSubviews ();
			title = "Mitra Link".localized;
			tableView.separatorColor = Theme.separator;
			tableView.rowHeight = Units.s (42.0);
		}

		public override void colorSubviews ()
		{
			base.colorSubviews ();
			tableView.headerPen = new Pen (
				FontDaltalia.medium (13 * Units.S),
				Theme.textSubtle,
				Alignment.left);
		}

		public override void viewWillAppear (bool animated)
		{
			base.viewWillAppear (animated);
			tableView.reloadData ();
		}

		public override string titleForHeader (AETableView tableView, int section) => steps [section].title;

		public override double heightForHeader (AETableView tableView, int section) => ScreenSettings.desktopHeaderHeight;

		public override UIElement viewForFooter (AETableView tableView, int section) => new SettingsSectionFooterView (note (steps [section]), tableView);

		/// <summary>
		/// Adds 20 scaled units of spacing after each footer except the last.
		/// </summary>
		public override double heightForFooter (AETableView tableView, int section) => SettingsSectionFooterView.height (note (steps [section]), tableView) + (section < steps.Count - 1 ? Units.s (20.0) : 0.0);

		/// <summary>
		/// The section picks the step and the row picks the mode, matching the counts that
		/// numberOfSections and numberOfRows return.
		/// </summary>
		public override void didSelectRow (AETableView tableView, IndexPath indexPath) => select (modes [indexPath.row], steps [indexPath.section]);

		public override int numberOfSections (AETableView tableView) => steps.Count;

		public override int numberOfRows (AETableView tableView, int section) => modes.Count;

		public override UIElement cell (AETableView tableView, IndexPath indexPath)
		{
			var cell = tableView.dequeue ("cell", () => new DMTableViewCell (AETableViewCell.Style.@default));
			var step = steps [indexPath.section];
			var mode = modes [indexPath.row];
			cell.textLabel.text = mode.title;
			cell.textLabel.pen = new Pen (
				FontDaltalia.regular (12 * Units.S),
				Theme.textBold,
				Alignment.left);
			cell.accessoryTint = Theme.checkmarkTint;
			// The checkmark follows effectiveMode, so a step shows a chosen mode even when
			// step.mode is null.
			cell.accessoryType = mode == step.effectiveMode ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none;
			return cell;
		}
	}

	// One single-row Setup section. Tap only once it is enabled; the section footer
	// carries the note.
	public class SetupRowViewController : SettingsTableViewController
	{
		/// <summary>
		/// Each public setter stores the value and reloads only once the view is loaded, so setting
		/// it earlier, as the constructor does, never touches tableView.
		/// </summary>
		public string header {
			get => headerText;
			set {
				headerText = value;
				if (isViewLoaded)
					tableView.reloadData ();
			}
		}
		string headerText;
		public string rowTitle {
			get => rowTitleText;
			set {
				rowTitleText = value;
				if (isViewLoaded)
					tableView.reloadData ();
			}
		}
		string rowTitleText;
		public string note {
			get => noteText;
			set {
				noteText = value;
				if (isViewLoaded)
					tableView.reloadData ();
			}
		}
		string noteText;
		public bool isEnabled {
			get => enabled;
			set {
				enabled = value;
				if (isViewLoaded)
					tableView.reloadData ();
			}
		}
		/// <summary>
		/// Rows start enabled.
		/// </summary>
		bool enabled = true;
		public Action onTap;

		public SetupRowViewController (string title, string note) : base (true)
		{
			rowTitle = title;
			this.note = note;
		}

		public override void setupSubviews ()
		{
			base.setupSubviews ();
			tableView.separatorColor = Theme.separator;
			tableView.rowHeight = Units.s (42.0);
		}

		public override void colorSubviews ()
		{
			base.colorSubviews ();
			tableView.headerPen = new Pen (
				FontDaltalia.medium (13 * Units.S),
				Theme.textSubtle,
				Alignment.left);
		}

		public override string titleForHeader (AETableView tableView, int section) => header;

		/// <summary>
		/// Without a header only a small top gap remains; header stays null until it is set.
		/// </summary>
		public override double heightForHeader (AETableView tableView, int section) => header != null ? ScreenSettings.desktopHeaderHeight : Units.s (12.0);

		public override UIElement viewForFooter (AETableView tableView, int section) => new SettingsSectionFooterView (note, tableView);

		public override double heightForFooter (AETableView tableView, int section) => SettingsSectionFooterView.height (note, tableView);

		/// <summary>
		/// Selection is blocked while the row is disabled, and didSelectRow checks again, so onTap
		/// never runs for a disabled row.
		/// </summary>
		public override bool canSelectRow (AETableView tableView, IndexPath indexPath) => isEnabled;

		public override void didSelectRow (AETableView tableView, IndexPath indexPath)
		{
			if (!isEnabled)
				return;

			onTap?.Invoke ();
		}

		public override int numberOfSections (AETableView tableView) => 1;

		public override int numberOfRows (AETableView tableView, int section) => 1;

		public override UIElement cell (AETableView tableView, IndexPath indexPath)
		{
			var cell = tableView.dequeue ("cell", () => new DMTableViewCell (AETableViewCell.Style.@default));
			cell.textLabel.text = rowTitle;
			// Tint-colored text marks an enabled row and subtle text a disabled one.
			cell.textLabel.pen = new Pen (
				FontDaltalia.regular (12 * Units.S),
				isEnabled ? Theme.checkmarkTint : Theme.textSubtle,
				Alignment.left);
			// Gives the cell an accessible name equal to the row title, so assistive tools read
			// the same text that is shown.
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetName (cell, rowTitle);
			return cell;
		}
	}
}
