/*
 * Shows a call's summary or timed transcript lines as a table that serves as its own data source
 * and delegate. load picks the rows, either a scheduled call's message, transcript entries with
 * start and stop times sorted by start, or the plain summary, and then reloads. Selecting a row
 * highlights it and passes its time range to the controller. selectedIndexPath is shared by
 * selection handling and cell creation.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace IxvoTia;

public sealed record SummaryItem(string text, double start, double stop);

public class SummaryTableView : AETableView, AETableViewDataSource, AETableViewDelegate
{

    #region props

    public CallController? controller = null;
    public bool allowsSelection = true;
    public List<SummaryItem> items = [];
    public IndexPath? selectedIndexPath = null;
    public void deselectCurrentRow()
    {
        // Does nothing when no row is selected.
        if (this.selectedIndexPath is not IndexPath selectedIndexPath) return;
        (this.cellForRow(selectedIndexPath) as SummaryCell)?.setSelected(false);
        this.selectedIndexPath = null;
    }
    public CallDelegate? call = null;

    #endregion


    public SummaryTableView() : base(AETableView.Style.plain)
    {
        this.Background = null;
        this.dataSource = this;
        this.@delegate = this;
        this.separatorColor = ColorAcheron.clear;

    }

    public void colorSubviews()
    {
        // Skips reloading while the view is not yet attached to a XAML root.
        if (XamlRoot is null) return;
        this.reloadData();
    }

    public void load(CallDelegate call)
    {
        this.call = call;
        // Rows can be selected only when the call has a recording.
        allowsSelection = call.hasRecording;
        // A scheduled call with a non-empty trimmed message takes precedence over any transcript
        // or summary and returns early.
        if (call.call_status == "scheduled" && call.message?.Trim() is String msg && msg.Length > 0) { items = new[] { new SummaryItem(msg, 0, 0) }.ToList(); reloadData(); return; }
        if (call.transcript_object is String { Length: > 0 } transcriptObj)
        {
            // Turns parenthesised pairs into bracketed ones, so ": (3, 7.5)" becomes ": [3, 7.5]",
            // before the entries are read as values.
            var replaced = Regex.Replace(transcriptObj, @":\s*\((\d+(?:\.\d+)?),\s*(\d+(?:\.\d+)?)\)", ": [$1, $2]");
            this.items = replaced.toAttributes().Select(entry =>
            {
                // Entries without at least two numeric times become null and are dropped by
                // OfType.
                if (entry.Value is List<object> { Count: >= 2 } times && number(times[0]) is double start
                    && number(times[1]) is double stop)
                    return new SummaryItem(entry.Key, start, stop);
                return null;
            }).OfType<SummaryItem>().OrderBy(item => item.start).ToList();
        }
        else if (call.summary is String summary) { items = [new SummaryItem(summary, 0, 0)]; }
        else { items = []; }
        reloadData();
    }

    #region formatting
    /// <summary>
    /// Both integer and fractional times become doubles, so 3 gives 3.0. Any other type gives null.
    /// </summary>
    static double? number(object value)
        => value switch
        {
            long v => v,
            double v => v,
            _ => null
        };
    #endregion

    #region delegate

    public double heightForRow(AETableView tableView, IndexPath indexPath)
        => SummaryCell.rowHeight(items[indexPath.row], this.width);
    public bool canSelectRow(AETableView tableView, IndexPath indexPath) => allowsSelection;
    public void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        if (indexPath.section != 0) return;
        deselectCurrentRow();
        selectedIndexPath = indexPath;
        (this.cellForRow(indexPath) as SummaryCell)?.setSelected(true);
        var item = items[indexPath.row];
        // The callback clears the highlight only if this row is still selected, so it cannot clear
        // a newer selection.
        controller?.onTranscriptLineTapped(indexPath.row, [item.start, item.stop], () =>
        {
            if (selectedIndexPath != indexPath) return;
            deselectCurrentRow();
        });
    }

    #endregion
    #region datasource

    public int numberOfRows(AETableView tableView, int section) => items.Count;

    public UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        var cell = tableView.dequeue<SummaryCell>("SummaryCell", () => new SummaryCell());
        // Resets the highlight on reused cells.
        cell.setSelected(indexPath == selectedIndexPath);
        cell.load(items[indexPath.row], indexPath.row == 0);
        return cell;
    }

    #endregion
}
