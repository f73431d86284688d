/*
 * Draws a trim bar for a video: a track with end caps and tick marks, start and end handles, an
 * outlined selected range and a playhead line. layoutSubviews maps startTime, endTime and
 * currentTime to x positions in proportion to duration, and timeForX maps pointer x back to a
 * time. A press picks the nearest target, moves update the matching time and notify the delegate,
 * and a release with no target seeks to the tapped point. Handles and the range outline are
 * highlighted while a handle is dragged or the range is trimmed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Acheron;

namespace IxvoTia;

public class VideoTrimmerView : AEView {
    public VideoTrimmerViewDelegate @delegate;

    private double _duration;
    public double duration {
        get => _duration;
        set {
            _duration = value;
            setNeedsLayout();
        }
    }
    private double _startTime;
    public double startTime {
        get => _startTime;
        set {
            _startTime = value;
            updateActiveState();
            setNeedsLayout();
        }
    }
    private double _endTime;
    public double endTime {
        get => _endTime;
        set {
            _endTime = value;
            updateActiveState();
            setNeedsLayout();
        }
    }
    private double _currentTime;
    public double currentTime {
        get => _currentTime;
        set {
            _currentTime = value;
            setNeedsLayout();
        }
    }
    /// <summary>
    /// True when either end has moved off the full range; this keeps the highlight on after a drag
    /// ends.
    /// </summary>
    private bool isTrimmed => startTime > 0 || endTime < duration;

    private readonly Border trackView;
    private readonly Border leftEndCap;
    private readonly Border rightEndCap;
    private readonly Border selectedRangeView;
    private readonly TrimHandleView leftHandle;
    private readonly TrimHandleView rightHandle;
    private readonly AEView tickContainer;
    private readonly List<ColorView> ticks = new();
    private readonly AEView playheadTouchArea;
    private readonly ColorView playheadLine;
    /// <summary>
    /// Set on press by target() and reset to none by endDrag; it decides what onMoved changes.
    /// </summary>
    private DragTarget activeDrag = DragTarget.none;
    /// <summary>
    /// Lets onReleased tell a press on this view apart from a release that arrives without a press.
    /// </summary>
    private bool pressed;

    private static double trackHeight => Units.s(54);
    private static double handleWidth => Units.s(24);
    private static double handleHeight => Units.s(54);
    private static double endCapWidth => Units.s(20);
    private static double endCapHeight => Units.s(54);
    private static double playheadTouchWidth => Units.s(24);
    private static double playheadLineWidth => Units.s(4);
    private static double playheadLineHeight => Units.s(46);
    private static double cornerRadius => Units.s(12);
    private static double endCapCornerRadius => Units.s(8);
    /// <summary>
    /// Every fifth tick is drawn taller, so 20 ticks give four long marks.
    /// </summary>
    private const int tickCount = 20;

    public VideoTrimmerView() {
        // Child views ignore hit testing so pointer events reach this view, which does its own hit
        // testing in target().
        trackView = new Border { IsHitTestVisible = false };
        leftEndCap = new Border { IsHitTestVisible = false };
        rightEndCap = new Border { IsHitTestVisible = false };
        selectedRangeView = new Border {
            IsHitTestVisible = false,
            BorderBrush = new SolidColorBrush(ColorAcheron.rgb(0xffCC00))
        };
        leftHandle = new TrimHandleView(TrimHandleView.Direction.left);
        rightHandle = new TrimHandleView(TrimHandleView.Direction.right);
        tickContainer = new AEView { IsHitTestVisible = false };
        // Only used for its frame as a touch target; events still go to the parent.
        playheadTouchArea = new AEView { IsHitTestVisible = false };
        playheadLine = new ColorView(ColorMitra.mitraAccent);

        this.addSubview(trackView);
        this.addSubview(leftEndCap);
        this.addSubview(rightEndCap);
        this.addSubview(tickContainer);
        for (int i = 0; i < tickCount; i++) {
            var tick = new ColorView(ColorAcheron.clear);
            tickContainer.addSubview(tick);
            ticks.Add(tick);
        }
        // Stays hidden until updateActiveState finds a drag or a trim.
        selectedRangeView.isHidden = true;
        this.addSubview(selectedRangeView);
        this.addSubview(leftHandle);
        this.addSubview(rightHandle);
        AutomationProperties.SetName(leftHandle, "Trim Start".localized);
        AutomationProperties.SetName(rightHandle, "Trim End".localized);
        AutomationProperties.SetName(playheadTouchArea, "Current Position".localized);
        this.addSubview(playheadTouchArea);
        playheadTouchArea.addSubview(playheadLine);

        PointerPressed += (_, e) => onPressed(e);
        PointerMoved += (_, e) => onMoved(e);
        PointerReleased += (_, e) => onReleased(e);
        // Clears drag state when capture is lost without a normal release, so a drag cannot stay
        // active.
        PointerCaptureLost += (_, _) => endDrag();
        colorSubviews();
    }

    private double timeForX(double x) {
        // Guards against division by zero before layout or before a duration is set.
        if (trackView.width <= 0 || duration <= 0) return 0;
        // Example: a track at x 20, width 200, duration 10, pointer at x 120 gives 100/200*10 = 5.
        // x outside the track yields times below 0 or above duration, so callers clamp.
        return (x - trackView.frame.X) / trackView.width * duration;
    }

    private DragTarget target(Point point) {
        var hits = new[] {
            (DragTarget.start, (UIElement)leftHandle),
            (DragTarget.playhead, playheadTouchArea),
            (DragTarget.end, rightHandle),
        };
        // Each frame is widened 12 units horizontally but not vertically. Hidden candidates are
        // skipped. When several overlap, the one whose center is horizontally closest wins. With
        // no hit, FirstOrDefault returns the enum default, none.
        return hits
            .Where(candidate => !candidate.Item2.isHidden && point.X >= candidate.Item2.frame.X - Units.s(12) && point.X <= candidate.Item2.frame.Right + Units.s(12) && point.Y >= candidate.Item2.frame.Y && point.Y <= candidate.Item2.frame.Bottom)
            .OrderBy(hit => Math.Abs(point.X - (hit.Item2.frame.X + hit.Item2.frame.Width / 2)))
            .Select(hit => hit.Item1)
            .FirstOrDefault();
    }

    private void onPressed(PointerRoutedEventArgs e) {
        pressed = true;
        activeDrag = target(e.GetCurrentPoint(this).Position);
        // Capture keeps move and release events coming when the pointer leaves the view during a
        // drag.
        CapturePointer(e.Pointer);
        // Lights the handles as soon as one is grabbed, even when the range is not yet trimmed.
        if (activeDrag == DragTarget.start || activeDrag == DragTarget.end)
            updateActiveState();
    }

    private void onMoved(PointerRoutedEventArgs e) {
        double x = e.GetCurrentPoint(this).Position.X;
        switch (activeDrag) {
            case DragTarget.start: {
                // Start stays between 0 and a quarter below endTime. Example: endTime 10 and a
                // pointer mapping to 9.9 gives 9.75. It also seeks, so the preview follows the new
                // start.
                double value = Math.Max(0, Math.Min(endTime - 0.25, timeForX(x)));
                startTime = value;
                @delegate?.trimmerDidChangeStartTime(value);
                @delegate?.trimmerDidSeekTo(value);
                break;
            }
            case DragTarget.end: {
                // End stays between a quarter above startTime and duration; no seek is reported
                // for the end handle.
                double value = Math.Min(duration, Math.Max(startTime + 0.25, timeForX(x)));
                endTime = value;
                @delegate?.trimmerDidChangeEndTime(value);
                break;
            }
            case DragTarget.playhead: {
                // The playhead is held inside the trimmed range.
                double value = Math.Max(startTime, Math.Min(endTime, timeForX(x)));
                currentTime = value;
                @delegate?.trimmerDidSeekTo(value);
                break;
            }
        }
    }

    private void onReleased(PointerRoutedEventArgs e) {
        // A tap that hit no target jumps the playhead there, clamped to the trimmed range like a
        // playhead drag.
        if (pressed && activeDrag == DragTarget.none) {
            double value = Math.Max(startTime, Math.Min(endTime, timeForX(e.GetCurrentPoint(this).Position.X)));
            currentTime = value;
            @delegate?.trimmerDidSeekTo(value);
        }
        ReleasePointerCapture(e.Pointer);
        endDrag();
    }

    private void endDrag() {
        pressed = false;
        // The highlight is only rechecked when a drag was active; a plain tap leaves it as is.
        if (activeDrag == DragTarget.none) return;
        activeDrag = DragTarget.none;
        updateActiveState();
    }

    private void updateActiveState() {
        // Active while a handle is dragged, or at any time while trimmed.
        bool active = activeDrag is DragTarget.start or DragTarget.end || isTrimmed;
        leftHandle.isActive = active;
        rightHandle.isActive = active;
        selectedRangeView.isHidden = !active;
    }

    /// <summary>
    /// Builds new brushes from the current Theme values, so a later call picks up changed colors.
    /// </summary>
    public void colorSubviews() {
        // 20 percent of the way from the popup background toward the bold text color.
        var trackColor = ColorAcheron.blend(Theme.backPopup, Theme.textBold, 0.2);
        trackView.BorderBrush = new SolidColorBrush(trackColor);
        leftEndCap.Background = new SolidColorBrush(trackColor);
        rightEndCap.Background = new SolidColorBrush(trackColor);
        foreach (var tick in ticks) tick.backgroundColor = trackColor;
        leftHandle.colorSubviews();
        rightHandle.colorSubviews();
    }

    public override void layoutSubviews() {
        trackView.BorderThickness = new Thickness(Units.s(4));
        selectedRangeView.BorderThickness = new Thickness(Units.s(4));
        // The track fills the width between the two end caps.
        trackView.left(endCapWidth, 0, this.width - endCapWidth * 2, trackHeight);
        leftEndCap.left(0, 0, endCapWidth, endCapHeight);
        leftEndCap.CornerRadius = new CornerRadius(endCapCornerRadius, 0, 0, endCapCornerRadius);
        rightEndCap.right(0, 0, endCapWidth, endCapHeight);
        rightEndCap.CornerRadius = new CornerRadius(0, endCapCornerRadius, endCapCornerRadius, 0);
        tickContainer.left(trackView.frame.X + Units.s(8), 0, trackView.width - Units.s(16), trackView.height);
        // The clip trims the half-width overhang of the first and last ticks, which are centered
        // on the container edges.
        tickContainer.Clip = new RectangleGeometry { Rect = new Rect(0, 0, tickContainer.width, tickContainer.height) };
        // Dividing by count minus one puts the first tick at 0 and the last at the full width; for
        // example, a width of 190 gives a spacing of 10.
        double spacing = tickContainer.width / (ticks.Count - 1);
        for (int i = 0; i < ticks.Count; i++) {
            double height = i % 5 == 0 ? Units.s(18) : Units.s(10);
            double width = Units.s(2);
            ticks[i].left(i * spacing - width / 2, 0, width, height);
            ticks[i].cornerRadius = width / 2;
        }
        // With no duration the handles and playhead keep their previous frames, since the ratios
        // below would divide by zero.
        if (duration <= 0) return;
        double startProgress = startTime / duration;
        double endProgress = endTime / duration;
        // The left handle sits wholly left of the start point and the right handle wholly right of
        // the end, so both stay outside the range. Example: track x 20, width 200, start progress
        // 0.25, handle width 24 gives a left handle from 46 to 70.
        leftHandle.left(trackView.frame.X + startProgress * trackView.width - handleWidth, 0, handleWidth, handleHeight);
        rightHandle.left(trackView.frame.X + endProgress * trackView.width, 0, handleWidth, handleHeight);
        selectedRangeView.left(trackView.frame.X + startProgress * trackView.width, 0, (endProgress - startProgress) * trackView.width, trackView.height);
        double playheadX = trackView.frame.X + currentTime / duration * trackView.width;
        // The touch area is centered on the playhead x and inset 2 units from the track's top and
        // bottom.
        playheadTouchArea.topLeft(playheadX - playheadTouchWidth / 2, trackView.frame.Y + Units.s(2), playheadTouchWidth, trackView.height - Units.s(4));
        playheadLine.center(0, 0, playheadLineWidth, playheadLineHeight, false);
        playheadLine.cornerRadius = Units.s(2);
    }

    private enum DragTarget {
        none,
        start,
        end,
        playhead
    }

    /// <summary>
    /// A handle made of a rounded background and a chevron. Active handles turn yellow with a black
    /// chevron; inactive ones use the track color with bold text tint. It also ignores hit testing
    /// and is found through its frame in target().
    /// </summary>
    private sealed class TrimHandleView : AEView {
        public enum Direction {
            left,
            right
        }

        private readonly Direction direction;
        private readonly Border background;
        private readonly ImageView chevronView;
        private bool _isActive;
        public bool isActive {
            get => _isActive;
            set {
                _isActive = value;
                updateColors();
            }
        }
        public TrimHandleView(Direction direction) {
            this.direction = direction;
            IsHitTestVisible = false;
            background = new Border { IsHitTestVisible = false };
            chevronView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
            chevronView.image = ImageDaltalia.daltalia(direction == Direction.left ? "chevron.compact.left" : "chevron.compact.right");
            if (direction == Direction.left) {
                chevronView.RenderTransformOrigin = new Point(0.5, 0.5);
                // Mirrors the left chevron horizontally around its own center.
                chevronView.RenderTransform = new ScaleTransform { ScaleX = -1 };
            }
            this.addSubview(background);
            this.addSubview(chevronView);
            updateColors();
        }

        public void colorSubviews() => updateColors();
        private void updateColors() {
            var backgroundColor = ColorAcheron.blend(Theme.backPopup, Theme.textBold, 0.2);
            background.Background = new SolidColorBrush(isActive ? ColorAcheron.rgb(0xffCC00) : backgroundColor);
            chevronView.tintColor = isActive ? ColorAcheron.black : Theme.textBold;
        }

        public override void layoutSubviews() {
            double radius = VideoTrimmerView.cornerRadius;
            background.topLeft(0, 0, this.width, this.height, false);
            // Only the outer corners are rounded, so the handle joins the range outline flush.
            background.CornerRadius = direction == Direction.left ? new CornerRadius(radius, 0, 0, radius) : new CornerRadius(0, radius, radius, 0);
            // The 56-unit chevron is wider than the handle, so clipping to the handle's bounds
            // cuts it to fit.
            Clip = new RectangleGeometry { Rect = new Rect(0, 0, this.width, this.height) };
            chevronView.center(0, 0, Units.s(56), Units.s(56), false);
        }
    }
}
