/*
 * Shows a popup list of string options in a table, with an optional search bar, options that can
 * be locked, and a display mapping for the row text. The constructor fills in defaults for the
 * null arguments. filteredOptions starts as the full list, textDidChange replaces it, and the data
 * source methods read rows from it. Choosing a row calls onSelect and dismisses. A locked row with
 * an onLockedTap handler dismisses and runs that handler instead.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IndexPath = Acheron.IndexPath;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;


public class PickerViewController : AEViewController, AETableViewDataSource, AETableViewDelegate {
    public readonly AETableView tableView = new AETableView(AETableView.Style.insetGrouped);
    public readonly SearchBar searchBar = new SearchBar();
    public readonly Label titleLabel = new Label();
    public readonly Label nothingLabel = new Label();

    readonly IReadOnlyList<string> options;
    IReadOnlyList<string> filteredOptions;
    readonly string selectedOption;
    readonly Action<string> onSelect;
    readonly string pickerTitle;
    readonly HashSet<string> lockedOptions;
    readonly Action onLockedTap;
    readonly Func<string, string> display;

    public PickerViewController(string title, IReadOnlyList<string> options, string selected, HashSet<string> lockedOptions = null, Func<string, string> display = null, Action onLockedTap = null, Action<string> onSelect = null) {
        pickerTitle = title;
        this.options = options;
        this.filteredOptions = options;
        selectedOption = selected;
        this.lockedOptions = lockedOptions ?? new HashSet<string>();
        this.onLockedTap = onLockedTap;
        this.display = display ?? (option => option);
        this.onSelect = onSelect ?? (_ => { });

        // Up to 8 rows of 44 are counted, plus 48 for the search bar when there are more than 6
        // options. With 10 options the height is 80 + 352 + 48 = 480; with 3 options it is 80 +
        // 132 = 212, before scaling.
        preferredContentSize = new(Units.s(420), Units.s(80 + Math.Min(options.Count, 8) * 44 + (options.Count > 6 ? 48 : 0)));
    }

    public override void viewDidLoad() {
        base.viewDidLoad();

        view.backgroundColor = Theme.backPopup;

        titleLabel.text = pickerTitle;
        view.addSubview(titleLabel);

        searchBar.placeholder = "Search".localized;
        searchBar.applyCapsuleField();
        searchBar.onTextChange = textDidChange;
        // The same more-than-6 rule as in the height calculation decides whether search is shown.
        searchBar.isHidden = options.Count <= 6;
        view.addSubview(searchBar);

        tableView.dataSource = this;
        tableView.@delegate = this;
        tableView.Background = null;
        tableView.rowHeight = Units.s(44);
        tableView.cardColor = Theme.backControl;
        view.addSubview(tableView);

        nothingLabel.text = "No results found.".localized;
        nothingLabel.isHidden = true;
        view.addSubview(nothingLabel);

        tableView.reloadData();
    }

    public override void viewDidLayoutSubviews() {
        titleLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
        nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);

        titleLabel.top(0, Units.s(20), view.width - Units.s(40), Units.s(24));
        // A hidden search bar gets zero height, so the table and the empty-result label start
        // right under the title.
        searchBar.top(searchBar.isHidden ? 0 : Units.s(8), titleLabel.bottomEdge + Units.s(8), view.width - Units.s(16), searchBar.isHidden ? 0 : Units.s(48));
        tableView.top(0, searchBar.bottomEdge, view.width, view.height - searchBar.bottomEdge);
        nothingLabel.top(0, searchBar.bottomEdge + Units.s(60), view.width - Units.s(40), Units.s(20));
    }

    void textDidChange(string searchText) {
        // Matching uses the display text, not the raw option, and ignores case in the current
        // culture. Clearing the text restores the full list.
        filteredOptions = searchText.Length == 0 ? options : options.Where(option => display(option).Contains(searchText, StringComparison.CurrentCultureIgnoreCase)).ToList();
        // The label shows only when a non-empty query matches nothing.
        nothingLabel.isHidden = filteredOptions.Count > 0 || searchText.Length == 0;
        tableView.reloadData();
    }

    public int numberOfRows(AETableView tableView, int section) => filteredOptions.Count;
    public double heightForHeader(AETableView tableView, int section) => Units.s(8);
    public double heightForFooter(AETableView tableView, int section) => Units.s(8);

    public UIElement cell(AETableView tableView, IndexPath indexPath) {
        var cell = tableView.dequeue("cell", () => new DMTableViewCell());
        // The row indexes the filtered list, so row numbers always refer to the current search
        // results.
        var option = filteredOptions[indexPath.row];
        var locked = lockedOptions.Contains(option);
        cell.textLabel.text = display(option);
        cell.textLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), locked ? Theme.textSubtle : Theme.textBold);
        cell.horizontalInset = Units.s(14);
        // A checkmark appears only on the selected option when it is not locked. Otherwise null is
        // set, so a reused cell drops a previous checkmark.
        cell.accessoryView = option != selectedOption || locked ? null : new FontIcon {
            Glyph = "\uECCB",
            FontSize = Units.s(16),
            FontFamily = new("Segoe Fluent Icons"),
            Foreground = new SolidColorBrush(Theme.textTitle)
        };
        return cell;
    }

    public void didSelectRow(AETableView tableView, IndexPath indexPath) {
        var option = filteredOptions[indexPath.row];
        // A locked option without an onLockedTap handler is selected like any other option.
        if (lockedOptions.Contains(option) && onLockedTap != null) {
            dismiss(true, onLockedTap);
            return;
        }
        onSelect(option);
        dismiss(true, null);
    }
}
