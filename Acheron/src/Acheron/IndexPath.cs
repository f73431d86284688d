/*
 * Defines a value-equal section/row pair and the data-source contract a table view queries. Only
 * the row count and the cell must be implemented; by default there is one section and there are no
 * header or footer titles.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Acheron;

public readonly record struct IndexPath(int section, int row);
public interface AETableViewDataSource
{
    int numberOfSections(AETableView tableView) => 1;
    int numberOfRows(AETableView tableView, int section);
    UIElement cell(AETableView tableView, IndexPath indexPath);
    string titleForHeader(AETableView tableView, int section) => null;
    string titleForFooter(AETableView tableView, int section) => null;
}
