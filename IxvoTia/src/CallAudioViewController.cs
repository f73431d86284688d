/*
 * Shows a list for choosing the hold or background call audio: an optional Inherit row, the
 * built-in sound, Off and each custom file, plus a second section whose single row asks
 * CallAudioController to choose a file. A tap applies the choice at once and hands it to onPick,
 * whose callback reports whether saving worked so a failed save can be undone. Rows are rebuilt
 * from the user's stored settings on each read, so reloadData is enough after the selection or
 * file list changes. Rows that play something use a CallAudioOptionCell with its own preview
 * player, and each created cell is tracked so playback can be paused together.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.UI;

namespace IxvoTia
{
    public class CallAudioViewController : SettingsTableViewController
    {
        readonly CallAudioKind kind;
        /// <summary>
        /// When true an Inherit row is offered and a null selection checks it; when false a null
        /// selection displays as the user's stored setting.
        /// </summary>
        readonly bool inherits;
        /// <summary>
        /// May be null, which means inherit when inherits is true.
        /// </summary>
        CallAudioStruct selection;
        /// <summary>
        /// Gets the chosen audio and a callback that must be called with true when the save worked
        /// or false to roll the selection back.
        /// </summary>
        readonly Action<CallAudioStruct, Action<bool>> onPick;

        public readonly CallAudioController controller = new CallAudioController();
        /// <summary>
        /// Each option cell created by cell(), kept so pausePlayback reaches cells that have
        /// scrolled away too.
        /// </summary>
        readonly List<CallAudioOptionCell> cells = new();

        readonly SpinnerView spinner = new SpinnerView(SpinnerView.Size.small);

        public CallAudioViewController(CallAudioKind kind, CallAudioStruct selection, bool inherits, Action<CallAudioStruct, Action<bool>> onPick) : base(true)
        {
            this.kind = kind;
            this.selection = selection;
            this.inherits = inherits;
            this.onPick = onPick;
        }

        /// <summary>
        /// The user's stored setting for this kind, or the built-in sound when none is stored.
        /// </summary>
        CallAudioStruct settingsChoice => (kind == CallAudioKind.hold
            ? Observers.user.hold_music
            : Observers.user.background_audio) ?? CallAudioChoice.builtIn;

        /// <summary>
        /// The uploaded files plus the selection and, when not inheriting, the user's setting, if
        /// either is custom and not yet listed, so a chosen sound has a row even when it is missing
        /// from the uploaded list. The same check means a selection equal to the setting is added
        /// once.
        /// </summary>
        List<CallAudioStruct> files
        {
            get
            {
                var result = Observers.user.call_audio_files.ToList();
                foreach (var audio in new[] { selection, inherits ? null : settingsChoice })
                {
                    if (audio != null && CallAudioChoice.isCustom(audio) && !result.Any(file => CallAudioChoice.same(file, audio)))
                        result.Add(audio);
                }
                return result;
            }
        }

        /// <summary>
        /// Kinds of rows in section 0; Custom carries the file it stands for.
        /// </summary>
        abstract record Row
        {
            public sealed record Inherit : Row;
            public sealed record BuiltIn : Row;
            public sealed record Off : Row;
            public sealed record Custom(CallAudioStruct audio) : Row;
        }

        /// <summary>
        /// While true the spinner shows and animates and the table ignores touches; false hides it
        /// and re-enables the table.
        /// </summary>
        public bool uploading
        {
            get => _uploading;
            set
            {
                _uploading = value;
                spinner.isHidden = !value;
                if (value) spinner.startAnimating();
                else spinner.stopAnimating();
                tableView.isUserInteractionEnabled = !value;
            }
        }
        bool _uploading;

        /// <summary>
        /// Built fresh on each read, in order Inherit (only when inherits), BuiltIn, Off, then each
        /// file. With inherits false and two files that gives BuiltIn, Off, file 1, file 2: four
        /// rows.
        /// </summary>
        List<Row> rows
        {
            get
            {
                var result = new List<Row>();
                if (inherits) result.Add(new Row.Inherit());
                result.Add(new Row.BuiltIn());
                result.Add(new Row.Off());
                result.AddRange(files.Select(audio => (Row)new Row.Custom(audio)));
                return result;
            }
        }

        public void alert(string message)
        {
            var alert = new Alert(null, message, Alert.Style.alert);
            alert.addAction("OK".localized, Alert.ActionStyle.@default);
            alert.present(this);
        }

        /// <summary>
        /// The sound to preview for a row, or null when the row plays nothing (Off).
        /// </summary>
        CallAudioStruct clip(Row row) => row switch
        {
            Row.Inherit => CallAudioChoice.isOff(settingsChoice) ? null : settingsChoice,
            Row.BuiltIn => CallAudioChoice.builtIn,
            Row.Custom custom => custom.audio,
            _ => null,
        };

        void pausePlayback()
        {
            foreach (var cell in cells) cell.pausePlayback();
        }

        /// <summary>
        /// Only the destructive action calls controller.remove; Cancel leaves the file alone.
        /// </summary>
        void confirmRemove(CallAudioStruct audio)
        {
            var alert = new Alert(null, StringAcheron.format("Are you sure you want to delete \"%@\"? This cannot be undone.".localized, CallAudioChoice.label(audio, kind)), Alert.Style.alert);
            alert.addAction("Cancel".localized, Alert.ActionStyle.cancel);
            alert.addAction("Remove".localized, Alert.ActionStyle.destructive, () => controller.remove(audio));
            alert.present(this);
        }

        /// <summary>
        /// Uses the chosen sound right away, then saves the choice. If the save
        /// fails, the previous sound comes back, so what the phone does and
        /// what the screen shows never disagree.
        /// </summary>
        public void pick(CallAudioStruct audio)
        {
            // Kept so the save callback can restore it.
            var previous = selection;
            selection = audio;
            // Reloading before the save moves the checkmark immediately.
            tableView.reloadData();

            onPick(audio, ok =>
            {
                // On success the screen already shows the new choice, so nothing more is needed.
                if (ok) return;
                selection = previous;
                tableView.reloadData();
                alert("This setting couldn’t be saved. Please try again.".localized);
            });
        }

        /// <summary>
        /// The sound went away on the server, which is where every phone found out.
        /// </summary>
        public void removed(CallAudioStruct audio)
        {
            // Previews stop first, since a cell may be playing the removed file.
            pausePlayback();
            if (CallAudioChoice.same(audio, selection))
            {
                // This screen decides its own audio, so removing the sound
                // removes the choice with it.
                if (inherits)
                {
                    pick(null);
                    return;
                }
                // Without inheritance the selection falls back to the user's stored setting, which
                // the reload below shows as checked.
                selection = settingsChoice;
            }
            tableView.reloadData();
        }

        public override void setupSubviews()
        {
            base.setupSubviews();
            // Links the controller back to this screen so it can report results here.
            controller.vc = this;
            title = kind.title();

            tableView.separatorColor = Theme.separator;
            tableView.rowHeight = Units.s(42);

            // Stays hidden until uploading is set to true.
            spinner.isHidden = true;
            view.addSubview(spinner);
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            spinner.color = Theme.textSubtle;
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            spinner.topRight(-Units.s(20), safeAreaInsets.top + Units.s(10), Units.s(20), Units.s(20));
            // Keeps the spinner above the table, which shares the same view.
            view.bringSubviewToFront(spinner);
        }

        public override void viewWillDisappear(bool animated)
        {
            base.viewWillDisappear(animated);
            // Stops any preview still playing when the screen goes away.
            pausePlayback();
        }

        public override double heightForRow(AETableView tableView, IndexPath indexPath)
        {
            // Rows with a clip need room for the player; Off, and Inherit while the user's setting
            // is off, keep the plain height.
            if (indexPath.section == 0 && clip(rows[indexPath.row]) != null)
                return CallAudioOptionCell.rowHeight;
            return tableView.rowHeight;
        }

        public override double heightForFooter(AETableView tableView, int section) => Units.s(8);

        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            // Section 1 holds only the file chooser row.
            if (indexPath.section == 1)
            {
                controller.chooseFile();
                return;
            }

            switch (rows[indexPath.row])
            {
                // A null pick means inherit; this row exists only when inherits is true.
                case Row.Inherit: pick(null); break;
                case Row.BuiltIn: pick(CallAudioChoice.builtIn); break;
                case Row.Off: pick(CallAudioChoice.off); break;
                case Row.Custom custom: pick(custom.audio); break;
            }
        }

        /// <summary>
        /// Only the sound you can remove from this list has this.
        /// </summary>
        public override bool longPressRow(AETableView tableView, IndexPath indexPath, Microsoft.UI.Xaml.UIElement cell)
        {
            // Only custom rows in section 0 get a menu; returning false leaves other long presses
            // unhandled.
            if (indexPath.section != 0 || rows[indexPath.row] is not Row.Custom custom) return false;

            var menu = new Menu();
            menu.add("Remove".localized, () => confirmRemove(custom.audio), "\uE74D", true);
            menu.present(cell);
            return true;
        }

        /// <summary>
        /// Section 0 lists the sounds; section 1 is the single file chooser row.
        /// </summary>
        public override int numberOfSections(AETableView tableView) => 2;

        public override int numberOfRows(AETableView tableView, int section) =>
            section == 0 ? rows.Count : 1;

        public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            if (indexPath.section == 1)
            {
                // Same row the contact rule editor uses.
                var fileCell = tableView.dequeue("cell", () => new ContactRuleEditorViewController.RuleEditorCell());
                fileCell.load("Choose Audio File…".localized, null, null, null, false, true);
                fileCell.accessoryType = AETableViewCell.Accessory.disclosureIndicator;
                return fileCell;
            }

            // With inherits false a null selection checks the user's stored setting; with inherits
            // true, null checks the Inherit row.
            var chosen = inherits ? selection : (selection ?? settingsChoice);
            // The built-in row is labelled Default only when there is no Inherit row to carry that
            // label.
            var (title, check) = rows[indexPath.row] switch
            {
                Row.Inherit => (StringAcheron.format("Default (%@)".localized, CallAudioChoice.label(settingsChoice, kind)), chosen == null),
                Row.BuiltIn => (inherits ? kind.soundName() : StringAcheron.format("Default (%@)".localized, kind.soundName()), CallAudioChoice.same(CallAudioChoice.builtIn, chosen)),
                Row.Off => ("Off".localized, CallAudioChoice.same(CallAudioChoice.off, chosen)),
                Row.Custom custom => (CallAudioChoice.label(custom.audio, kind), CallAudioChoice.same(custom.audio, chosen)),
                _ => ("", false),
            };

            // The factory runs only when a new cell is made, so each cell joins cells once.
            var cell = tableView.dequeue<CallAudioOptionCell>("option", () =>
            {
                var c = new CallAudioOptionCell();
                cells.Add(c);
                return c;
            });
            cell.load(title, check, clip(rows[indexPath.row]), kind);
            return cell;
        }
    }

    /// <summary>
    /// One sound in the list. Every row that plays something has its own
    /// small player, so you can listen before you choose.
    /// </summary>
    sealed class CallAudioOptionCell : DMTableViewCell
    {
        /// <summary>
        /// Taller than a plain row to fit the title band and the player beneath it.
        /// </summary>
        public static double rowHeight => Screen.s(86);

        readonly Label titleLabel = new Label();
        readonly ImageView checkmarkView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
        readonly CompactAudioPlayerView playerView = new CompactAudioPlayerView();
        /// <summary>
        /// The sound the player is set up for; null when the row plays nothing.
        /// </summary>
        string identity;

        public CallAudioOptionCell() : base(AETableViewCell.Style.value1)
        {
            addSubview(titleLabel);

            checkmarkView.image = ImageDaltalia.daltalia("checkmark");
            addSubview(checkmarkView);

            addSubview(playerView);
        }

        public void load(string title, bool check, CallAudioStruct clip, CallAudioKind kind)
        {
            titleLabel.text = title;
            checkmarkView.tintColor = Theme.checkmarkTint;
            // Hidden by alpha rather than removed, so the layout stays the same.
            checkmarkView.alpha = check ? 1 : 0;
            // Screen readers hear Selected for the checked row and nothing for the others.
            AutomationProperties.SetItemStatus(this, check ? "Selected".localized : "");

            // Which sound this row plays. A row that plays nothing has no player.
            var identity = clip == null ? null : (CallAudioChoice.isCustom(clip) ? clip.path ?? "" : $"callAudio.{kind}");
            playerView.isHidden = identity == null;

            // A custom clip is identified by its path and a built-in one by a name such as
            // callAudio.hold; when it matches the last load, for example on a reload after a pick,
            // the player keeps its state.
            if (identity == this.identity) return;
            this.identity = identity;

            // Moving to a row with no sound stops any preview this cell was playing.
            if (clip == null || identity == null)
            {
                playerView.pauseIfPlaying();
                return;
            }

            playerView.prepare(identity);

            var path = CallAudioChoice.isCustom(clip) ? clip.path : null;

            // The sounds that come with the app already have a local file to play.
            if (path == null)
            {
                var built = Path.Combine(AppContext.BaseDirectory, "assets", "sounds", kind == CallAudioKind.hold ? "HoldMusic.m4a" : "OfficeAmbience.m4a");
                playerView.configure(new Uri(built));
                return;
            }

            // Custom sounds are played from a download URL that arrives later.
            Firebase.downloadURL(path, url =>
            {
                DispatchQueue.main.async(() =>
                {
                    // The cell may have been reused for another sound before the URL came back; a
                    // stale or missing URL is ignored.
                    if (this.identity != identity || url == null) return;
                    playerView.configure(url);
                });
            });
        }

        public void pausePlayback() => playerView.pauseIfPlaying();

        public override void layoutSubviews()
        {
            base.layoutSubviews();

            var titleHeight = Units.s(36);
            titleLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, alignment: Alignment.left);

            // The 20-unit checkmark is centred in the 36-unit title band: (36 − 20) / 2 = 8 units
            // from the top.
            checkmarkView.topRight(-ScreenSettings.rowInset, (titleHeight - Units.s(20)) / 2, Units.s(20), Units.s(20));
            titleLabel.topLeft(ScreenSettings.rowInset, 0, checkmarkView.leadingEdge - ScreenSettings.rowInset - Units.s(10), titleHeight);

            // The player fills the rest with 12-unit side margins and 8 units below; corners of
            // half its height give it rounded ends.
            playerView.topLeft(Units.s(12), titleHeight, width - Units.s(24), height - titleHeight - Units.s(8));
            playerView.applyFixedCorners(playerView.height / 2);
        }
    }
}
