using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace IxvoTia;

/// <summary>
/// The memory graph: node views laid out on a canvas inside a zoomable scroll
/// viewer. On load the graph is fitted to the viewport, and the ambient
/// animations start once the nodes have appeared. After each zoom the canvas is
/// resized so that it keeps at least a screen of free space around the nodes.
/// Lines are straight <see cref="GraphEdge"/> segments clipped to the node
/// circles, stroked into one Path.
/// </summary>
public class MemoryGraphView : AEView
{
    /// <summary>
    /// Nodes and their views are kept index-aligned: nodeViews[i] shows nodes[i], which the
    /// position sync and ambient animations rely on.
    /// </summary>
    readonly ScrollViewer scrollView;
    readonly AEView canvasView;
    readonly Path hierarchyLayer;
    List<GraphEdge> edges = new();
    readonly List<GraphNodeView> nodeViews = new();
    EdgeInsets externalInset = EdgeInsets.zero;
    int lastDataFingerprint = 0;
    bool pendingInitialZoom = false;
    /// <summary>
    /// Current zoom factor; stretch divides the viewport by it, so the buffer is measured in canvas
    /// units.
    /// </summary>
    double zoomScale = 1.2;
    double fitZoomScale = 1.2;
    Windows.Foundation.Size laidOutSize = new(0, 0);
    DispatchWorkItem ambientWork = null;

    /// <summary>The laid-out nodes.</summary>
    public List<GraphNode> nodes { get; private set; } = new();

    /// <summary>Invoked when a node with a source or memories is tapped.</summary>
    public Action<GraphNode> onNodeTapped;

    /// <summary>
    /// Rebuilds the graph from the given groups and sources unless their fingerprint matches the
    /// last load.
    /// </summary>
    public void loadData(
        IReadOnlyList<MemoryGroup> groups,
        IReadOnlyList<KnowledgeSource> sources)
    {
        // An unchanged dataset keeps the live graph, so reloading the same data
        // doesn't relayout the nodes or restart their animations.
        var fingerprint = dataFingerprint(groups, sources);
        if (fingerprint == lastDataFingerprint) return;
        lastDataFingerprint = fingerprint;

        // Old views are stopped and detached before the lists are replaced so no animation keeps
        // running on a removed view.
        stopSimulation();
        ambientWork?.cancel();
        foreach (var nodeView in nodeViews)
        {
            nodeView.stopAmbientAnimations();
            ViewAcheron.removeFromSuperview(nodeView);
        }
        nodeViews.Clear();

        var built = GraphDataBuilder.build(groups, sources);
        nodes = built.nodes;
        edges = built.edges;
        // An empty dataset leaves a zero-sized canvas and no lines, with no appear or ambient work
        // scheduled.
        if (nodes.Count == 0)
        {
            hierarchyLayer.Data = null;
            canvasView.Width = 0;
            canvasView.Height = 0;
            return;
        }

        for (var index = 0; index < nodes.Count; index++)
        {
            var node = nodes[index];
            var nodeView = new GraphNodeView(node);
            canvasView.addSubview(nodeView);
            nodeViews.Add(nodeView);
            // Appear delays are spread over at most 0.8 s, 0.02 s per node; with 10 nodes the last
            // starts at 0.2 s, with 50 or more at 0.8 s.
            var appear = Math.Min(0.8, nodes.Count * 0.02);
            nodeView.animateIn(appear * index / Math.Max(nodes.Count - 1, 1));
            // Only nodes with a source URL or memories get a tap action.
            if (node.sourceURL != null || node.memories.Count > 0)
            {
                nodeView.addAction(() => onNodeTapped?.Invoke(node));
            }
        }
        stretch(false);
        // Before the view has a real size the fit can't be computed, so it is deferred to the
        // first layout pass with a new size.
        if (this.width > 0 && this.height > 0) applyInitialZoom();
        else pendingInitialZoom = true;
        // Let the appear animations land before the ambient animations loop.
        ambientWork = new DispatchWorkItem(startAmbientAnimations);
        // Waits for the longest appear delay plus 0.55 s; the work item is cancelled if new data
        // arrives first.
        DispatchQueue.main.asyncAfter(Math.Min(0.8, nodes.Count * 0.02) + 0.55, ambientWork);
    }

    /// <summary>Stores the inset for the graph content and lays the canvas out again.</summary>
    public void setScrollInset(EdgeInsets inset)
    {
        externalInset = inset;
        if (nodes.Count > 0) stretch(false);
    }

    public void updateColors()
    {
        hierarchyLayer.Stroke = new SolidColorBrush(ColorMitra.mitraAccent.alpha(0.3));
    }

    /// <summary>The node's on-screen rect, centred horizontally on the node with its top
    /// one radius above the centre.</summary>
    static Windows.Foundation.Rect nodeDisplayRect(GraphNode node)
    {
        var width = GraphNodeView.nodeWidth(node);
        return new Windows.Foundation.Rect(node.position.X - width / 2, node.position.Y - node.radius, width,
            GraphNodeView.nodeHeight(node));
    }

    /// <summary>The bounding box of the laid-out nodes.</summary>
    Windows.Foundation.Rect nodeBoundingRect()
    {
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;
        foreach (var node in nodes)
        {
            var rect = nodeDisplayRect(node);
            minX = Math.Min(minX, rect.Left);
            maxX = Math.Max(maxX, rect.Right);
            minY = Math.Min(minY, rect.Top);
            maxY = Math.Max(maxY, rect.Bottom);
        }
        // With no nodes the min/max values are still at their extremes, so an empty rect is
        // returned instead.
        if (nodes.Count == 0) return default;
        return new Windows.Foundation.Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>Clamps an offset into the range from zero to the given extent.</summary>
    static double homing(double current, double extent) => Math.Min(Math.Max(current, 0), extent);

    /// <summary>Sizes the scrollview content to the node extent plus a screen of free space, shifts
    /// every node right/down onto the buffer, and keeps the view anchored on the same content.</summary>
    void stretch(bool animated = true)
    {
        var scale = zoomScale;
        // The free space is one viewport in canvas units at the current zoom, never less than
        // Units.s(80); at width 400 and zoom 2 that is 200.
        var absoluteBuffer = Math.Max(this.width / scale, Units.s(80));
        var absoluteVertBuffer = Math.Max(this.height / scale, Units.s(80));
        if (nodes.Count == 0)
        {
            canvasView.Width = absoluteBuffer;
            canvasView.Height = absoluteVertBuffer;
            scrollView.ChangeView(0, 0, null, true);
            return;
        }
        var rect = nodeBoundingRect();
        var priorHorizontalOffset = scrollView.HorizontalOffset;
        var priorVerticalOffset = scrollView.VerticalOffset;
        canvasView.Width = absoluteBuffer * 2 + rect.Width;
        canvasView.Height = absoluteVertBuffer * 2 + rect.Height;
        ViewAcheron.topLeft(hierarchyLayer, 0, 0, canvasView.Width, canvasView.Height, false);
        // Shifting by this puts the bounding box's top-left at exactly one buffer from the canvas
        // origin.
        var shiftX = rect.X - absoluteBuffer;
        var shiftY = rect.Y - absoluteVertBuffer;
        foreach (var node in nodes)
            node.position = new Windows.Foundation.Point(node.position.X - shiftX, node.position.Y - shiftY);
        syncNodePositions();
        drawEdges();
        // The old offset is converted to canvas units and shifted with the nodes so the same
        // content stays in view.
        var newHorizontalOffset = priorHorizontalOffset / scale - shiftX;
        var newVerticalOffset = priorVerticalOffset / scale - shiftY;
        scrollView.UpdateLayout();
        // The unclamped jump is applied first without animation; the second call then homes it
        // into range, animated only if requested.
        scrollView.ChangeView(newHorizontalOffset * scale, newVerticalOffset * scale, null, true);
        scrollView.ChangeView(homing(newHorizontalOffset, absoluteBuffer + rect.Width) * scale,
            homing(newVerticalOffset, absoluteVertBuffer + rect.Height) * scale, null, !animated);
    }

    public void stopSimulation()
    {
        // The layout is static; there is no running simulation to stop.
    }

    /// <summary>
    /// Order-sensitive hash of the titles, memories and source fields; equal hashes are treated as
    /// unchanged data, so a collision would skip a reload.
    /// </summary>
    static int dataFingerprint(IReadOnlyList<MemoryGroup> groups, IReadOnlyList<KnowledgeSource> sources)
    {
        var hash = new HashCode();
        foreach (var group in groups)
        {
            hash.Add(group.memoryTitle);
            foreach (var memory in group.memories) hash.Add(memory);
        }
        foreach (var source in sources)
        {
            hash.Add(source.memoryTitle);
            hash.Add(source.type);
            hash.Add(source.url);
        }
        return hash.ToHashCode();
    }

    void startAmbientAnimations()
    {
        // Both counts bound the loop so a length mismatch can't index past either list.
        for (var index = 0; index < nodeViews.Count && index < nodes.Count; index++)
        {
            if (nodes[index].isFolder) nodeViews[index].startGlowAnimation();
            else nodeViews[index].startBreathingAnimation();
        }
    }

    void syncNodePositions()
    {
        for (var index = 0; index < nodeViews.Count && index < nodes.Count; index++)
        {
            var node = nodes[index];
            ViewAcheron.topLeft(nodeViews[index], node.position.X - GraphNodeView.nodeWidth(node) / 2,
                node.position.Y - node.radius, GraphNodeView.nodeWidth(node), GraphNodeView.nodeHeight(node), true);
        }
    }

    void drawEdges()
    {
        // One stroked path over each edge's centre-to-centre segment clipped
        // to the two disc radii.
        var geometry = new GeometryGroup();
        foreach (var edge in edges.Where(edge => edge.from < nodes.Count && edge.to < nodes.Count))
        {
            var fromCentre = nodes[edge.from].position;
            var toCentre = nodes[edge.to].position;
            var deltaX = toCentre.X - fromCentre.X;
            var deltaY = toCentre.Y - fromCentre.Y;
            var length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            var fromRadius = nodes[edge.from].radius;
            var toRadius = nodes[edge.to].radius;
            // Coincident or overlapping discs get no line, which also avoids dividing by a zero
            // length.
            if (length <= 0 || length <= fromRadius + toRadius) continue;
            var directionX = deltaX / length;
            var directionY = deltaY / length;
            geometry.Children.Add(new LineGeometry
            {
                StartPoint = new Windows.Foundation.Point(fromCentre.X + directionX * fromRadius,
                    fromCentre.Y + directionY * fromRadius),
                EndPoint = new Windows.Foundation.Point(toCentre.X - directionX * toRadius,
                    toCentre.Y - directionY * toRadius),
            });
        }
        hierarchyLayer.Data = geometry;
    }

    void handleDoubleTap(Windows.Foundation.Point pointInCanvas)
    {
        // Below the maximum zoom a double tap doubles the zoom, capped at the maximum, centred on
        // the tapped point; at the maximum it returns to the fitted zoom.
        if (zoomScale < scrollView.MaxZoomFactor - 0.0001)
        {
            var scale = Math.Min(zoomScale * 2, scrollView.MaxZoomFactor);
            // Offsets the tap by half a viewport in canvas units at the new scale so the point
            // lands mid-screen; negative offsets are clamped to zero.
            var relativeX = pointInCanvas.X - (this.width / scale) / 2;
            var relativeY = pointInCanvas.Y - (this.height / scale) / 2;
            scrollView.ChangeView(Math.Max(0, relativeX * scale), Math.Max(0, relativeY * scale),
                (float)scale, false);
        }
        else scrollView.ChangeView(null, null, (float)fitZoomScale, false);
    }

    void applyInitialZoom()
    {
        var rect = nodeBoundingRect();
        // A graph with zero width or height has no fit scale, so the current zoom is kept.
        if (rect.Width <= 0 || rect.Height <= 0) return;
        // Use the full viewport when fitting the loaded graph.
        var availWidth = this.width;
        var availHeight = this.height;
        // Fits the whole graph with 15% margin; e.g. a 400×800 view over a 1000×1000 graph gives
        // 0.4 × 0.85 = 0.34 before clamping.
        var scale = Math.Min(availWidth / rect.Width, availHeight / rect.Height) * 0.85;
        var clampedScale = Math.Clamp(scale, scrollView.MinZoomFactor, scrollView.MaxZoomFactor);
        fitZoomScale = clampedScale;
        zoomScale = clampedScale;
        stretch(false);
        // Centres the scaled canvas in the viewport.
        var offsetX = Math.Max(0, canvasView.Width * clampedScale / 2 - this.width / 2);
        var offsetY = Math.Max(0, canvasView.Height * clampedScale / 2 - this.height / 2);
        void onLayoutUpdated(object sender, object e)
        {
            // WinUI's ScrollViewer can report stale ZoomFactor/Offset values during the same layout
            // pass as an extent/viewport change. Wait until the offset range is live before applying
            // the initial crop; otherwise the graph can visibly build from the old zoom.
            if (scrollView.ExtentWidth < canvasView.Width - 1 ||
                scrollView.ExtentHeight < canvasView.Height - 1) return;
            // The zoom is reapplied until the scroll viewer reports it, and only then is the
            // handler removed and the centring offset applied.
            if (Math.Abs(scrollView.ZoomFactor - clampedScale) > 0.001)
            {
                scrollView.ChangeView(null, null, (float)clampedScale, true);
                return;
            }
            scrollView.LayoutUpdated -= onLayoutUpdated;
            scrollView.ChangeView(offsetX, offsetY, null, true);
        }
        scrollView.LayoutUpdated += onLayoutUpdated;
        scrollView.InvalidateMeasure();
    }

    // MARK: - Event handlers

    public override void layoutSubviews()
    {
        // The scroll view tracks the bounds, and a dataset waiting for real
        // width/height lays out now.
        var newSize = new Windows.Foundation.Size(this.width, this.height);
        // Layout work runs only when the size actually changes, so repeated passes at the same
        // size don't re-stretch the canvas.
        var sizeChanged = newSize != laidOutSize;
        laidOutSize = newSize;
        ViewAcheron.topLeft(scrollView, 0, 0, this.width, this.height, false);
        if (!sizeChanged || nodes.Count == 0) return;
        if (pendingInitialZoom)
        {
            pendingInitialZoom = false;
            applyInitialZoom();
        }
        else stretch(false);
    }

    /// <summary>Zoom ended: keep the canvas at least screen-sized around the nodes
    /// at the new zoom factor.</summary>
    void onViewChanged(object sender, ScrollViewerViewChangedEventArgs args)
    {
        // Only finished view changes with a new zoom factor restretch; plain scrolls and
        // intermediate frames are ignored.
        if (args.IsIntermediate || Math.Abs(scrollView.ZoomFactor - zoomScale) < 0.0001)
            return;
        zoomScale = scrollView.ZoomFactor;
        stretch();
    }

    void onDoubleTapped(object sender, DoubleTappedRoutedEventArgs args) =>
        handleDoubleTap(args.GetPosition(canvasView));
}
