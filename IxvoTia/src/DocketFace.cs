using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;
using static Acheron.Units;

namespace IxvoTia;

/// <summary>
/// <para>
/// The one permanent face: "Today". A count — how many items are done out of how many — beside the
/// heading, over the day's list, each row a check and a title. Completing an item fills its check
/// and, after a pause, sinks the row to the bottom of the list.
/// </para>
/// <para>
/// The check changes now; the stamp waits three seconds (a flurry of taps settles into one stamp),
/// and a stamp the store refuses puts the item back as it was.
/// </para>
/// </summary>
public class DocketFace : Face
{
    public bool showsHeading
    {
        get => _showsHeading;
        set {
            _showsHeading = value;
            titleLabel.isHidden = !value;
            progressView.isHidden = !value || rowViews.Count == 0;
        }
    }
    bool _showsHeading = true;

    readonly Label titleLabel = new(null);
    readonly Label emptyLabel = new(null);
    readonly AEView progressView = new();
    readonly Label countLabel = new(null);

    /// <summary>The rows, in the order the screen shows them.</summary>
    List<DocketRowView> rowViews = new();
    List<string> rowIds = new();

    /// <summary>The flush the store is waiting on — tapping again cancels it and restarts the wait.</summary>
    DispatchWorkItem? flushWork;

    /// <summary>The status each pending item had when last confirmed — where a failed stamp puts it back.</summary>
    readonly Dictionary<string, string> originStatus = new();

    /// <summary>Each item's stamp count — only the newest stamp's failure puts the item back.</summary>
    readonly Dictionary<string, int> writeGen = new();

    public DocketFace()
    {
        titleLabel.text = "Today".localized;
        this.addSubview(titleLabel);
        emptyLabel.text = "No items for today.".localized;
        this.addSubview(emptyLabel);
        this.addSubview(progressView);
        progressView.addSubview(countLabel);
        colorSubviews();
    }

    /// <summary>Complete or reopen an item: the check changes now, the stamp waits.</summary>
    void toggle(TodoItem todo)
    {
        // Only the first tap since the last flush records the origin, so toggling back and forth
        // still remembers the confirmed status.
        if (!originStatus.ContainsKey(todo.id)) originStatus[todo.id] = todo.status;
        Observers.userTodos.setStatusLocally(todo.id, todo.isDone ? "open" : "done");
        render(sinking: false);
        // Each tap cancels the queued flush and restarts the three-second wait, so a run of taps
        // leads to one flush.
        flushWork?.cancel();
        DispatchWorkItem work = new DispatchWorkItem(flush);
        flushWork = work;
        DispatchQueue.main.asyncAfter(3, work);
    }

    /// <summary>Stamps every moved item's latest status, and backs out any the store refuses.</summary>
    void flush()
    {
        // The pending set is copied and cleared first, so taps made while stamps are in flight
        // start a new set with fresh origins.
        var origin = new Dictionary<string, string>(originStatus);
        originStatus.Clear();
        render(sinking: true);
        foreach (var (id, from) in origin)
        {
            string to = Observers.userTodos.status(id) ?? from;
            // An item toggled back to where it started needs no stamp.
            if (to == from) continue;
            // Bumps this item's generation; the failure handler captures it to tell whether a
            // newer stamp has since replaced it.
            int gen = (writeGen[id] = writeGen.GetValueOrDefault(id) + 1);
            DaltaliaAPI.setTodoStatus(id, to, () => { }, () =>
            {
                if (writeGen.GetValueOrDefault(id) != gen) return;   // a newer stamp owns this item
                // A failure restores the status from before the whole batch of taps, not just the
                // last one.
                Observers.userTodos.setStatusLocally(id, from);
                render(sinking: true);
            });
        }
    }

    public override double faceHeight
    {
        get {
            // Rows span the card less 16 on each side.
            double rowWidth = cardWidth - s(32);
            double rows = rowViews.Sum(row => row.rowHeight(rowWidth));
            if (showsHeading)
                return rowViews.Count == 0 ? s(14) + s(22) + s(2) + s(18) + s(14)
                                           : s(14) + s(22) + s(4) + rows + s(8);
            return rowViews.Count == 0 ? s(46) : rows + s(16);
        }
    }

    public override CardZone zone => CardZone.permanent;
    public override string identity => "docket";

    public override void load() => render(sinking: true);

    void render(bool sinking)
    {
        List<TodoItem> dayTodos = Observers.userTodos.todaysDocket();
        // Open items first, then done ones, each keeping the store's order.
        List<TodoItem> displayed = dayTodos.Where(todo => !todo.isDone).Concat(dayTodos.Where(todo => todo.isDone)).ToList();
        var byTodo = dayTodos.ToDictionary(todo => todo.id);

        // The order on screen: between stamps the rows already here keep their places and items new
        // to the day follow them; a sink puts open items first and done items last. When a sink only
        // reorders the rows already shown, they slide into place.
        var displayedIds = displayed.Select(todo => todo.id).ToList();
        // Slides only when a sink leaves the same items in a new order; any item added or dropped
        // lays out without animation.
        bool holding = sinking && rowIds.Count > 0 && displayedIds.ToHashSet().SetEquals(rowIds) && !displayedIds.SequenceEqual(rowIds);
        // Between flushes a tapped row stays put instead of jumping; removed items drop out and
        // new ones are added last.
        var ordered = sinking || rowIds.Count == 0
            ? displayed
            : rowIds.Where(byTodo.ContainsKey).Select(id => byTodo[id]).Concat(dayTodos.Where(todo => !rowIds.Contains(todo.id))).ToList();
        var orderedIds = ordered.Select(todo => todo.id).ToList();

        countLabel.text = StringAcheron.format("%d of %d".localized, new object[] { dayTodos.Count(todo => todo.isDone), dayTodos.Count });
        emptyLabel.isHidden = dayTodos.Count > 0;
        progressView.isHidden = !showsHeading || dayTodos.Count == 0;

        // Row views are matched by item id, so a kept item reuses its view and can fade its check.
        var existing = rowIds.Zip(rowViews).ToDictionary(pair => pair.First, pair => pair.Second);
        var rows = new List<DocketRowView>();
        for (int i = 0; i < ordered.Count; i++)
        {
            var todo = ordered[i];
            DocketRowView row = existing.Remove(todo.id, out var reused) ? reused : new DocketRowView();
            // The check only fades on a sink, so a tap changes it without animation and the fade
            // plays when the flush reorders.
            row.load(todo, showsDivider: i < ordered.Count - 1, animateCheck: sinking, onTapped: () => toggle(todo));
            if (row.superview == null) this.addSubview(row);
            rows.Add(row);
        }
        // Views left unmatched belong to items no longer in today's list.
        foreach (var gone in existing.Values) gone.removeFromSuperview();

        rowViews = rows;
        rowIds = orderedIds;
        colorSubviews();
        if (holding) ViewAnimation.animate(0.22, () => { setNeedsLayout(); UpdateLayout(); }, null, 0, false);
        else setNeedsLayout();
    }

    public override void colorSubviews()
    {
        progressView.backgroundColor = Theme.backControl;
        foreach (var row in rowViews) row.colorSubviews();
    }

    public override void layoutSubviews()
    {
        titleLabel.pen = new Pen(FontDaltalia.medium(14 * S), Theme.textTitle, Alignment.natural);
        emptyLabel.pen = new Pen(FontDaltalia.regular(12 * S), Theme.textSubtle, Alignment.natural);
        countLabel.pen = new Pen(FontDaltalia.medium(12 * S), Theme.textSubtle, Alignment.center);
        // A hidden chip takes no width, and the title then spans the full width.
        double chipWidth = progressView.isHidden ? 0 : Math.Ceiling(countLabel.pen.size(countLabel.text ?? "").Width) + s(16);
        progressView.topRight(-s(16), s(12), chipWidth, s(26));
        progressView.applyFixedCorners(s(11));
        countLabel.topLeft(0, 0, progressView.width, progressView.height);
        double titleWidth = progressView.isHidden ? this.width - s(32) : progressView.leadingEdge - s(16) - s(8);
        titleLabel.topLeft(s(16), s(14), titleWidth, s(22));
        emptyLabel.topLeft(titleLabel.leadingEdge, showsHeading ? titleLabel.bottomEdge + s(2) : s(14),
                           titleLabel.width, s(18));
        double rowTop = showsHeading ? titleLabel.bottomEdge + s(4) : s(8);
        foreach (var row in rowViews)
        {
            row.topLeft(0, rowTop, this.width, row.rowHeight(this.width));
            rowTop = row.bottomEdge;
        }
    }
}
