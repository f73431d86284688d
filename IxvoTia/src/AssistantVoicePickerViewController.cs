/*
 * Lists the voices of one sex for the caller to pick from, filtered by a search query, and plays
 * an audio preview of the tapped voice. The visible list is rebuilt from accents(sex) whenever the
 * sex tab, the query or the fetched catalog changes, and cells read that list and check the entry
 * equal to selected. Selecting a row reports the choice through onChosen, then calls preview,
 * which waits for the catalog if it hasn't arrived yet. play signs a clip path and starts a
 * MediaPlayer only if that voice is still selected. stop disposes the player and releases its
 * audio claim; it runs before each new clip and when the view disappears.
 */
namespace IxvoTia;

using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Acheron;
using Microsoft.UI.Xaml;
using Windows.Media.Core;
using Windows.Media.Playback;

// The all-voices catalog behind the assistant card's Voice field. Two gender
// tabs (RadioControl) with a searchable table; tapping a row checks it and
// plays a localized preview clip.
public class AssistantVoicePickerViewController : DMTableViewController {
    /// <summary>
    /// The order matters: an index here equals the RadioControl option index, which is used both to
    /// preselect a tab and to map a changed option back to a sex.
    /// </summary>
    static readonly string[] sexes = { "female", "male" };

    string sex;
    string selected;
    readonly System.Action<string> onChosen;
    readonly RadioControl sexControl = new RadioControl(
        sexes.Select(sex => (char.ToUpperInvariant(sex[0]) + sex[1..]).localized).ToList());
    readonly AEView sexHeader = new AEView();
    readonly SearchBar searchBar = new SearchBar();
    readonly Label emptyLabel = new Label();
    MediaPlayer? player;
    bool catalogLoaded;
    string? pendingPreview;
    string query = "";
    List<string> voices = new();
    List<VoiceStruct> catalog = new();

    public AssistantVoicePickerViewController(string selected, System.Action<string> onChosen)
        : base(true) {
        this.selected = selected;
        this.onChosen = onChosen;
        // Lower-cased, a name beginning "male " opens the male tab; any other name, including an
        // empty one, opens the female tab ("female " does not start with "male ").
        sex = selected.ToLowerInvariant().StartsWith("male ", System.StringComparison.Ordinal) ? "male" : "female";
    }

    // The known accents first, then every other name the catalog lists for
    // the sex, in ordinal order.
    List<string> accents(string sex) {
        var first = VoicesObserver.getAccents(sex);
        var prefix = sex + " ";
        var extra = new HashSet<string>();
        // Rows with a userId are skipped, and a trailing " (Live)" is cut so a live variant merges
        // with its base: "female British (Live)" under the prefix "female " adds "British".
        foreach (var row in catalog.Where(row => row.userId == null)) {
            var name = row.name ?? "";
            if (name.EndsWith(" (Live)", System.StringComparison.Ordinal)) {
                name = name[..^" (Live)".Length];
            }
            if (name.StartsWith(prefix, System.StringComparison.Ordinal)) {
                extra.Add(name[prefix.Length..]);
            }
        }
        var all = new List<string>();
        all.AddRange(first);
        // Except drops names already in the known list, so they are not shown twice.
        all.AddRange(extra.Except(first).OrderBy(name => name, System.StringComparer.Ordinal));
        return all;
    }

    void rebuild() {
        var ordered = accents(sex).Select(accent => sex + " " + accent).ToList();
        // An empty query keeps every voice; otherwise a voice stays if the query appears in its
        // localized or raw name, ignoring case in the current culture.
        voices = query.Length == 0
            ? ordered
            : ordered.Where(name =>
                VoicesObserver.localizedVoiceName(name).Contains(query,
                    System.StringComparison.CurrentCultureIgnoreCase)
                || name.Contains(query, System.StringComparison.CurrentCultureIgnoreCase)
            ).ToList();
        emptyLabel.isHidden = voices.Count > 0;
        tableView.reloadData();
    }

    /// <summary>
    /// The parenthesised part becomes a hyphen suffix, whitespace is removed, then anything but
    /// ASCII letters, digits and hyphens is dropped: "British (Posh)" gives "British-Posh", and
    /// "New Zealand" gives "NewZealand".
    /// </summary>
    public static string clipAccent(string accent) =>
        Regex.Replace(Regex.Replace(Regex.Replace(accent, @" ?\(([^)]+)\)", "-$1"),
            @"\s+", ""), @"[^A-Za-z0-9\-]", "");

    public static string previewPath(string voice, string iso,
        List<VoiceStruct> catalog) {
        // The live variant's audition isn't the Standard clip — it speaks the
        // realtime voice itself.
        var streaming = VoicesObserver.preferLive(voice, catalog)?.body.liveVoice;
        if (streaming is not null) {
            return $"default/gpt-live-1/{streaming}-{iso}.wav";
        }
        // For voice "male British" and iso "fr" this gives "default/male-British-fr.mp3"; a
        // one-word voice has no sex part and goes through clipAccent whole.
        var parts = voice.Split(' ', 2);
        return parts.Length == 2
            ? $"default/{parts[0]}-{clipAccent(parts[1])}-{iso}.mp3"
            : $"default/{clipAccent(voice)}-{iso}.mp3";
    }

    void preview(string voice) {
        stop();
        // A tap landing before the catalog arrives waits for it, at most two
        // seconds, and then plays.
        if (!catalogLoaded) {
            // Only the latest tap is kept. The delayed check gives up if a later tap replaced it
            // or if the catalog arrived, because the fetch callback then plays the pending voice
            // itself.
            pendingPreview = voice;
            DispatchQueue.main.asyncAfter(2, () => {
                if (pendingPreview != voice || catalogLoaded) {
                    return;
                }
                pendingPreview = null;
                play(voice);
            });
            return;
        }
        play(voice);
    }

    void play(string voice) {
        var iso = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        DaltaliaAPI.signMediaURL(previewPath(voice, iso, catalog), url => {
            DispatchQueue.main.async(() => {
                // Signing finishes later, so the clip is dropped when the URL is null or the user
                // has since selected another row; stop then ends any earlier clip before the
                // player is replaced.
                if (url is null || selected != voice) {
                    return;
                }
                stop();
                player = new MediaPlayer {
                    Source = MediaSource.CreateFromUri(url),
                };
                // MediaEnded is raised off the main queue, so stop is sent there, where the player
                // and the audio claim are changed.
                player.MediaEnded += (_, _) => DispatchQueue.main.async(stop);
                Observers.audio.claim(AudioObserver.Intent.recordingPlayback);
                player.Play();
            });
        });
    }

    void stop() {
        // With no player there is no claim to release, so the release calls never outnumber the
        // claim calls.
        if (player is null) {
            return;
        }
        player.Pause();
        player.Dispose();
        player = null;
        Observers.audio.release(AudioObserver.Intent.recordingPlayback);
    }

    public override void setupSubviews() {
        base.setupSubviews();

        title = "Voice".localized;
        navigationItem.rightBarButtonItem = new BarButtonItem(
            "Done".localized, null, null, BarButtonItem.Style.done,
            () => dismiss(true));

        searchBar.placeholder = "Search".localized;
        searchBar.onTextChange = (text) => {
            query = text.Trim();
            rebuild();
        };
        // Desktop: typing anywhere in the list filters it through this bar.
        installDesktopSearch(searchBar);

        // IndexOf gives -1 for an unknown sex, and Max turns that into 0, the female tab.
        sexControl.setSelectedOption(sexControl.options[System.Math.Max(
            System.Array.IndexOf(sexes, sex), 0)]);
        sexControl.onSelectionChanged = (option) => {
            var idx = sexControl.options.ToList().IndexOf(option);
            if (idx < 0) {
                return;
            }
            sex = sexes[idx];
            rebuild();
        };
        sexHeader.addSubview(sexControl);
        emptyLabel.text = "No results found.".localized;
        view.addSubview(emptyLabel);
        tableView.rowHeight = 44.s();
        applyDesktopRowInsets();
        rebuild();

        // The result is applied on the main queue. rebuild then adds the catalog's extra accents,
        // and a preview tapped while waiting plays at once.
        DaltaliaAPI.fetchVoices(0, rows => {
            DispatchQueue.main.async(() => {
                catalog = rows;
                catalogLoaded = true;
                rebuild();
                if (pendingPreview is string voice) {
                    pendingPreview = null;
                    play(voice);
                }
            });
        });
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        tableView.contentInsetTop = safeAreaInsets.top;
        // Empty/no-match state.
        emptyLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S),
            Theme.textBold, Alignment.center);
        emptyLabel.center(0, 0, view.width - 40.s(), 24.s());
        sexControl.center(0, 0, tableView.width - 32.s(), 34.s());
    }

    public override void viewWillDisappear(bool animated) {
        base.viewWillDisappear(animated);
        stop();
    }

    public override int numberOfRows(AETableView tableView, int section) => voices.Count;

    public override UIElement? cell(AETableView tableView, IndexPath indexPath) {
        var cell = tableView.dequeue("voice", () =>
            new DMTableViewCell(AETableViewCell.Style.@default));
        var voice = voices[indexPath.row];
        cell.textLabel!.text = VoicesObserver.localizedVoiceName(voice);
        cell.textLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold,
            Alignment.natural);
        cell.horizontalInset = ScreenSettings.rowInset;
        cell.accessoryTint = Theme.checkmarkTint;
        // The check follows selected, and didSelectRow reloads the whole table, so the previous
        // checkmark clears.
        cell.accessoryType = voice == selected
            ? AETableViewCell.Accessory.checkmark
            : AETableViewCell.Accessory.none;
        return cell;
    }

    public override UIElement? viewForHeader(AETableView tableView, int section) =>
        sexHeader;

    public override double heightForHeader(AETableView tableView, int section) =>
        50.s();

    public override double heightForRow(AETableView tableView, IndexPath indexPath) =>
        44.s();

    public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
        // selected is set before reloadData and preview, so the new row is checked and play's
        // selected guard lets the clip through.
        selected = voices[indexPath.row];
        tableView.reloadData();
        onChosen(selected);
        preview(selected);
    }
}
