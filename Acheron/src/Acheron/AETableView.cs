/*
 * Shows a scrolling, sectioned list whose rows, headers and footers come from a data source and
 * delegate, and keeps live controls only for items near the viewport. relayoutItems flattens every
 * section into an array of positioned items and sizes the scroll content. Then each layout pass of
 * the inner content (realize) works out which item indexes fall in a window around the scroll
 * offset. It recycles hosts that left the window into pools and binds hosts for new indexes. While
 * a data-source cell callback runs, dequeue hands a pooled cell host back to bind through shared
 * fields, so bind must clear those fields before it asks for a cell.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Acheron;

/// <summary>
/// A vertically scrolling list of rows. Only the rows near the visible area exist as live
/// controls at any time — rows that scrolled away are recycled for the rows coming in
/// through <see cref="AETableView.dequeue"/> with the same identifier, so a list may hold
/// arbitrarily many rows without cost.
/// </summary>
public class AETableView : AEView
{
    public readonly Style style;
    public AETableViewDataSource? dataSource;
    public AETableViewDelegate? @delegate;

    /// <summary>
    /// The width a row occupies, nil for the full width.
    /// </summary>
    public double? rowWidth
    {
        // Skipping equal values avoids a layout pass. Any real change re-runs layoutSubviews,
        // which rebuilds the item list and places the rows again.
        get;
        set
        {
            if (field == value) return;
            field = value;
            setNeedsLayout();
        }
    }

    /// <summary>Switch every colour that depends on the appearance to the one Acheron is using now.</summary>
    public override void recolor(Func<Color, Color> resolve)
    {
        // Only the stored colours change here. Live cell hosts pick up the new card, selection and
        // separator colours on their next paint, and section labels pick up the pens on their next
        // bind.
        cardColor = resolve(cardColor);
        separatorColor = resolve(separatorColor);
        headerPen = headerPen.clone(color: resolve(headerPen.color));
        footerPen = footerPen.clone(color: resolve(footerPen.color));
        selectionColor = resolve(selectionColor);
    }

    public double rowHeight = Screen.s(44);
    /// <summary>
    /// Unlike rowWidth, setting the same inset again still rebuilds the whole item list, because
    /// every item's y starts at contentInsetTop.
    /// </summary>
    public double contentInsetTop { get; set { field = value; relayoutItems(); } }
    public double contentInsetBottom { get; set { field = value; relayoutItems(); } }

    /// <summary>In the inset-grouped style rows are grouped into rounded cards over the background.</summary>
    public double cardInset;
    public Color cardColor = ColorAcheron.white;
    public Color separatorColor = ColorAcheron.rgb(0xd1d1d6);
    public double separatorInsetLeft = Screen.s(16);

    /// <summary>The title above a section of rows.</summary>
    public Pen headerPen = new(Font.system(14 * Units.S), ColorAcheron.rgb(0x6d6d72));
    public Pen footerPen = new(Font.system(13 * Units.S), ColorAcheron.rgb(0x8e8e93));
    public Color selectionColor = ColorAcheron.alpha(ColorAcheron.black, 0.08);
    public double cardRadius = Screen.s(26);

    private readonly Content content;
    private readonly ScrollViewer scroller = new()
    {
        HorizontalScrollMode = ScrollMode.Disabled,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        VerticalScrollMode = ScrollMode.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        ZoomMode = ZoomMode.Disabled,
    };

    /// <summary>
    /// Flat layout of every header, row and footer in content order. The keys of visible are
    /// indexes into this array.
    /// </summary>
    private Item[] items = [];
    private readonly Dictionary<int, Host> visible = [];
    /// <summary>
    /// Hidden cell hosts waiting for reuse, one stack per reuse identifier. Recycled hosts stay in
    /// the content's children and are only hidden, so reusing one never re-adds it.
    /// </summary>
    private readonly Dictionary<string, Stack<CellHost>> cellPool = [];
    private readonly Stack<SectionHost> sectionPool = [];
    /// <summary>
    /// Set by dequeue while the data source builds a cell, and read back by bind right after to
    /// find which pooled host, if any, was taken.
    /// </summary>
    private string dequeuedIdentifier = "";
    private CellHost? dequeued;

    public AETableView(Style style = Style.plain)
    {
        this.style = style;
        // Only the inset-grouped style pulls rows in from the edges to form cards. A plain list
        // uses the full width.
        cardInset = style == Style.insetGrouped ? Screen.s(16) : 0;
        content = new Content(this);
        scroller.Content = content;
        // A resize of either the viewport or the content can make a remembered out-of-range offset
        // reachable, so both retry it.
        scroller.SizeChanged += (_, _) => contentResized();
        content.SizeChanged += (_, _) => contentResized();
        Children.Add(scroller);

        scroller.ViewChanged += (_, _) =>
        {
            // Scrolling moves the realization window, so the content must run realize again to
            // bind rows coming in and recycle rows going out.
            content.setNeedsLayout();
            @delegate?.didScroll(this);
        };
    }

    // MARK: - Data

    internal static void settleAll(DependencyObject node)
    {
        // For each table found, this calls layoutPending on its content and does not descend
        // further into that table's subtree. For any other node, it recurses into every visual
        // child.
        if (node is AETableView table) { table.content.layoutPending(); return; }
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++) settleAll(VisualTreeHelper.GetChild(node, i));
    }

    public void reloadData()
    {
        // Hosts are pushed in descending index order, so the host of the lowest index ends on top
        // of its stack. The next realize, binding in ascending order, pops them back in the same
        // order.
        foreach (var index in visible.Keys.OrderByDescending(index => index).ToArray()) recycle(visible[index]);
        visible.Clear();
        relayoutItems();
    }

    // Every partial update reloads the whole list.
    public void reloadRows(IEnumerable<IndexPath> indexPaths) => reloadData();
    public void reloadSections(IEnumerable<int> sections) => reloadData();
    public void insertRows(IEnumerable<IndexPath> indexPaths) => reloadData();
    public void deleteRows(IEnumerable<IndexPath> indexPaths) => reloadData();

    // Reuses a recycled cell with the same identifier, or makes a new one.
    public T dequeue<T>(string identifier, Func<T> make) where T : UIElement
    {
        dequeuedIdentifier = identifier;
        // Reuse needs a host whose cell is already of the requested type. Otherwise make builds a
        // fresh cell, and bind may still take a pooled host for it by identifier.
        if (cellPool.TryGetValue(identifier, out var pool) && pool.Count > 0 && pool.Peek().cell is T reused)
        {
            dequeued = pool.Pop();
            return reused;
        }
        return make();
    }

    public UIElement? cellForRow(IndexPath indexPath)
    {
        // Header and footer items also carry an IndexPath (section, 0), so the kind check keeps
        // them from matching row 0.
        var index = Array.FindIndex(items, item => item.kind == Kind.row && item.indexPath == indexPath);
        return index >= 0 && visible.TryGetValue(index, out var host) && host is CellHost cell ? cell.cell : null;
    }

    public IndexPath? indexPath(UIElement cell)
    {
        // A linear scan over the live hosts. A cell that is recycled or not realized gives null.
        foreach (var pair in visible)
            if (pair.Value is CellHost host && host.cell == cell) return items[pair.Key].indexPath;
        return null;
    }

    // MARK: - Scrolling

    public bool isRowOnScreen(IndexPath indexPath)
    {
        var item = items.Cast<Item?>().FirstOrDefault(item => item!.Value.kind == Kind.row && item.Value.indexPath == indexPath);
        // Uses the real viewport, [offset, offset + height). A row that only partly shows counts
        // as on screen.
        return item is { } value && value.y < scroller.VerticalOffset + height && value.y + value.height > scroller.VerticalOffset;
    }

    /// <summary>
    /// Covers every realized row, which includes rows up to one screen above and two screens below
    /// the viewport, sorted by position.
    /// </summary>
    public IReadOnlyList<IndexPath> visibleIndexPaths =>
        visible.OrderBy(pair => pair.Key).Where(pair => items[pair.Key].kind == Kind.row).Select(pair => items[pair.Key].indexPath).ToList();

    public double contentOffset => scroller.VerticalOffset;
    /// <summary>
    /// The half-point tolerance absorbs fractional offsets, so a list that is scrolled all the way
    /// still reports its edge.
    /// </summary>
    public bool isAtTop => scroller.VerticalOffset <= 0.5;
    public bool isAtBottom => scroller.VerticalOffset >= scroller.ScrollableHeight - 0.5;
    public double contentSizeHeight { get; private set; }

    public void setContentOffset(double offset, bool animated)
    {
        scroller.ChangeView(null, offset, null, disableAnimation: !animated);

        // An offset the content must grow into is applied again once it has, for up to a second.
        pendingOffset = !animated && offset > scroller.ScrollableHeight + 0.5
            ? (offset, Environment.TickCount64)
            : null;
    }

    private void contentResized()
    {
        // Nothing to do unless setContentOffset remembered an offset the content could not reach
        // yet.
        if (pendingOffset is not var (offset, requested)) return;
        if (Environment.TickCount64 - requested > 1000) { pendingOffset = null; return; }
        // Once the content is tall enough, this is the last retry. Until then, each resize clamps
        // toward the target and keeps it pending.
        if (offset <= scroller.ScrollableHeight + 0.5) pendingOffset = null;
        scroller.ChangeView(null, offset, null, disableAnimation: true);
    }
    private (double offset, long requested)? pendingOffset;

    public void scrollToTop(bool animated = true) => setContentOffset(0, animated);

    public void scrollToRow(IndexPath indexPath, ScrollPosition position = ScrollPosition.top, bool animated = true)
    {
        var item = items.Cast<Item?>().FirstOrDefault(item => item!.Value.kind == Kind.row && item.Value.indexPath == indexPath);
        if (item is not { } value) return;

        var height = this.height;
        // Example with a 600-high view and a row at y 880 of height 44: top gives 880 -
        // contentInsetTop, and middle gives 880 + 22 - 300 = 602.
        var offset = position switch
        {
            ScrollPosition.top => value.y - contentInsetTop,
            ScrollPosition.bottom => value.y + value.height + contentInsetBottom - height,
            _ => value.y + value.height / 2 - height / 2,
        };
        // A row near the top could ask for a negative offset, so this clamps to zero.
        setContentOffset(Math.Max(0, offset), animated);
    }

    // MARK: - Items

    private double headerHeight(int section)
    {
        // The delegate returns a negative value to defer, and with no delegate -1 stands in. An
        // explicit height, zero included, wins over every default below.
        var delegated = @delegate?.heightForHeader(this, section) ?? -1;
        if (delegated >= 0) return delegated;
        if (@delegate?.viewForHeader(this, section) != null) return Screen.s(44);
        if (dataSource?.titleForHeader(this, section) != null) return Screen.s(style == Style.insetGrouped ? 44 : 32);
        // With no header view or title, inset-grouped lists still keep a gap above each card, a
        // smaller one above the first section. Plain lists get no header item at all.
        return style == Style.insetGrouped ? Screen.s(section == 0 ? 12 : 24) : 0;
    }

    private double footerHeight(int section)
    {
        var delegated = @delegate?.heightForFooter(this, section) ?? -1;
        if (delegated >= 0) return delegated;
        var title = dataSource?.titleForFooter(this, section);
        // Footer text is measured at the card width minus 16 of padding on each side. Another 16
        // is added on top of that height.
        return title == null ? 0
            : footerPen.size(title, width - cardInset * 2 - Screen.s(32)).Height + Screen.s(16);
    }

    /// <summary>
    /// Rebuilds every item's position from the data source but does not rebind live hosts. They
    /// keep their index keys and are only moved by the next realize, while reloadData recycles
    /// them.
    /// </summary>
    private void relayoutItems()
    {
        var items = new List<Item>();
        var y = contentInsetTop;
        if (dataSource is { } source)
        {
            var sections = source.numberOfSections(this);
            for (var section = 0; section < sections; section++)
            {
                var header = headerHeight(section);
                // A header or footer of height zero gets no item, so it takes no index and no
                // host.
                if (header > 0) { items.Add(new Item(Kind.header, new IndexPath(section, 0), y, header)); y += header; }

                var rows = source.numberOfRows(this, section);
                for (var row = 0; row < rows; row++)
                {
                    var indexPath = new IndexPath(section, row);
                    // With no delegate every row gets the uniform rowHeight.
                    var height = @delegate?.heightForRow(this, indexPath) ?? rowHeight;
                    items.Add(new Item(Kind.row, indexPath, y, height));
                    y += height;
                }

                var footer = footerHeight(section);
                if (footer > 0) { items.Add(new Item(Kind.footer, new IndexPath(section, 0), y, footer)); y += footer; }
            }
        }

        this.items = items.ToArray();
        // contentSizeHeight leaves out both insets. Example: insets 20 and 30, rows ending at y
        // 320, and minimumContentHeight 500. Then contentHeight is 300, stretch is 200,
        // contentSizeHeight is 500 and the scroll content is 550 high.
        var contentHeight = y - contentInsetTop;
        var stretch = minimumContentHeight is { } minimum ? Math.Max(0, minimum - contentHeight) : 0;
        contentSizeHeight = contentHeight + stretch;
        content.contentHeight = y + contentInsetBottom + stretch;
        content.InvalidateMeasure();
        content.setNeedsLayout();
    }

    /// <summary>When set, a shorter list stretches its content to this height.</summary>
    public double? minimumContentHeight;

    // MARK: - Rendering

    public override void layoutSubviews()
    {
        scroller.topLeft(0, 0, width, height);
        relayoutItems();
    }

    private void realize()
    {
        // The realization window runs from one viewport above the offset to two below. With offset
        // 500 and height 800, it is -300 to 2100.
        var near = scroller.VerticalOffset - height;
        var far = scroller.VerticalOffset + height * 2;
        var contentWidth = content.width;

        var wanted = new List<int>();
        for (var index = 0; index < items.Length; index++)
        {
            var item = items[index];
            // An item is wanted if any part of it overlaps the window. Touching the edge counts
            // too.
            if (item.y + item.height < near || item.y > far) continue;
            wanted.Add(index);
        }

        // This recycles in descending order, for the same reuse order as reloadData. ToList
        // snapshots the keys, because the loop removes from visible.
        foreach (var index in visible.Keys.Where(index => !wanted.Contains(index)).OrderByDescending(index => index).ToList())
        {
            recycle(visible[index]);
            visible.Remove(index);
        }

        foreach (var index in wanted)
        {
            var item = items[index];
            Host host;
            // An index already bound keeps its host and is only repositioned.
            if (visible.TryGetValue(index, out var existing)) host = existing;
            else visible[index] = host = bind(item);

            // Rows narrower than the content are placed per the delegate's `anchorForRow`;
            // headers and footers always span the full content width.
            var width = item.kind == Kind.row ? rowWidth ?? contentWidth : contentWidth;
            // The anchor is a fraction of the free space. A 300-wide row in 400 of content with
            // anchor 0.5 is placed at x 50.
            host.topLeft(width == contentWidth ? 0 : (contentWidth - width) * (@delegate?.anchorForRow(this, item.indexPath) ?? 0),
                         item.y, width, item.height);
        }
    }

    private Host bind(Item item)
    {
        if (item.kind != Kind.row)
        {
            // Headers and footers share one pool, since a section host is rebound for either kind.
            var title = sectionPool.Count > 0 ? sectionPool.Pop() : new SectionHost(this);
            if (title.superview == null) content.Children.Add(title);
            title.isHidden = false;
            var header = item.kind == Kind.header;
            var section = item.indexPath.section;
            title.bind(header ? @delegate?.viewForHeader(this, section) : @delegate?.viewForFooter(this, section),
                       header ? dataSource?.titleForHeader(this, section) : dataSource?.titleForFooter(this, section),
                       header ? headerPen : footerPen, section, header);
            return title;
        }

        // These must be cleared before the data source runs. Otherwise a dequeue from an earlier
        // bind could hand back a host that is already in use.
        dequeued = null;
        dequeuedIdentifier = "";
        var cell = dataSource!.cell(this, item.indexPath);
        // The host comes from a dequeue that popped one, or else from the pool for the identifier
        // the cell was dequeued with, or else it is new. If the data source never called dequeue,
        // the identifier is empty.
        var host = dequeued ?? (cellPool.TryGetValue(dequeuedIdentifier, out var pool) && pool.Count > 0 ? pool.Pop() : new CellHost(this));
        dequeued = null;
        if (host.superview == null) content.Children.Add(host);
        host.isHidden = false;
        // The section's row count lets the host know whether it is the last row and should round
        // its bottom corners and hide its separator.
        host.bind(cell, dequeuedIdentifier, item.indexPath, dataSource.numberOfRows(this, item.indexPath.section));
        return host;
    }

    private void recycle(Host host)
    {
        // Hiding instead of removing keeps the host in the tree, so taking it back from the pool
        // costs no re-insertion.
        host.isHidden = true;
        if (host is CellHost cell)
        {
            if (!cellPool.TryGetValue(cell.identifier, out var pool)) cellPool[cell.identifier] = pool = [];
            pool.Push(cell);
        }
        else if (host is SectionHost label)
        {
            sectionPool.Push(label);
        }
    }

    // MARK: - Pieces

    /// <summary>The content of the scroll viewer; it lays out the rows near the visible area.</summary>
    private class Content : AEView
    {
        private readonly AETableView table;

        public Content(AETableView table)
        {
            this.table = table;
            Background = null;
        }

        /// <summary>
        /// Realization runs as part of the content's own layout, so any setNeedsLayout on the
        /// content brings the live hosts up to date.
        /// </summary>
        public override void layoutSubviews() => table.realize();
    }

    private abstract class Host : AEView;

    private class SectionHost : Host
    {
        private readonly AETableView table;
        private readonly Label label = new();
        private UIElement? custom;

        public SectionHost(AETableView table)
        {
            this.table = table;
            Background = null;
            Children.Add(label);
        }

        public void bind(UIElement? view, string? title, Pen pen, int section, bool header)
        {
            // This also re-adds a view that was moved into another host since it was last bound
            // here.
            if (custom != view || (view != null && view.superview != this))
            {
                if (custom?.superview == this) custom.removeFromSuperview();
                view?.removeFromSuperview();
                custom = view;
                if (view != null) addSubview(view);
            }
            // A custom view replaces the label entirely. With neither a view nor a title, the
            // label hides and only the spacing remains.
            label.isHidden = view != null || title == null;
            label.pen = pen;
            // Headers are one line centred in their height. Footers wrap and start at the top,
            // which matches how footerHeight measured them.
            label.numberOfLines = header ? 1 : 0;
            label.verticalAlignment = header ? Label.VerticalPlacement.center : Label.VerticalPlacement.top;
            label.text = title ?? "";

            // `willDisplayHeader`, once the section's label carries its final text.
            if (header && title != null) table.@delegate?.willDisplayHeader(table, label, section);
            setNeedsLayout();
        }

        public override void layoutSubviews()
        {
            // Text lines up with the cell content inside the card, 16 in from the card edge.
            var inset = table.cardInset + Screen.s(16);
            label.topLeft(inset, label.numberOfLines == 1 ? 0 : Screen.s(8), width - inset * 2, height - Screen.s(8));
            if (custom is { } view) view.topLeft(0, 0, width, height);
        }
    }

    private class CellHost : Host
    {
        private readonly AETableView table;
        private readonly Border card = new();
        private readonly ColorView separator;
        private IndexPath indexPath;
        private bool first, last, selectable, pressed, hovered;

        public string identifier { get; private set; } = "";
        public UIElement? cell { get; private set; }

        public CellHost(AETableView table)
        {
            this.table = table;
            Background = null;
            separator = new ColorView(table.separatorColor);
            Children.Add(card);
            Children.Add(separator);

            // Routed pointer events bubble up from the cell's subviews, so one handler on the host sees them all.
            PointerEntered += (_, _) => { hovered = true; paint(); };
            PointerExited += (_, _) => { hovered = false; pressed = false; paint(); };
            PointerPressed += (_, e) =>
            {
                // Only the left button shows the pressed look. Right taps go to longPressRow
                // instead.
                if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) { pressed = true; paint(); }
            };
            PointerReleased += (_, _) => { pressed = false; paint(); };
            PointerCaptureLost += (_, _) => { pressed = false; paint(); };
            Tapped += (_, _) => { if (selectable) table.@delegate?.didSelectRow(table, indexPath); };
            // Handled is set only when the delegate claims the gesture, so an unclaimed right tap
            // keeps routing.
            RightTapped += (_, e) => { if (cell != null && table.@delegate?.longPressRow(table, indexPath, cell) == true) e.Handled = true; };
        }

        public void bind(UIElement cell, string identifier, IndexPath indexPath, int rows)
        {
            // Moving the new cell out of any previous parent first lets a cell that changed hosts
            // be added here without two parents.
            if (this.cell != cell || cell.superview != this)
            {
                if (this.cell?.superview == this) this.cell.removeFromSuperview();
                cell.removeFromSuperview();
                addSubview(cell);
                this.cell = cell;
            }
            this.identifier = identifier;
            this.indexPath = indexPath;
            first = indexPath.row == 0;
            // Header and footer items never reach a CellHost, so first and last refer only to
            // rows.
            last = indexPath.row == rows - 1;
            // Rows are selectable unless the delegate says otherwise. A non-selectable row neither
            // highlights nor reports taps.
            selectable = table.@delegate?.canSelectRow(table, indexPath) ?? true;
            pressed = false;
            paint();
            setNeedsLayout();

            // The cell is in the tree now, so it lays itself out again.
            if (cell is AEView view) view.setNeedsLayout();
        }

        private void paint()
        {
            var card = table.style == AETableView.Style.insetGrouped ? table.cardColor : ColorAcheron.clear;

            // The selection colour is blended over the card colour.
            var selectedColor = pressed ? ColorAcheron.blend(card, ColorAcheron.alpha(table.selectionColor, 1), table.selectionColor.A / 255d * 1.5)
                              : hovered ? ColorAcheron.blend(card, ColorAcheron.alpha(table.selectionColor, 1), table.selectionColor.A / 255d * 0.6) : card;
            // Inset-grouped rows blend the selection colour onto the card at 1.5 times its alpha
            // when pressed and 0.6 times when hovered. With alpha 20 of 255, that is about 0.12
            // and 0.05.
            var selected = selectable ? selectedColor : card;

            // A plain list has no card to blend over: the highlight is the selection colour itself.
            if (table.style == AETableView.Style.plain && (pressed || hovered) && selectable)
                selected = ColorAcheron.alpha(table.selectionColor, table.selectionColor.A / 255d * (pressed ? 1.5 : 0.6));

            // A fresh brush is built on every paint, so changed colours take effect at once.
            this.card.Background = new SolidColorBrush(selected);

            // Only the first and last rows of a section round their corners, so a section reads as
            // a single card. A one-row section rounds all four.
            var top = table.style == AETableView.Style.insetGrouped && first ? table.cardRadius : 0;
            var bottom = table.style == AETableView.Style.insetGrouped && last ? table.cardRadius : 0;
            this.card.CornerRadius = new CornerRadius(top, top, bottom, bottom);

            separator.backgroundColor = table.separatorColor;
            // Plain lists never draw separators. Grouped lists draw one under each row except the
            // last of its section.
            separator.isHidden = last || table.style == AETableView.Style.plain;
        }

        public override void layoutSubviews()
        {
            card.topLeft(table.cardInset, 0, width - table.cardInset * 2, height);
            cell?.topLeft(table.cardInset, 0, width - table.cardInset * 2, height);
            // One physical pixel thick at any raster scale.
            var line = 1 / Screen.rasterScale;
            separator.topLeft(
                table.cardInset + table.separatorInsetLeft, height - line,
                width - table.cardInset * 2 - table.separatorInsetLeft, line);
            // The cell is added after the separator, so without this it would cover the separator
            // line.
            bringSubviewToFront(separator);
        }
    }

    /// <summary>
    /// y is in content coordinates and already includes contentInsetTop.
    /// </summary>
    private readonly record struct Item(Kind kind, IndexPath indexPath, double y, double height);
    private enum Kind { header, row, footer }

    public enum Style { plain, insetGrouped }
    public enum ScrollPosition { top, middle, bottom }
}
