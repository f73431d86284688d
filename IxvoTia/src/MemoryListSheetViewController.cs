/*
 * Presents a list of memory strings under a group title as a sheet, with a Done button that
 * dismisses it. The row count comes from the memories list, and each row's height is measured from
 * its text. Cells are reused through the "cell" identifier, and rows cannot be selected.
 */
using Acheron;
using System.Collections.Generic;

namespace IxvoTia
{
    public class MemoryListSheetViewController : DMTableViewController
    {
        readonly string groupTitle;
        readonly IReadOnlyList<string> memories;

        public MemoryListSheetViewController(string groupTitle, IReadOnlyList<string> memories)
            : base(true)
        {
            this.groupTitle = groupTitle;
            this.memories = memories;
        }

        public override void setupSubviews()
        {
            base.setupSubviews();
            title = groupTitle;
            navigationItem.rightBarButtonItem = new BarButtonItem("Done".localized, null, null, BarButtonItem.Style.done, dismissSheet);
        }

        void dismissSheet() => dismiss(true);

        public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
        {
            return false;
        }

        public override double heightForRow(AETableView tableView, IndexPath indexPath)
        {
            // Measures at the table width minus the card inset on both sides, so heights match the
            // width the card draws at.
            return MemoryCell.height(memories[indexPath.row], tableView.width - 2.0 * tableView.cardInset);
        }

        public override int numberOfRows(AETableView tableView, int section)
        {
            return memories.Count;
        }

        public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // The factory runs only when no reusable cell exists; reused cells are reloaded below,
            // so stale text does not remain.
            var cell = tableView.dequeue<MemoryCell>("cell", () =>
            {
                return new MemoryCell();
            });
            cell.load(memories[indexPath.row]);
            return cell;
        }
    }
}
