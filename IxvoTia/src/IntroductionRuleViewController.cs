/*
 * Models whose introduction rule is being edited and shows that rule as a settings table.
 * IntroductionAudience is either unknown callers or a contact group, and it resolves the scope,
 * title and current preference from observed data. IntroductionRuleViewController lists three
 * modes, plus a section of recording rows when the mode is custom. Taps go to its
 * IntroductionRuleController, which writes the data and calls back reload or showError. The table
 * reloads on user changes, on contact-group changes and on each appearance.
 */
namespace IxvoTia;

using System.Linq;
using System.Collections.Generic;
using Acheron;
using Microsoft.UI.Xaml;

public abstract record IntroductionAudience {
    public static IntroductionAudience contact(ContactGroup group) => new Contact(group);
    public sealed record UnknownCallers : IntroductionAudience;
    public sealed record Contact(ContactGroup group) : IntroductionAudience;

    /// <summary>
    /// The contact scope uses the primary contact id of the group captured when the audience was
    /// made.
    /// </summary>
    public IntroductionScope scope => this is Contact contact
        ? IntroductionScope.contact(contact.group.primaryContact.raw.id)
        : IntroductionScope.unknownCallers;

    public static readonly IntroductionAudience unknownCallers = new UnknownCallers();

    public string title => this is Contact contact ? contact.group.displayName : "Unknown Callers".localized;
    public ContactGroup? resolvedContactGroup {
        get {
            if (this is not Contact contact) return null;
            // The captured group may be stale after contacts reload, so this looks up the current
            // group sharing any contact id with it. When none matches, it falls back to the
            // captured group.
            var contactIds = contact.group.contacts.Select(contact => contact.raw.id).ToHashSet();
            return Observers.contacts.contactGroups.FirstOrDefault(group => group.contacts.Any(contact => contactIds.Contains(contact.raw.id)))
                ?? contact.group;
        }
    }

    /// <summary>
    /// Contacts read the resolved group's introduction; unknown callers read the user's
    /// unknown_introduction.
    /// </summary>
    public IntroductionPreferenceStruct? preference => this switch {
        Contact => resolvedContactGroup?.introduction,
        _ => Observers.user.unknown_introduction,
    };
}
public class IntroductionRuleViewController : SettingsTableViewController {
    public readonly IntroductionAudience audience;
    public readonly IntroductionRuleController controller;
    public override bool showsFringeOnTabSwitch => true;

    /// <summary>
    /// With no preference the screen shows inherit as selected.
    /// </summary>
    IntroductionMode mode => audience.preference?.introductionMode ?? IntroductionMode.inherit;
    IntroductionRecordingValue? recording => audience.preference?.recordingValue;
    /// <summary>
    /// Recomputed on every access from the current recording, so row counts and cells follow the
    /// latest preference without caching.
    /// </summary>
    List<IntroductionRecordingRow> recordingRows => IntroductionRecordingRow.rows(recording);

    /// <summary>
    /// Stops audio in visible player cells before the recorder opens or the delete sheet appears.
    /// </summary>
    void pausePlayback() {
        foreach (var cell in tableView.visibleIndexPaths.Select(tableView.cellForRow).OfType<IntroductionPlayerCell>())
            cell.pausePlayback();
    }

    public IntroductionRuleViewController(IntroductionAudience audience) : base(true) {
        this.audience = audience;
        controller = new(audience);
    }

    public void reload() {
        tableView.reloadData();
    }

    public void showError(string message) {
        new Alert(
            title: "Couldn't Update Introduction".localized,
            message: message,
            style: Alert.Style.alert)
          .addAction("OK".localized)
          .present(this);
    }

    public override void setupSubviews() {
        base.setupSubviews();
        // This is the back-reference the controller uses to reload this table, present alerts and
        // push the recorder; until it is set, those controller calls do nothing.
        controller.vc = this;
        title = audience.title;
        tableView.separatorColor = Theme.textSubtle.alpha(0.16);
        Observers.user.userFlow.sink(scope, _ => reload());
        Observers.contacts.contactGroupsFlow.sink(scope, _ => reload());
    }

    public override void viewWillAppear(bool animated) {
        base.viewWillAppear(animated);
        reload();
    }

    /// <summary>
    /// The recording section exists only while the mode is custom.
    /// </summary>
    public override int numberOfSections(AETableView tableView) => mode == IntroductionMode.custom ? 2 : 1;
    public override int numberOfRows(AETableView tableView, int section) =>
        section == 0 ? 3 : recordingRows.Count;

    public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath) {
        if (indexPath.section == 1) {
            // Only a transcript with text and a player with a recording get their own cells; any
            // other row, including a transcript without text, shows the record action.
            switch (recordingRows[indexPath.row]) {
                case IntroductionRecordingRow.Transcript transcript when transcript.text is { } text:
                    var transcriptCell = tableView.dequeue("transcript", () => new IntroductionTranscriptCell());
                    transcriptCell.load(text);
                    return transcriptCell;
                case IntroductionRecordingRow.Player { recording: { } value }:
                    var playerCell = tableView.dequeue("player", () => new IntroductionPlayerCell());
                    playerCell.load(value);
                    playerCell.onReplace = () => {
                        pausePlayback();
                        controller.openRecorder();
                    };
                    playerCell.onDelete = () => {
                        pausePlayback();
                        controller.confirmDeleteRecording();
                    };
                    return playerCell;
                default:
                    var actionCell = tableView.dequeue("action", () => new IntroductionActionCell());
                    actionCell.load("Record Introduction".localized);
                    return actionCell;
            }
        }
        // The Use Default subtitle says on only when the default is enabled and the stored default
        // recording parses to a value.
        var hasDefault = Observers.user.introduce_daltalia
            && IntroductionRecordingValue.from(Observers.user.intro_recording) != null;
        // The row order inherit, custom, off must match the modes array in didSelectRow.
        var (optionMode, title, subtitle) = indexPath.row switch {
            0 => (IntroductionMode.inherit, "Use Default".localized, (hasDefault ? "Your default is currently on." : "Your default is currently off.").localized),
            1 => (IntroductionMode.custom, "Custom Recording".localized, (audience is IntroductionAudience.UnknownCallers
                ? "Play a separate introduction for unknown callers."
                : "Play a separate introduction for this caller.").localized),
            _ => (IntroductionMode.off, "Off".localized, (audience is IntroductionAudience.UnknownCallers
                ? "Never play an introduction for unknown callers."
                : "Never play an introduction for this caller.").localized),
        };
        var optionCell = tableView.dequeue("option", () => new IntroductionOptionCell());
        optionCell.load(title, subtitle, mode == optionMode);
        return optionCell;
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath) {
        if (indexPath.section == 0) return Units.s(62);
        // The cases mirror cell(). A transcript is measured from its text at the table width minus
        // both card insets; for example, a 400-wide table with a cardInset of 16 measures at 368.
        return recordingRows[indexPath.row] switch {
            IntroductionRecordingRow.Transcript { text: { } text } => IntroductionTranscriptCell.height(
                text,
                tableView.width - 2 * tableView.cardInset
            ),
            IntroductionRecordingRow.Player => Units.s(70),
            _ => Units.s(52)
        };
    }

    public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
        if (indexPath.section == 0) {
            // This is the same order as the option rows built in cell().
            IntroductionMode[] modes = [IntroductionMode.inherit, IntroductionMode.custom, IntroductionMode.off];
            controller.select(modes[indexPath.row]);
        } else if (recordingRows[indexPath.row] is IntroductionRecordingRow.Record) {
            pausePlayback();
            controller.openRecorder();
        }
    }
}
