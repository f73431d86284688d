/*
 * Base for list screens that show a table, or centered placeholder labels when there is no data. A
 * subclass sets isGrouped and overrides rows for a flat list or sectionedRows for titled sections,
 * and hasData and every data source method read whichever one isGrouped selects. Cells come from
 * makeCell and are filled through ListCell.load with their row object. Callers must run
 * dataUpdated after the data changes, because only it switches between the table and the
 * placeholder labels.
 */
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    public abstract class ListViewController: DMTableViewController
    {
        /// <summary>
        /// Each entry is a section title (Item1) and that section's row objects (Item2).
        /// </summary>
        public virtual IReadOnlyList<(string title, IReadOnlyList<object> rows)> sectionedRows =>
            Array.Empty<(string, IReadOnlyList<object>)>();
        public virtual IReadOnlyList<object> rows =>
            Array.Empty<object>();

        public readonly string itemDescribe;
        public readonly bool isGrouped;

        public readonly SearchBar searchBar = new SearchBar();
        public readonly Label nothingLabel = new Label();
        public readonly Label emptyLabel = new Label();
        public readonly AEButton clearButton = AEButtonMitra.mitraSystem();
        public readonly AEView bottomContainer = new AEView();

        public bool hasData
        {
            get
            {
                // Both default lists are empty, so a subclass that overrides neither always
                // reports no data.
                if (!isGrouped) return rows.Count > 0;
                return sectionedRows.Count > 0;
            }
        }

        protected ListViewController(
            string title,
            string itemDescribe,
            bool isGrouped = false): base(true)
        {
            this.itemDescribe = itemDescribe;
            this.isGrouped = isGrouped;

            base.title = title;
        }

        public void dataUpdated()
        {
            nothingLabel.text = nothingText;
            emptyLabel.text = emptyText;
            nothingLabel.isHidden = hasData;
            emptyLabel.isHidden = hasData;
            tableView.isHidden = !hasData;
        }

        public virtual string nothingText => "Nothing here yet.".localized;
        /// <summary>
        /// With itemDescribe "notes" the untranslated text reads "Your notes will appear here."
        /// </summary>
        public virtual string emptyText => "Your %@ will appear here.".localized.format(itemDescribe);


        public override void setupSubviews()
        {
            base.setupSubviews();

            tableView.separatorColor = Theme.separator;

            searchBar.placeholder = "Search %@".localized.format(itemDescribe);
            SearchBarMitra.applyCapsuleField(searchBar);
            installDesktopSearch(searchBar);

            nothingLabel.text = nothingText;
            // Both labels start hidden until dataUpdated decides what is shown.
            nothingLabel.isHidden = true;
            view.addSubview(nothingLabel);
            
            emptyLabel.text = emptyText;
            emptyLabel.isHidden = true;
            view.addSubview(emptyLabel);

            view.addSubview(bottomContainer);
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();

            // Pens are rebuilt on every layout pass, so they pick up the current theme colors.
            nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Acheron.Units.S), Theme.textBold,
                alignment: Acheron.Alignment.center);
            emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Acheron.Units.S), Theme.textSubtle,
                alignment: Acheron.Alignment.center);
            
            bottomContainer.bottom(
                0, -6.s(),
                TabletLayout.contentWidth(view.width) - 40.s(), 50.s());
            
            clearButton.topLeft(0, 0, bottomContainer.width, bottomContainer.height);
        
            nothingLabel.top(0, 420.s(), 250.s(), 20.s());
            emptyLabel.top(0, 448.5.s(), 314.s(), 20.s());
            tableView.top(0, 0, TabletLayout.contentWidth(view.width), view.height);
            tableView.contentInsetTop = safeAreaInsets.top;
            // The bottom inset is the distance from the container's top edge to the bottom of the
            // view, so the last rows can scroll clear of the container.
            tableView.contentInsetBottom = view.height - bottomContainer.topEdge;
        }

        public override int numberOfSections(AETableView tableView)
        {
            // A flat list is shown as one section with no header.
            if (!isGrouped) return 1;
            return sectionedRows.Count;
        }
    
        public override int numberOfRows(AETableView tableView, int section)
        {
            if (!isGrouped) return rows.Count;
            return sectionedRows[section].Item2.Count;
        }

        public override string? titleForHeader(AETableView tableView, int section)
        {
            if (!isGrouped) return null;
            return sectionedRows[section].Item1;
        }
    
        public override UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // Reuses cells under the identifier "cell" and passes makeCell as the factory. The row
            // is then taken by index from the section's list or from the flat list.
            var cell = tableView.dequeue("cell", makeCell);
            cell.load(isGrouped ? sectionedRows[indexPath.section].Item2[indexPath.row] : rows[indexPath.row]);
            return cell;
        }
    
        public abstract ListCell makeCell();
    }
}
