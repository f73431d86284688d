using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Uno.UI.Extensions;
using Windows.Foundation;

namespace IxvoTia;

/// <summary>
/// Platform-agnostic chat-domain view the MVI controller drives. It owns the shared command
/// drain — the one place the backlog of <see cref="ChatCommand"/> values is sequenced, one
/// command holding until the table backing acknowledges it, so the bookkeeping lives in one
/// place.
///
/// Data-source calls go straight through the native interface; the delegate-style hooks are
/// pushed in via the callback properties this class wires to <see cref="ChatTableView"/>.
/// </summary>
public class ChatSpace
{
    /// <summary>
    /// The table only ever sees one command at a time; every other command waits in this backlog
    /// until the one running acknowledges through its completion.
    /// </summary>
    private readonly ChatTableView chatTable = new ChatTableView();
    private readonly ChatDispatch dispatch = new ChatDispatch();
    private readonly List<ChatCommand> pending = new List<ChatCommand>();
    private readonly Scope scope = new Scope();

    /// <summary>
    /// True from the moment a command is handed to process until its completion runs. While it is
    /// set, drain never takes the next command.
    /// </summary>
    private bool inFlight;
    /// <summary>
    /// Set while the drain loop runs. A completion that fires synchronously calls drain again; this
    /// flag makes that call return at once, so the outer loop takes the next command instead of
    /// recursing.
    /// </summary>
    private bool isDraining;

    // Thinking deferral state.
    private long? activeThinkingId;
    /// <summary>
    /// Maps an assistant id to the card id of its one outstanding card action. A second action for
    /// the same assistant is refused until a FinishCardAction with the matching card id clears the
    /// entry.
    /// </summary>
    private readonly Dictionary<string, string> cardActionsInFlight = new Dictionary<string, string>();
    private readonly Dictionary<long, DeferredThinking> deferredThinkings = new Dictionary<long, DeferredThinking>();
    /// <summary>
    /// Ids of deferred thinkings in the order they first arrived. Promotion falls back to the first
    /// entry, so a refreshed message must not move its id.
    /// </summary>
    private readonly List<long> deferredOrder = new List<long>();
    private int nextDeferredIndex;

    public ChatSpace()
    {
        chatTable.onAppearanceChange = () => apply([ChatCommand.refreshAppearance]);
        chatTable.onCardAction = selection =>
        {
            // Only one card action per assistant may be outstanding. Taps made while one is
            // pending, or while no assistant is set, are dropped.
            var assistantId = currentAssistantId;
            if (assistantId == null || cardActionsInFlight.ContainsKey(assistantId))
            {
                return;
            }
            var handler = onCardAction;
            if (handler == null)
            {
                return;
            }
            // Recorded before the handler runs, so a tap re-entering from inside the handler is
            // refused.
            cardActionsInFlight[assistantId] = selection.cardId;
            handler(selection);
        };
        // The card attachment grew — remeasure that message's row so the table
        // re-queries the height.
        chatTable.onAttachmentResized = messageId =>
            apply([ChatCommand.remeasureAttachments(messageId)]);
        Observers.calls.activeCallsFlow.sink(scope, activeCalls =>
            apply([ChatCommand.refreshCalls(activeCalls.Select(c => c.raw).ToList())]));
    }

    /// <summary>
    /// Drop the cross-cutting observer subscriptions. The controller owns its
    /// <see cref="ChatDispatch"/>; tearing it down here keeps the observers quiet once the
    /// chat space leaves the tree. Both are safe to call twice.
    /// </summary>
    public void tearDown()
    {
        dispatch.tearDown();
        scope.cancel();
    }

    /// <summary>
    /// Extend the backlog and drive its head. A command holds at the head until its completion
    /// fires, so the list applies and the scroll lands in order even when either is animated.
    /// The drain guard makes a <c>reset</c> re-entrant — a list applied inside it drains with
    /// its trailing command in line, rather than being dropped.
    /// </summary>
    public void apply(IReadOnlyList<ChatCommand> commands)
    {
        // Only the newest inset change and the newest scroll-to-bottom matter. Older queued ones
        // are dropped so the list does not replay stale positions. A command already in flight is
        // not affected.
        var hasNewSetInsets = commands.Any(command => command is ChatCommand.SetInsets);
        var hasNewScrollToBottom = commands.Any(command => command is ChatCommand.ScrollToBottom);
        if (hasNewSetInsets || hasNewScrollToBottom)
        {
            pending.RemoveAll(command =>
                (hasNewSetInsets && command is ChatCommand.SetInsets)
                || (hasNewScrollToBottom && command is ChatCommand.ScrollToBottom));
        }
        // A resize carries the full size, so only the latest queued one needs to run.
        if (commands.Any(command => command is ChatCommand.Resize))
        {
            pending.RemoveAll(command => command is ChatCommand.Resize);
        }

        foreach (var command in commands)
        {
            switch (command)
            {
                // An assistant switch discards the whole backlog, itself included, and keeps only
                // the switch. Commands after it in the same list are still appended behind it.
                case ChatCommand.SetAssistant:
                    // Runs before the backlog is cleared, because the Clear below drops any queued
                    // FinishCardAction that would otherwise have released its card lock.
                    releaseQueuedCardFinishes();
                    pending.Clear();
                    pending.Add(command);
                    dispatch.tearDown();
                    chatTable.snapHidden();
                    continue;
                case ChatCommand.AdoptAssistant:
                    releaseQueuedCardFinishes();
                    pending.Clear();
                    pending.Add(command);
                    dispatch.tearDown();
                    continue;
                default:
                    pending.Add(command);
                    continue;
            }
        }
        drain();
    }

    /// <summary>
    /// A switch supersedes any finish still queued for an older assistant — unblock them so
    /// their release still lands once the new one has fully adopted.
    /// </summary>
    private void releaseQueuedCardFinishes()
    {
        // Only releases a lock whose card id matches the finish. A newer action's lock for the
        // same assistant stays in place.
        foreach (var queued in pending)
        {
            if (queued is ChatCommand.FinishCardAction finish
                && cardActionsInFlight.GetValueOrDefault(finish.assistantId) == finish.cardId)
            {
                cardActionsInFlight.Remove(finish.assistantId);
            }
        }
    }

    /// <summary>
    /// Take the head of the backlog and hand it to the table; when its completion fires, take
    /// the next. The loop is iterative so a synchronously-completing command cannot deepen the
    /// stack, and <c>isDraining</c> lets commands enqueued mid-drain join the live loop.
    /// </summary>
    private void drain()
    {
        if (inFlight || isDraining)
        {
            return;
        }
        isDraining = true;
        try
        {
            // A command that completes synchronously clears inFlight inside process, so this loop
            // goes straight on to the next command. One that completes later leaves the loop, and
            // its completion restarts drain.
            while (!inFlight)
            {
                if (pending.Count == 0)
                {
                    return;
                }
                var next = pending[0];
                pending.RemoveAt(0);
                // Set before process is called, so a completion that runs synchronously finds it
                // already set and can clear it.
                inFlight = true;
                process(next, () =>
                {
                    // Cleared before drain is called again; otherwise drain would see the command
                    // as still running and stall.
                    inFlight = false;
                    drain();
                });
            }
        }
        finally
        {
            isDraining = false;
        }
    }

    /// <summary>
    /// Perform one command. Animated lifts run on the toolkit clock — see
    /// <see cref="runWithAnimation"/>. Every command acknowledges through
    /// <paramref name="completion"/> once its work has landed.
    /// A glued inset + snap-scroll pair merges into one coherent run — one clock, one frame,
    /// the list following the keyboard instead of jumping.
    /// </summary>
    private void process(ChatCommand command, Action completion)
    {
        if (command is ChatCommand.SetInsets insetsPair)
        {
            // Merges an animated inset change with a scroll-to-bottom queued directly behind it,
            // but only when both use the same duration and curve. The scroll is then done on every
            // frame of the inset tween, and the pair acknowledges once.
            if (insetsPair.animation is { } pairItemAnimation
                && pending.FirstOrDefault() is ChatCommand.ScrollToBottom scrollPair
                && scrollPair.animation is { } scrollPairAnimation
                && pairItemAnimation.duration == scrollPairAnimation.duration
                && pairItemAnimation.curve == scrollPairAnimation.curve)
            {
                // The scroll's work is done inside this run, so it is taken off the backlog and
                // never processed on its own.
                pending.RemoveAt(0);
                // Taken when the command starts rather than when it was queued, so the tween
                // starts from wherever the previous command left the inset.
                var from = chatTable.contentInset;
                runWithAnimation(pairItemAnimation, t =>
                {
                    chatTable.contentInset = new EdgeInsets(
                        lerp(from.top, insetsPair.top, t),
                        0,
                        lerp(from.bottom, insetsPair.bottom, t),
                        0);
                    chatTable.scrollToBottom(false);
                }, completion);
                return;
            }
            // Follow the clock: a glued table rides its leading edge to the new bottom.
            var shouldScroll = insetsPair.glued && isAtBottom && isBigEnough;
            var insetsFrom = chatTable.contentInset;
            runWithAnimation(insetsPair.animation, t =>
            {
                chatTable.contentInset = new EdgeInsets(
                    lerp(insetsFrom.top, insetsPair.top, t),
                    0,
                    lerp(insetsFrom.bottom, insetsPair.bottom, t),
                    0);
                if (shouldScroll)
                {
                    chatTable.scrollToBottom(false);
                }
            }, completion);
            return;
        }

        switch (command)
        {
            case ChatCommand.SetAssistant adopt:
                resetThinkingState();
                chatTable.reset(adopt.assistantId);
                chatTable.setCardActionsEnabled(
                    adopt.assistantId == null || !cardActionsInFlight.ContainsKey(adopt.assistantId));
                // A null assistant resets the table but subscribes to nothing.
                if (adopt.assistantId is { } assistantId)
                {
                    dispatch.subscribe(assistantId, this);
                }
                completion();
                break;
            case ChatCommand.AdoptAssistant rediscover:
                chatTable.adopt(rediscover.assistantId);
                chatTable.setCardActionsEnabled(!cardActionsInFlight.ContainsKey(rediscover.assistantId));
                dispatch.subscribe(rediscover.assistantId, this);
                completion();
                break;
            case ChatCommand.Load load:
                resetThinkingState();
                chatTable.load(load.messages, completion);
                break;
            case ChatCommand.Push push:
            {
                var message = push.message;
                // A cancelled or failed message with an id takes the cancel path and is never
                // pushed as a row. Without an id it falls through to a normal push.
                if (message.status == "cancelled" || message.status == "error")
                {
                    if (message.id is { } cancelled)
                    {
                        handleCancelThinking(cancelled, completion);
                        break;
                    }
                }
                // The final message for a thinking that is active or deferred ends that thinking
                // rather than adding a duplicate row.
                if (message.id is { } id
                    && (id == activeThinkingId || deferredThinkings.ContainsKey(id)))
                {
                    handleEndThinking(message, completion);
                }
                else
                {
                    chatTable.push(message, completion);
                }
                break;
            }
            case ChatCommand.StartThinking start:
                handleStartThinking(start.message, completion);
                break;
            case ChatCommand.Think think:
                handleThink(think.message, completion);
                break;
            case ChatCommand.EndThinking end:
                handleEndThinking(end.message, completion);
                break;
            case ChatCommand.CancelThinking cancel:
                handleCancelThinking(cancel.id, completion);
                break;
            case ChatCommand.CancelPending cancel:
                chatTable.removeMessage(cancel.id, completion);
                break;
            case ChatCommand.RemoveCollaboration remove:
                chatTable.removeMessage(remove.id, completion);
                break;
            case ChatCommand.ResolveCard resolve:
                // Re-applies the card-action lock for the current assistant before the card
                // resolves.
                chatTable.setCardActionsEnabled(
                    currentAssistantId == null || !cardActionsInFlight.ContainsKey(currentAssistantId));
                chatTable.resolveCard(resolve.cardId, resolve.actionId, completion);
                break;
            case ChatCommand.ClearCardSelection clear:
                chatTable.clearCardSelection(clear.cardId, completion);
                break;
            case ChatCommand.FinishCardAction finish:
                // Only the finish for the card that took the lock releases it; a stale finish
                // leaves a newer lock in place.
                if (cardActionsInFlight.GetValueOrDefault(finish.assistantId) == finish.cardId)
                {
                    cardActionsInFlight.Remove(finish.assistantId);
                }
                // The enabled state is only pushed to the table when the finish belongs to the
                // assistant on screen.
                if (currentAssistantId == finish.assistantId)
                {
                    chatTable.setCardActionsEnabled(!cardActionsInFlight.ContainsKey(finish.assistantId));
                }
                completion();
                break;
            case ChatCommand.Prepend prepend:
                chatTable.prepend(prepend.messages, completion);
                break;
            case ChatCommand.Resize resize:
                chatTable.resize(resize.width, resize.height, resize.rowWidth);
                completion();
                break;
            case ChatCommand.ScrollToBottom scroll:
            {
                var animation = scroll.animation;
                if (animation is not null)
                {
                    // Start point of the tween. The target is read again on every frame, because
                    // the content height may change while the scroll runs.
                    var from = chatTable.contentOffset;
                    runWithAnimation(animation, t =>
                    {
                        // Jumps to the current bottom to measure the target offset, then sets the
                        // offset back to the interpolated value within the same frame.
                        chatTable.scrollToBottom(false);
                        var target = chatTable.contentOffset;
                        chatTable.contentOffset = lerp(from, target, t);
                    }, completion);
                }
                else
                {
                    chatTable.scrollToBottom(scroll.animated, completion);
                }
                break;
            }
            case ChatCommand.ScrollToMessage scroll:
                chatTable.scrollToMessage(scroll.id, scroll.animated, scroll.position, completion);
                break;
            case ChatCommand.SetHidden hidden:
                chatTable.isHidden = hidden.hidden;
                completion();
                break;
            case ChatCommand.SetAlpha alpha:
                chatTable.alpha = alpha.alpha;
                completion();
                break;
            case ChatCommand.RefreshAppearance:
                chatTable.updateAppearance();
                completion();
                break;
            case ChatCommand.RefreshCalls refresh:
                chatTable.refreshCalls(refresh.activeCalls);
                completion();
                break;
            case ChatCommand.RefreshCallHeader refresh:
                chatTable.refreshCallHeader(refresh.message, completion);
                break;
            case ChatCommand.ApplyAnnotations annotate:
                chatTable.applyAnnotationUpdate(annotate.messageId);
                completion();
                break;
            case ChatCommand.RemeasureAttachments remeasure:
                chatTable.remeasureAttachments(remeasure.messageId);
                completion();
                break;
            case ChatCommand.Callback callback:
                callback.work();
                completion();
                break;
            // Any other command still acknowledges, so the backlog never stalls.
            default:
                completion();
                break;
        }
    }

    /// <summary>Linear interpolation — the native (clock, t) → value mapping, one step.</summary>
    private static double lerp(double a, double b, double t) => a + (b - a) * t;

    /// <summary>
    /// Run a lift's work across the animation's lifetime on the toolkit clock —
    /// one clock for every lift, presses and the inset + snap-scroll pair alike.
    /// A zero duration runs synchronously.
    /// </summary>
    private static void runWithAnimation(ChatAnimation? animation, Action<double> work, Action completion)
    {
        // A missing animation or a duration of zero or less applies the end state (t = 1) and
        // acknowledges synchronously.
        if (animation == null || animation.duration <= 0)
        {
            work(1);
            completion();
            return;
        }
        Tween.run(animation.duration, work, _ => completion(), animation.timing, 0);
    }

    /// <summary>Whether a thinking message carries non-blank reasoning prose in its summary.</summary>
    private static bool hasReasoningText(Message message)
    {
        var summary = message.parseReasoningSummary();
        // Any summary text of length greater than zero counts. A null summary counts as no text.
        return (summary?.Item1 ?? "").Length > 0;
    }

    // ---- Thinking state ----

    /// <summary>
    /// Clear all thinking-deferral state — called on a setAssistant switch, so a cross-assistant
    /// switch cannot bleed the previous assistant's locked row index onto the new one.
    /// </summary>
    private void resetThinkingState()
    {
        activeThinkingId = null;
        deferredThinkings.Clear();
        deferredOrder.Clear();
        nextDeferredIndex = 0;
        chatTable.lockedThinkingId = null;
    }

    /// <summary>
    /// Keep only the latest accumulation of a deferred message; admission fires
    /// <c>startThinking</c> later. A later message refreshes the stored copy without re-queuing,
    /// so the thinking keeps its arrival-order slot. A message reached here always carries an id
    /// (the callers return early for nil).
    /// </summary>
    private void deferThinking(long id, Message message)
    {
        // A repeat only refreshes the stored message. The arrival index and the position in
        // deferredOrder stay as they were.
        if (deferredThinkings.TryGetValue(id, out var existing))
        {
            existing.latestMessage = message;
            return;
        }
        deferredThinkings[id] = new DeferredThinking(message, nextDeferredIndex);
        nextDeferredIndex++;
        deferredOrder.Add(id);
    }

    /// <summary>
    /// Admit <paramref name="id"/> as the active thinking — the single place thinking admission
    /// takes effect, so the status lock and the row lock can never disagree.
    /// </summary>
    private void activateThinking(long id)
    {
        activeThinkingId = id;
        chatTable.lockedThinkingId = id;
    }

    private void handleStartThinking(Message message, Action completion)
    {
        if (message.id is not { } id)
        {
            completion();
            return;
        }
        // The active thinking is forwarded to the table. A deferred one only has its stored copy
        // updated. A new id is admitted when the slot is free and deferred otherwise, so the table
        // never shows more than one live thinking.
        if (id == activeThinkingId)
        {
            chatTable.startThinking(message, completion);
            return;
        }
        if (deferredThinkings.TryGetValue(id, out var existing))
        {
            existing.latestMessage = message;
            completion();
            return;
        }
        if (activeThinkingId == null)
        {
            activateThinking(id);
            chatTable.startThinking(message, completion);
        }
        else
        {
            deferThinking(id, message);
            completion();
        }
    }

    private void handleThink(Message message, Action completion)
    {
        if (message.id is not { } id)
        {
            completion();
            return;
        }
        if (id == activeThinkingId)
        {
            chatTable.think(message, completion);
            return;
        }
        if (deferredThinkings.TryGetValue(id, out var existing))
        {
            existing.latestMessage = message;
            completion();
            return;
        }
        // A token for an unknown id is treated as a start, so streaming that begins without a
        // StartThinking still gets a slot.
        handleStartThinking(message, completion);
    }

    private void handleEndThinking(Message message, Action completion)
    {
        if (message.id is not { } id)
        {
            completion();
            return;
        }
        if (id == activeThinkingId)
        {
            // promoteNextDeferred touches the table (admission appends a row and scrolls), so the
            // handoff must wait for the live thinking's own remove to land — acknowledging first
            // would let the next admission run against a table overlapping the departing cell.
            chatTable.endThinking(message, () =>
            {
                // The locks are released only after the table has removed the departing row.
                activeThinkingId = null;
                chatTable.lockedThinkingId = null;
                promoteNextDeferred(completion);
            });
            return;
        }
        // A deferred thinking never got a live row, so its final message is pushed as an ordinary
        // message.
        if (deferredThinkings.Remove(id))
        {
            deferredOrder.Remove(id);
            chatTable.push(message, completion);
            return;
        }
        chatTable.push(message, completion);
    }

    private void handleCancelThinking(long id, Action completion)
    {
        if (id == activeThinkingId)
        {
            chatTable.cancelThinking(id, () =>
            {
                activeThinkingId = null;
                chatTable.lockedThinkingId = null;
                promoteNextDeferred(completion);
            });
            return;
        }
        // A deferred thinking was never shown, so cancelling it only drops it from the queue and
        // the table is not touched.
        if (deferredThinkings.Remove(id))
        {
            deferredOrder.Remove(id);
            completion();
            return;
        }
        chatTable.cancelThinking(id, completion);
    }

    /// <summary>
    /// Promote the next thinking bubble to the inline slot when the active one ends. Among
    /// deferred thinkings carrying reasoning text the earliest-arrived wins; if none carries
    /// yet, the earliest-arrived deferred thinking takes the slot so token streaming reaches
    /// it.
    /// </summary>
    private void promoteNextDeferred(Action completion)
    {
        if (deferredOrder.Count == 0)
        {
            completion();
            return;
        }

        // Example: with deferredOrder [7, 9, 4] where only 9 has reasoning text, 9 wins. If none
        // has text, 7 wins.
        var nextId = deferredOrder
            .FirstOrDefault(id => deferredThinkings.TryGetValue(id, out var candidate)
                && hasReasoningText(candidate.latestMessage), deferredOrder[0]);

        // Defensive: if the chosen id has no stored entry, the slot stays empty and the command
        // still acknowledges.
        if (!deferredThinkings.Remove(nextId, out var next))
        {
            completion();
            return;
        }
        deferredOrder.Remove(nextId);
        activateThinking(nextId);

        chatTable.startThinking(next.latestMessage, completion);
    }

    // ---- tapbacks held over a thinking bubble ----

    /// <summary>Hold a tapback over the one agent bubble carrying its header.</summary>
    public void showTapback(Message message)
    {
        // Every visible cell whose message id matches shows the tapback.
        foreach (var cell in visibleCells.OfType<MessageCell>()
            .Where(cell => cell.message?.id == message.id))
        {
            cell.showTapback(message);
        }
    }

    // ---- facade the platform screen drives ----

    public string? currentAssistantId => chatTable.currentAssistantId;
    public IReadOnlyList<ChatCell> visibleCells => chatTable.visibleCells;
    public bool isDragging => chatTable.isDragging;
    public bool isDecelerating => chatTable.isDecelerating;
    public double contentHeight => chatTable.contentHeight;
    public double contentOffset => chatTable.contentOffset;
    public EdgeInsets contentInset => chatTable.contentInset;
    public Rect frame => chatTable.frame;
    public double height => chatTable.frameHeight;

    /// <summary>
    /// Counts as at the bottom when within Units.s(100) of the maximum offset. Example: content
    /// 2000, frame 800, bottom inset 50 and s(100) = 100 give a threshold of 1150.
    /// </summary>
    public bool isAtBottom =>
        chatTable.contentOffset >= chatTable.contentHeight - chatTable.frameHeight
            + chatTable.contentInset.bottom - Units.s(100);

    /// <summary>
    /// True only when the content is taller than the frame area left between the top and bottom
    /// insets.
    /// </summary>
    public bool isBigEnough =>
        chatTable.contentHeight >
            chatTable.frameHeight - chatTable.contentInset.top - chatTable.contentInset.bottom;

    public void addChat(AEView view) => view.addSubview(chatTable);

    public void layoutChat(double width, double height, double? rowWidth = null)
    {
        // A zero or negative size is ignored, so no resize is queued for a view that has not been
        // laid out yet.
        if (width <= 0 || height <= 0)
        {
            return;
        }
        // An unchanged size queues nothing, so repeated layout passes do not add work to the
        // backlog.
        if (chatTable.width == width && chatTable.height == height && chatTable.rowWidth == rowWidth)
        {
            return;
        }
        apply([ChatCommand.resize(width, height, rowWidth)]);
    }

    /// <summary>Clear the table's background so the screen behind it shows through.</summary>
    public void clearTableBackground()
    {
        chatTable.backgroundColor = ColorAcheron.clear;
    }

    /// <summary>The table itself, for callers that need to add subviews directly.</summary>
    public AEView tableView => chatTable;

    public void setDelegate(ChatTableViewDelegate? @delegate) =>
        chatTable.chatDelegate = @delegate;

    public double heightForRow(IndexPath indexPath) => chatTable.heightForRow(indexPath);

    public void scrollViewDidScroll() => chatTable.scrollViewDidScroll();

    public void scrollViewWillBeginDragging() => chatTable.scrollViewWillBeginDragging();

    public void slideToRight(double percent) => chatTable.slideToRight(percent);

    public Rect rectForRow(IndexPath indexPath) => chatTable.rectForRow(indexPath);

    public ChatCell? cellForRow(IndexPath indexPath) => chatTable.cellForRow(indexPath) as ChatCell;

    public IndexPath? preferredIndexPath(long messageId) =>
        chatTable.preferredIndexPath(messageId);

    public void layoutIfNeeded() => chatTable.layoutIfNeeded();

    public AudioPlaybackObserver? audioPlaybackManager
    {
        get => chatTable.audioPlaybackManager;
        set => chatTable.audioPlaybackManager = value;
    }

    public Action<Message>? onReplyToMessage
    {
        get => chatTable.onReplyToMessage;
        set => chatTable.onReplyToMessage = value;
    }

    public Action<Message, AEView, List<TapbackPicker.Item>>? onTapback
    {
        get => chatTable.onTapback;
        set => chatTable.onTapback = value;
    }

    public Action<Message>? onCopyMessage
    {
        get => chatTable.onCopyMessage;
        set => chatTable.onCopyMessage = value;
    }

    public Action<Message>? onContextMenuForMessage
    {
        get => chatTable.onContextMenuForMessage;
        set => chatTable.onContextMenuForMessage = value;
    }

    public Action<AssistantCollaboration>? onCollaborationTapped
    {
        get => chatTable.onCollaborationTapped;
        set => chatTable.onCollaborationTapped = value;
    }

    public Action<string>? onCallTapped
    {
        get => chatTable.onCallTapped;
        set => chatTable.onCallTapped = value;
    }

    /// <summary>
    /// A card action picked for the current assistant; further card actions stay blocked
    /// until its finish arrives.
    /// </summary>
    public Action<MessageCardSelection>? onCardAction;

    /// <summary>
    /// The transcript's state — welcome visibility and the assistant's support number — so
    /// the screen can surface (or clear) the welcome stage.
    /// </summary>
    public Action<bool, string>? onWelcomeStateChange;

    public Action<bool>? onMessagesChanged;

    public Action? onServerError;

    /// <summary>
    /// A deferred thinking's slot plus the latest message arrived for it, with the index
    /// recording the order in which it started waiting.
    /// </summary>
    private class DeferredThinking
    {
        public Message latestMessage;
        /// <summary>
        /// Kept as a record only; promotion orders by deferredOrder.
        /// </summary>
        public readonly int arrivalIndex;

        public DeferredThinking(Message latestMessage, int arrivalIndex)
        {
            this.latestMessage = latestMessage;
            this.arrivalIndex = arrivalIndex;
        }
    }
}
