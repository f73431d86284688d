/*
 * Edits one inbound call rule for a contact as a settings table, working on a ContactRuleDraft
 * copied from the road at the given index or started fresh. Which sections and rows exist is read
 * from the draft each time, so toggling Block or All day, or choosing a transfer contact, reloads
 * the table and changes its shape. Row taps, toggles and the two time pickers write straight into
 * the draft. Nothing leaves the screen until Save or Delete builds a new copy of the whole road
 * list and passes it to commit. While that callback is outstanding, the saving flag swaps the Save
 * button for a spinner and locks the table, and the reply either pops the screen or shows an
 * alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Acheron;
using IndexPath = Acheron.IndexPath;

#nullable enable

namespace IxvoTia
{

    /// <summary>
    /// One inbound rule sheet for a contact. Pushed with the road list and the
    /// row's index, it hands back the rebuilt list through `commit`. A null index
    /// means a new rule.
    /// </summary>
    public class ContactRuleEditorViewController : SettingsTableViewController
    {
        /// Hands back the rebuilt list; the closure calls the editor back with
        /// whether the server accepted it, and the editor pops or shows an error.
        public Action<List<InboundRoadStruct>, Action<bool>>? commit;



        /// <summary>
        /// The time window's pickers, shown in the From and To rows.
        /// </summary>
        private readonly TimePicker startPicker = new();
        private readonly TimePicker endPicker = new();

        /// <summary>
        /// The contact's display name, used only in the block section's header.
        /// </summary>
        private readonly string personName;
        /// <summary>
        /// The contact's own group, passed as the exclusion to the transfer contact picker so it
        /// can't be chosen as the transfer target.
        /// </summary>
        private readonly string personGroupId;
        /// <summary>
        /// The caller's full list of roads. Saves and deletes work on a ToList copy, so this list
        /// keeps its contents if a save is rejected.
        /// </summary>
        private readonly List<InboundRoadStruct> roads;
        /// <summary>
        /// Position in roads of the rule being edited, or null for a new rule. It decides the
        /// title, whether the Delete section appears, and whether Save replaces an entry or appends
        /// one.
        /// </summary>
        private readonly int? editingIndex;
        /// <summary>
        /// The working copy that every row reads and writes; it only reaches the server as part of
        /// the list handed to commit.
        /// </summary>
        private readonly ContactRuleDraft draft;

        public ContactRuleEditorViewController(
            string personName, string personGroupId, List<InboundRoadStruct> roads, int? editing) : base(true)
        {
            this.personName = personName;
            this.personGroupId = personGroupId;
            this.roads = roads;
            editingIndex = editing;
            // For an edit, index must be a valid position in roads. The draft starts from that
            // road's values, otherwise from ContactRuleDraft's own defaults.
            draft = editing is { } index ? new ContactRuleDraft(roads[index]) : new ContactRuleDraft();

            // A road can name an assistant that has since been deleted — the menu
            // would then have no row to put the tick on, and saving would send a dead id back.
            if (draft.assistantId is { } id && !liveAssistants.Any(assistant => assistant.id == id))
                draft.assistantId = null;
        }



        /// <summary>
        /// Rebuilt from Observers on every access, keeping only assistants that are neither
        /// archived nor deleted. The answer section maps row n to element n − 1, because row 0 is
        /// the receptionist.
        /// </summary>
        private static List<Assistant> liveAssistants =>
            Observers.assistants.assistants.Where(assistant => !assistant.archived && !assistant.deleted).ToList();

        /// <summary>
        /// Declaration order is not display order; the sections property builds the list actually
        /// shown.
        /// </summary>
        private enum Section
        {
            days, time, block, answer, transfer, mitra, recording, typing, hold, background, voicemail, callbacks, delete
        }

        /// A blocked caller is never answered, so only the messaging choice stays
        /// next to the block switch; Delete only exists for a rule that's already saved.
        private List<Section> sections
        {
            get
            {
                // Worked count: an unblocked rule being edited gives 3 + 9 + 1 = 13 sections, and
                // a blocked new rule gives 3 + 1 = 4. Because indexes shift with draft.blocked,
                // every table callback maps a section index through this list instead of casting
                // it to Section.
                var list = new List<Section> { Section.days, Section.time, Section.block };
                list.AddRange(draft.blocked
                    ? new[] { Section.mitra }
                    : new[] { Section.answer, Section.transfer, Section.mitra, Section.recording, Section.typing, Section.hold, Section.background, Section.voicemail, Section.callbacks });
                if (editingIndex is not null)
                    list.Add(Section.delete);
                return list;
            }
        }



        /// <summary>
        /// One editable row of the draft's inbound road.
        /// </summary>
        internal class RuleEditorCell : DMTableViewCell
        {
            /// <summary>
            /// A reused cell keeps these two controls for its whole life; load only changes their
            /// content and visibility.
            /// </summary>
            private readonly Label titleLabel = new(null, null);
            private readonly DaltaliaSwitch toggle = new();
            private Action<bool>? onToggled;

            private UIElement? trailing;
            private bool destructive;

            /// Whether to render the title in the theme accent.
            private bool accent;

            /// <summary>
            /// The switch's handler forwards to whichever onToggled the latest load stored, so a
            /// reused cell never calls back into an earlier row's closure.
            /// </summary>
            public RuleEditorCell() : base()
            {
                ViewAcheron.addSubview(this, titleLabel);

                toggle.onTintColor = ColorMitra.mitraSwitch;
                toggle.thumbTintColor = ColorAcheron.white;
                toggle.onValueChanged = on => onToggled?.Invoke(on);
                ViewAcheron.addSubview(this, toggle);
            }



            /// <summary>
            /// Every property is set on each call, including hiding the switch and swapping the
            /// trailing view. Dequeued cells move between rows and would otherwise keep another
            /// row's switch, picker or red title.
            /// </summary>
            public void load(string title, bool? toggle = null, Action<bool>? onToggled = null, UIElement? trailing = null, bool destructive = false, bool accent = false)
            {
                titleLabel.text = title;
                this.destructive = destructive;
                this.accent = accent;
                this.toggle.isHidden = toggle is null;
                // The switch state is only updated when a value is passed; a hidden switch keeps
                // whatever it last showed.
                if (toggle is { } on)
                    this.toggle.setOn(on, animated: false);
                this.onToggled = onToggled;

                // Loading the same trailing view again, as when the From row reloads with
                // startPicker, skips the detach and re-add entirely.
                if (!ReferenceEquals(this.trailing, trailing))
                {
                    // Only ever remove a view this cell put there.
                    if (this.trailing?.superview == this)
                        ViewAcheron.removeFromSuperview(this.trailing);
                    this.trailing = trailing;
                    // A null trailing simply leaves the cell without one; the old view was already
                    // detached above.
                    if (trailing is not null) ViewAcheron.addSubview(this, trailing);
                }
                // Colour, alignment and label width depend on destructive and accent, which are
                // only applied in layoutSubviews, so a relayout is requested.
                setNeedsLayout();
            }



            public override void layoutSubviews()
            {
                base.layoutSubviews();
                // Colour precedence: destructive red wins over accent, and accent over the normal
                // bold text. Only destructive rows are centred.
                titleLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S),
                    destructive ? (Color?)ColorAcheron.rgb(0xFF3B30)
                                : accent ? Theme.checkmarkTint
                                         : Theme.textBold,
                    alignment: destructive ? Alignment.center : Alignment.left);

                // The switch is positioned even while hidden, against the same right inset that a
                // trailing view uses.
                ViewAcheron.right(toggle,
                    -ScreenSettings.rowInset,
                    0,
                    DaltaliaSwitch.size.Width,
                    DaltaliaSwitch.size.Height);
                // A trailing control such as a TimePicker gets a fixed Units.s(242) by Units.s(32)
                // frame at the right inset.
                if (trailing is { } view)
                    ViewAcheron.right(view, -ScreenSettings.rowInset, 0, Units.s(242), Units.s(32));
                // A destructive row has no value to share the line with — left free, the
                // full width between the two `rowInset`s is the label.
                ViewAcheron.left(titleLabel, ScreenSettings.rowInset, 0,
                    this.width - 2 * ScreenSettings.rowInset - (destructive ? 0 : Units.s(120)),
                    Units.s(20));
            }
        }

        /// <summary>
        /// Created lazily by saveItem and then reused, so refreshSave puts back the same button
        /// after each save.
        /// </summary>
        private Acheron.BarButtonItem? _saveItem;
        /// <summary>
        /// True while a commit is in flight — the Save button stops being one and
        /// the table locks for the round trip, so a second tap can't fire a second
        /// POST. `set` re-renders both.
        /// </summary>
        private bool saving { get => _saving; set { _saving = value; refreshSave(); } }
        /// <summary>
        /// Backing field, only written through saving so that refreshSave always follows a change.
        /// </summary>
        private bool _saving;

        /// <summary>
        /// Built once, on first use.
        /// </summary>
        private BarButtonItem saveItem => _saveItem ??= new BarButtonItem(
            "Save".localized,
            null, null, Acheron.BarButtonItem.Style.done, onSave);

        /// <summary>
        /// Hidden by setupSubviews and shown in the top-right corner only while saving is true.
        /// </summary>
        private readonly SpinnerView savingSpinner = new(SpinnerView.Size.small);

        /// The days of the week in the locale's order, each with its weekday code
        /// (`ContactRuleDraft.weekdayCodes`) and its localized name.
        private static List<(string Item1, string name)> orderedDays =>
            Enumerable.Range(0, 7).Select(offset =>
            {
                // Rotates the index 0–6 so the locale's first weekday comes first. Example: with
                // Monday first (1), offset 0 gives 1 and offset 6 gives (1 + 6) % 7 = 0, so Sunday
                // is the last row.
                int weekday = ((int)Localization.locale.DateTimeFormat.FirstDayOfWeek + offset) % 7;
                // The name comes from formatting a fixed reference Sunday moved forward by weekday
                // days. Index 0 therefore yields Sunday's name, 1 Monday's and so on, as the
                // locale's full standalone weekday ("cccc").
                string name = Date.fromInstant(
                    new System.DateTimeOffset(new System.DateTime(2026, 10, 4 + weekday, 12, 0, 0, System.DateTimeKind.Local))
                ).format("cccc");
                // Item1 is the code stored in draft.days, looked up by the same 0–6 index; the
                // name is only displayed.
                return (ContactRuleDraft.weekdayCodes[weekday], name);
            }).ToList();

        /// The other rules, without the one being edited.
        private IEnumerable<InboundRoadStruct> otherRoads =>
            roads.Where((_, index) => index != editingIndex);

        private void refreshSave()
        {
            // The bar item is removed, not just disabled, so Save can't be tapped again
            // mid-request; the spinner stands in for it.
            navigationItem.rightBarButtonItem = saving ? null : saveItem;
            savingSpinner.isHidden = !saving;
            if (saving)
                savingSpinner.startAnimating();
            else
                savingSpinner.stopAnimating();
            // Locking the table also blocks Delete and every other row edit while a request is
            // out.
            tableView.isUserInteractionEnabled = !saving;
        }

        /// <summary>
        /// A single-button alert, used for validation messages and failed saves.
        /// </summary>
        private void alert(string message) =>
            new Alert(null, message, Alert.Style.alert)
                .addAction("OK".localized, Alert.ActionStyle.@default, null)
                .present(this);

        /// <summary>
        /// Save path: validate, then build the next list, then send. Nothing is sent when problem
        /// returns a message.
        /// </summary>
        private void onSave()
        {
            // problem checks the draft against otherRoads. For a new rule editingIndex is null, so
            // index != editingIndex holds for every road and the whole list is checked.
            if (draft.problem(otherRoads) is { } problem)
            {
                alert(problem);
                return;
            }
            // A copy, so roads is unchanged if the server refuses and the user keeps editing.
            var next = roads.ToList();
            if (editingIndex is { } index)
                next[index] = draft.road;
            else
                next.Add(draft.road);
            send(next);
        }

        /// <summary>
        /// Deleting asks for confirmation first; Cancel does nothing and leaves the draft as it
        /// was.
        /// </summary>
        private void onDelete() =>
            new Alert("Delete this rule?".localized, null, Alert.Style.alert)
                .addAction("Cancel".localized, Alert.ActionStyle.cancel, null)
                .addAction("Delete".localized, Alert.ActionStyle.destructive, () =>
                {
                    // The Delete row only exists when editingIndex is set, so this guard only
                    // unwraps the index.
                    if (editingIndex is not { } index) return;
                    var next = roads.ToList();
                    next.RemoveAt(index);
                    send(next);
                })
                .present(this);

        /// <summary>
        /// Shared by save and delete: the list passed in is the complete replacement set of roads
        /// for this contact.
        /// </summary>
        private void send(List<InboundRoadStruct> next)
        {
            // Set before commit runs, so even a reply that arrives synchronously ends with saving
            // back at false.
            saving = true;
            commit?.Invoke(next, ok =>
            {
                // Cleared on both outcomes, so after a failure the draft stays editable and Save
                // comes back.
                saving = false;
                if (ok)
                    navigationController?.popViewController(true);
                else
                    alert("This rule couldn’t be saved. Please try again.".localized);
            });
        }

        public override void setupSubviews()
        {
            base.setupSubviews();

            // The title follows editingIndex: null means a new rule.
            title = editingIndex is null ? "New Rule".localized : "Edit Rule".localized;
            tableView.separatorColor = Theme.separator;
            // All rows share one fixed height, including those carrying a time picker.
            tableView.rowHeight = Units.s(42);

            // Answered once here, for both pickers, rather than carried into each row.
            string clock = DateTemplate.bestPattern("j").Contains('H') || DateTemplate.bestPattern("j").Contains('k') ? "24HourClock" : "12HourClock";
            // The "j" skeleton asks for the locale's preferred hour. A pattern using H (0–23) or k
            // (1–24) means a 24-hour clock; otherwise the pickers use 12-hour. Each picker then
            // starts at the draft's (hour, minute), and a MinuteIncrement of 1 allows any minute.
            foreach ((TimePicker picker, (int hour, int minute)) in new[] { (startPicker, draft.start), (endPicker, draft.end) })
            {
                picker.ClockIdentifier = clock;
                picker.MinuteIncrement = 1;
                picker.SelectedTime = new TimeSpan(hour, minute, 0);
                // The picker this handler belongs to, compared by reference to decide which end of
                // the window to write.
                TimePicker owner = picker;
                picker.SelectedTimeChanged += (_, args) =>
                {
                    // A cleared time (null NewTime) leaves the draft untouched. Time changes do
                    // not reload the table, because the picker already shows its own value.
                    if (args.NewTime is not { } t) return;
                    if (ReferenceEquals(owner, startPicker))
                        draft.start = (t.Hours, t.Minutes);
                    else
                        draft.end = (t.Hours, t.Minutes);
                };
            }

            savingSpinner.isHidden = true;
            ViewAcheron.addSubview(view, savingSpinner);
            // The first call puts the Save button in place, since saving starts false.
            refreshSave();
        }
        public override void colorSubviews()
        {
            base.colorSubviews();

            tableView.headerPen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, Alignment.left);
            savingSpinner.color = Theme.textSubtle;
        }
        public override void layoutSubviews()
        {
            base.layoutSubviews();

            // Placed Units.s(20) from the right edge, below the safe-area top inset.
            ViewAcheron.topRight(savingSpinner,
                -Units.s(20),
                safeAreaInsets.top + Units.s(10),
                Units.s(20),
                Units.s(20));
            // Brought to the front after every layout so the table view can't end up covering it.
            ViewAcheron.bringSubviewToFront(view, savingSpinner);
        }
        /// <summary>
        /// The Delete section falls through to null and has no title.
        /// </summary>
        public override string? titleForHeader(AETableView tableView, int section) => sections[section] switch
        {
            Section.days => "Days".localized,
            Section.time => "Time".localized,
            Section.block => StringAcheron.format("When %@ calls".localized, personName),
            Section.answer => "Who answers".localized,
            Section.transfer => "Direct transfer to".localized,
            Section.mitra => "Allow messages to my Mitra".localized,
            Section.recording => "Recording".localized,
            Section.typing => "Typing Sounds".localized,
            Section.hold => "Hold Music".localized,
            Section.background => "Background Audio".localized,
            Section.voicemail => "Voicemail".localized,
            Section.callbacks => "Callbacks".localized,
            _ => null
        };
        /// <summary>
        /// The Delete section gets only a small spacer; every other section gets the standard
        /// header height.
        /// </summary>
        public override double heightForHeader(AETableView tableView, int section) =>
            sections[section] == Section.delete ? Units.s(12) : ScreenSettings.desktopHeaderHeight;
        /// The footer line under each section; empty where a section has nothing to explain.
        private static string note(Section section) => section switch
        {
            Section.time => "Down to the minute, in your time zone. A window can run past midnight.".localized,
            Section.block => "Blocked calls in this window are hung up without being answered. Messages from their Mitra have their own setting.".localized,
            Section.mitra => "Whether their Mitra can message yours in this window. Default follows Settings ▸ Connectors.".localized,
            Section.transfer => "Mitra answers, then rings this phone once to put the caller through. If nobody picks up, Mitra keeps the call. If you forward every call to Mitra, choosing Me sends you a message instead of ringing.".localized,
            Section.voicemail => "When Mitra calls them and nobody picks up.".localized,
            Section.callbacks => "Whether Mitra may call you directly about something urgent during their calls. Default follows Call Settings.".localized,
            _ => ""
        };
        /// <summary>
        /// The footer view and its height both come from note, so they always agree. Sections with
        /// the empty string still get whatever height SettingsSectionFooterView.height gives for
        /// empty text.
        /// </summary>
        public override UIElement viewForFooter(AETableView tableView, int section) => new SettingsSectionFooterView(note(sections[section]), tableView);
        public override double heightForFooter(AETableView tableView, int section) => SettingsSectionFooterView.height(note(sections[section]), tableView);

        /// The time and block rows are driven by their own controls.
        public override bool canSelectRow(AETableView tableView, IndexPath indexPath) =>
            sections[indexPath.section] is not (Section.time or Section.block);
        /// <summary>
        /// Branches that change the draft break to the shared reloadData at the end, which
        /// refreshes checkmarks and any section that depends on the change. Branches that open
        /// another screen or an alert return early and leave reloading to their callbacks.
        /// </summary>
        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            switch (sections[indexPath.section])
            {
                // No-op rows — see `canSelectRow`.
                case Section.time or Section.block:
                    return;

                case Section.days:
                {
                    string day = orderedDays[indexPath.row].Item1;
                    // Remove returns false when the day was absent, so one tap toggles membership
                    // either way.
                    if (!draft.days.Remove(day))
                        draft.days.Add(day);
                    break;
                }
                case Section.answer:
                    // Row 0 is the receptionist — no assistant id.
                    draft.assistantId = indexPath.row == 0 ? null : liveAssistants[indexPath.row - 1].id;
                    break;
                case Section.transfer:
                {
                    // The row kind comes from transferRows, the same list numberOfRows and cell
                    // read, so the three stay aligned.
                    var row = transferRows[indexPath.row];
                    switch (row)
                    {
                        case TransferRow.Off:
                            draft.transferTo = null;
                            break;
                        case TransferRow.User:
                            draft.transferTo = "user";
                            break;
                        case TransferRow.Contact:
                            // The row is a title; the row below is what changes the contact.
                            return;
                        default:
                            // The Choose row opens the contact sheet; its onSelected callback
                            // writes the draft and reloads.
                            chooseTransferContact();
                            return;
                    }
                    break;
                }
                case Section.mitra:
                    // Row 0 is Default (null), and row n is BrowserPermissionMode.allCases[n − 1].
                    draft.daltalia = indexPath.row is 0 ? null : BrowserPermissionMode.allCases[indexPath.row - 1];
                    break;
                case Section.recording:
                    // Row 0 is Default (null), row 1 is true and row 2 is false, the same mapping
                    // flagValue uses.
                    draft.recording = indexPath.row switch { 1 => true, 2 => false, _ => (bool?)null };
                    break;
                case Section.typing:
                    draft.typingSound = flagValue(indexPath.row);
                    break;
                case Section.voicemail:
                    draft.voicemail = flagValue(indexPath.row);
                    break;
                case Section.callbacks:
                    draft.callbacks = flagValue(indexPath.row);
                    break;
                case Section.hold:
                    // Hold and background audio are chosen on a pushed screen, whose callback
                    // reloads.
                    chooseAudio(CallAudioKind.hold);
                    return;
                case Section.background:
                    chooseAudio(CallAudioKind.background);
                    return;
                case Section.delete:
                    // Only shows the confirmation; the list is rebuilt inside its Delete action.
                    onDelete();
                    return;
                default:
                    return;
            }
            tableView.reloadData();
        }

        /// <summary>
        /// The pushed screen gets the current draft value, which is null while the rule follows the
        /// account default. Its callback writes the pick to the matching draft field, reloads, and
        /// reports success with done(true); no request is made until the rule itself is saved.
        /// </summary>
        private void chooseAudio(CallAudioKind kind)
        {
            var controller = new CallAudioViewController(kind, kind == CallAudioKind.hold ? draft.holdMusic : draft.backgroundAudio, true,
                (audio, done) =>
                {
                    if (kind == CallAudioKind.hold)
                        draft.holdMusic = audio;
                    else
                        draft.backgroundAudio = audio;
                    tableView.reloadData();
                    done(true);
                });
            navigationController?.pushViewController(controller, true);
        }

        /// <summary>
        /// Localized word used inside the "Default (%@)" labels.
        /// </summary>
        private static string onOff(bool on) => on ? "On".localized : "Off".localized;

        /// "Default (Off)" / "On" / "Off" — three rows, same layout as every flag here,
        /// with Default's word tracking the account currently shown.
        private static string[] flagRows(Section section)
        {
            // The Default row's word reflects the account values currently in Observers.user. Any
            // section other than typing or voicemail reads callbacks_enabled.
            bool on = section switch
            {
                Section.typing => Observers.user.typing_sound,
                Section.voicemail => Observers.user.voicemail_enabled,
                _ => Observers.user.callbacks_enabled
            };
            return
            [
                StringAcheron.format("Default (%@)".localized, onOff(on)),
                "On".localized,
                "Off".localized
            ];
        }

        /// <summary>
        /// Null means Default; it is also returned for sections without a flag.
        /// </summary>
        private bool? flag(Section section) => section switch
        {
            Section.typing => draft.typingSound,
            Section.voicemail => draft.voicemail,
            Section.callbacks => draft.callbacks,
            _ => null
        };

        /// <summary>
        /// Worked mapping: row 0 gives null, row 1 gives true and row 2 gives false, matching the
        /// row order in flagRows.
        /// </summary>
        private static bool? flagValue(int row) => row switch { 1 => true, 2 => false, _ => (bool?)null };

        /// The transfer choices in display order — Off, then Me, then the chosen
        /// contact if the rule already has one, then the way to choose or change it.
        private abstract record TransferRow
        {
            /// <summary>
            /// Each case is a distinct record type, so didSelectRow and cell switch on the type
            /// rather than on a row number.
            /// </summary>
            public sealed record Off : TransferRow;
            public sealed record User : TransferRow;
            public sealed record Contact(string id) : TransferRow;
            public sealed record Choose : TransferRow;
        }

        private List<TransferRow> transferRows
        {
            get
            {
                // Example: transferTo "ABC123" gives Off, Me, Contact("abc123") and Choose, four
                // rows. A null, "", "user" or "USER" value gives three rows.
                List<TransferRow> rows = [new TransferRow.Off(), new TransferRow.User()];
                string selectedId = (draft.transferTo ?? "").ToLowerInvariant();
                if (selectedId.Length > 0 && selectedId != "user")
                    rows.Add(new TransferRow.Contact(selectedId));
                rows.Add(new TransferRow.Choose());
                return rows;
            }
        }

        /// <summary>
        /// A two-detent sheet to pick the contact calls are transferred to, leaving
        /// out this contact's own group.
        /// </summary>
        private void chooseTransferContact()
        {
            // The picker is wrapped in its own navigation controller and presented modally, so it
            // closes without popping this editor.
            var picker = new AENavigationController(new IntroductionContactPickerViewController(
                onSelected: group =>
                {
                    // Lowercase, because every other id compared against this field is.
                    draft.transferTo = group.primaryContact.contactKey.ToLowerInvariant();
                    tableView.reloadData();
                },
                excluding: [personGroupId],
                // Each contact's line shows its primary phone number.
                status: group => Daltalia.formatPhoneNumber(group.primaryContact.phoneNumber)));
            // The sheet opens at medium height and can be dragged to large.
            picker.sheetDetents = [SheetDetent.medium, SheetDetent.large];
            present(picker);
        }


        /// <summary>
        /// Recomputed on every call from the draft, so a reload after a toggle picks up the new
        /// section set.
        /// </summary>
        public override int numberOfSections(AETableView tableView) => sections.Count;
        /// <summary>
        /// Time has 1 row (All day) while allDay is set, otherwise 3 with From and To. Answer and
        /// mitra add one Default row ahead of their choices. Block, hold, background and delete
        /// fall to a single row.
        /// </summary>
        public override int numberOfRows(AETableView tableView, int section) => sections[section] switch
        {
            Section.days => 7,
            Section.time => draft.allDay ? 1 : 3,
            Section.answer => liveAssistants.Count + 1,
            Section.transfer => transferRows.Count,
            Section.mitra => BrowserPermissionMode.allCases.Count + 1,
            Section.recording or Section.typing
                or Section.voicemail or Section.callbacks => 3,
            _ => 1
        };
        public override UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // The dequeued cell may have shown another row before; load resets all of its state.
            var cell = tableView.dequeue<RuleEditorCell>("cell", () => new RuleEditorCell());
            // Decides the checkmark, unless forcedAccessory is set.
            bool selected = false;
            AETableViewCell.Accessory? forcedAccessory = null;

            switch (sections[indexPath.section])
            {
                case Section.days:
                {
                    var day = orderedDays[indexPath.row];
                    cell.load(day.Item2);
                    selected = draft.days.Contains(day.Item1);
                    break;
                }
                case Section.time when indexPath.row == 0:
                    // Toggling All day reloads the table so the From and To rows appear or
                    // disappear.
                    cell.load("All day".localized, toggle: draft.allDay,
                        onToggled: on => { draft.allDay = on; tableView.reloadData(); });
                    break;
                case Section.time when indexPath.row == 1:
                    // The same two picker instances are handed to whichever cell loads the From
                    // and To rows.
                    cell.load("From".localized, trailing: startPicker);
                    break;
                case Section.time:
                    cell.load("To".localized, trailing: endPicker);
                    break;
                case Section.block:
                    // Toggling Block reloads the table so sections is rebuilt with or without the
                    // answering sections.
                    cell.load("Block calls".localized, toggle: draft.blocked,
                        onToggled: on => { draft.blocked = on; tableView.reloadData(); });
                    break;
                case Section.answer when indexPath.row == 0:
                    cell.load("Receptionist (default)".localized);
                    // The receptionist row is ticked when no assistant is set; the constructor has
                    // already cleared ids of assistants that are gone.
                    selected = draft.assistantId is null;
                    break;
                case Section.answer:
                    var assistant = liveAssistants[indexPath.row - 1];
                    // An assistant with an empty name is shown as "Mitra".
                    cell.load(assistant.name.Length > 0 ? assistant.name : "Mitra".localized);
                    selected = draft.assistantId == assistant.id;
                    break;
                case Section.transfer:
                {
                    // Compared in lowercase, the way every id in this field is written.
                    string selectedId = (draft.transferTo ?? "").ToLowerInvariant();
                    switch (transferRows[indexPath.row])
                    {
                        case TransferRow.Off:
                            cell.load("Off (default)".localized);
                            selected = selectedId.Length == 0;
                            break;
                        case TransferRow.User:
                            cell.load("Me".localized);
                            selected = selectedId == "user";
                            break;
                        // This row only exists when a contact is chosen, so it always carries the
                        // checkmark.
                        case TransferRow.Contact(string contactNumber):
                            // transferName can give null, which leaves an empty title.
                            cell.load(ContactRuleDraft.transferName(contactNumber) ?? "");
                            selected = true;
                            break;
                        default:
                            // The chevron signals that tapping opens something else.
                            cell.load(string.IsNullOrEmpty(selectedId) || selectedId == "user"
                                ? "Choose a Contact…".localized
                                : "Choose a Different Contact…".localized, accent: true);
                            forcedAccessory = AETableViewCell.Accessory.disclosureIndicator;
                            break;
                    }
                    break;
                }
                case Section.mitra when indexPath.row == 0:
                    // The Default row names the mode currently in effect for receiving, so its
                    // label changes with the account setting.
                    cell.load(StringAcheron.format(
                        "Default (%@)".localized,
                        DaltaliaLinkStep.receiving.effectiveMode.title));
                    selected = draft.daltalia is null;
                    break;
                case Section.mitra:
                {
                    var mode = BrowserPermissionMode.allCases[indexPath.row - 1];
                    cell.load(mode.title);
                    selected = draft.daltalia == mode;
                    break;
                }
                case Section.recording:
                    cell.load(new[] { "Default".localized, "Record".localized, "Don’t record".localized }[indexPath.row]);
                    // Ticked when the draft value equals the row's mapped value; null matches the
                    // Default row.
                    selected = draft.recording == indexPath.row switch { 1 => true, 2 => false, _ => (bool?)null };
                    break;
                case Section.typing or Section.voicemail or Section.callbacks:
                {
                    Section section = sections[indexPath.section];
                    cell.load(flagRows(section)[indexPath.row]);
                    // Both sides are nullable, so the Default row matches a null draft flag.
                    selected = flag(section) == flagValue(indexPath.row);
                    break;
                }
                case Section.hold or Section.background:
                {
                    var kind = sections[indexPath.section] == Section.hold ? CallAudioKind.hold : CallAudioKind.background;
                    CallAudioStruct? audio = kind == CallAudioKind.hold ? draft.holdMusic : draft.backgroundAudio;
                    CallAudioStruct? account = kind == CallAudioKind.hold ? Observers.user.hold_music : Observers.user.background_audio;
                    // An account without its own audio choice is labelled with the built-in one.
                    account ??= CallAudioChoice.builtIn;
                    // Uses the draft's own audio label when set. When the draft is null or its
                    // label is null, it shows "Default (…)" with the account's label.
                    cell.load((audio is not null ? CallAudioChoice.label(audio, kind) : null)
                        ?? StringAcheron.format("Default (%@)".localized, CallAudioChoice.label(account, kind)));
                    // The chevron replaces any checkmark, because these rows open another screen.
                    forcedAccessory = AETableViewCell.Accessory.disclosureIndicator;
                    break;
                }
                case Section.delete:
                    cell.load("Delete Rule".localized, destructive: true);
                    break;
            }

            // A forced chevron on the transfer Choose row and the audio rows takes precedence over
            // the checkmark.
            cell.accessoryType = forcedAccessory ?? (selected ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none);
            return cell;
        }
    }
}
