using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

/// The screen for adding a connector by its MCP server address: name and URL fields, the server checks' results once they run, and the manual credential fields — an access token, or a client ID and secret when the server's sign-in needs them — for a server that isn't MCP. Save hands the draft to [AddMcpController]; when the checks report a problem, the button offers to continue anyway instead.
public class AddMcpViewController : SettingsTableViewController {
	private enum Field {
		name,
		url,
		token,
		clientId,
		clientSecret
	}

	private enum Section {
		name,
		url,
		checks,
		manual
	}

	public readonly AddMcpController controller = new AddMcpController();

	// the fields' text, kept here since the checks' reloads rebuild the cells
	public string draftName { get; private set; } = "";
	public string draftUrl { get; private set; } = "";
	private string draftToken = "";
	private string draftClientId = "";
	private string draftClientSecret = "";
	private bool revealed;
	private readonly BarButtonItem saveButton = new BarButtonItem(null, null, null, style: BarButtonItem.Style.done);

	/// The checks' results; null before they have answered.
	public McpProbe probe { get; private set; }
	/// Whether the server isn't MCP, which shows the manual setup section.
	public bool manual { get; private set; }
	public Action<ConnectorCatalogItem> onSaved;

	/// Whether a save is underway: the spinner replaces the bar button and the table takes no touches.
	private bool busy;
	private bool checking;
	private readonly SpinnerView busySpinner = new SpinnerView(SpinnerView.Size.small);

	/// <summary>
	/// Worked out again on every call, so section indexes change as checks start and answer.
	/// </summary>
	private List<Section> sections {
		get {
			var result = new List<Section>() { Section.name, Section.url };
			// the checks show once a check has started; the manual section only for a server that isn't MCP
			if (checking || probe != null) {
				result.Add(Section.checks);
			}
			if (manual) {
				result.Add(Section.manual);
			}
			return result;
		}
	}

	// a client ID and secret when the server's sign-in needs one, otherwise an access token
	private bool asksClientId => probe?.signsIn == true && probe.needsClientId;
	private List<Field> manualFields => asksClientId ? new List<Field>() { Field.clientId, Field.clientSecret } : new List<Field>() { Field.token };

	/// <summary>
	/// Continue anyway replaces Save only on an MCP path; once manual setup shows, the problem is
	/// just a note and Save comes back.
	/// </summary>
	private bool offersContinueAnyway => probe?.problem != null && !manual;

	/// Save needs a name of at most 64 characters, an HTTPS address, a client ID when one is asked for, and no save or check underway.
	private bool canSave {
		get {
			var name = draftName.Trim();
			var url = draftUrl.Trim();
			var wholeAddress = url.ToLowerInvariant().StartsWith("https://", StringComparison.Ordinal);
			// The client secret is not required; only the client ID must be non-blank.
			var leadOK = !asksClientId || draftClientId.Trim().Length > 0;
			return !busy && !checking && name.Length > 0 && name.Length <= 64 && wholeAddress && leadOK;
		}
	}

	public AddMcpViewController() : base(true) {}

	public void setBusy(bool busy) {
		this.busy = busy;
		refreshButton();
	}

	/// A check has started: earlier results and the manual section are cleared until it answers.
	public void showChecking() {
		this.checking = true;
		this.probe = null;
		this.manual = false;
		reloadChecks();
	}

	public void show(McpProbe probe) {
		this.checking = false;
		this.probe = probe;
		reloadChecks();
	}

	/// The server isn't MCP: the manual setup section is offered.
	public void showManual() {
		this.manual = true;
		reloadChecks();
	}

	public void clearChecks() {
		this.checking = false;
		this.probe = null;
		this.manual = false;
		reloadChecks();
	}

	public void showError(string message) {
		AlertErrors.present(this, StringAcheron.localized("Couldn’t add connector"), ConnectorErrorCopy.message(message));
	}

	// a reload rebuilds the name and URL cells, so the one being typed in gets its focus back afterwards
	private void reloadChecks() {
		IndexPath? editing = null;
		for (var section = 0; section < 2; section++) {
			if (tableView.cellForRow(new IndexPath(section, 0)) is VaultFieldCell fieldCell && fieldCell.isEditing) {
				editing = new IndexPath(section, 0);
			}
		}
		tableView.reloadData();
		if (editing is {} path) {
			// Focus is given back on the next main-queue turn, after the reload has built the new
			// cells.
			DispatchQueue.main.@async(() => (tableView.cellForRow(path) as VaultFieldCell)?.beginEditing());
		}
		refreshButton();
	}

	public override void setupSubviews() {
		base.setupSubviews();
		controller.vc = this;
		title = StringAcheron.localized("Add Connector");
		tableView.rowHeight = Units.s(46);
		tableView.separatorColor = Theme.separator;
		saveButton.action = () => saveTapped();
		busySpinner.isHidden = true;
		view.addSubview(busySpinner);
		refreshButton();
	}

	public override void colorSubviews() {
		base.colorSubviews();
		busySpinner.color = Theme.textSubtle;
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		busySpinner.topRight(dx: -Units.s(20), dy: safeAreaInsets.top + Units.s(10), width: Units.s(20), height: Units.s(20));
		view.bringSubviewToFront(busySpinner);
	}

	public override double heightForRow(AETableView tableView, IndexPath indexPath) => sections[indexPath.section] == Section.checks ? Units.s(50) : Units.s(46);

	public override bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;

	public override string titleForHeader(AETableView tableView, int section) => sections[section] switch {
		Section.checks => checksHeader,
		Section.manual => StringAcheron.localized("Manual setup"),
		_ => null
	};

	/// The checks' problem is the checks section's footer; the other sections show their own notes.
	public override UIElement viewForFooter(AETableView tableView, int section) {
		if (sections[section] == Section.checks) {
			return problemNote == null ? null : new McpProblemView(problemNote, SettingsSectionFooterView.width(tableView));
		}
		var note = footerNote(sections[section]);
		return note == null ? null : new SettingsSectionFooterView(note, tableView);
	}

	public override double heightForFooter(AETableView tableView, int section) {
		if (sections[section] == Section.checks) {
			return problemNote == null ? Units.s(12) : McpProblemView.heightFor(problemNote, SettingsSectionFooterView.width(tableView));
		}
		var note = footerNote(sections[section]);
		return note == null ? Units.s(12) : SettingsSectionFooterView.height(note, tableView);
	}

	public override int numberOfSections(AETableView tableView) => sections.Count;

	public override int numberOfRows(AETableView tableView, int section) => sections[section] switch {
		Section.checks => checkTitles.Length,
		Section.manual => manualFields.Count,
		_ => 1
	};

	public override UIElement cell(AETableView tableView, IndexPath indexPath) {
		if (sections[indexPath.section] == Section.checks) {
			// probe.steps is indexed by row, so it needs at least as many entries as checkTitles.
			var checkCell = tableView.dequeue<McpCheckCell>("check", () => new McpCheckCell());
			checkCell.load(
				StringAcheron.localized(checkTitles[indexPath.row]), probe != null ? McpCopy.localized(probe.steps[indexPath.row].detail) : "", checkState(indexPath.row)
			);
			return checkCell;
		}
		var field = this.field(indexPath);
		// The reuse identifier includes the field, so a cell is never reused for a different
		// field.
		var cell = tableView.dequeue<VaultFieldCell>("field" + field, () => new VaultFieldCell());
		var secret = field == Field.token || field == Field.clientSecret;
		cell.load(placeholder(field), value(field), secret && !revealed, secret, TextField.KeyboardType.@default, null, false, field == Field.name, null);
		// Text is saved into the draft on every change, so a reload can restore it.
		cell.onChanged = (text) => setValue(field, text);
		// Reveal is shared by all secret fields; every row that was loaded with this indexPath
		// reloads itself, which shows or hides the token or secret.
		cell.onToggleReveal = () => {
			revealed = !revealed;
			tableView.reloadRows([indexPath]);
		};
		return cell;
	}

	private Field field(IndexPath indexPath) => sections[indexPath.section] switch {
		Section.name => Field.name,
		Section.url => Field.url,
		_ => manualFields[indexPath.row]
	};

	private static string placeholder(Field field) => field switch {
		Field.name => StringAcheron.localized("Name"),
		Field.url => StringAcheron.localized("MCP server URL"),
		Field.token => StringAcheron.localized("Access token"),
		Field.clientId => StringAcheron.localized("Client ID"),
		_ => StringAcheron.localized("Client secret")
	};

	private string value(Field field) => field switch {
		Field.name => draftName,
		Field.url => draftUrl,
		Field.token => draftToken,
		Field.clientId => draftClientId,
		_ => draftClientSecret
	};

	/// Editing the address clears the checks, whose verdict was for the earlier text.
	private void setValue(Field field, string text) {
		switch (field) {
		case Field.name:
			draftName = text;
			break;
		case Field.url:
			draftUrl = text;
			// Clearing happens only once a result is in; typing while a check runs doesn't cancel
			// it.
			if (probe != null) {
				// Clearing also removes the manual section and resets the button from Continue
				// anyway back to Save.
				clearChecks();
			}
			break;
		case Field.token:
			draftToken = text;
			break;
		case Field.clientId:
			draftClientId = text;
			break;
		default:
			draftClientSecret = text;
			break;
		}
		refreshButton();
	}

	/// <summary>
	/// "Checked the server" means results came back with a problem.
	/// </summary>
	private string checksHeader => checking || probe == null ? StringAcheron.localized("Checking the server…") : (probe.problem == null ? StringAcheron.localized("Ready to connect") : StringAcheron.localized("Checked the server"));

	/// The checks' outstanding problem, worded for a manual or an MCP setup.
	private string problemNote => probe?.problem is {} problem ? McpCopy.problem(problem, manual) : null;

	/// The checks' titles, one row each.
	private static readonly string[] checkTitles = { "Connecting to the server", "Looking up sign-in settings", "Checking the sign-in provider" };

	private string footerNote(Section section) => section switch {
		Section.name => StringAcheron.localized("Shown in the connectors list."),
		Section.url =>
			StringAcheron.localized("The HTTPS address where the server accepts MCP requests, for example https://mcp.example.com/mcp.")
			+ "\n\n" +
			StringAcheron.localized("Only use connectors from developers you trust. Daltalia doesn’t control which tools a server offers and can’t verify that they work as intended or won’t change."),
		Section.manual => asksClientId
			? StringAcheron.format(StringAcheron.localized("Enter the client ID from the server’s developer. Its redirect URL must be %@."), Config.accountServiceURLString + "/connectors/mcp/callback")
			: StringAcheron.localized("If the server gave you an access token, Daltalia sends it with every request. Leave it empty if the server needs none."),
			_ => null
	};

	private McpCheckCell.State checkState(int index) {
		if (this.probe is {} probe) {
			return McpCheckCell.State.done(probe.steps[index].status);
		}
		// no results yet: the first check runs, the others wait
		return index == 0 ? McpCheckCell.State.running : McpCheckCell.State.waiting;
	}

	// while a save or the checks run, the spinner stands in for the bar button, and a save also makes the table untouchable; with a problem reported and no manual setup, the button offers to continue anyway
	private void refreshButton() {
		var waiting = busy || checking;
		// Only a save locks the table, so the fields can still be edited while checks run.
		tableView.isUserInteractionEnabled = !busy;
		busySpinner.isHidden = !waiting;
		if (waiting) {
			busySpinner.startAnimating();
		} else {
			busySpinner.stopAnimating();
		}
		saveButton.title = offersContinueAnyway ? StringAcheron.localized("Continue anyway") : StringAcheron.localized("Save");
		// Continue anyway is always enabled, even when the name or address wouldn't pass canSave.
		saveButton.isEnabled = offersContinueAnyway || canSave;
		// Removing the button while waiting also stops a second tap on Save or Continue anyway.
		navigationItem.rightBarButtonItem = waiting ? null : saveButton;
	}

	private void saveTapped() {
		if (offersContinueAnyway) {
			controller.continueAnyway();
			return;
		}
		// The token is sent only in manual setup without a client ID, and the client ID and secret
		// only when asked for; anything else is sent as an empty string.
		controller.save(draftName.Trim(), draftUrl.Trim(), manual && !asksClientId ? draftToken.Trim() : "", asksClientId ? draftClientId.Trim() : "", asksClientId ? draftClientSecret.Trim() : "");
	}
}
