/*
 * Settings table for the introduction. Section 0 shows the default-introduction switch, which
 * appears only once a default recording exists, followed by rows derived from that recording.
 * Section 1 lists an Unknown Callers row, one row per contact group whose mode is custom or off,
 * and an Add Contact row. Taps and menu actions go to controller, which updates the data and calls
 * back reload, removeOverrideRow and showError. Every section-1 index is offset by one for the
 * Unknown Callers row, and visible player cells are paused before recording or deleting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class IntroduceMitraViewController : SettingsTableViewController
{
	public override bool showsFringeOnTabSwitch { get; } = true;
	public readonly IntroduceMitraController controller = new();
	
	/// <summary>
	/// A sorted snapshot. Section 1 row r, for 1 ≤ r ≤ Count, shows overrideGroups[r - 1].
	/// </summary>
	List<ContactGroup> overrideGroups = [];
	/// <summary>
	/// Set while a row deletion is applied, so that observer-triggered reloads do not replace the
	/// list or reload the table partway through.
	/// </summary>
	bool isRemovingRow;

	public IntroduceMitraViewController() : base(true) { }

	IntroductionRecordingValue? defaultRecording => IntroductionRecordingValue.from(Observers.user.intro_recording);
	/// <summary>
	/// Rebuilt from the current recording on every access, so every index lookup uses fresh rows.
	/// </summary>
	List<IntroductionRecordingRow> recordingRows => IntroductionRecordingRow.rows(defaultRecording);

	public void reload()
	{
		if (isRemovingRow)
			return;

		// A group with no introduction data is treated as the enum's zero value.
		overrideGroups = Observers.contacts.contactGroups.Where(group =>
		{
			var mode = group.introduction?.introductionMode ?? 0;
			return mode == IntroductionMode.custom || mode == IntroductionMode.off;
		}).OrderBy(group => group.displayName, StringComparer.Create(Localization.locale, true)).ToList();
		tableView.reloadData();
	}

	public void removeOverrideRow(ContactGroup contactGroup)
	{
		var row = overrideGroups.FindIndex(group => group == contactGroup);
		// If the group is not in the list, a full reload takes its place.
		if (row < 0)
		{
			reload();
			return;
		}

		isRemovingRow = true;
		overrideGroups.RemoveAt(row);
		// The row index is shifted by one for the Unknown Callers row; for example,
		// overrideGroups[2] sits at row 3. The list entry is removed first so the row count
		// already matches the deletion.
		tableView.deleteRows([new IndexPath(1, row + 1)]);
		isRemovingRow = false;
		// Runs after the flag is cleared so the list is rebuilt from current data.
		reload();
	}

	public void showError(string message) => new Alert("Couldn't Update Introduction".localized, message).addAction("OK".localized, Alert.ActionStyle.@default).present(this);

	/// <summary>
	/// Any mode other than inherit or custom is shown as "Off".
	/// </summary>
	string value(IntroductionMode mode)
	{
		switch (mode)
		{
			case IntroductionMode.inherit: return "Use Default".localized;
			case IntroductionMode.custom: return "Custom".localized;
			default: return "Off".localized;
		}
	}

	void pausePlayback()
	{
		// Only cells at visible index paths are checked and paused.
		foreach (var cell in tableView.visibleIndexPaths.Select(tableView.cellForRow).OfType<IntroductionPlayerCell>())
			cell.pausePlayback();
	}

	/// <summary>
	/// The switch row exists only when a default recording exists.
	/// </summary>
	int togglesRows => defaultRecording == null ? 0 : 1;

	string footerNote => "Your default recording plays for every caller. Add exceptions below for people who should hear a different recording or none at all.".localized;

	public override void setupSubviews()
	{
		base.setupSubviews();
		controller.vc = this;
		title = "Introduce Mitra".localized;
		tableView.rowHeight = Units.s(42);
		tableView.separatorColor = Theme.textSubtle.alpha(0.16);
		// Both flows call reload for as long as scope lives.
		Observers.user.userFlow.sink(scope, _ => reload());
		Observers.contacts.contactGroupsFlow.sink(scope, _ => reload());
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		reload();
	}

	public override int numberOfSections(AETableView tableView) => 2;

	/// <summary>
	/// For example, three override groups give five rows in section 1: Unknown Callers, the three
	/// groups and Add Contact.
	/// </summary>
	public override int numberOfRows(AETableView tableView, int section) => section == 0
		? togglesRows + recordingRows.Count
		: overrideGroups.Count + 2;

	public override UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		if (indexPath.section == 0)
		{
			if (indexPath.row < togglesRows)
			{
				var toggle = tableView.dequeue("switch", () => new IntroductionSwitchCell());
				toggle.load("Play Introduction".localized, Observers.user.introduce_daltalia);
				toggle.onToggled = on => controller.onDefaultToggled(on);
				return toggle;
			}

			// Subtracts the switch row; with a recording present, row 1 maps to recordingRows[0].
			switch (recordingRows[indexPath.row - togglesRows])
			{
				// A transcript row without text or a player row without a recording falls through
				// to the default Record Introduction cell.
				case IntroductionRecordingRow.Transcript { text: not null } transcript:
					var transcriptCell = tableView.dequeue("transcript", () => new IntroductionTranscriptCell());
					transcriptCell.load(transcript.text);
					return transcriptCell;
				case IntroductionRecordingRow.Player { recording: not null } player:
					var playerCell = tableView.dequeue("player", () => new IntroductionPlayerCell());
					playerCell.load(player.recording);
					// The handlers are reassigned on every dequeue so a recycled cell acts for the
					// current recording.
					playerCell.onReplace = () =>
					{
						pausePlayback();
						controller.onDefaultRecordTapped();
					};
					playerCell.onDelete = () =>
					{
						pausePlayback();
						controller.onDeleteDefaultTapped();
					};
					return playerCell;
				default:
					var recordRecordingCell = tableView.dequeue("action", () => new IntroductionActionCell());
					recordRecordingCell.load("Record Introduction".localized);
					return recordRecordingCell;
			}
		}

		if (indexPath.row == 0)
		{
			var cell = tableView.dequeue("value", () => new IntroductionValueCell());
			// When the user has no unknown-caller data, the mode falls back to the enum's zero
			// value.
			var mode = Observers.user.unknown_introduction?.introductionMode ?? 0;
			cell.load("Unknown Callers".localized, value(mode), "Contact");
			return cell;
		}

		// The last row, at index Count + 1, is Add Contact.
		if (indexPath.row == overrideGroups.Count + 1)
		{
			var addCell = tableView.dequeue("value", () => new IntroductionValueCell());
			addCell.load("Add Contact".localized, "", icon: "AddPerson");
			return addCell;
		}

		var group = overrideGroups[indexPath.row - 1];
		var groupMode = group.introduction?.introductionMode ?? 0;
		var contactCell = tableView.dequeue("contact", () => new IntroductionContactCell());
		contactCell.load(group, value(groupMode));
		return contactCell;
	}

	public override UIElement? viewForHeader(AETableView tableView, int section) =>
		section == 1 ? new IntroductionExceptionsHeader() : null;

	public override double heightForHeader(AETableView tableView, int section) => section == 1 ? Units.s(30) : Units.s(16);

	public override UIElement? viewForFooter(AETableView tableView, int section) => section == 0
		? new SettingsSectionFooterView(footerNote, tableView)
		: null;

	public override double heightForFooter(AETableView tableView, int section) => section == 0
		? SettingsSectionFooterView.height(footerNote, tableView)
		: Units.s(16);

	public override double heightForRow(AETableView tableView, IndexPath indexPath)
	{
		if (indexPath.section == 0)
		{
			if (indexPath.row < togglesRows) return Units.s(42);

			switch (recordingRows[indexPath.row - togglesRows])
			{
				case IntroductionRecordingRow.Transcript { text: not null } transcript:
					// The transcript height depends on its text wrapped to the card width, which
					// is the table width minus the inset on both sides.
					return IntroductionTranscriptCell.height(transcript.text, tableView.width - 2 * tableView.cardInset);
				case IntroductionRecordingRow.Player:
					return Units.s(56);
			}

			return Units.s(42);
		}

		// Rows 1 through Count are contact rows.
		if (indexPath.row > 0 && indexPath.row <= overrideGroups.Count) return Units.s(56);
		return Units.s(42);
	}

	public override void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		if (indexPath.section == 0)
		{
			// In section 0 only Record rows act on a tap; switch, player and transcript rows do
			// nothing.
			if (indexPath.row >= togglesRows && recordingRows[indexPath.row - togglesRows] is IntroductionRecordingRow.Record)
			{
				pausePlayback();
				controller.onDefaultRecordTapped();
			}
			return;
		}

		// Row 0 opens Unknown Callers, the last row opens the contact picker, and the rows in
		// between open overrideGroups[row - 1].
		if (indexPath.row == 0) controller.openUnknownCallers();
		else if (indexPath.row == overrideGroups.Count + 1) controller.openContactPicker();
		else controller.open(overrideGroups[indexPath.row - 1]);
	}

	public override bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
	{
		// Only contact rows get the menu; the Unknown Callers and Add Contact rows are excluded.
		if (indexPath.section != 1 || indexPath.row == 0 || indexPath.row > overrideGroups.Count)
			return false;

		var group = overrideGroups[indexPath.row - 1];
		// The completion is ignored because reset removes the row itself.
		new Menu().add("Use Default".localized, () => controller.reset(group, _ => { }), "\uE7A7").present(cell);
		return true;
	}
}

/// <summary>
/// Header for section 1 of the introduction table.
/// </summary>
class IntroductionExceptionsHeader : AEView
{
	public IntroductionExceptionsHeader()
	{
		label = new Label { text = "Exceptions".localized };
		this.addSubview(label);
	}

	readonly Label label;

	public override void layoutSubviews()
	{
		// The font is 14 times Units.S, recomputed on each layout; the label leaves Units.s(48)
		// free on the right.
		label.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textBold);
		label.topLeft(ScreenSettings.rowInset, Units.s(6), this.width - ScreenSettings.rowInset - Units.s(48), Units.s(18));
	}
}
