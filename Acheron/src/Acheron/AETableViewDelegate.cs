/*
 * Declares the callbacks an AETableView can consult for row height, selection, long press, section
 * headers and footers, scrolling and row anchoring. Every member has a default body, so an
 * implementer overrides only the hooks it needs.
 */
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Input;

namespace Acheron;

public interface AETableViewDelegate {

    /// <summary>
    /// By default every row takes the table's own rowHeight, so rows stay uniform unless this is
    /// overridden.
    /// </summary>
    public double heightForRow(AETableView tableView, IndexPath indexPath) {
        return tableView.rowHeight;
    }

    public void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
    }

    public bool canSelectRow(AETableView tableView, IndexPath indexPath) {
        return true;
    }

    public bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell) {
        return false;
    }

    /// <summary>
    /// The null default supplies no custom header view for any section.
    /// </summary>
    public UIElement viewForHeader(AETableView tableView, int section) {
        return null;
    }

    public double heightForHeader(AETableView tableView, int section) {
        return -1;
    }

    public UIElement viewForFooter(AETableView tableView, int section) {
        return null;
    }

    public double heightForFooter(AETableView tableView, int section) {
        return -1;
    }

    public void willDisplayHeader(AETableView tableView, Label label, int section)
	{
	}

	public void didScroll(AETableView tableView) {
	}

	public double anchorForRow(AETableView tableView, IndexPath indexPath) {
		return 0.0;
	}
}
