/*
 * A chat-row cell that shows a message's images and attachments as one card or as a tilted,
 * swipeable deck with at most five cards visible. configure builds one card view per URL, derives
 * each card's tilt from a hash of its URL, and restores the front card from the static cardStates
 * map, which is keyed by a hash of the URL list. Pointer handlers turn horizontal drags into
 * handlePan, which flings the front card to the back once the drag passes a threshold and then
 * reorders currentCardOrder. Taps go to handleTap, which routes them to playback controls or to
 * the delegate. A notification can also rotate a matching deck to a given card, and layoutSubviews
 * sizes the whole deck by its front card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Acheron;
using IndexPath = Acheron.IndexPath;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

public class AttachmentDeckCell : ChatCell
{
    public enum Alignment { trailing, leading }

    /// <summary>
    /// Notification name. The observer set up in the constructor reads the userInfo keys uniqueId,
    /// finalIndex and totalImages, and ignores posts whose uniqueId differs from this cell's.
    /// </summary>
    public const string updateCardStackOrder = "UpdateCardStackOrder";

    public List<Attachment> attachments { get; private set; } = new();
    /// <summary>
    /// cardViews and cardRotations run parallel to attachments by index, and currentCardOrder holds
    /// those indices from front to back.
    /// </summary>
    private List<AEView> cardViews = new();
    private List<double> cardRotations = new();
    public List<string> imageUrls = new();
    /// <summary>
    /// Derived in configure from the ordered URL list, so two cells showing the same URLs in the
    /// same order share one persisted front card.
    /// </summary>
    public string uniqueId;
    public long? messageId;
    public AttachmentDeckCellDelegate attachmentDelegate;

    public Alignment alignment { get; private set; }
    public BubblePosition bubblePosition { get; private set; }
    /// <summary>
    /// Static and shared by every cell: it maps a deck's uniqueId to the attachment index last
    /// brought to the front, so a reused cell reopens on the same card.
    /// </summary>
    public static Dictionary<string, int> cardStates = new();

    private List<int> currentCardOrder = new();
    private double topPaddingValue;
    private readonly Scope scope = new();
    private readonly AEView cardStackView = new();
    private readonly Label timestampView = new();
    private readonly Label totalCountLabel = new();
    /// <summary>
    /// dragStart is set only when a press could begin a drag; dragging turns true once movement
    /// passes six scaled units.
    /// </summary>
    private Windows.Foundation.Point? dragStart;
    private bool dragging;

    public AttachmentDeckCell()
    {
        ViewAcheron.addSubview(contentView, cardStackView);
        ViewAcheron.addSubview(contentView, totalCountLabel);
        ViewAcheron.set_isHidden(totalCountLabel, true);

        cardStackView.Tapped += (_, e) =>
        {
            // A drag ends with a Tapped event of its own, and this check keeps that tap from
            // opening the card.
            if (dragging) return;
            handleTap(e.GetPosition(cardStackView), e.OriginalSource as DependencyObject);
        };

        cardStackView.PointerPressed += (_, e) =>
        {
            // Decks with fewer than two cards can't be dragged. Capturing the pointer keeps move
            // and release events coming even after the pointer leaves the stack.
            if (attachments.Count < 2 || !e.GetCurrentPoint(cardStackView).Properties.IsLeftButtonPressed)
                return;
            dragStart = e.GetCurrentPoint(cardStackView).Position;
            dragging = false;
            cardStackView.CapturePointer(e.Pointer);
        };
        cardStackView.PointerMoved += (_, e) =>
        {
            if (dragStart is not { } origin) return;
            var translationX = e.GetCurrentPoint(cardStackView).Position.X - origin.X;
            // Smaller moves are ignored so that jitter still counts as a tap. Once past the
            // threshold, every later move is a drag, even if the pointer comes back.
            if (!dragging && Math.Abs(translationX) < Units.s(6)) return;
            dragging = true;
            handlePan(translationX, false);
        };
        cardStackView.PointerReleased += (_, e) =>
        {
            if (dragStart is not { } origin) return;
            dragStart = null;
            cardStackView.ReleasePointerCapture(e.Pointer);
            // The final translation is measured from the press origin, not from the last move.
            if (dragging) handlePan(e.GetCurrentPoint(cardStackView).Position.X - origin.X, true);
            // Let the tap handler see dragging==true first, then reopen it for the next
            // gesture. The release's own Tapped also lands this drag — it must not open.
            DispatchQueue.main.async(() => dragging = false);
        };
        cardStackView.PointerCaptureLost += (_, _) =>
        {
            // A lost capture carries no usable position, so the drag settles at zero translation.
            if (dragStart is null) return;
            dragStart = null;
            if (dragging) handlePan(0, true);
            dragging = false;
        };
        TimestampHelper.configureTimestampLabel(timestampView);
        ViewAcheron.addSubview(contentView, timestampView);

        // An update is dropped when any key is missing, the id doesn't match, or finalIndex falls
        // outside 0 to totalImages-1. For example, with totalImages 3, finalIndex 3 is rejected.
        NotificationCenter.publisher(updateCardStackOrder).sink(scope, this, (AttachmentDeckCell cell, Notification note) =>
        {
            var uniqueStack = note.userInfo?.@string("uniqueId");
            if (uniqueStack == null) return;
            if (note.userInfo?.@int("finalIndex") is not { } finalIndex) return;
            if (note.userInfo?.@int("totalImages") is not { } total) return;
            if (uniqueStack != cell.uniqueId || finalIndex < 0 || finalIndex >= total) return;
            cell.updateToIndex(finalIndex);
        });

        ActualThemeChanged += (_, _) => updateAppearance();
    }

    /// <summary>
    /// Video playback stops before the attachments are dropped. Translations left by a timestamp
    /// shift are cleared. currentCardOrder and uniqueId stay as they are until configure rebuilds
    /// them.
    /// </summary>
    public override void prepareForReuse()
    {
        base.prepareForReuse();
        foreach (var attachment in attachments)
            (attachment.view as AttachmentVideoView)?.stopPlayback();
        foreach (var cardView in cardViews)
            ViewAcheron.removeFromSuperview(cardView);
        cardViews.Clear();
        cardRotations.Clear();
        attachments.Clear();
        imageUrls.Clear();
        alignment = Alignment.trailing;
        timestampView.text = null;
        ViewAcheron.set_alpha(timestampView, 0);
        timestampView.Translation = Vector3.Zero;
        cardStackView.Translation = Vector3.Zero;
        ViewAcheron.set_alpha(contentView, 1);
    }

    private void updateAppearance()
    {
        // Each wrapper decides its own styling off ActualTheme; just tell them to refresh.
        foreach (var attachment in attachments)
        {
            (attachment.view as AttachmentFileView)?.updateAppearance();
            (attachment.view as AttachmentAudioCardView)?.updateAppearance();
            (attachment.view as AttachmentAudioTileView)?.updateAppearance();
            (attachment.view as AttachmentVideoView)?.updateAppearance();
        }
    }

    /// <summary>
    /// User path: null image or attachment lists become empty lists, and the deck always sits
    /// trailing. reconcileBookedHeight must run after configure because it reads the attachments
    /// that configure builds.
    /// </summary>
    public void load(Message message, IndexPath indexPath, BubblePosition userBubblePosition,
        BubblePosition attachmentBubblePosition, double topPad, double bookedContentHeight)
    {
        messageId = message.id;
        var images = message.images ?? new List<string>();
        var attList = message.attachments ?? new List<string>();
        configure(images, attList, message.created_at, attachmentBubblePosition, Alignment.trailing);
        setTopPadding(topPad);
        reconcileBookedHeight(bookedContentHeight, images, attList);
    }

    // Assistant messages have the same geometry as user ones; only the end the deck sits
    // on differs.
    public void loadAssistant(List<string> imageURLs, List<string> attachmentURLs, Message message,
        IndexPath indexPath, BubblePosition bubblePosition, double topPad, double bookedContentHeight)
    {
        messageId = message.id;
        configure(imageURLs, attachmentURLs, message.created_at, bubblePosition, Alignment.leading);
        setTopPadding(topPad);
        reconcileBookedHeight(bookedContentHeight, imageURLs, attachmentURLs);
    }

    // For a single image, the booked row height is compared with the predicted one; when
    // they disagree, the resize is requested on the next main-queue pass.
    private void reconcileBookedHeight(double booked, List<string> imageURLs, List<string> attachmentURLs)
    {
        // Only a lone image card is checked, and a difference of up to half a unit is tolerated.
        // For example, predicted 240.3 against booked 240 does nothing, while against booked 238
        // it queues a resize.
        if (attachments.Count != 1 || attachments[0].kind != Attachment.Kind.image) return;
        var predicted = Attachment.attachmentRowHeight(imageURLs, attachmentURLs, Message.measuredTableWidth)
            + Attachment.Constants.rowSlack;
        if (Math.Abs(predicted - booked) <= 0.5) return;
        // The id is captured now, so the queued check can tell whether the cell was loaded with
        // other content in the meantime.
        long? loadedFor = messageId;
        DispatchQueue.main.async(() =>
        {
            // The cell may have been reused (and re-loaded) before the pass ran, so only
            // fire for the content this recompute was issued for.
            if (messageId != loadedFor) return;
            attachmentDelegate?.attachmentCellDidResize(this);
        });
    }

    // The topmost bubble's padding lives on the cell; layoutSubviews places the deck below it.
    public void setTopPadding(double padding)
    {
        topPaddingValue = padding;
        setNeedsLayout();
    }

    public void setBubblePosition(BubblePosition position)
    {
        bubblePosition = position;
        // Only a single card carries the bubble's corners; re-corner it for the new position.
        if (attachments.Count == 1)
            applyCorners(attachments[0].view, position);
    }

    /// <summary>
    /// Corners use a scaled 16-unit radius on the deck's side. View types outside the four cases
    /// keep their own corners.
    /// </summary>
    private void applyCorners(UIElement view, BubblePosition position)
    {
        var side = alignment == Alignment.leading
            ? BubblePositionHelper.Side.leading
            : BubblePositionHelper.Side.trailing;
        var corners = BubblePositionHelper.corners(position, side, Units.s(16));
        switch (view)
        {
            case AttachmentImageView iv: iv.corners = corners; break;
            case AttachmentFileView file: file.corners = corners; break;
            case AttachmentVideoView vid: vid.corners = corners; break;
            case AttachmentAudioCardView audio: audio.corners = corners; break;
        }
    }

    public void configure(List<string> imageURLs, List<string> attachmentURLs,
        long timestamp, BubblePosition bubblePosition, Alignment alignment)
    {
        // The URLs are copied, so later changes to the caller's list don't reach imageUrls.
        imageUrls = new List<string>(imageURLs);
        this.alignment = alignment;
        this.bubblePosition = bubblePosition;
        updateAppearance();
        timestampView.text = TimestampHelper.format(timestamp);
        ViewAcheron.set_alpha(timestampView, 0);

        // Images come before attachments, so i < imageURLs.Count marks an image below. The same
        // order feeds the hash, so the same URLs in another order give a different uniqueId.
        var allURLs = imageURLs.Concat(attachmentURLs).ToList();
        // .NET string hash codes are randomized per process, so this key holds only within one
        // run, as long as the in-memory cardStates lasts.
        uniqueId = StringComparer.Ordinal.GetHashCode(string.Concat(allURLs)).ToString();
        var count = allURLs.Count;
        currentCardOrder = Enumerable.Range(0, count).ToList();

        // A persisted front index rotates the fresh 0..n-1 order before any card views are built.
        if (cardStates.TryGetValue(uniqueId, out var persistedIndex))
            ListRotate.rotate(currentCardOrder, persistedIndex);

        foreach (var cardView in cardViews)
            ViewAcheron.removeFromSuperview(cardView);
        cardViews.Clear();
        cardRotations.Clear();
        attachments.Clear();

        var side = alignment == Alignment.leading ? BubblePositionHelper.Side.leading : BubblePositionHelper.Side.trailing;
        // isStack decides whether image cards get a wrapper and whether the stack-specific
        // attachment variant is built.
        var isStack = count > 1;
        var aspect = Message.measuredTableWidth;

        cardRotations = stackRotations(allURLs);
        for (var i = 0; i < count; i++)
        {
            var url = allURLs[i];
            var attachment = i < imageURLs.Count
                ? Attachment.from(url, aspect)
                : Attachment.make(url, side, isStack, aspect);
            if (attachment.view is AttachmentImageView iv)
            {
                iv.onImageLoaded = () =>
                {
                    adoptLoadedImageHeight(iv);
                    setNeedsLayout();
                };
            }
            attachments.Add(attachment);

            AEView cardView;
            // In a stack, an image gets a full-size wrapper slot so that it can be centred at its
            // fitted size. Any other card, and a lone image, is its own card and takes the bubble
            // corners.
            if (isStack && attachment.view is AttachmentImageView)
            {
                cardView = new AEView();
                ViewAcheron.addSubview(cardView, attachment.view);
            }
            else
            {
                cardView = (AEView)attachment.view;
                applyCorners(attachment.view, bubblePosition);
            }
            cardViews.Add(cardView);
        }

        // The count badge appears only when there are more cards than the five that can be shown.
        ViewAcheron.set_isHidden(totalCountLabel, count <= 5);
        if (count > 5)
            totalCountLabel.text = count.ToString();

        // Cards are added back to front so the front card is added last. applyCardLayout then sets
        // the stacking explicitly by z-index.
        foreach (var idx in Enumerable.Reverse(currentCardOrder))
            ViewAcheron.addSubview(cardStackView, cardViews[idx]);

        applyCardLayout(false);
        setNeedsLayout();
    }

    private void adoptLoadedImageHeight(AttachmentImageView imageView)
    {
        // Only a single-card deck adopts the loaded height. The reference check drops a late
        // callback from an image view that no longer belongs to this cell's attachment.
        if (attachments.Count != 1) return;
        var attachment = attachments[0];
        if (attachment == null || object.ReferenceEquals(attachment.view, imageView) == false) return;
        var actual = Attachment.imageHeight(attachment.url, Message.measuredTableWidth);
        if (actual == attachment.size.Height) return;
        // The attachment record is replaced with one that keeps the width but carries the measured
        // height.
        attachments[0] = new Attachment(attachment.kind, attachment.url, attachment.view,
            new Windows.Foundation.Size(attachment.size.Width, actual));
        // Ask the table to re-measure the row for the real image height.
        attachmentDelegate?.attachmentCellDidResize(this);
    }

    /// <summary>
    /// Tilts are deterministic per URL, so a card keeps the same angle across reloads. Zero URLs
    /// give an empty list and one URL gives a single zero.
    /// </summary>
    public static List<double> stackRotations(List<string> urls)
    {
        var count = urls.Count;
        if (count <= 1) return Enumerable.Repeat(0.0, count).ToList();
        // The tilt limit grows by two degrees per card and is capped at ten: two cards tilt within
        // ±4°, five or more within ±10°.
        var maxDegrees = Math.Min(count * 2.0, 10.0);
        var raw = urls.Select(url =>
        {
            // A multiplicative hash over the UTF-8 bytes, seeded with 5381. ulong arithmetic wraps
            // in C#'s default unchecked context.
            ulong hash = 5381;
            foreach (var c in System.Text.Encoding.UTF8.GetBytes(url))
                hash = 127 * hash + c;
            // hash % 2001 falls in 0..2000, which maps to -1..1 and is then scaled by maxDegrees.
            return ((hash % 2001) / 1000.0 - 1) * maxDegrees;
        }).ToList();
        var lo = raw.Min();
        var hi = raw.Max();
        var span = hi - lo;
        // Angles that sit too close together are spread about their midpoint to an eight-degree
        // span. For example, 1° and 3° give center 2 and scale 4, so they become -2° and 6°.
        // Identical angles are left alone.
        if (span > 0.001 && span < 8)
        {
            var center = (hi + lo) / 2;
            var scale = 8 / span;
            raw = raw.Select(degree => center + (degree - center) * scale).ToList();
        }
        // The rest of the cell works with radians.
        return raw.Select(degree => degree * Math.PI / 180).ToList();
    }

    private void handleTap(Windows.Foundation.Point point, DependencyObject source)
    {
        // Only the front card reacts to taps. An audio card ignores them entirely, and an audio
        // tile ignores taps that land on a button inside it.
        if (currentCardOrder.Count == 0) return;
        var frontIdx = currentCardOrder[0];
        var front = attachments[frontIdx].view;
        if (front is AttachmentAudioCardView) return;
        if (front is AttachmentAudioTileView tile && hitsControl(source, tile))
            return;
        if (front is AttachmentVideoView video)
        {
            // The play button toggles playback in place; anywhere else goes to the delegate.
            if (video.isPlayButtonHit(cardStackView.TransformToVisual(video).TransformPoint(point)))
            {
                video.togglePlayback();
                return;
            }
        }
        attachmentDelegate?.attachmentCell(this, frontIdx);
    }

    private static bool hitsControl(DependencyObject source, UIElement container)
    {
        // Walks up the visual parents from the tapped element and stops at the container or at the
        // root, whichever comes first.
        for (var current = source; current is not null && !ReferenceEquals(current, container);
             current = VisualTreeHelper.GetParent(current))
            if (current is AEButton) return true;
        return false;
    }

    private void setTransform(AEView card, double translationX, double rotation)
    {
        // Only the x translation and the rotation change; y stays 0 and the scale stays 1.
        ViewTransformAcheron.set_transform(card, new ViewTransform(translationX, 0, rotation, 1, 1));
    }

    private void handlePan(double translationX, bool ended)
    {
        if (currentCardOrder.Count == 0) return;
        var frontIdx = currentCardOrder[0];
        var v = cardViews[frontIdx];
        // The threshold is 80 scaled units. While dragging, the card lifts above every other card,
        // and its displacement is damped by up to 40%. With a threshold of 80, a drag of 40 shows
        // as 32 and a drag of 160 shows as 96.
        var threshold = Units.s(80);
        var baseRotation = cardRotations[frontIdx];
        if (!ended)
        {
            Canvas.SetZIndex(v, attachments.Count + 1);
            var progress = Math.Min(Math.Abs(translationX) / threshold, 1);
            setTransform(v, translationX * (1 - 0.4 * progress), baseRotation);
        }
        else
        {
            var from = ViewTransformAcheron.get_transform(v).x;
            // The threshold test uses the raw finger travel, not the damped position on screen.
            if (Math.Abs(translationX) > threshold)
            {
                var direction = translationX > 0 ? 1.0 : -1;
                ViewAcheron.set_isUserInteractionEnabled(v, false);
                // The card flies 300 units in the drag direction. When that finishes, it takes the
                // z-index of its new position and slides back to zero.
                Tween.run(0.15, t => setTransform(v, from + (direction * Units.s(300) - from) * t, baseRotation), _ =>
                {
                    // The position is looked up when the fly-out completes, because the order may
                    // have changed during the animation.
                    var position = currentCardOrder.IndexOf(frontIdx);
                    if (position >= 0) Canvas.SetZIndex(v, attachments.Count - position);
                    var flyOutX = ViewTransformAcheron.get_transform(v).x;
                    Tween.run(0.2, t => setTransform(v, flyOutX * (1 - t), baseRotation), null, Tween.easeOut);
                }, Tween.easeOut);
                // The order and cardStates change right away. applyCardLayout skips the flung card
                // so its fly-out transform isn't overwritten.
                currentCardOrder.RemoveAt(0);
                currentCardOrder.Add(frontIdx);
                cardStates[uniqueId] = currentCardOrder[0];
                applyCardLayout(animated: true, skipping: frontIdx);
            }
            else
            {
                // Below the threshold, the card springs back from wherever it currently sits.
                Tween.run(0.15, t => setTransform(v, from * (1 - t), baseRotation), null, Tween.spring(0.8));
            }
        }
    }

    public void updateToIndex(int index)
    {
        // index is an attachment index, and the order is rotated by its current position. For
        // example, in [2,0,1] index 1 sits at position 2, so the order is rotated by 2.
        var position = currentCardOrder.IndexOf(index);
        if (index < 0 || index >= currentCardOrder.Count || position < 0) return;
        ListRotate.rotate(currentCardOrder, position);
        cardStates[uniqueId] = currentCardOrder[0];
        applyCardLayout(false);
    }

    /// <summary>
    /// First pass: the front five get z-indexes from the card count downward, and deeper cards get
    /// negative ones. With 7 cards, positions 0..4 get 7..3 and positions 5 and 6 get -5 and -6.
    /// </summary>
    private void applyCardLayout(bool animated, int? skipping = null)
    {
        for (var position = 0; position < currentCardOrder.Count; position++)
        {
            var idx = currentCardOrder[position];
            if (idx == skipping) continue;
            // Back cards stack in their own order, independent of the visible leader.
            Canvas.SetZIndex(cardViews[idx], position < 5 ? attachments.Count - position : -position);
        }
        for (var position = 0; position < currentCardOrder.Count; position++)
        {
            var i = currentCardOrder[position];
            if (i == skipping) continue;
            var cv = cardViews[i];
            if (position < 5)
            {
                ViewAcheron.set_isHidden(cv, false);
                ViewAcheron.set_alpha(cv, 1);
                // Only the front card takes input.
                ViewAcheron.set_isUserInteractionEnabled(cv, position == 0);
                var target = cardRotations[i];
                if (animated)
                {
                    var from = ViewTransformAcheron.get_transform(cv).rotation;
                    // Only the rotation is animated; each frame reads the card's current x, so a
                    // translation already in flight is kept.
                    Tween.run(0.2, t => setTransform(cv, ViewTransformAcheron.get_transform(cv).x, from + (target - from) * t), null, Tween.easeOut);
                }
                else
                {
                    setTransform(cv, 0, target);
                }
            }
            else
            {
                ViewAcheron.set_isHidden(cv, true);
                ViewAcheron.set_isUserInteractionEnabled(cv, false);
                // Hidden cards have their tilt and offset reset.
                setTransform(cv, 0, 0);
            }
        }
    }

    public void updateTimestampReveal(double progress)
    {
        TimestampHelper.applyReveal(timestampView, progress, 60);
    }

    public void applyTimestampShift(double shift)
    {
        // The shift moves the deck, not the timestamp.
        TimestampHelper.applyBubbleShift(cardStackView, shift, 100, 160);
    }

    // The deck is sized by its front card and anchored at the message-content edge on its
    // side, below topPadding; every back card shares the one card frame. The count badge
    // and the timestamp are placed relative to the deck.
    public override void layoutSubviews()
    {
        base.layoutSubviews();
        var size = frontCardSize;
        if (alignment == Alignment.trailing)
            ViewAcheron.topRight(cardStackView, -Units.s(16), topPaddingValue, size.Width, size.Height);
        else
            ViewAcheron.topLeft(cardStackView, Units.s(16), topPaddingValue, size.Width, size.Height);
        var isStack = attachments.Count > 1;
        for (var i = 0; i < attachments.Count; i++)
        {
            var card = cardViews[i];
            // A lone image is pinned to its side's edge at its fitted size, while images in a
            // stack are centred.
            if (attachments[i].view is AttachmentImageView iv)
            {
                var fit = iv.fittedSize(size);
                if (isStack)
                {
                    // In a stack the fitted image is centred inside its card slot.
                    ViewAcheron.center(card, 0, 0, size.Width, size.Height);
                    ViewAcheron.center(iv, 0, 0, fit.Width, fit.Height);
                }
                else if (alignment == Alignment.trailing)
                    ViewAcheron.right(iv, 0, 0, fit.Width, fit.Height);
                else
                    ViewAcheron.left(iv, 0, 0, fit.Width, fit.Height);
            }
            else
            {
                ViewAcheron.center(card, 0, 0, size.Width, size.Height);
            }
            // Re-apply the card's logical transform for its new frame.
            ViewTransformAcheron.set_transform(card, ViewTransformAcheron.get_transform(card));
        }
        // The badge overhangs the deck's top trailing corner by 8 units, as a 24-unit circle.
        ViewAcheron.topLeft(totalCountLabel, cardStackView.trailingEdge - Units.s(32), cardStackView.topEdge - Units.s(8), Units.s(24), Units.s(24));
        ViewAcheron.set_cornerRadius(totalCountLabel, Units.s(12));
        ViewAcheron.set_backgroundColor(totalCountLabel, Theme.backControl);
        totalCountLabel.pen = new Pen(Font.boldSystem(14 * Units.S), Theme.textTitle, Acheron.Alignment.center);

        timestampView.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textChatMeta, Acheron.Alignment.natural);
        var tsSize = timestampView.pen.size(timestampView.text ?? "");
        var tsWidth = Math.Max(Units.s(40), tsSize.Width);
        // The timestamp is vertically centred on the front card, sits 16 units from the right
        // edge, and is at least 40 units wide.
        ViewAcheron.topRight(timestampView, -Units.s(16), cardStackView.topEdge + size.Height / 2 - tsSize.Height / 2, tsWidth, tsSize.Height);
    }

    // Opens the full-resolution viewer for an image card. The gallery holds every image
    // of the deck and starts at the tapped one.
    public void presentViewer(int index)
    {
        var window = AEWindow.current;
        // Nothing opens without a window or for a card that is not an image.
        if (window is null || attachments[index].kind != Attachment.Kind.image) return;
        var view = attachments[index].view;
        var rotation = cardRotations[index];
        // The card's on-screen rectangle in window coordinates and its tilt are handed to the
        // viewer for its entry animation.
        var rect = view.TransformToVisual(window)
            .TransformBounds(new Windows.Foundation.Rect(0, 0, ViewAcheron.get_width(view), ViewAcheron.get_height(view)));
        // URLs that don't parse as absolute are left out of the gallery.
        var urls = attachments.Where(attachment => attachment.kind == Attachment.Kind.image)
            .Select(attachment => Uri.TryCreate(attachment.url, UriKind.Absolute, out var uri) ? uri : null)
            .OfType<Uri>().ToList();
        // The start index counts the image cards before the tapped one.
        var startIndex = attachments.Take(index).Count(attachment => attachment.kind == Attachment.Kind.image);
        var vc = new ImageViewerViewController(urls, startIndex, rect, view, rotation)
        {
            modalPresentationStyle = ModalPresentationStyle.overFullScreen,
        };
        window.rootViewController?.present(vc, false, vc.setupEntryAnimation);
    }

    public Windows.Foundation.Size frontCardSize
    {
        get
        {
            // An empty or out-of-range order falls back to the maximum card size.
            if (currentCardOrder.Count == 0 || currentCardOrder[0] >= attachments.Count)
                return new Windows.Foundation.Size(Attachment.Constants.maxWidth, Attachment.Constants.maxHeight);
            var size = attachments[currentCardOrder[0]].size;
            // In a stack every card is capped at the deck's maximum height.
            return attachments.Count > 1
                ? new Windows.Foundation.Size(size.Width, Math.Min(size.Height, Attachment.Constants.maxHeight))
                : size;
        }
    }

    /// <summary>
    /// These front accessors return null, or 0 for the rotation, while the deck has no cards.
    /// </summary>
    public UIElement frontView => currentCardOrder.Count > 0 && currentCardOrder[0] < attachments.Count
        ? attachments[currentCardOrder[0]].view
        : null;
    public AEView frontCardView => currentCardOrder.Count > 0 && currentCardOrder[0] < cardViews.Count
        ? cardViews[currentCardOrder[0]]
        : null;
    public double frontRotation => currentCardOrder.Count > 0 && currentCardOrder[0] < cardRotations.Count
        ? cardRotations[currentCardOrder[0]]
        : 0;
}
