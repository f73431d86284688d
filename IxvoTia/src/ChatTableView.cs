/*
 * Keeps a chat transcript on screen as a single-section table and serves its own rows as data
 * source and delegate. Each public update (load, push, prepend, the thinking calls, removals, call
 * and card refreshes) first edits the messages list. It then calls rebuildFlatItems, which
 * flattens every message's chat items into sorted rows with day headers, a pinned thinking row,
 * paddings and reply-preview heights. Last, it reloads and picks a scroll strategy: restore an
 * anchor row, jump or animate to the bottom, slide moved rows, or fade in rows whose message id
 * sits in pendingFadeInIds. Offsets exposed here exclude the top inset, and one offsetTween drives
 * every animated scroll. Card selections, active calls and the horizontal-wheel timestamp reveal
 * are side state pushed onto visible cells and re-applied when cells are dequeued.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Acheron;
namespace IxvoTia;
public class ChatTableView : AETableView, AETableViewDataSource, AETableViewDelegate, AttachmentDeckCellDelegate
{
    /// <summary>
    /// Handed to every assistant message cell when it is loaded in cell().
    /// </summary>
    public AudioPlaybackObserver audioPlaybackManager;
    public Action<Message> onReplyToMessage;
    /// <summary>
    /// Wired onto user and assistant cells only when the message reports takesTapback; other cells
    /// never get a tapback handler.
    /// </summary>
    public Action<Message, AEView, List<TapbackPicker.Item>> onTapback;
    public Action<Message> onCopyMessage;
    /// <summary>
    /// Completion for the running default-length animated scroll. When a second such scroll starts
    /// before the first ends, the two are chained so both run, in order. The chain is drained, and
    /// cleared before it runs, by scrollViewDidEndScrollingAnimation or by
    /// scrollViewWillBeginDragging.
    /// </summary>
    private Action scrollAnimationCompletion;
    public Action<Message> onContextMenuForMessage;
# region ACollaborationView
    public Action<AssistantCollaboration> onCollaborationTapped;
#endregion ACollaborationView
    public Action<string> onCallTapped;
    public Action<MessageCardSelection> onCardAction;
// Fired (with the owning message id) whenever an attachment deck reports a
// new measured height. Owner remeasures the row so attachments preserve
// their position on grow/shrink. Keyed by message id so the owner can look
// up the message by identity instead of caching indices.
    public Action<long> onAttachmentResized;
    public ChatTableViewDelegate chatDelegate;
    public Action onAppearanceChange;
    /// <summary>
    /// True while scrollToBottomAndFadeIn animates toward the newest row. Meanwhile isNearBottom
    /// reports true, currentPlace returns null, and armed cell fades hold off until the scroll
    /// finishes.
    /// </summary>
    public bool isInsertScrolling { get; private set; }
    /// <summary>
    /// Duration grows linearly with height above a base height and is capped. Taking Units.s as
    /// 1:1: a height of 80 or less gives 0.2 s; 380 gives 0.2 + 300/1500 = 0.4 s; 1000 would give
    /// 0.81 s and is capped to 0.6 s.
    /// </summary>
    private static double newCellAnimationDuration(double height, double @base = 0.2, double baseHeight = 80, double pointsPerSecond = 1500, double cap = 0.6) {
        var extra = Math.Max(0, height - Units.s(baseHeight));
        return Math.Min(cap, @base + extra / Units.s(pointsPerSecond));
    }
    public string currentAssistantId { get; private set; }
    /// <summary>
    /// Guards against overlapping older-message fetches. It is cleared on the main queue after the
    /// fetch callback, right away when the fetch does not start, and in prepend.
    /// </summary>
    private bool isFetchingOlderMessages;
    /// <summary>
    /// Last logical offset seen by scrollViewDidScroll, used to tell an upward scroll from a
    /// downward one. prepend overwrites it so the jump to the restored anchor does not count as
    /// scrolling up.
    /// </summary>
    private double lastScrollOffsetY;
    /// <summary>
    /// Message ids whose cells start with contentView alpha 0 and are faded in once visible. An id
    /// leaves the set only after its fade tween completes, or when the message is removed or the
    /// table reset.
    /// </summary>
    private readonly HashSet<long> pendingFadeInIds;
    /// <summary>
    /// Delayed work item that fades the whole table from parked to opaque in load;
    /// cancelPendingFade cancels it.
    /// </summary>
    private DispatchWorkItem pendingFadeWorkItem;
    /// <summary>
    /// Completion owed to the caller of load while the whole-table fade waits. It is never dropped:
    /// either the fade invokes it or cancelPendingFade dispatches it.
    /// </summary>
    private Action pendingFadeCompletion;
    private const double fadeInDebounce = 0.05;
    /// <summary>
    /// snapHidden parks the table at this alpha, and load treats any alpha below 1 as parked, so
    /// the next non-empty load fades the table in.
    /// </summary>
    private const double parkedAlpha = 0.01;
    /// <summary>
    /// Source of truth for the transcript; flatItems, messagesById and selectedCardActions are all
    /// rebuilt from it.
    /// </summary>
    private List<Message> messages;
    /// <summary>
    /// Maps id to message for reply lookups. It is rebuilt on each rebuildFlatItems, and messages
    /// without an id are left out.
    /// </summary>
    private Dictionary<long, Message> messagesById;
    /// <summary>
    /// Row model: index i is row i of section 0, holding day headers plus each message's items in
    /// display order.
    /// </summary>
    private List<ChatItem> flatItems;
    /// <summary>
    /// Card id to chosen action id. rebuildCardSelections recomputes it from user interactions plus
    /// optimistic picks, and resolveCard writes it directly.
    /// </summary>
    private Dictionary<string, string> selectedCardActions;
    /// <summary>
    /// Local card picks not yet echoed by a user message. An entry is dropped once any user message
    /// carries that card id.
    /// </summary>
    private readonly Dictionary<string, string> optimisticCardActions;
    private bool cardActionsEnabled;
    /// <summary>
    /// Active calls keyed by call id, minus those with status "analyzing". Assistant and thinking
    /// rows whose call_id is a key get a call header and extra height.
    /// </summary>
    private Dictionary<string, ConversationStruct> activeCallsByCallId;
    /// <summary>
    /// When set and a thinking item for this message exists, that item is taken out of sort order
    /// and appended as the last row.
    /// </summary>
    public long? lockedThinkingId;
    /// <summary>
    /// The only tween driving scroll position; starting a new animated scroll cancels the running
    /// one first.
    /// </summary>
    private Tween offsetTween;
    /// <summary>
    /// Current reveal fraction, 0 to 1. It is stored so cells dequeued mid-gesture get the same
    /// reveal in cell().
    /// </summary>
    private double timestampRevealProgress;
    /// <summary>
    /// Horizontal wheel delta built up since the last release, never below 0.
    /// </summary>
    private double timestampWheel;
    private DispatchWorkItem timestampRelease;
    /// <summary>
    /// Width used by the last rebuild; measured compares against it to decide whether row heights
    /// must be recomputed.
    /// </summary>
    private double measuredWidth;
    public ChatTableView() : base(Style.plain) {
        pendingFadeInIds = new();
        messages = new();
        messagesById = new();
        flatItems = new();
        selectedCardActions = new();
        optimisticCardActions = new();
        cardActionsEnabled = true;
        activeCallsByCallId = new();
        dataSource = this;
        @delegate = this;
        ViewAcheron.set_backgroundColor(this, Theme.backMain);
        separatorColor = ColorAcheron.clear;
        selectionColor = ColorAcheron.clear;
        // A theme change hands off to onAppearanceChange when the owner set one; otherwise the
        // table recolors and reloads itself.
        ActualThemeChanged += (_, _) => { if (onAppearanceChange != null) onAppearanceChange(); else updateAppearance(); };
        // Registered with handledEventsToo, so wheel events reach this handler even after inner
        // elements handle them. A horizontal wheel drives the timestamp reveal, and a vertical
        // wheel is reported to chatDelegate as the start of a drag.
        AddHandler(PointerWheelChangedEvent, new PointerEventHandler((_, e) => { if(e.GetCurrentPoint(this).Properties.IsHorizontalMouseWheel) handleTimestampWheel(e.GetCurrentPoint(this).Properties.MouseWheelDelta); else chatDelegate?.scrollViewWillBeginDragging(); }), true);
    }
    /// <summary>
    /// Logical offset, where 0 means content starts just below the top inset. With a top inset of
    /// 50, a base offset of 50 reads as 0. The setter lays out before and after so row heights and
    /// content size are current around the jump.
    /// </summary>
    public double contentOffset {
        get => base.contentOffset - contentInsetTop;
        set { layoutIfNeeded(); base.setContentOffset(value + contentInsetTop, false); layoutIfNeeded(); }
    }
    public EdgeInsets contentInset {
        get => new(contentInsetTop, 0, contentInsetBottom, 0);
        // Only a change to the top inset re-applies the old logical offset, which keeps the same
        // content under the inset. A change to the bottom inset leaves the offset alone.
        set { var wasOffset = contentOffset; var top = value.top != contentInsetTop; contentInsetTop = value.top; contentInsetBottom = value.bottom; if (top) contentOffset = wasOffset; }
    }
    public double contentHeight => contentSizeHeight;
    public double frameHeight => ViewAcheron.get_height(this);
    public bool isDragging => false;
    public bool isDecelerating => false;
// Top edge of an indexed row, in unscrolled content coordinates — walks the
// row heights.
    public Rect rectForRow(IndexPath indexPath) {
        var top = 0d;
        for (var i = 0; i < indexPath.row && i < flatItems.Count; i++) top += heightForRow(flatItems[i]);
        return new Rect(0, top, ViewAcheron.get_width(this), indexPath.row < flatItems.Count ? heightForRow(flatItems[indexPath.row]) : 0);
    }
    /// <summary>
    /// Row bounds are half-open: with heights 34 and 60, y = 34 falls in row 1 and y = 94 returns
    /// null. Negative y also returns null.
    /// </summary>
    private IndexPath? indexPathForRow(double y) {
        var top = 0d;
        for (var i = 0; i < flatItems.Count; i++) {
            var height = heightForRow(flatItems[i]);
            if (y >= top && y < top + height) return new IndexPath(0, i);
            top += height;
        }
        return null;
    }
    /// <summary>
    /// Largest logical offset, with -contentInsetTop as the floor. For example, content 500, bottom
    /// inset 40 and frame 800 give -260, so a short transcript clamps to -contentInsetTop.
    /// </summary>
    private double maxContentOffset => Math.Max(-contentInsetTop, contentHeight + contentInsetBottom - frameHeight);
    /// <summary>
    /// A new list on each read, holding only rows whose cell is a ChatCell.
    /// </summary>
    public IReadOnlyList<ChatCell> visibleCells => visibleIndexPaths.Select(path => cellForRow(path)).OfType<ChatCell>().ToList();
    private void animateContentOffset(double to, double duration, Action completion) {
        offsetTween?.cancel();
        var from = contentOffset;
        // Interpolates the logical offset from its value at start, so setting contentOffset on
        // each frame also lays out.
        offsetTween = Tween.run(duration, t => { contentOffset = from + (to - from) * t; }, _ => completion(), Tween.easeInOut, 0);
    }
    public void scrollToBottom(bool animated) => scrollToBottom(animated, () => { });
    /// <summary>
    /// With no rows the completion runs at once. When not animated, the offset puts the last row's
    /// bottom at the bottom of the visible band. For a row bottom of 1200, frame 800 and insets
    /// 50/30: band 720, offset 1200 − 720 − 50 = 430.
    /// </summary>
    public void scrollToBottom(bool animated, Action completion) {
        var row = flatItems.Count - 1;
        if (row < 0) { completion(); return; }
        if (!animated) {
            var rect = rectForRow(new IndexPath(0, row));
            var visible = frameHeight - contentInsetTop - contentInsetBottom;
            contentOffset = Math.Max(rect.Bottom - visible - contentInsetTop, -contentInsetTop);
            completion();
            return;
        }
        // The animated case goes through scrollToRow with no explicit duration, so its completion
        // joins the scrollAnimationCompletion chain.
        scrollToRow(new IndexPath(0, row), ScrollPosition.bottom, animated, null, completion);
    }
    private Place currentPlace() {
        // Returns null while an insert scroll runs or when empty, so callers then skip anchoring.
        if (isInsertScrolling || isDragging || isDecelerating || flatItems.Count == 0) return null;
        var top = contentOffset + contentInsetTop;
        // Probing one scaled point below the top edge keeps a row that has almost fully scrolled
        // off (for example, top at 99.6 with the next row starting at 100) from being chosen as
        // the anchor.
        var path = indexPathForRow(top + Units.s(1));
        return new(
            isNearBottom,
            path is { } p ? itemKey(flatItems[p.row]) : null,
            path is { } b ? top - rectForRow(b).Top : 0
        );
    }
    /// <summary>
    /// Pinned places go back to the bottom. Otherwise the anchor row is found again by key and its
    /// stored distance from the top edge is restored, clamped to the valid range. An unknown key
    /// leaves the offset unchanged.
    /// </summary>
    private void restore(Place place) {
        if (flatItems.Count == 0) return;
        if (place.pinned) {
            scrollToBottom(false);
            return;
        }
        if (place.anchorKey is not { } key) return;
        var row = flatItems.FindIndex(item => itemKey(item) == key);
        if (row < 0) return;
        contentOffset = Math.Min(Math.Max(-contentInsetTop, rectForRow(new IndexPath(0, row)).Top + place.anchorOffset - contentInsetTop), maxContentOffset);
    }
    public void slideToRight(double percent) {
        // Interaction stays off for any percent other than exactly 0.
        ViewAcheron.set_isUserInteractionEnabled(this, percent == 0);
    }
    /// <summary>
    /// Starts a fetch of older messages only when a user id is set, the view is in a XAML tree, an
    /// assistant is current and no fetch is in flight, here or in Observers.messages.
    /// </summary>
    private void loadOlderMessagesSeamlessly() {
        if (Observers.user.userId.Length == 0) return;
        if (XamlRoot == null) return;
        if (currentAssistantId is not { } assistantId) return;
        if (isFetchingOlderMessages || Observers.messages.isFetchingMore(assistantId)) return;
        isFetchingOlderMessages = true;
        var started = Observers.messages.fetchMore(assistantId, () => {
            DispatchQueue.main.@async(() => isFetchingOlderMessages = false);
        });
        if (!started) isFetchingOlderMessages = false;
    }
    private void assertQueued([System.Runtime.CompilerServices.CallerMemberName] string function = "") { }
    public void updateAppearance() {
        ViewAcheron.set_backgroundColor(this, Theme.backMain);
        reloadData();
    }
    /// <summary>
    /// Annotation changes can alter text layout. The message's item cache is invalidated and rows
    /// rebuilt, and ranges go only to live assistant text cells of that message. Rows without a
    /// live cell get their ranges when cell() dequeues them.
    /// </summary>
    public void applyAnnotationUpdate(long messageId) {
        assertQueued();
        var messageIndex = messages.FindIndex(message => message.id == messageId);
        if (messageIndex < 0) return;
        messages[messageIndex].invalidateChatItemsCache();
        rebuildFlatItems();
        var ranges = Observers.messageAnnotations.ranges(messageId);
        var affectsLayout = false;
        for (var i = 0; i < flatItems.Count; i++) {
            var item = flatItems[i];
            if (item.message.id != messageId || item.itemType != ChatItem.ItemType.assistantMessage) continue;
            affectsLayout = true;
            if (cellForRow(new IndexPath(0, i)) is AssistantMessageCell cell) cell.applyAnnotationRanges(ranges);
        }
        // Layout is forced only when the message has at least one assistant text row; otherwise
        // heights cannot have changed.
        if (affectsLayout) remeasureRows();
    }
// Owner invokes this after confirming the message now resolves attachments.
// The layout runs immediately, without an async dispatch.
    public void remeasureAttachments(long messageId) {
        // Same cache-invalidate and rebuild as applyAnnotationUpdate, but it skips layout when the
        // message produces no rows at all.
        assertQueued();
        var messageIndex = messages.FindIndex(message => message.id == messageId);
        if (messageIndex < 0) return;
        messages[messageIndex].invalidateChatItemsCache();
        rebuildFlatItems();
        if (!flatItems.Any(item => item.message.id == messageId)) return;
        remeasureRows();
    }
    /// <summary>
    /// setNeedsLayout followed by layoutIfNeeded applies new row heights synchronously, so callers
    /// can read offsets or scroll right after.
    /// </summary>
    private void remeasureRows() {
        setNeedsLayout();
        layoutIfNeeded();
    }
    private ChatItem getItem(int row) {
        if (row < 0 || row >= flatItems.Count) return null;
        return flatItems[row];
    }
    /// <summary>
    /// Groups only consecutive rows of the same item type. Three user text rows become first,
    /// middle, last. A day header, a different type, or the table edge between two rows makes each
    /// of them single or an end.
    /// </summary>
    private BubblePosition determineBubblePosition(IndexPath indexPath) {
        var row = indexPath.row;
        var prev = getItem(row - 1);
        var curr = getItem(row);
        if (curr == null) return BubblePosition.single;
        var next = getItem(row + 1);
        var samePrev = prev != null && prev.itemType == curr.itemType;
        var sameNext = next != null && next.itemType == curr.itemType;
        if (!samePrev && !sameNext) return BubblePosition.single;
        if (!samePrev && sameNext) return BubblePosition.first;
        if (samePrev && !sameNext) return BubblePosition.last;
        return BubblePosition.middle;
    }
    /// <summary>
    /// After a reload a row's neighbors and padding may change. Visible cells get the new bubble
    /// position and top padding, and a MessageCell lays out again only when its padding actually
    /// differed. Collaboration and card cells take padding only.
    /// </summary>
    private void refreshVisibleBubblePositions() {
        foreach (var ip in visibleIndexPaths) {
            var item = getItem(ip.row);
            if (item == null) continue;
            var position = determineBubblePosition(ip);
            switch (cellForRow(ip)) {
                case MessageCell userCell:
                    userCell.setBubblePosition(position);
                    if (userCell.topPad != item.topPad) {
                        userCell.topPad = item.topPad;
                        userCell.setNeedsLayout();
                    }
                    break;
                case AttachmentDeckCell attachmentCell:
                    attachmentCell.setBubblePosition(position);
                    attachmentCell.setTopPadding(item.topPad);
                    break;
                case CollaborationCell collaborationCell:
                    collaborationCell.setTopPadding(item.topPad);
                    break;
                case MessageCardCell cardCell:
                    cardCell.setTopPadding(item.topPad);
                    break;
            }
        }
    }
    /// <summary>
    /// Prefers the first content row of the message (text, attachments or thinking). If none
    /// exists, it falls back to the message's first row of any type, such as a collaboration, a
    /// card, or a day header created from that message.
    /// </summary>
    public IndexPath? preferredIndexPath(long messageId) {
        IndexPath? path = null;
        for (var i = 0; i < flatItems.Count; i++) {
            var item = flatItems[i];
            if (item.message.id != messageId) continue;
            var candidate = new IndexPath(0, i);
            path ??= candidate;
            switch (item.itemType) {
                case ChatItem.ItemType.userMessage:
                case ChatItem.ItemType.attachments:
                case ChatItem.ItemType.assistantMessage:
                case ChatItem.ItemType.assistantAttachments:
                case ChatItem.ItemType.thinking:
                    return candidate;
            }
        }
        return path;
    }
    public void scrollToMessage(long id, bool animated, AETableView.ScrollPosition position = AETableView.ScrollPosition.middle, Action completion = null) {
        // A missing message still runs the completion, so callers can always chain on it.
        completion ??= () => { };
        if (preferredIndexPath(id) is not { } path) {
            completion();
            return;
        }
        scrollToRow(path, position, animated, null, completion);
    }
    /// <summary>
    /// Aims the row at the top edge, the bottom edge, or (by default) the middle of the band
    /// between insets. For a row at top 1000 with height 100, band 600 and top inset 50, middle
    /// gives 1000 + 50 − 300 − 50 = 700, then clamped to [-contentInsetTop, maxContentOffset].
    /// </summary>
    public void scrollToRow(IndexPath indexPath, AETableView.ScrollPosition position, bool animated, double? duration = null, Action completion = null) {
        var done = completion ?? (() => { });
        var rect = rectForRow(indexPath);
        var visible = frameHeight - contentInsetTop - contentInsetBottom;
        var target = position switch {
            AETableView.ScrollPosition.top => rect.Top - contentInsetTop,
            AETableView.ScrollPosition.bottom => rect.Bottom - visible - contentInsetTop,
            _ => rect.Top + rect.Height / 2 - visible / 2 - contentInsetTop
        };
        var clamped = Math.Min(Math.Max(target, -contentInsetTop), maxContentOffset);
        if (!animated) {
            contentOffset = clamped;
            done();
            return;
        }
        // A move of under one point finishes at once without touching isInsertScrolling or the
        // completion chain.
        if (Math.Abs(contentOffset - clamped) < 1) {
            done();
            return;
        }
        // An explicit duration belongs to insert-style scrolls. It keeps its own completion,
        // clears isInsertScrolling and fades pending cells, and stays out of
        // scrollAnimationCompletion, so a drag cannot cut it short.
        if (duration is { } spanned) {
            animateContentOffset(clamped, spanned, () => {
                isInsertScrolling = false;
                done();
                fadeInPendingCells();
            });
            return;
        }
        var previousCompletion = scrollAnimationCompletion;
        scrollAnimationCompletion = previousCompletion == null ? done : () => { previousCompletion(); done(); };
        animateContentOffset(clamped, 0.3, () => scrollViewDidEndScrollingAnimation());
    }
    /// <summary>
    /// The chain is cleared before it is invoked, so a completion that starts another scroll begins
    /// a fresh chain. Pending fades run after the completions, and chatDelegate is told last.
    /// </summary>
    public void scrollViewDidEndScrollingAnimation() {
        var pending = scrollAnimationCompletion;
        scrollAnimationCompletion = null;
        pending?.Invoke();
        isInsertScrolling = false;
        fadeInPendingCells();
        chatDelegate?.scrollViewDidEndScrollingAnimation();
    }
    public void scrollViewWillBeginDragging() {
        // Acts only while a default-length animated scroll is pending. The tween stops where it is
        // and the queued completions and fades run at once.
        if (scrollAnimationCompletion == null) return;
        offsetTween?.cancel();
        var pending = scrollAnimationCompletion;
        scrollAnimationCompletion = null;
        pending?.Invoke();
        isInsertScrolling = false;
        fadeInPendingCells();
    }
    /// <summary>
    /// Only these four cell types can be matched to a message; any other cell, including day
    /// headers, never takes part in fade-in.
    /// </summary>
    private long? messageId(ChatCell cell) => cell switch {
        CollaborationCell c => c.messageId,
        MessageCell c => c.message?.id,
        AttachmentDeckCell c => c.messageId,
        MessageCardCell c => c.messageId,
        _ => null
    };
    /// <summary>
    /// Hides a freshly dequeued cell whose message is pending fade, then fades it on the next
    /// main-queue turn. The fade is skipped if the id is no longer pending, an insert scroll runs
    /// (fadeInPendingCells handles it afterward), the cell left the tree, or something already
    /// raised its alpha. The id is cleared when the fade ends.
    /// </summary>
    private void armPendingFadeIfNeeded(ChatCell cell, long? messageId) {
        if (messageId is not { } id || !pendingFadeInIds.Contains(id)) return;
        ViewAcheron.set_alpha(cell.contentView, 0);
        DispatchQueue.main.@async(() => {
            if (!pendingFadeInIds.Contains(id) || isInsertScrolling || cell.XamlRoot == null) return;
            if (ViewAcheron.get_alpha(cell.contentView) != 0) return;
            Tween.run(newCellAnimationDuration(ViewAcheron.get_height(cell)), t => ViewAcheron.set_alpha(cell.contentView, t), _ => pendingFadeInIds.Remove(id));
        });
    }
    /// <summary>
    /// Fades every visible, still-transparent cell of a pending message in one tween, timed from
    /// the tallest such cell. Only the ids actually faded leave the set; others stay pending until
    /// their cells appear. The completion runs at once when nothing qualifies.
    /// </summary>
    private void fadeInPendingCells(Action completion = null) {
        var done = completion ?? (() => { });
        if (pendingFadeInIds.Count == 0) { done(); return; }
        var pending = new HashSet<long>(pendingFadeInIds);
        var cellsToFade = new List<ChatCell>();
        var fadedIds = new HashSet<long>();
        foreach (var cell in visibleCells) {
            if (messageId(cell) is not { } id) continue;
            if (!pending.Contains(id) || ViewAcheron.get_alpha(cell.contentView) != 0) continue;
            cellsToFade.Add(cell);
            fadedIds.Add(id);
        }
        if (cellsToFade.Count == 0) { done(); return; }
        Tween.run(newCellAnimationDuration(cellsToFade.Max(cell => ViewAcheron.get_height(cell))), t => { foreach (var cell in cellsToFade) ViewAcheron.set_alpha(cell.contentView, t); }, _ => { pendingFadeInIds.ExceptWith(fadedIds); done(); });
    }
    /// <summary>
    /// No preview when the message is not a reply or its parent is not among the loaded messages.
    /// </summary>
    private ReplyContext replyContext(Message message) {
        if (message.reply_to_id is not { } replyToId) return null;
        if (!messagesById.TryGetValue(replyToId, out var repliedTo)) return null;
        return new ReplyContext(repliedTo.replyPreviewText(), repliedTo.isUser);
    }
    /// <summary>
    /// Orders items of one message: everything else (text, thinking, user attachments,
    /// collaboration) ranks 0, user text and cards 1, assistant attachments 2. An assistant message
    /// with text, a card and attachments therefore shows text, then card, then attachments.
    /// </summary>
    private static int itemSortOrder(ChatItem item) => item.itemType switch {
        ChatItem.ItemType.userMessage => 1,
        ChatItem.ItemType.assistantCard => 1,
        ChatItem.ItemType.assistantAttachments => 2,
        _ => 0,
    };
    private static bool shouldReplacePendingMessage(Message existing, Message incoming) {
        // A message still waiting on sync never displaces a pending twin.
        if (incoming.syncPending) return false;
        return existing.isPendingTwin(incoming);
    }
    /// <summary>
    /// Among all pending twins of the incoming message, picks the one with the earliest
    /// clientCreatedAtMs. A missing timestamp counts as long.MaxValue, so timestamped twins win.
    /// With twins at 500 and 300, index of 300 is chosen; on equal stamps the earlier index stays.
    /// </summary>
    private int? pendingIndexToReplace(Message incoming) {
        int? stalest = null;
        var stalestCreatedAt = long.MaxValue;
        for (var i = 0; i < messages.Count; i++) {
            if (!shouldReplacePendingMessage(messages[i], incoming)) continue;
            var createdAt = messages[i].clientCreatedAtMs ?? long.MaxValue;
            if (stalest == null || createdAt < stalestCreatedAt) {
                stalest = i;
                stalestCreatedAt = createdAt;
            }
        }
        return stalest;
    }
// Message equality is id-only, so a same-id event may change fields even when
// collection contents are unchanged.
    private static bool sameRender(Message existing, Message incoming) =>
        ReferenceEquals(existing, incoming) || (
            existing.updated_at == incoming.updated_at &&
            existing.cardFingerprint == incoming.cardFingerprint &&
            existing.interactionFingerprint == incoming.interactionFingerprint &&
            existing.collaborationFingerprint == incoming.collaborationFingerprint);
    /// <summary>
    /// Returns true when the message was handled, either because it matched by id (redrawn or
    /// unchanged) or because it replaced a pending twin. False means the caller must insert it. An
    /// incoming message without a client timestamp inherits the one it replaces.
    /// </summary>
    private bool replaceExistingMessageIfNeeded(Message incoming) {
        var index = messages.FindIndex(message => message.id == incoming.id);
        if (index >= 0) {
            var existing = messages[index];
            if (sameRender(existing, incoming)) return true;
            incoming.clientCreatedAtMs ??= existing.clientCreatedAtMs;
            messages[index] = incoming;
            rebuildFlatItems();
            reloadData();
            return true;
        }
        if (pendingIndexToReplace(incoming) is { } pendingIndex) {
            incoming.clientCreatedAtMs ??= messages[pendingIndex].clientCreatedAtMs;
            messages[pendingIndex] = incoming;
            rebuildFlatItems();
            reloadData();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Walks reply_to_id links upward to the thread root. The visited set stops a cycle, and the
    /// walk ends at the first message without a parent or at an id that is not loaded. That last id
    /// becomes the target, and scrollToMessage just completes if it has no row.
    /// </summary>
    public void enterThreadFocus(long messageId) {
        var root = messageId;
        var visited = new HashSet<long>();
        while (true) {
            if (messages.FirstOrDefault(message => message.id == root) is not { } found) break;
            if (found.reply_to_id is not { } parentId) break;
            if (!visited.Add(root)) break;
            root = parentId;
        }
        scrollToMessage(root, true);
    }
    /// <summary>
    /// Wheel deltas build up (sign flipped for right-to-left layouts), and reveal progress is the
    /// total over Units.s(200), capped at 1. With 1:1 units, one 120 notch reveals 0.6 and two
    /// reach 1. Each event re-arms a 0.15 s release, which zeroes the total and springs the reveal
    /// back to 0 over 0.3 s.
    /// </summary>
    private void handleTimestampWheel(int delta) {
        timestampWheel = Math.Max(0, timestampWheel + (Screen.layoutIsRTL ? -delta : delta));
        updateAllVisibleCells(Math.Min(1, timestampWheel / Units.s(200)));
        timestampRelease?.cancel();
        var release = new DispatchWorkItem(() => { timestampWheel = 0; var from = timestampRevealProgress; Tween.run(0.3, t => updateAllVisibleCells(from * (1 - t)), null, Tween.spring(0.7), 0); });
        timestampRelease = release;
        DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 0.15, release);
    }
    /// <summary>
    /// Stores the progress before updating cells so rows dequeued later match the gesture.
    /// </summary>
    private void updateAllVisibleCells(double progress) {
        timestampRevealProgress = progress;
        foreach (var cell in visibleCells) applyTimestampReveal(cell);
    }
    /// <summary>
    /// Trailing-side bubbles and decks also slide by up to Units.s(80) at full reveal; leading-side
    /// cells and cards only show the timestamp.
    /// </summary>
    private void applyTimestampReveal(ChatCell cell) {
        var shift = timestampRevealProgress * Units.s(80);
        switch (cell) {
            case MessageCell m:
                m.updateTimestampReveal(timestampRevealProgress);
                if (m.bubbleSide == BubblePositionHelper.Side.trailing) m.applyTimestampShift(shift);
                break;
            case AttachmentDeckCell d:
                d.updateTimestampReveal(timestampRevealProgress);
                if (d.alignment == AttachmentDeckCell.Alignment.trailing) d.applyTimestampShift(shift);
                break;
            case MessageCardCell c:
                c.updateTimestampReveal(timestampRevealProgress);
                break;
        }
    }
    /// <summary>
    /// True when the width is within half a physical pixel of the last measured width; at raster
    /// scale 2 the tolerance is 0.25.
    /// </summary>
    private bool measured(double width) => Math.Abs(width - measuredWidth) < 0.5 / Screen.rasterScale;
    /// <summary>
    /// Must run after any change to messages and before reloadData, since every row count, height
    /// and key comes from the flatItems it produces. It mutates the shared ChatItem objects in
    /// place (date, topPad, swirlBaseY, reply preview height).
    /// </summary>
    private void rebuildFlatItems() {
        rebuildCardSelections();
        // rowWidth, when set by resize, overrides the view width. Only a positive width is
        // published to Message.measuredTableWidth, but measuredWidth always records it.
        var width = rowWidth ?? ViewAcheron.get_width(this);
        if (width > 0) Message.measuredTableWidth = width;
        measuredWidth = width;
        // allItems keeps items of messages without content because a thinking row for such a
        // message can still be pinned below.
        var allItems = messages.SelectMany(message => message.chatItems).ToList();
        var items = allItems.Where(item => item.message.hasContent).ToList();
        items.Sort((lhs, rhs) => {
            if (lhs.message.id == rhs.message.id) return itemSortOrder(lhs).CompareTo(itemSortOrder(rhs));
            return Message.isOrderedAscending(lhs.message, rhs.message) ? -1 :
                   Message.isOrderedAscending(rhs.message, lhs.message) ? 1 : 0;
        });
        ChatItem pinned = null;
        // A locked thinking item is removed from its sorted place and becomes the pinned last row,
        // even when its message has content.
        if (lockedThinkingId is { } lockedId) {
            var match = allItems.FirstOrDefault(item => item.message.id == lockedId && item.itemType == ChatItem.ItemType.thinking);
            if (match != null) {
                items.RemoveAll(item => item.message.id == lockedId && item.itemType == ChatItem.ItemType.thinking);
                pinned = match;
            }
        }
        // With no lock, the pin is the thinking item of the newest message that has no content and
        // is not abandoned.
        if (pinned == null) {
            foreach (var item in allItems) {
                if (item.itemType != ChatItem.ItemType.thinking || item.message.hasContent || item.message.isAbandonedThinking) continue;
                if (pinned == null || Message.isOrderedAscending(pinned.message, item.message))
                    pinned = item;
            }
        }
        if (pinned != null) items.Add(pinned);
        var withHeaders = new List<ChatItem>();
        DateTime? previousDay = null;
        // Inserts a day header whenever the local calendar day changes between consecutive rows.
        // The header reuses the first row's message, has fixed height Units.s(34), and every row
        // is stamped with its day.
        foreach (var item in items) {
            var localDate = new Date(item.message.created_at).instant.ToLocalTime().Date;
            var day = Date.fromInstant(new DateTimeOffset(localDate));
            if (previousDay != localDate) {
                var header = new ChatItem(item.message, ChatItem.ItemType.dateHeader) { date = day, contentHeight = Units.s(34) };
                withHeaders.Add(header);
                previousDay = localDate;
            }
            item.date = day;
            withHeaders.Add(item);
        }
        messagesById = new(messages.Count);
        foreach (var message in messages)
            if (message.id is { } id) messagesById[id] = message;
        var labelWidth = MessageCell.replyPreviewLabelWidth(ViewAcheron.get_width(this) > 0 ? ViewAcheron.get_width(this) : Screen.width);
        var previewFont = ChatItem.previewFont;
        // Height of two preview lines, measured from "Ag" and rounded up; it caps reply preview
        // height.
        var lineHeight = Math.Ceiling(new Pen(previewFont).size("Ag").Height * 2);
        // Running total of row content heights (excluding padding) before each row.
        var swirlBaseY = 0d;
        for (var i = 0; i < withHeaders.Count; i++) {
            var item = withHeaders[i];
            var prev = i > 0 ? withHeaders[i - 1] : null;
            // Text rows whose message has a tapback get an extra Units.s(20) of top padding on top
            // of the neighbor-based padding.
            item.topPad = topPadding(item.itemType, prev) +
                          (item.itemType is ChatItem.ItemType.assistantMessage or ChatItem.ItemType.userMessage &&
                           item.message.tapback != null ? Units.s(20) : 0);
            item.swirlBaseY = swirlBaseY;
            swirlBaseY += item.contentHeight;
            item.replyPreviewHeight = computeReplyPreviewHeight(item.message, messagesById, labelWidth, lineHeight);
        }
        flatItems = withHeaders;
    }
    /// <summary>
    /// Replays user interactions oldest first, so the first action recorded for a card wins. Cards
    /// of kind "vault" or "browser" are skipped, and optimistic picks fill only cards with no
    /// confirmed action. If a user picked "a" then "b" on card X, X maps to "a".
    /// </summary>
    private void rebuildCardSelections() {
        var resolved = new Dictionary<string, string>();
        var dedicatedSurfaceCardIds = messages
            .Select(message => message.card is { kind: "vault" or "browser" } card ? card.id : null)
            .OfType<string>()
            .ToHashSet();
        var ordered = new List<Message>(messages);
        ordered.Sort(Message.ascending);
        foreach (var message in ordered) {
            if (!message.isUser || message.interaction is not { } interaction) continue;
            var cardId = interaction.cardId?.Trim() ?? "";
            var actionId = interaction.actionId?.Trim() ?? "";
            if (cardId.Length == 0 || actionId.Length == 0) continue;
            if (dedicatedSurfaceCardIds.Contains(cardId)) continue;
            resolved.TryAdd(cardId, actionId);
        }
        foreach (var (cardId, actionId) in optimisticCardActions) {
            resolved.TryAdd(cardId, actionId);
        }
        // Any user message naming the card confirms it, whatever its action, and the optimistic
        // entry is dropped.
        var confirmedCardIds = messages
            .Where(message => message.isUser)
            .Select(message => message.interaction?.cardId?.Trim() ?? "")
            .Where(cardId => cardId.Length > 0)
            .ToHashSet();
        foreach (var cardId in confirmedCardIds) optimisticCardActions.Remove(cardId);
        selectedCardActions = resolved;
    }
    /// <summary>
    /// Zero when not a reply or the parent is not loaded. Parents longer than 150 characters skip
    /// text measurement and take the two-line cap; shorter ones use their measured height, capped
    /// at two lines.
    /// </summary>
    private static double computeReplyPreviewHeight(
        Message message,
        Dictionary<long, Message> messagesById,
        double labelWidth,
        double maxTwoLines) {
        if (message.reply_to_id is not { } replyId) return 0;
        if (!messagesById.TryGetValue(replyId, out var repliedTo)) return 0;
        if (repliedTo.message.Length > 150) {
            return MessageCell.replyPreviewHeight(maxTwoLines);
        }
        var twoLines = Math.Min(
            Math.Ceiling(MessageTextProcessor.bodyLabelSize(repliedTo.replyPreviewText(), labelWidth).Height),
            maxTwoLines);
        return MessageCell.replyPreviewHeight(twoLines);
    }
    /// <summary>
    /// Within Units.s(100) of the lowest offset counts as at the bottom. For content 2000, frame
    /// 800 and bottom inset 40, that is any offset from 1140 (taking Units.s as 1:1). It is always
    /// true during an insert scroll.
    /// </summary>
    private bool isNearBottom => isInsertScrolling || contentOffset >= contentHeight - frameHeight + contentInsetBottom - Units.s(100);
    /// <summary>
    /// Clears transcript and card state for a new assistant and parks the table. Active calls,
    /// timestamp state and isFetchingOlderMessages are left as they are.
    /// </summary>
    public void reset(string assistantId) {
        assertQueued();
        currentAssistantId = assistantId;
        messages = new();
        messagesById = new();
        flatItems = new();
        selectedCardActions.Clear();
        optimisticCardActions.Clear();
        pendingFadeInIds.Clear();
        lockedThinkingId = null;
        snapHidden();
        reloadData();
    }
    public void snapHidden() {
        // A pending load fade is cancelled, but its completion is still dispatched.
        cancelPendingFade();
        ViewAcheron.set_alpha(this, parkedAlpha);
    }
    /// <summary>
    /// Cancelling never swallows a load completion: it is posted to the main queue instead of being
    /// dropped.
    /// </summary>
    private void cancelPendingFade() {
        pendingFadeWorkItem?.cancel();
        pendingFadeWorkItem = null;
        if (pendingFadeCompletion is not { } pending) return;
        pendingFadeCompletion = null;
        DispatchQueue.main.@async(pending);
    }
    /// <summary>
    /// Switches the assistant id without touching loaded messages or the table.
    /// </summary>
    public void adopt(string assistantId) {
        currentAssistantId = assistantId;
    }
    /// <summary>
    /// Replaces the whole transcript. When the table is parked and messages exist, it lays out,
    /// jumps to the bottom, then after a 0.05 s debounce animates alpha to 1 over 0.2 s before
    /// completing. A newer load inside that window cancels the older fade and posts its completion.
    /// An empty parked load completes and stays parked.
    /// </summary>
    public void load(List<Message> newMessages, Action completion = null) {
        assertQueued();
        completion ??= () => {};
        messages = new List<Message>(newMessages);
        rebuildFlatItems();
        reloadData();
        ViewAcheron.set_isHidden(this, false);
        if (ViewAcheron.get_alpha(this) < 1) {
            if (messages.Count == 0) { completion(); return; }
            layoutIfNeeded();
            scrollToBottom(false);
            cancelPendingFade();
            pendingFadeCompletion = completion;
            var work = new DispatchWorkItem(() => {
                pendingFadeWorkItem = null;
                var cb = pendingFadeCompletion;
                pendingFadeCompletion = null;
                ViewAnimation.animate(0.2, () => ViewAcheron.set_alpha(this, 1), () => cb?.Invoke());
            });
            pendingFadeWorkItem = work;
            DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, fadeInDebounce, work);
            return;
        }
        scrollToBottom(false);
        completion();
    }
    public void push(Message message, Action completion = null) {
        assertQueued();
        completion ??= () => { };
        // Captures row keys, scroll place and card selections before any edit, since all branches
        // below diff against them.
        var previousFlatKeys = flatItems.Select(itemKey).ToList();
        var preservedPlace = currentPlace();
        var previousCardSelections = new Dictionary<string, string>(selectedCardActions);
        var cardSelectionsChanged = false;
        var replacedPending = false;
        long? replacedPendingId = null;
        Message replacedPendingMessage = null;
        // Three outcomes: same id updates in place (or no-op if render-equal), a pending twin is
        // swapped for the confirmed message, or the message is appended. A message without id can
        // never match by id.
        var existingIndex = message.id == null ? -1 : messages.FindIndex(existing => existing.id == message.id);
        if (existingIndex >= 0) {
            var existing = messages[existingIndex];
            if (sameRender(existing, message)) { completion(); return; }
            replacedPendingMessage = existing;
            message.clientCreatedAtMs ??= existing.clientCreatedAtMs;
            messages[existingIndex] = message;
        } else if (pendingIndexToReplace(message) is { } pendingIdx) {
            replacedPendingId = messages[pendingIdx].id;
            message.clientCreatedAtMs ??= messages[pendingIdx].clientCreatedAtMs;
            messages[pendingIdx] = message;
            replacedPending = true;
        } else {
            messages.Add(message);
        }
        rebuildFlatItems();
        // Dictionaries are compared after sorting by key so insertion order does not count as a
        // change.
        cardSelectionsChanged = !previousCardSelections.OrderBy(pair => pair.Key).SequenceEqual(selectedCardActions.OrderBy(pair => pair.Key));
        // When a pending twin with a different id is replaced, its pending fade moves to the new
        // id so the row still fades in.
        if (replacedPending && replacedPendingId is { } oldReplacedId && message.id is { } newReplacedId) {
            if (oldReplacedId != newReplacedId && pendingFadeInIds.Remove(oldReplacedId)) {
                pendingFadeInIds.Add(newReplacedId);
            }
        }
        // Replacing a pending twin swaps the row without animation; it reloads only when the new
        // message has an id.
        if (replacedPending) {
            if (message.id != null) reloadData();
            if (cardSelectionsChanged) syncVisibleCardSelections();
            completion();
            return;
        }
        var oldKeysSet = previousFlatKeys.ToHashSet();
        var newKeys = flatItems.Select(itemKey).ToList();
        var newKeysSet = newKeys.ToHashSet();
        // Diffs by key. Inserted rows are new keys, removed rows are vanished keys, and the two
        // filtered lists compare the order of rows present in both.
        var insertedIndices = Enumerable.Range(0, newKeys.Count).Where(i => !oldKeysSet.Contains(newKeys[i])).ToList();
        var removedIndices = Enumerable.Range(0, previousFlatKeys.Count).Where(i => !newKeysSet.Contains(previousFlatKeys[i])).ToList();
        var previousKeysInFlat = previousFlatKeys.Where(newKeysSet.Contains).ToList();
        var newKeysInPrevious = newKeys.Where(oldKeysSet.Contains).ToList();
        // Surviving rows changed relative order: try animating the pushed message's rows to their
        // new place, else reload and scroll or fade as usual.
        if (!previousKeysInFlat.SequenceEqual(newKeysInPrevious)) {
            if (moveSurfacedRows(message, previousFlatKeys, () => { if (cardSelectionsChanged) syncVisibleCardSelections(); completion(); })) return;
            var savedOffset = contentOffset;
            var wasNearBottom = isNearBottom;
            reloadData();
            layoutIfNeeded();
            scrollToBottomAndFadeIn(savedOffset, wasNearBottom, () => { if (cardSelectionsChanged) syncVisibleCardSelections(); completion(); });
            return;
        }
        if (insertedIndices.Count == 0 && removedIndices.Count == 0) {
            // Nothing added or removed: a collaboration update with identical keys reloads just
            // the live collaboration cells in place.
            if (message.collaboration is { } conversation && previousFlatKeys.SequenceEqual(newKeys)) {
                for (var i = 0; i < flatItems.Count; i++) {
                    var item = flatItems[i];
                    if (item.message.id != message.id) continue;
                    if (cellForRow(new IndexPath(0, i)) is CollaborationCell cell) {
                        cell.load(conversation, message.id, item.topPad);
                        cell.onOpen = () => onCollaborationTapped?.Invoke(conversation);
                    }
                }
                if (cardSelectionsChanged) syncVisibleCardSelections();
                completion();
                return;
            }
            // An update that only changes the tapback animates the padding change instead of
            // reloading.
            if (replacedPendingMessage is { } replaced && isTapbackOnlyChange(replaced, message)) {
                reflowTapback(replaced, message, () => { if (cardSelectionsChanged) syncVisibleCardSelections(); completion(); });
                return;
            }
            if (message.id != null && flatItems.Any(item => item.message.id == message.id)) reloadData();
            if (cardSelectionsChanged) syncVisibleCardSelections();
            completion();
            return;
        }
        var lastIndex = flatItems.Count - 1;
        // Pure append at the tail: inserted rows form one run ending at the last row. With 10 old
        // rows and 12 new ones, inserted [10, 11] equals the range from 10 of length 2.
        if (removedIndices.Count == 0 && insertedIndices.Count > 0 && insertedIndices.SequenceEqual(Enumerable.Range(insertedIndices[0], lastIndex - insertedIndices[0] + 1))) {
            var shifts = (message.id is { } id) ? new List<long> { id } : new();
            addMessageAnimation(shifts, insertedIndices[0], () => { if (cardSelectionsChanged) syncVisibleCardSelections(); completion(); });
            return;
        }
        // When every change lies above the anchor row, the reload keeps the anchor at the same
        // distance from the top edge, so reading position is held.
        if (preservedPlace is { } place && place.anchorKey is { } anchorKey) {
            var previousIndex = previousFlatKeys.IndexOf(anchorKey);
            if (previousIndex >= 0) {
                var newIndex = newKeys.IndexOf(anchorKey);
                if (newIndex >= 0
                    && insertedIndices.All(row => row < newIndex)
                    && removedIndices.All(row => row < previousIndex)) {
                    reloadData();
                    layoutIfNeeded();
                    refreshVisibleBubblePositions();
                    restore(place);
                    if (cardSelectionsChanged) syncVisibleCardSelections();
                    completion();
                    return;
                }
            }
        }
        // Fallback: mark the new message for fade, reload, and follow to the bottom only if the
        // user was near it.
        var prevOffset = contentOffset;
        var nearBottom = isNearBottom;
        if (message.id is { } newId) {
            pendingFadeInIds.Add(newId);
        }
        reloadData();
        refreshVisibleBubblePositions();
        scrollToBottomAndFadeIn(prevOffset, nearBottom, () => { if (cardSelectionsChanged) syncVisibleCardSelections(); completion(); });
    }
    /// <summary>
    /// Slides rows of the pushed message that already existed to their new position. It gives up
    /// (returns false) when the message has no id, none of its rows existed before, or other rows
    /// also changed order. Otherwise it records on-screen tops, reloads at the same offset, and
    /// animates each visible cell from its old place.
    /// </summary>
    private bool moveSurfacedRows(Message message, List<string> previousFlatKeys, Action completion) {
        if (message.id is not { } id) return false;
        var nextKeys = flatItems.Select(itemKey).ToList();
        var movingKeys = flatItems.Where(item => item.message.id == id).Select(itemKey).Where(previousFlatKeys.Contains).ToHashSet();
        if (movingKeys.Count == 0) return false;
        var nextSet = nextKeys.ToHashSet();
        var previousSet = previousFlatKeys.ToHashSet();
        var previousStable = previousFlatKeys.Where(key => nextSet.Contains(key) && !movingKeys.Contains(key)).ToList();
        var nextStable = nextKeys.Where(key => previousSet.Contains(key) && !movingKeys.Contains(key)).ToList();
        if (!previousStable.SequenceEqual(nextStable)) return false;
        var oldTops = new Dictionary<string, double>();
        foreach (var cell in visibleCells) {
            // Top of each visible cell in table coordinates, keyed by its previous row key.
            if (indexPath(cell) is IndexPath p && p.row < previousFlatKeys.Count) {
                oldTops[previousFlatKeys[p.row]] = ViewAcheron.convert(cell, new Rect(0, 0, ViewAcheron.get_width(cell), ViewAcheron.get_height(cell)), this).Top;
            }
        }
        // Moving rows that were off screen start one row height above the table top, so they slide
        // in from above.
        foreach (var key in movingKeys.Where(key => !oldTops.ContainsKey(key))) {
            oldTops[key] = -heightForRow(flatItems[nextKeys.IndexOf(key)]);
        }
        var travel = movingKeys.Max(key => Math.Abs(oldTops[key]));
        var offset = contentOffset;
        var wasNearBottom = isNearBottom;
        reloadData();
        layoutIfNeeded();
        contentOffset = offset;
        refreshVisibleBubblePositions();
        var sliding = new List<(ChatCell cell, double fromYShift)>();
        var appearing = new List<ChatCell>();
        foreach (var cell in visibleCells) {
            if (indexPath(cell) is not { } p || p.row >= nextKeys.Count) continue;
            if (oldTops.TryGetValue(nextKeys[p.row], out var oldTop))
                sliding.Add((cell, oldTop - ViewAcheron.convert(cell, new Rect(0, 0, ViewAcheron.get_width(cell), ViewAcheron.get_height(cell)), this).Top));
            else
                appearing.Add(cell);
        }
        foreach (var (cell, fromYShift) in sliding)
            ViewTransformAcheron.set_transform(cell, new ViewTransform(0, fromYShift, 0));
        foreach (var cell in appearing)
            ViewAcheron.set_alpha(cell.contentView, 0);
        // Duration comes from the longest travel, held between 0.35 and 0.55 s, with a spring
        // curve. Transforms are cleared before the bottom follow-up so later layout sees
        // untransformed cells.
        Tween.run(Math.Min(0.55, Math.Max(0.35, newCellAnimationDuration(travel))), t => {
            foreach (var (cell, fromYShift) in sliding)
                ViewTransformAcheron.set_transform(cell, new ViewTransform(0, fromYShift * (1 - t), 0));
            foreach (var cell in appearing)
                ViewAcheron.set_alpha(cell.contentView, t);
        }, _ => {
            foreach (var (cell, _) in sliding)
                ViewTransformAcheron.set_transform(cell, ViewTransform.identity);
            foreach (var cell in appearing)
                ViewAcheron.set_alpha(cell.contentView, 1);
            scrollToBottomAndFadeIn(contentOffset, wasNearBottom, completion);
        }, Tween.spring(0.9), 0);
        return true;
    }
    /// <summary>
    /// Two nulls count as equal; one null against a list does not.
    /// </summary>
    private static bool sameList(List<string> a, List<string> b) =>
        a != null && b != null ? a.SequenceEqual(b) : ReferenceEquals(a, b);
    /// <summary>
    /// Stable row identity used by every diff: the message id if known, else its arrival sequence,
    /// else the message instance, plus the item type. Message 42's text row is "id42:userMessage",
    /// so one message yields one key per item type.
    /// </summary>
    private static string itemKey(ChatItem item) {
        string idPart;
        if (item.message.id is { } id) idPart = $"id{id}";
        else if (item.message.clientArrivalSeq is { } seq) idPart = $"seq{seq}";
        else idPart = $"obj{RuntimeHelpers.GetHashCode(item.message)}";
        return $"{idPart}:{item.itemType}";
    }
    /// <summary>
    /// A message already present or matching a pending twin is handled by replacement and completes
    /// at once. Otherwise it is appended.
    /// </summary>
    public void startThinking(Message message, Action completion = null) {
        assertQueued();
        completion ??= () => { };
        if (replaceExistingMessageIfNeeded(message)) { completion(); return; }
        var index = flatItems.FindLastIndex(item => item.itemType == ChatItem.ItemType.thinking);
        var existingCell = index >= 0 ? cellForRow(new IndexPath(0, index)) as AssistantMessageCell : null;
        var oldMessage = existingCell?.message;
        var oldCount = flatItems.Count;
        messages.Add(message);
        rebuildFlatItems();
        var newIndex = flatItems.FindLastIndex(item => item.itemType == ChatItem.ItemType.thinking);
        var summary = message.parseReasoningSummary()?.summary ?? "";
        // When the new message carries no summary and the pinned thinking row kept its index and
        // the row count is unchanged, the existing live cell is reloaded in place with the new
        // message instead of animating an insert.
        if (summary.Length <= 0 && index >= 0 && newIndex == index && oldCount == flatItems.Count && existingCell != null) {
            var path = new IndexPath(0, index);
            existingCell.loadAsThinking(message, message.parseReasoningSummary()?.summary, path, determineBubblePosition(path), flatItems[index].topPad, oldMessage?.parseReasoningSummary()?.summary, false);
            completion();
            return;
        }
        var fadeIds = message.id is { } insertedId ? new List<long> { insertedId } : new();
        addMessageAnimation(fadeIds, oldCount, completion);
    }
    /// <summary>
    /// Updates reasoning for a known message. If row keys or content heights change it reloads;
    /// otherwise it feeds old and new summaries to the live thinking cell so only its content
    /// updates. Unknown ids complete without change.
    /// </summary>
    public void think(Message message, Action completion = null) {
        assertQueued();
        completion ??= () => { };
        if (message.id is not { } id) { completion(); return; }
        var index = messages.FindIndex(existing => existing.id == id);
        if (index < 0) { completion(); return; }
        var oldSummary = messages[index].parseReasoningSummary()?.summary;
        var newSummary = message.parseReasoningSummary()?.summary;
        var cleared = oldSummary == null && newSummary != null;
        var oldKeys = flatItems.Select(itemKey).ToList();
        var oldHeights = flatItems.Select(item => item.contentHeight).ToList();
        messages[index] = message;
        rebuildFlatItems();
        var newKeys = flatItems.Select(itemKey).ToList();
        var newHeights = flatItems.Select(item => item.contentHeight).ToList();
        if (!oldKeys.SequenceEqual(newKeys) || !oldHeights.SequenceEqual(newHeights)) {
            reloadData();
            completion();
            return;
        }
        var liveRow = flatItems.FindIndex(item => item.message.id == id && item.itemType == ChatItem.ItemType.thinking);
        if (liveRow < 0) { completion(); return; }
        var path = new IndexPath(0, liveRow);
        if (cellForRow(path) is AssistantMessageCell cell)
            cell.loadAsThinking(message, newSummary, path, determineBubblePosition(path), flatItems[liveRow].topPad, oldSummary, cleared);
        completion();
    }
    /// <summary>
    /// Turns a thinking row into the final reply. If the row is missing, off screen or has no live
    /// cell, it swaps and reloads with no animation. Card replies and replies whose text is empty
    /// after stripping media markdown take their own paths. Otherwise the cell retracts first.
    /// </summary>
    public void endThinking(Message message, Action completion = null) {
        assertQueued();
        completion ??= () => { };
        if (message.id is not { } id) { completion(); return; }
        var messageIndex = messages.FindIndex(existing => existing.id == id);
        if (messageIndex < 0) { completion(); return; }
        var hadText = !string.IsNullOrEmpty(messages[messageIndex].parseReasoningSummary()?.summary);
        var thinkingRow = flatItems.FindIndex(item => item.message.id == id && item.itemType == ChatItem.ItemType.thinking);
        if (thinkingRow < 0 || !isRowOnScreen(new IndexPath(0, thinkingRow)) || cellForRow(new IndexPath(0, thinkingRow)) is not AssistantMessageCell cell) {
            messages[messageIndex] = message;
            rebuildFlatItems();
            reloadData();
            completion();
            return;
        }
        if (message.renderableCardContent != null) {
            endThinkingToCard(message, cell, hadText, completion);
            return;
        }
        if (Message.stripMediaMarkdown(message.message).Length == 0) {
            endThinkingToMediaOnly(message, cell, hadText, completion);
            return;
        }
        cell.retractThinking(hadText, () => {
            // State is re-read after the retract animation because messages may have changed
            // meanwhile. A vanished row falls back to a plain swap and reload.
            var messageIndex = messages.FindIndex(existing => existing.id == id);
            var thinkingRow = flatItems.FindIndex(item => item.message.id == id && item.itemType == ChatItem.ItemType.thinking);
            if (messageIndex < 0 || thinkingRow < 0) {
                if (messageIndex >= 0) messages[messageIndex] = message;
                rebuildFlatItems();
                reloadData();
                completion();
                return;
            }
            messages[messageIndex] = message;
            rebuildFlatItems();
            var newRow = flatItems.FindIndex(item => item.message.id == id && item.itemType == ChatItem.ItemType.assistantMessage);
            var targetRow = newRow >= 0 ? newRow : thinkingRow;
            // Uses the height of the new assistant text row, or of the old thinking row when no
            // text row appears, to time the scroll.
            var height = heightForRow(new IndexPath(0, targetRow));
            pendingFadeInIds.Add(id);
            reloadData();
            refreshVisibleBubblePositions();
            if (flatItems.Count == 0) { fadeInPendingCells(completion); return; }
            var bottomIndexPath = new IndexPath(0, flatItems.Count - 1);
            var duration = newCellAnimationDuration(height);
            // Scrolls to the last row over a height-based duration; the new row is marked pending
            // so it fades in once the scroll ends.
            scrollToRow(bottomIndexPath, AETableView.ScrollPosition.bottom, true, duration, () => { fadeInPendingCells(completion); });
        });
    }
    /// <summary>
    /// After retracting, the card reply is swapped in and a default-length animated scroll to the
    /// bottom follows; no fade is armed.
    /// </summary>
    private void endThinkingToCard(Message message, AssistantMessageCell cell, bool hadText, Action completion) {
        if (message.id is not { } id) { completion(); return; }
        cell.retractThinking(hadText, () => {
            var messageIndex = messages.FindIndex(existing => existing.id == id);
            if (messageIndex < 0) { completion(); return; }
            messages[messageIndex] = message;
            rebuildFlatItems();
            reloadData();
            layoutIfNeeded();
            if (flatItems.Count == 0) { completion(); return; }
            scrollToBottom(true, completion);
        });
    }
    /// <summary>
    /// After retracting, scroll time follows the new attachments row. With no such row the height
    /// is 0, so the scroll takes the 0.2 s base.
    /// </summary>
    private void endThinkingToMediaOnly(Message message, AssistantMessageCell cell, bool hadText, Action completion) {
        if (message.id is not { } id) { completion(); return; }
        cell.retractThinking(hadText, () => {
            var messageIndex = messages.FindIndex(existing => existing.id == id);
            if (messageIndex >= 0) messages[messageIndex] = message;
            rebuildFlatItems();
            var newRow = flatItems.FindIndex(item => item.message.id == id && item.itemType == ChatItem.ItemType.assistantAttachments);
            var height = newRow >= 0 ? heightForRow(new IndexPath(0, newRow)) : 0.0;
            reloadData();
            refreshVisibleBubblePositions();
            if (flatItems.Count == 0) { completion(); return; }
            var bottomIndexPath = new IndexPath(0, flatItems.Count - 1);
            scrollToRow(bottomIndexPath, AETableView.ScrollPosition.bottom, true, newCellAnimationDuration(height), completion);
        });
    }
    /// <summary>
    /// Without a live thinking cell: a message that still has other rows goes through removeMessage
    /// for the fade-out, otherwise it is removed directly. With a live cell it retracts first, then
    /// the message is removed and neighbors regroup.
    /// </summary>
    public void cancelThinking(long id, Action completion = null) {
        assertQueued();
        var done = completion ?? (() => { });
        var messageIndex = messages.FindIndex(message => message.id == id);
        var rowIndex = flatItems.FindIndex(item => item.message.id == id && item.itemType == ChatItem.ItemType.thinking);
        var cell = rowIndex >= 0 ? cellForRow(new IndexPath(0, rowIndex)) as AssistantMessageCell : null;
        if (cell == null) {
            if (rowIndex < 0 && flatItems.Any(item => item.message.id == id)) {
                removeMessage(id, done);
                return;
            }
            if (messageIndex >= 0) messages.RemoveAt(messageIndex);
            rebuildFlatItems();
            reloadData();
            done();
            return;
        }
        var hadText = !string.IsNullOrEmpty(flatItems[rowIndex].message.parseReasoningSummary()?.summary);
        cell.retractThinking(hadText, () => {
            var messageIndex = messages.FindIndex(message => message.id == id);
            if (messageIndex >= 0) messages.RemoveAt(messageIndex);
            rebuildFlatItems();
            reloadData();
            refreshVisibleBubblePositions();
            done();
        });
    }
    /// <summary>
    /// Fades out the visible rows whose keys vanish over 0.25 s (0 s when none is visible) before
    /// reloading. If the removal changes no rows, it completes without reloading.
    /// </summary>
    public void removeMessage(long id, Action completion = null) {
        assertQueued();
        var done = completion ?? (() => { });
        var index = messages.FindIndex(message => message.id == id);
        if (index < 0) { done(); return; }
        var previousFlatKeys = flatItems.Select(itemKey).ToList();
        messages.RemoveAt(index);
        pendingFadeInIds.Remove(id);
        rebuildFlatItems();
        var current = flatItems.Select(itemKey).ToList();
        if (previousFlatKeys.SequenceEqual(current)) { done(); return; }
        var removed = previousFlatKeys.Except(current).ToHashSet();
        var leaving = visibleCells.Where(cell => indexPath(cell) is { } p && p.row < previousFlatKeys.Count && removed.Contains(previousFlatKeys[p.row])).ToList();
        Tween.run(leaving.Count > 0 ? 0.25 : 0, t => { foreach (var cell in leaving) ViewAcheron.set_alpha(cell.contentView, 1 - t); }, _ => { reloadData(); refreshVisibleBubblePositions(); done(); });
    }
    /// <summary>
    /// Records the pick both as selected and optimistic, so it survives rebuilds until a user
    /// message confirms that card, and updates visible card cells at once.
    /// </summary>
    public void resolveCard(string cardId, string actionId, Action completion = null) {
        assertQueued();
        selectedCardActions[cardId] = actionId;
        optimisticCardActions[cardId] = actionId;
        updateVisibleCard(cardId, actionId);
        updateVisibleCardActionAvailability();
        completion?.Invoke();
    }
    /// <summary>
    /// Drops the local pick and recomputes; visible cells then show the confirmed action, if any,
    /// or no selection.
    /// </summary>
    public void clearCardSelection(string cardId, Action completion = null) {
        assertQueued();
        optimisticCardActions.Remove(cardId);
        rebuildCardSelections();
        updateVisibleCard(cardId, selectedCardActions.GetValueOrDefault(cardId));
        completion?.Invoke();
    }
    public void setCardActionsEnabled(bool enabled) {
        cardActionsEnabled = enabled;
        updateVisibleCardActionAvailability();
    }
    private void updateVisibleCard(string cardId, string selectedActionId) {
        foreach (var cell in visibleCells.OfType<MessageCardCell>()) {
            if (cell.cardId == cardId) cell.applySelection(selectedActionId);
        }
    }
    /// <summary>
    /// Pushes the current selection, or null, onto every visible card cell.
    /// </summary>
    private void syncVisibleCardSelections() {
        foreach (var cell in visibleCells.OfType<MessageCardCell>()) {
            if (cell.cardId is { } cardId) cell.applySelection(selectedCardActions.GetValueOrDefault(cardId));
        }
    }
    private void updateVisibleCardActionAvailability() {
        foreach (var cell in visibleCells.OfType<MessageCardCell>()) cell.setActionsEnabled(cardActionsEnabled);
    }
    /// <summary>
    /// Swaps in the message and refreshes call state on live assistant text rows. A message with no
    /// call id also clears annotation highlights. Any affected row triggers a synchronous
    /// remeasure, and the bottom is kept if the user was near it.
    /// </summary>
    public void refreshCallHeader(Message message, Action completion = null) {
        assertQueued();
        completion ??= () => {};
        if (message.id is not { } id) { completion(); return; }
        var messageIndex = messages.FindIndex(existing => existing.id == id);
        if (messageIndex < 0) { completion(); return; }
        var oldMessage = messages[messageIndex];
        message.clientCreatedAtMs ??= oldMessage.clientCreatedAtMs;
        messages[messageIndex] = message;
        rebuildFlatItems();
        var affected = false;
        for (var i = 0; i < flatItems.Count; i++) {
            var item = flatItems[i];
            if (item.message.id != id || item.itemType != ChatItem.ItemType.assistantMessage) continue;
            if (cellForRow(new IndexPath(0, i)) is not AssistantMessageCell cell) continue;
            cell.message = item.message;
            var callId = item.message.call_id ?? "";
            cell.applyCallState(callId.Length == 0 ? null : activeCallsByCallId.GetValueOrDefault(callId));
            if (callId.Length == 0) cell.clearAnnotationHighlights();
            affected = true;
        }
        if (affected) {
            var followBottom = isNearBottom;
            remeasureRows();
            if (followBottom) scrollToBottom(false);
        }
        completion();
    }
    /// <summary>
    /// True only when the tapback differs and text, status, call, attachments, images,
    /// fingerprints, interaction and reasoning all match.
    /// </summary>
    private static bool isTapbackOnlyChange(Message prev, Message next) =>
        prev.tapback != next.tapback &&
        prev.status == next.status &&
        prev.message == next.message &&
        prev.call_id == next.call_id &&
        sameList(prev.attachments, next.attachments) &&
        sameList(prev.images, next.images) &&
        prev.cardFingerprint == next.cardFingerprint &&
        prev.collaborationFingerprint == next.collaborationFingerprint &&
        prev.interaction?.cardId == next.interaction?.cardId &&
        prev.interaction?.actionId == next.interaction?.actionId &&
        prev.interaction?.hidden == next.interaction?.hidden &&
        sameList(prev.raw.body.reasoning, next.raw.body.reasoning);
    /// <summary>
    /// Animates the tapback space. Rows already carry the new padding after rebuild; apply(p) sets
    /// padding to the new value minus shift × (1 − p). Adding a tapback to a row whose new padding
    /// is 28 (shift 20) starts at 8, is 18 halfway and ends at 28. It remeasures every frame,
    /// following the bottom when pinned.
    /// </summary>
    private void reflowTapback(Message prev, Message message, Action completion) {
        var prevShift = prev.tapback != null ? Units.s(20) : 0;
        var shift = (message.tapback != null ? Units.s(20) : 0) - prevShift;
        var rows = flatItems
            .Where(item => item.message.id == message.id &&
                           (item.itemType is ChatItem.ItemType.assistantMessage or ChatItem.ItemType.userMessage))
            .Select(item => (item, fromShift: item.topPad))
            .ToList();
        foreach (var cell in visibleCells.OfType<MessageCell>().Where(cell => cell.message?.id == message.id))
            cell.showTapback(message);
        var pinned = isNearBottom;
        void apply(double progress) {
            foreach (var row in rows) row.item.topPad = row.fromShift - shift * (1 - progress);
            foreach (var ip in visibleIndexPaths) {
                var item = getItem(ip.row);
                if (item == null || item.message.id != message.id) continue;
                if (cellForRow(ip) is MessageCell cell && cell.topPad != item.topPad) {
                    cell.topPad = item.topPad;
                    cell.setNeedsLayout();
                }
            }
            remeasureRows();
            if (pinned) scrollToBottom(false);
        }
        void settle(bool _) { apply(1); completion(); }
        apply(0);
        Tween.run(0.3, apply, settle, Tween.easeInOut, 0);
    }
    /// <summary>
    /// Calls present in both the old and new sets only update their headers; ids in the symmetric
    /// difference (started or ended) add or remove a header and so change row height. Remeasuring
    /// happens only when such a row has a live cell.
    /// </summary>
    public void refreshCalls(List<ConversationStruct> activeCalls) {
        assertQueued();
        var updated = new Dictionary<string, ConversationStruct>();
        foreach (var call in activeCalls) {
            if (call.status == "analyzing") continue;
            updated[call.id] = call;
        }
        var oldIds = activeCallsByCallId.Keys.ToHashSet();
        var newIds = updated.Keys.ToHashSet();
        var affectedIds = oldIds.Union(newIds).ToHashSet();
        var changedStateIds = new HashSet<string>(oldIds);
        changedStateIds.SymmetricExceptWith(newIds);
        activeCallsByCallId = updated;
        if (affectedIds.Count == 0) return;
        var affected = false;
        for (var i = 0; i < flatItems.Count; i++) {
            var item = flatItems[i];
            if (item.itemType != ChatItem.ItemType.assistantMessage && item.itemType != ChatItem.ItemType.thinking) continue;
            if (item.message.call_id is not { Length: > 0 } callId || !affectedIds.Contains(callId)) continue;
            var indexPath = new IndexPath(0, i);
            if (changedStateIds.Contains(callId) && cellForRow(indexPath) != null) affected = true;
            if (cellForRow(indexPath) is AssistantMessageCell cell)
                cell.applyCallState(updated.GetValueOrDefault(callId));
        }
        if (affected) {
            var followBottom = isNearBottom;
            remeasureRows();
            if (followBottom) scrollToBottom(false);
        }
    }
    /// <summary>
    /// Anchors on the row 50 scaled points below the logical offset, or on the first visible row,
    /// skipping day headers because their key can change when older messages share the day. For an
    /// anchor at top 400 with offset 350, distance 50 is kept; if prepending moves it to 1900,
    /// offset becomes 1850.
    /// </summary>
    public void prepend(List<Message> newMessages, Action completion = null) {
        assertQueued();
        var anchorKey = (string)null;
        var anchorOffset = 0d;
        var path = indexPathForRow(contentOffset + Units.s(50)) ?? visibleIndexPaths.OrderBy(visiblePath => visiblePath.row).Cast<IndexPath?>().FirstOrDefault();
        var anchorRow = path?.row ?? flatItems.Count;
        while (anchorRow < flatItems.Count && flatItems[anchorRow].itemType == ChatItem.ItemType.dateHeader) anchorRow++;
        if (anchorRow < flatItems.Count) {
            anchorOffset = rectForRow(new IndexPath(0, anchorRow)).Top - contentOffset;
            anchorKey = itemKey(flatItems[anchorRow]);
        }
        messages = newMessages.Concat(messages).ToList();
        rebuildFlatItems();
        reloadData();
        layoutIfNeeded();
        if (anchorKey != null) {
            var restoredRow = flatItems.FindIndex(item => itemKey(item) == anchorKey);
            if (restoredRow >= 0) {
                var offset = rectForRow(new IndexPath(0, restoredRow)).Top - anchorOffset;
                contentOffset = offset;
                lastScrollOffsetY = offset;
            }
        }
        isFetchingOlderMessages = false;
        if (completion != null) completion();
    }
    /// <summary>
    /// Marks the given ids for fade and reloads. Bubble positions are refreshed only when insertion
    /// starts after row 0, since the rows above may regroup with the new ones.
    /// </summary>
    private void addMessageAnimation(List<long> fadeInIds, int? insertFrom, Action completion = null) {
        var savedOffset = contentOffset;
        var wasNearBottom = isNearBottom;
        foreach (var id in fadeInIds) pendingFadeInIds.Add(id);
        reloadData();
        if (insertFrom is > 0 and var row && row < flatItems.Count) refreshVisibleBubblePositions();
        ViewAcheron.set_isHidden(this, false);
        scrollToBottomAndFadeIn(savedOffset, wasNearBottom, completion);
    }
    /// <summary>
    /// When not near bottom, only visible pending cells fade. Otherwise the saved pre-reload offset
    /// is restored and animated down to the last row if it lies more than a point lower. A distance
    /// of 300 gives 0.2 + 220/1500 ≈ 0.35 s with 1:1 units.
    /// </summary>
    private void scrollToBottomAndFadeIn(double savedOffset, bool wasNearBottom, Action completion = null) {
        if (!wasNearBottom || flatItems.Count == 0) { fadeInPendingCells(completion); return; }
        isInsertScrolling = true;
        layoutIfNeeded();
        var rect = rectForRow(new IndexPath(0, flatItems.Count - 1));
        var visibleHeight = frameHeight - contentInsetTop - contentInsetBottom;
        var targetOffset = Math.Max(rect.Bottom - visibleHeight - contentInsetTop, -contentInsetTop);
        contentOffset = savedOffset;
        if (targetOffset > savedOffset + 1) {
            var distance = targetOffset - savedOffset;
            var duration = newCellAnimationDuration(distance);
            animateContentOffset(targetOffset, duration, () => {
                isInsertScrolling = false;
                chatDelegate?.scrollViewDidScroll();
                fadeInPendingCells(completion);
            });
            return;
        }
        isInsertScrolling = false;
        fadeInPendingCells(completion);
    }
    /// <summary>
    /// Records whether the view is at the bottom and how far into the top row the view sits. A
    /// reflow happens only when the effective width really changed. A row at 1000 with height 200
    /// and top edge 1050 gives 0.25; if it later sits at 1400 with height 300, the top edge returns
    /// to 1475.
    /// </summary>
    public void resize(double width, double height, double? rowWidth = null) {
        assertQueued();
        var nearBottom = isNearBottom;
        var path = indexPathForRow(contentOffset + contentInsetTop + Units.s(1));
        var anchorKey = path is { } p ? itemKey(flatItems[p.row]) : null;
        var oldRect = path is { } q ? rectForRow(q) : new Rect(0, 0, 0, 0);
        var anchorProgress = oldRect.Height > 0 ? (contentOffset + contentInsetTop - oldRect.Top) / oldRect.Height : 0;
        ViewAcheron.top(this, 0, 0, width, height);
        this.rowWidth = rowWidth;
        if (!measured(rowWidth ?? width)) {
            rebuildFlatItems();
            reloadData();
        }
        layoutIfNeeded();
        if (nearBottom) {
            scrollToBottom(false);
            return;
        }
        if (anchorKey != null) {
            var row = flatItems.FindIndex(item => itemKey(item) == anchorKey);
            if (row >= 0) {
                var rect = rectForRow(new IndexPath(0, row));
                var rawOffset = rect.Top + rect.Height * anchorProgress - contentInsetTop;
                // The upper clamp uses the new height passed in, since frameHeight may not yet
                // reflect the resize.
                contentOffset = Math.Min(Math.Max(-contentInsetTop, rawOffset), Math.Max(-contentInsetTop, contentHeight - height + contentInsetBottom));
            }
        }
    }
    public override void layoutSubviews() {
        // Catches width changes that arrive through layout rather than resize; an empty transcript
        // skips the rebuild.
        if (ViewAcheron.get_width(this) > 0 && !measured(rowWidth ?? ViewAcheron.get_width(this)) && messages.Count > 0) {
            rebuildFlatItems();
            reloadData();
        }
        base.layoutSubviews();
    }
    public void reloadData() {
        // An empty transcript always unhides the table, so an empty state is not left invisible.
        if (messages.Count == 0) ViewAcheron.set_isHidden(this, false);
        base.reloadData();
    }
    /// <summary>
    /// Space for the call header, added only to assistant text or thinking rows whose call id is
    /// active.
    /// </summary>
    private double assistantCallHeaderHeight(ChatItem item) {
        if (item.itemType != ChatItem.ItemType.assistantMessage && item.itemType != ChatItem.ItemType.thinking) return 0;
        if (item.message.call_id is not { Length: > 0 } callId || !activeCallsByCallId.ContainsKey(callId)) return 0;
        return 28 * Units.S + Units.s(16) + Units.s(24);
    }
    /// <summary>
    /// Day headers use their fixed height. Other rows add top padding, the larger of reply preview
    /// and call header, and content, rounded up: padding 8, preview 40, no header, content 100.3
    /// gives 149.
    /// </summary>
    private double heightForRow(ChatItem item) {
        if (item.itemType == ChatItem.ItemType.dateHeader) return item.contentHeight;
        var headerHeight = assistantCallHeaderHeight(item);
        return Math.Ceiling(item.topPad + Math.Max(item.replyPreviewHeight, headerHeight) + item.contentHeight);
    }
    /// <summary>
    /// Rows past the end report Units.s(44).
    /// </summary>
    public double heightForRow(IndexPath indexPath) => indexPath.row < flatItems.Count ? heightForRow(flatItems[indexPath.row]) : Units.s(44);
    /// <summary>
    /// First row or row after a day header: 4 for user text, 6 otherwise. Later rows depend on type
    /// and on whether the previous row is a user row (user message or user attachments). For
    /// example, assistant text after assistant text gets 4, after a user row 8, after anything else
    /// 2.
    /// </summary>
    private static double topPadding(ChatItem.ItemType itemType, ChatItem prevItem) {
        if (prevItem is not { itemType: not ChatItem.ItemType.dateHeader } prev)
            return itemType == ChatItem.ItemType.userMessage ? Units.s(4) : Units.s(6);
        var prevIsUser = prev.message.isUser || prev.itemType == ChatItem.ItemType.attachments;
        return itemType switch {
            ChatItem.ItemType.collaboration => Units.s(8),
            ChatItem.ItemType.userMessage or ChatItem.ItemType.attachments => prevIsUser ? Units.s(2) : Units.s(8),
            ChatItem.ItemType.assistantMessage => prev.itemType == ChatItem.ItemType.assistantMessage ? Units.s(4) : (prevIsUser ? Units.s(8) : Units.s(2)),
            ChatItem.ItemType.assistantCard => prevIsUser ? Units.s(8) : Units.s(12),
            ChatItem.ItemType.thinking => prevIsUser ? Units.s(8) : Units.s(2),
            ChatItem.ItemType.assistantAttachments => prev.itemType == ChatItem.ItemType.assistantMessage
                ? IxvoTia.Attachment.Constants.rowSlack + Units.s(2)
                : (prev.message.isUser || prev.itemType == ChatItem.ItemType.attachments ? (prev.itemType == ChatItem.ItemType.assistantAttachments ? Units.s(2) : Units.s(8)) : Units.s(2)),
            _ => 0,
        };
    }
    double AETableViewDelegate.heightForRow(AETableView tableView, IndexPath indexPath) => heightForRow(indexPath);
    double AETableViewDelegate.anchorForRow(AETableView tableView, IndexPath indexPath) {
        if (indexPath.row >= flatItems.Count) return 0;
        var item = flatItems[indexPath.row];
        // Day headers report 0.5, rows of user messages 1, and every other row 0.
        return item is { itemType: ChatItem.ItemType.dateHeader } ? 0.5 : item.message is { isUser: true } ? 1 : 0;
    }
    bool AETableViewDelegate.canSelectRow(AETableView tableView, IndexPath indexPath) => false;
    /// <summary>
    /// Scroll events go to chatDelegate, not to this class's own scrollViewDidScroll.
    /// </summary>
    void AETableViewDelegate.didScroll(AETableView tableView) => chatDelegate?.scrollViewDidScroll();
    /// <summary>
    /// Loads older messages when the user scrolls upward within one view height of the top, or
    /// whenever the top of content is reached, as long as more exist and no fetch is running.
    /// </summary>
    public void scrollViewDidScroll() {
        var offset = contentOffset;
        var scrolledUp = offset < lastScrollOffsetY;
        lastScrollOffsetY = offset;
        if (currentAssistantId is not { } assistantId) return;
        if (!Observers.messages.hasMore(assistantId) || isFetchingOlderMessages || Observers.messages.isFetchingMore(assistantId)) return;
        var visibleTop = offset + contentInsetTop;
        if (scrolledUp && visibleTop < ViewAcheron.get_height(this)) {
            loadOlderMessagesSeamlessly();
            return;
        }
        if (visibleTop <= 0) loadOlderMessagesSeamlessly();
    }
    int AETableViewDataSource.numberOfRows(AETableView tableView, int section) => flatItems.Count;
    /// <summary>
    /// Reuses a cell for the identifier or builds one, and always resets it with prepareForReuse
    /// before configuring.
    /// </summary>
    private T dequeue<T>(string identifier) where T : ChatCell, new() {
        var cell = dequeue<T>(identifier, () => new T());
        cell.prepareForReuse();
        return cell;
    }
    UIElement AETableViewDataSource.cell(AETableView tableView, IndexPath indexPath) {
        var row = indexPath.row;
        // A row index past the data gets an empty placeholder cell.
        if (row >= flatItems.Count) return new ChatCell();
        var item = flatItems[row];
        var message = item.message;
        ChatCell newCell;
        switch (item.itemType) {
            case ChatItem.ItemType.collaboration:
                var collaborationCell = dequeue<CollaborationCell>("CollaborationCell");
                if (item.message.collaboration is { } conversation) {
                    collaborationCell.load(conversation, item.message.id, item.topPad);
                    collaborationCell.onOpen = () => onCollaborationTapped?.Invoke(conversation);
                }
                armPendingFadeIfNeeded(collaborationCell, message.id);
                newCell = collaborationCell;
                break;
            case ChatItem.ItemType.dateHeader:
                var dateCell = dequeue<DateCell>("DateCell");
                dateCell.configure(item.date ?? new Date(), message.created_at);
                newCell = dateCell;
                break;
            case ChatItem.ItemType.userMessage:
                var userCell = dequeue<UserMessageCell>("UserMessageCell");
                // The reply handler is passed as null when the owner has none, so cells can tell
                // that replying is unavailable.
                userCell.load(message, indexPath, determineBubblePosition(indexPath),
                    onReplyToMessage: onReplyToMessage != null ? m => onReplyToMessage?.Invoke(m) : null,
                    onCopyMessage: m => onCopyMessage?.Invoke(m),
                    onContextMenuForMessage: m => onContextMenuForMessage?.Invoke(m),
                    topPad: item.topPad,
                    intrinsicLabelSize: item.intrinsicLabelSize,
                    replyContext: replyContext(message));
                // Only replies with an id get a thread tap, which scrolls to the thread's root.
                if (message.reply_to_id != null && message.id != null) {
                    var msgId = message.id.Value;
                    userCell.onTapThread = () => enterThreadFocus(msgId);
                }
                if (message.takesTapback) userCell.onTapback = (m, bubble, items) => onTapback?.Invoke(m, bubble, items);
                armPendingFadeIfNeeded(userCell, message.id);
                newCell = userCell;
                break;
            case ChatItem.ItemType.attachments:
                var userAttachmentCell = dequeue<AttachmentDeckCell>("AttachmentDeckCell");
                userAttachmentCell.attachmentDelegate = this;
                userAttachmentCell.load(message, indexPath, determineBubblePosition(indexPath), determineBubblePosition(indexPath), item.topPad, item.contentHeight);
                armPendingFadeIfNeeded(userAttachmentCell, message.id);
                newCell = userAttachmentCell;
                break;
            case ChatItem.ItemType.assistantAttachments:
                var embeddedCell = dequeue<AttachmentDeckCell>("AttachmentDeckCell");
                embeddedCell.attachmentDelegate = this;
                embeddedCell.loadAssistant(item.embeddedImageURLs ?? new List<string>(), item.embeddedAttachmentURLs ?? new List<string>(), message, indexPath, determineBubblePosition(indexPath), item.topPad, item.contentHeight);
                armPendingFadeIfNeeded(embeddedCell, message.id);
                newCell = embeddedCell;
                break;
            case ChatItem.ItemType.assistantMessage:
                var messageCell = dequeue<AssistantMessageCell>("AssistantMessageCell");
                messageCell.load(message, indexPath,
                    onReplyToMessage: onReplyToMessage != null ? m => onReplyToMessage?.Invoke(m) : null,
                    audioPlaybackManager: audioPlaybackManager,
                    bubblePosition: determineBubblePosition(indexPath),
                    topPad: item.topPad,
                    intrinsicLabelSize: item.intrinsicLabelSize,
                    replyContext: replyContext(message));
                if (message.id is { } messageId) messageCell.applyAnnotationRanges(Observers.messageAnnotations.ranges(messageId));
                if (message.reply_to_id != null && message.id != null) {
                    var msgId = message.id.Value;
                    messageCell.onTapThread = () => enterThreadFocus(msgId);
                }
                if (message.takesTapback) messageCell.onTapback = (m, bubble, items) => onTapback?.Invoke(m, bubble, items);
                if (message.call_id is { Length: > 0 } callId) {
                    messageCell.onCallTapped = () => onCallTapped?.Invoke(callId);
                    messageCell.applyCallState(activeCallsByCallId.GetValueOrDefault(callId));
                } else {
                    messageCell.applyCallState(null);
                }
                armPendingFadeIfNeeded(messageCell, message.id);
                newCell = messageCell;
                break;
            case ChatItem.ItemType.assistantCard:
                var cardCell = dequeue<MessageCardCell>("MessageCardCell");
                // A card row without card content returns the bare dequeued cell, skipping fade
                // and timestamp reveal.
                if (item.cardContent is not { } card) return cardCell;
                cardCell.load(card, message, item.topPad, selectedCardActions.GetValueOrDefault(card.id));
                cardCell.setActionsEnabled(cardActionsEnabled);
                // Taps on a card that already has a selection are swallowed and never reach
                // onCardAction.
                cardCell.onAction = onCardAction != null ? selection => {
                    if (!selectedCardActions.ContainsKey(selection.cardId)) onCardAction?.Invoke(selection);
                } : null;
                armPendingFadeIfNeeded(cardCell, message.id);
                newCell = cardCell;
                break;
            default:
                var thinkingCell = dequeue<AssistantMessageCell>("AssistantMessageCell");
                thinkingCell.loadAsThinking(message, message.parseReasoningSummary()?.summary, indexPath, determineBubblePosition(indexPath), item.topPad, null, false);
                armPendingFadeIfNeeded(thinkingCell, message.id);
                newCell = thinkingCell;
                break;
        }
        // Every configured cell takes the current timestamp reveal so it matches cells already on
        // screen.
        applyTimestampReveal(newCell);
        return newCell;
    }
    /// <summary>
    /// Deck cells without a message id are ignored.
    /// </summary>
    public void attachmentCellDidResize(AttachmentDeckCell cell) {
        if (cell.messageId is not { } id) return;
        onAttachmentResized?.Invoke(id);
    }
    /// <summary>
    /// Dismisses the chat controller first, then acts after 0.1 s. Images open the cell's viewer.
    /// Videos stop inline playback, resolve their URL and show a full-screen player on the topmost
    /// presented controller. Other kinds open a preview of all the deck's attachments that parse as
    /// absolute URLs.
    /// </summary>
    public void attachmentCell(AttachmentDeckCell cell, int didTapAttachmentAt) {
        var attachment = cell.attachments[didTapAttachmentAt];
        Daltalia.rootShell?.chatViewController?.programmaticallyDismiss();
        switch (attachment.kind) {
            case Attachment.Kind.image:
                DispatchQueue.main.asyncAfter(0.1, () => cell.presentViewer(didTapAttachmentAt));
                break;
            case Attachment.Kind.video:
                (attachment.view as AttachmentVideoView)?.stopPlayback();
                var videoURLString = attachment.url;
                DispatchQueue.main.asyncAfter(0.1, () => {
                    Attachment.resolveURL(videoURLString, resolvedURL => {
                        DispatchQueue.main.@async(() => {
                            if (!(topPresenter() is { } presenter)) return;
                            AEViewController player = new PlayerViewController(resolvedURL);
                            player.modalPresentationStyle = ModalPresentationStyle.overFullScreen;
                            presenter.present(player, true);
                        });
                    });
                });
                break;
            default:
                var urls = cell.attachments.Select(attachment => Uri.TryCreate(attachment.url, UriKind.Absolute, out var url) ? url : null).OfType<Uri>().ToList();
                DispatchQueue.main.asyncAfter(0.1, () => AttachmentPreview.present(urls, didTapAttachmentAt));
                break;
        }
    }
    /// <summary>
    /// Follows presentedViewController links from the window's root to the controller currently on
    /// top; null without a current window or root.
    /// </summary>
    private static AEViewController topPresenter() {
        var presenter = AEWindow.current?.rootViewController;
        if (presenter == null) return null;
        while (presenter.presentedViewController is { } presented) presenter = presented;
        return presenter;
    }
    /// <summary>
    /// Scroll place saved across updates: whether the view was at the bottom, the key of the top
    /// row, and how far the top edge sat into that row.
    /// </summary>
    private sealed record Place(bool pinned, string anchorKey, double anchorOffset);
}
