/*
 * Extends the introduction settings table with call settings. The first two sections come from the
 * base class, and each entry of callItems adds one more single-row section whose footer is the
 * matching entry of notes. Section s (s ≥ 2) maps to callItems[s - 2] and notes[s - 2], so both
 * arrays must keep the same order and length. The hold-music and background-audio rows show a
 * summary of the user's current choice and open a picker through callsController when tapped. The
 * other four rows are switches that read the current user flags and forward changes to
 * callsController.
 */
using Acheron;
using Microsoft.UI.Xaml;


namespace IxvoTia;

public class CallsViewController : IntroduceMitraViewController
{
	/// <summary>
	/// Receives every switch change and audio-picker request from this table; setupSubviews gives
	/// it a back-reference to this view controller.
	/// </summary>
	readonly CallsController callsController = new();
	/// <summary>
	/// A computed property, so the localized strings are rebuilt on every access; entry i is the
	/// footer note for callItems[i].
	/// </summary>
	string[] notes => ["Have Mitra record all calls. By default, Mitra will inform the other party that the call is being recorded.".localized, "Have Mitra leave a voicemail whenever someone doesn't answer.".localized, "Have Mitra call you directly for emergencies, important decisions, or urgent tasks.".localized, "When Mitra looks something up during a call, the caller hears quiet keyboard typing, so they know Mitra is still working.".localized, "Plays while Mitra has someone on hold.".localized, "Background audio track behind Mitra’s voice during calls.".localized];
	readonly SettingsItem[] callItems = [SettingsItem.caRecordings, SettingsItem.caVoicemail, SettingsItem.caCallbacks, SettingsItem.caTyping, SettingsItem.caHoldMusic, SettingsItem.caBackgroundAudio];

	/// <summary>
	/// Public wrapper around the inherited reload, which rebuilds the override list and reloads the
	/// table unless a row removal is in progress.
	/// </summary>
	public void reloadTable() {
		reload();
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		callsController.vc = this;
		title = "Call Settings".localized;
	}
	public override int numberOfSections(AETableView tableView)
	{
		// Two base sections plus one per call item, so 2 + 6 = 8 sections.
		return 2 + callItems.Length;
	}
	public override int numberOfRows(AETableView tableView, int section)
	{
		// Each call setting has a section of its own so that its note can sit in that section's
		// footer.
		if (section >= 2)
			return 1;

		return base.numberOfRows(tableView, section);
	}
	public override UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		if (indexPath.section < 2)
			return base.cell(tableView, indexPath);

		// For example, section 5 gives callItems[3], the typing-sound item.
		var item = callItems[indexPath.section - 2];
		// The audio rows use their own reuse identifier, so a recycled cell is always a
		// CallAudioSettingsCell, whose secondaryText shows the current choice.
		if (item is SettingsItem.CaHoldMusic || item is SettingsItem.CaBackgroundAudio)
		{
			var cell = tableView.dequeue("callAudio", () => new CallAudioSettingsCell());
			cell.load(item);
			return cell;
		}

		var settingCell = tableView.dequeue("callSetting", () => new SettingsCell());
		settingCell.load(item);

		// The audio items have already returned, so the default branch handles only caCallbacks.
		// The switch state is set from current user data before onToggled is reassigned, so a
		// recycled cell forwards changes to the right handler.
		switch (item)
		{
			case SettingsItem.CaRecordings _: settingCell.toggle.isOn = Observers.user.recording_enabled;
				settingCell.onToggled = on => callsController.onRecordingsToggled(on);
				break;
			case SettingsItem.CaVoicemail _: settingCell.toggle.isOn = Observers.user.voicemail_enabled;
				settingCell.onToggled = on => callsController.onVoicemailToggled(on);
				break;
			case SettingsItem.CaTyping _: settingCell.toggle.isOn = Observers.user.typing_sound;
				settingCell.onToggled = on => callsController.onTypingToggled(on);
				break;
			default: settingCell.toggle.isOn = Observers.user.callbacks_enabled;
				settingCell.onToggled = on => callsController.onCallbacksToggled(on);
				break;
		}

		return settingCell;
	}
	public override double heightForRow(AETableView tableView, IndexPath indexPath) => indexPath.section >= 2 ? Units.s(42) : base.heightForRow(tableView, indexPath);

	public override UIElement viewForHeader(AETableView tableView, int section)
	{
		switch (section)
		{
			case 0: return new DesktopSettingsSectionHeader { label = { text = "Introduce Mitra".localized } };
			case 1: return base.viewForHeader(tableView, section);
		}

		// Call sections have no header view; heightForHeader still reserves a small gap for them.
		return null;
	}

	public override double heightForHeader(AETableView tableView, int section)
	{
		switch (section)
		{
			case 0: return Units.s(36);
			case 1: return Units.s(30);
		}

		return Units.s(12);
	}
	public override UIElement viewForFooter(AETableView tableView, int section)
	{
		if (section >= 2)
			return new SettingsSectionFooterView(notes[section - 2], tableView);

		return base.viewForFooter(tableView, section);
	}
	public override double heightForFooter(AETableView tableView, int section)
	{
		// The height is measured from the same note text that viewForFooter displays, so the
		// footer fits its text.
		if (section >= 2)
			return SettingsSectionFooterView.height(notes[section - 2], tableView);

		return base.heightForFooter(tableView, section);
	}
	/// <summary>
	/// Switch rows cannot be selected; only the two audio rows react to a tap.
	/// </summary>
	public override bool canSelectRow(AETableView tableView, IndexPath indexPath) =>
		indexPath.section < 2 || callItems[indexPath.section - 2] is SettingsItem.CaHoldMusic or SettingsItem.CaBackgroundAudio;

	public override void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		if (indexPath.section < 2)
		{
			base.didSelectRow(tableView, indexPath);
			return;
		}

		var item = callItems[indexPath.section - 2];
		switch (item)
		{
			case SettingsItem.CaHoldMusic: callsController.open(CallAudioKind.hold); break;
			case SettingsItem.CaBackgroundAudio: callsController.open(CallAudioKind.background); break;
		}
	}

	public override bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
	{
		// Call rows get no long-press menu.
		if (indexPath.section >= 2)
			return false;

		return base.longPressRow(tableView, indexPath, cell);
	}
}

/// <summary>
/// Cell for the audio rows. When the user has no stored choice (null), the summary falls back to
/// CallAudioChoice.builtIn.
/// </summary>
class CallAudioSettingsCell : SettingsCell
{
	public override string? secondaryText(SettingsItem item)
	{
		return item switch
		{
			SettingsItem.CaHoldMusic => CallAudioChoice.summary(Observers.user.hold_music ?? CallAudioChoice.builtIn),
			SettingsItem.CaBackgroundAudio => CallAudioChoice.summary(Observers.user.background_audio ?? CallAudioChoice.builtIn),
			_ => null,
		};
	}
}
