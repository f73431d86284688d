/*
 * Queues outgoing chat messages per assistant, holds them for a short debounce, and sends them
 * through DaltaliaAPI.message, while keeping durable outboxes in UserDefaults for card button
 * selections and for the latest ordinary turn. post stores or merges one PendingMessage per
 * assistant, copies its text into the matching card or turn outbox row, and schedules send. send
 * waits for insert barriers and earlier card rows, then hands off to deliver, which builds the
 * request on the main thread and routes success or failure back to the queue to clear, retry or
 * verify outbox rows. Card rows stay unready until server verification or a post marks them ready,
 * and are retried one at a time per assistant in selection order. Turn rows are retried with
 * backoff for two minutes, then reported through onFailure. Every dictionary is touched only
 * inside blocks running on `queue`, and the public methods reach it with sync or async.
 */
using static IxvoTia.Observers;
using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public static class Postman
{
    /// <summary>All postal code shares this queue to eliminate concurrent dictionary access / race conditions</summary>
    private static readonly DispatchQueue queue = DispatchQueue.serial("postman");
    
    /// <summary>
    /// Holds one assistant's not-yet-sent message. A later post for the same assistant merges into
    /// it instead of queuing a second one.
    /// </summary>
    public record struct PendingMessage
    {
        public string userId;
        public string message;
        public List<string> images;
        public List<string> attachments;
        public long createdAt;
        public string replyToUUID;
        public long currentMessageId;
        public string cardId;
        public string actionId;
        /// <summary>
        /// A message counts as a card delivery only when this id and both cardId and actionId are
        /// set (see hasCardDelivery).
        /// </summary>
        public long? cardMessageId;
        /// <summary>
        /// Run on the main queue once the message has been handed to the API or has been abandoned,
        /// so callers are always released.
        /// </summary>
        public List<Action> onDequeued;
        public int cardRetryAttempt;
        /// <summary>
        /// When true, onSend fires for this message. Replays and card retries set it to false.
        /// </summary>
        public bool notifiesOnSend;
        /// <summary>
        /// Ordering key in seconds since 1970. post uses the current time when the caller gives
        /// none. Larger values are newer.
        /// </summary>
        public double clientOrder;
        /// <summary>
        /// Chooses a delay of 0 instead of 0.15 seconds in DeliveryPolicy.delay.
        /// </summary>
        public bool express;
    }
    
    /// <summary>
    /// Durable copy of the newest ordinary (non-card) message for one assistant. It is replayed
    /// after a failed request or on resumeTurnOutbox.
    /// </summary>
    private record struct TurnOutboxEntry : IEquatable<TurnOutboxEntry>
    {
        public string userId;
        public string assistantId;
        public string message;
        public List<string> images;
        public List<string> attachments;
        public string replyToUUID;
        public long createdAt;
        public long currentMessageId;
        public double clientOrder;

        /// <summary>
        /// Stored as one element of the list written under turnOutboxDefaultsKey. images,
        /// attachments and replyToUUID may be null.
        /// </summary>
        public Dictionary<string, object> toJSON()
        {
            return new Dictionary<string, object>
            {
                ["userId"] = userId,
                ["assistantId"] = assistantId,
                ["message"] = message,
                ["images"] = images,
                ["attachments"] = attachments,
                ["replyToUUID"] = replyToUUID,
                ["createdAt"] = createdAt,
                ["currentMessageId"] = currentMessageId,
                ["clientOrder"] = clientOrder
            };
        }

        /// <summary>
        /// Returns null when any required key is missing or unreadable. images, attachments and
        /// replyToUUID are optional, so rows without them still restore.
        /// </summary>
        public static TurnOutboxEntry? fromJSON(Dictionary<string, object> atts)
        {
            if (atts.@string("userId") is not { } userId
                || atts.@string("assistantId") is not { } assistantId
                || atts.@string("message") is not { } message
                || atts.@long("createdAt") is not { } createdAt
                || atts.@long("currentMessageId") is not { } currentMessageId
                || atts.@double("clientOrder") is not { } clientOrder) {
                return null;
            }

            return new TurnOutboxEntry
            {
                userId = userId,
                assistantId = assistantId,
                message = message,
                images = atts.strings("images"),
                attachments = atts.strings("attachments"),
                replyToUUID = atts.@string("replyToUUID"),
                createdAt = createdAt,
                currentMessageId = currentMessageId,
                clientOrder = clientOrder
            };
        }
    }

    /// <summary>
    /// Both keys must match the ones used when the rows were written. Rows stored under any other
    /// key are never read back.
    /// </summary>
    private const string cardOutboxDefaultsKey = "postman.card-outbox.v3";
    private const string turnOutboxDefaultsKey = "postman.turn-outbox.v1";

    // Ordinary turns are upserted by assistant; card deliveries are keyed by
    // their card message id.
    private static readonly Dictionary<string, TurnOutboxEntry> turnOutbox = [];
    /// <summary>
    /// Keyed by currentMessageId. Holds the seconds-since-1970 time of the first delivery attempt,
    /// which handleTurnFailure compares against turnRetryWindow.
    /// </summary>
    private static readonly Dictionary<long, double> turnFirstAttemptAt = [];
    /// <summary>
    /// Per-message failure count that feeds DeliveryPolicy.turnRetryDelay. It is cleared on
    /// success, or once the retry window has passed.
    /// </summary>
    private static readonly Dictionary<long, int> turnRetryAttempts = [];
    /// <summary>
    /// At most one scheduled replay per assistant. stageTurnOutbox and clearTurnOutbox cancel it
    /// whenever the row it would replay changes.
    /// </summary>
    private static readonly Dictionary<string, DispatchWorkItem> turnRetryWorkItems = [];

    /// <summary>
    /// Restores both outboxes the first time the type is used. Rows that fromJSON rejects are
    /// skipped silently.
    /// </summary>
    static Postman()
    {
        if (UserDefaults.standard.@object(turnOutboxDefaultsKey) is List<object> storedTurns) {
            var restored = storedTurns.OfType<Dictionary<string, object>>()
                .Select(TurnOutboxEntry.fromJSON)
                .OfType<TurnOutboxEntry>();
            foreach (var entry in restored) {
                // Several stored rows for one assistant keep the highest clientOrder. For example,
                // rows at 10 and 12 leave 12, whatever their stored order.
                if (!turnOutbox.TryGetValue(entry.assistantId, out var current) || current.clientOrder < entry.clientOrder) {
                    turnOutbox[entry.assistantId] = entry;
                }
            }
        }

        // The turn outbox is restored first, so a missing card key only ends the card restore.
        if (UserDefaults.standard.@object(cardOutboxDefaultsKey) is not List<object> stored) {
            return;
        }

        var restoredCards = stored.OfType<Dictionary<string, object>>()
            .Select(CardOutboxEntry.fromJSON)
            .OfType<CardOutboxEntry>();
        foreach (var entry in restoredCards) {
            // Card rows are keyed by cardMessageId. A later duplicate id overwrites an earlier
            // one.
            cardOutbox[entry.cardMessageId] = entry;
        }
    }

    /// <summary>
    /// Returns null when the message's account is empty or is no longer the current user. deliver
    /// treats null as an abandoned send and only releases callbacks.
    /// </summary>
    private static Dictionary<string, object> buildParamsOnMainThread(PendingMessage pendingMessage, string assistantId)
    {
        if (pendingMessage.userId.Length == 0 || pendingMessage.userId != user.userId) {
            return null;
        }

        var pars = new Dictionary<string, object> {
            { "content", pendingMessage.message },
            { "assistant_id", assistantId },
            { "device_id", DaltaliaAPI.deviceId },
            { "language", user.user_language },
            { "phoneNumber", user.phoneNumber },
            { "user_name", user.name },
            { "carrier_name", user.carrier_name },
            { "timezone", TimeZoneInfoAcheron.get_identifier(TimeZoneInfo.Local) },
            { "images", pendingMessage.images ?? [] },
            { "attachments", pendingMessage.attachments ?? [] },
            { "recording_enabled", user.recording_enabled },
            { "voicemail_enabled", user.voicemail_enabled },
            { "callbacks_enabled", user.callbacks_enabled },
            { "personalization_enabled", user.personalization },
            { "current_voice", voices.voiceName(assistants.assistant(assistantId)?.raw.voiceId) ?? user.inheritedVoiceName },
            { "current_phone_call_speech_recognition", Daltalia.getLanguageFromIso(user.agent_language) },
            { "current_app_microphone_speech_recognition", Daltalia.microphoneLanguage },
            { "credits", user.creditsLeft },
            { "supports_chat_cards", true },
            { "browser_display", DaltaliaAPI.browserDisplay },
            { "current_message_id", pendingMessage.currentMessageId.ToString() },
            { "reply_to_uuid", pendingMessage.replyToUUID?.ToLowerInvariant() }
        };
        // The interaction object is sent only when both trimmed ids are non-empty. For example,
        // cardId " c1 " becomes "c1", while a blank actionId drops the whole object.
        var cardId = pendingMessage.cardId?.Trim();
        var actionId = pendingMessage.actionId?.Trim();
        if (!string.IsNullOrEmpty(cardId) && !string.IsNullOrEmpty(actionId)) {
            var interaction = new Dictionary<string, string> {
                { "card_id", cardId },
                { "action_id", actionId }
            };
            // message_id is added only when the pending message carries a card message id.
            if (pendingMessage.cardMessageId is { } cardMessageId) {
                interaction["message_id"] = cardMessageId.ToString();
            }
            pars["interaction"] = interaction;
        }
        return pars;
    }

    /// <summary>
    /// At most one entry per assistant. send removes it just before delivery, and deliver may put
    /// it back while a card request for the same id is in flight.
    /// </summary>
    private static readonly Dictionary<string, PendingMessage> pendingMessages = [];
    /// <summary>Users can type multiple characters at a time and the messages should be transmitted in bulk without hammering the server, so we artificially delay the transmission of messages by this exact length of debounce time interval. After this long, the messages get dispatched in a bulk of all the queued text</summary>
    private static readonly Dictionary<string, DispatchWorkItem> pendingWorkItems = [];
    /// <summary>
    /// Durable row for one card button selection, keyed by cardMessageId. selectionMessage and
    /// selectionOrder keep the original choice and its place in the per-assistant order. message,
    /// images, attachments, currentMessageId and clientOrder are overwritten with any ordinary text
    /// folded into the same delivery. isReady stays false until verification or a post confirms the
    /// selection. hasAttempted becomes true once deliver has sent the row.
    /// </summary>
    private record struct CardOutboxEntry : IEquatable<CardOutboxEntry>
    {
        public string userId;
        public string assistantId;
        public string messageUUID;
        public string selectionMessage;
        public string message;
        public List<string> images;
        public List<string> attachments;
        public string replyToUUID;
        public long createdAt;
        public long currentMessageId;
        public string cardId;
        public string actionId;
        public long cardMessageId;
        public double? selectionOrder;
        public double clientOrder;
        public bool isReady;
        public bool? hasAttempted;

        public Dictionary<string, object> toJSON()
        {
            return new Dictionary<string, object>
            {
                ["userId"] = userId,
                ["assistantId"] = assistantId,
                ["messageUUID"] = messageUUID,
                ["selectionMessage"] = selectionMessage,
                ["message"] = message,
                ["images"] = images,
                ["attachments"] = attachments,
                ["replyToUUID"] = replyToUUID,
                ["createdAt"] = createdAt,
                ["currentMessageId"] = currentMessageId,
                ["cardId"] = cardId,
                ["actionId"] = actionId,
                ["cardMessageId"] = cardMessageId,
                ["selectionOrder"] = selectionOrder,
                ["clientOrder"] = clientOrder,
                ["isReady"] = isReady,
                ["hasAttempted"] = hasAttempted
            };
        }

        /// <summary>
        /// Rows must carry every identity, text and order field. selectionMessage, selectionOrder,
        /// replyToUUID, images, attachments and hasAttempted may be absent. A missing
        /// selectionOrder falls back to clientOrder in cardSelectionOrder.
        /// </summary>
        public static CardOutboxEntry? fromJSON(Dictionary<string, object> atts)
        {
            if (atts.@string("userId") is not { } userId
                || atts.@string("assistantId") is not { } assistantId
                || atts.@string("messageUUID") is not { } messageUUID
                || atts.@string("message") is not { } message
                || atts.@long("createdAt") is not { } createdAt
                || atts.@long("currentMessageId") is not { } currentMessageId
                || atts.@string("cardId") is not { } cardId
                || atts.@string("actionId") is not { } actionId
                || atts.@long("cardMessageId") is not { } cardMessageId
                || atts.@double("clientOrder") is not { } clientOrder
                || atts.@bool("isReady") is not { } isReady) {
                return null;
            }

            return new CardOutboxEntry
            {
                userId = userId,
                assistantId = assistantId,
                messageUUID = messageUUID,
                selectionMessage = atts.@string("selectionMessage"),
                message = message,
                images = atts.strings("images"),
                attachments = atts.strings("attachments"),
                replyToUUID = atts.@string("replyToUUID"),
                createdAt = createdAt,
                currentMessageId = currentMessageId,
                cardId = cardId,
                actionId = actionId,
                cardMessageId = cardMessageId,
                selectionOrder = atts.@double("selectionOrder"),
                clientOrder = clientOrder,
                isReady = isReady,
                hasAttempted = atts.@bool("hasAttempted")
            };
        }
    }

    private static readonly Dictionary<long, CardOutboxEntry> cardOutbox = [];
    /// <summary>
    /// Failure count per card that sets the requeueCardDelivery backoff. It is removed together
    /// with the row.
    /// </summary>
    private static readonly Dictionary<long, int> cardRetryAttempts = [];
    private static readonly Dictionary<long, DispatchWorkItem> cardRetryWorkItems = [];
    /// <summary>
    /// Shared by the absent and the unavailable verification results, so both kinds of result add
    /// to the same count.
    /// </summary>
    private static readonly Dictionary<long, int> cardVerificationAttempts = [];
    private static readonly Dictionary<long, DispatchWorkItem> cardVerificationWorkItems = [];
    /// <summary>
    /// Card ids with a request outstanding. deliver refuses to start a second request for an id in
    /// this set.
    /// </summary>
    private static readonly HashSet<long> cardDeliveriesInFlight = [];

    /// <summary>
    /// Pairs an assistant with an account. While any such barrier exists, deliveries for that pair
    /// wait.
    /// </summary>
    private sealed record MessageInsertBarrier(string assistantId, string userId);
    /// <summary>
    /// Keyed by the reservation id from beginMessageInsert, so several barriers may cover the same
    /// assistant and user at once.
    /// </summary>
    private static readonly Dictionary<string, MessageInsertBarrier> messageInsertBarriers = [];
    /// <summary>We use this callback to notify a message has been sent, which gets broadcast to all the views.</summary>
    public static Action<string> onSend { get; set; }
    /// <summary>
    /// Invoked on the main queue with the assistant id when an ordinary turn is still undelivered
    /// after turnRetryWindow.
    /// </summary>
    public static Action<string> onFailure { get; set; }

    /// <summary>
    /// All values are in seconds.
    /// </summary>
    private static class DeliveryPolicy
    {
        public const double typingHold = 0.8;
        public const double turnRetryWindow = 120;
        public const double turnRelaunchWindow = 600;

        /// <summary>
        /// Express messages go out on the next turn of the queue. Others wait 0.15 seconds so fast
        /// follow-up posts merge.
        /// </summary>
        public static double delay(bool express) => express ? 0 : 0.15;
        /// <summary>
        /// An incoming express flag always wins, and an existing express flag survives only on card
        /// deliveries. For example, (false, true, true) gives true, and (false, true, false) gives
        /// false.
        /// </summary>
        public static bool coalescedExpress(bool incoming, bool existing, bool hasCard) => incoming || (hasCard && existing);
        /// <summary>
        /// Typing re-arms the debounce for every message except one that is both express and a card
        /// delivery.
        /// </summary>
        public static bool typingRestartsDebounce(bool express, bool hasCard) => !(express && hasCard);
        /// <summary>
        /// Attempt 1 waits 1 second, then 2, 4, 8 and 16 seconds, and attempt 6 onward waits 30.
        /// </summary>
        public static double turnRetryDelay(int attempt) => Math.Min(30, Math.Pow(2, Math.Max(0, attempt - 1)));
    }

    private static double cardSelectionOrder(CardOutboxEntry entry) => entry.selectionOrder ?? entry.clientOrder;

    /// <summary>
    /// True when another row for the same user and assistant sorts earlier by selection order, with
    /// ties going to the smaller cardMessageId. For example, two rows at order 5.0 with ids 7 and 9
    /// put 7 first, so the row with id 9 reports an earlier entry.
    /// </summary>
    private static bool hasEarlierCardOutboxEntry(CardOutboxEntry entry)
    {
        return cardOutbox.Values.Any(candidate => {
            if (candidate.userId != entry.userId || candidate.assistantId != entry.assistantId || candidate.cardMessageId == entry.cardMessageId) {
                return false;
            }
            var candidateOrder = cardSelectionOrder(candidate);
            var entryOrder = cardSelectionOrder(entry);
            return candidateOrder < entryOrder || (candidateOrder == entryOrder && candidate.cardMessageId < entry.cardMessageId);
        });
    }

    /// <summary>
    /// Called after a delivery finishes or a row is removed, to start whatever should go next for
    /// this account and assistant. An unblocked pending message takes priority. If the pending
    /// message carries the head row, the head's separate retry is cancelled. Otherwise the head row
    /// is retried or verified.
    /// </summary>
    private static void scheduleNextCardOutboxEntry(string userId, string assistantId)
    {
        var ordered = cardOutbox.Values
            .Where(candidate => candidate.userId == userId && candidate.assistantId == assistantId)
            .OrderBy(cardSelectionOrder)
            .ThenBy(candidate => candidate.cardMessageId)
            .ToList();
        if (ordered.Count == 0) {
            return;
        }

        var head = ordered[0];
        if (pendingMessages.TryGetValue(assistantId, out var pending)
            && pending.userId == userId
            && !hasBlockingCardOutbox(pending, assistantId)) {
            schedulePendingMessageIfPossible(userId, assistantId);
            return;
        }
        if (pendingMessages.TryGetValue(assistantId, out pending)
            && pending.userId == userId
            && pending.cardMessageId == head.cardMessageId) {
            // Its first attempt has not completed; its own response should not
            // race a second request.
            if (cardRetryWorkItems.Remove(head.cardMessageId, out var workItem))
                workItem.cancel();
            schedulePendingMessageIfPossible(userId, assistantId);
            return;
        }

        // Ready rows retry at once. Unready rows first need server verification.
        if (head.isReady) {
            scheduleCardOutboxRetry(head.cardMessageId, 0);
        }
        else {
            scheduleCardOutboxVerification(head.cardMessageId, 0);
        }
    }

    /// <summary>
    /// Sends the assistant's pending message only if it belongs to userId and no earlier card row
    /// blocks it. Any existing debounce is replaced by the express-based delay.
    /// </summary>
    private static void schedulePendingMessageIfPossible(string userId, string assistantId)
    {
        if (!pendingMessages.TryGetValue(assistantId, out var pendingMessage)
            || pendingMessage.userId != userId
            || hasBlockingCardOutbox(pendingMessage, assistantId)) {
            return;
        }

        pendingWorkItems.GetValueOrDefault(assistantId)?.cancel();
        scheduleSend(assistantId, pendingMessage.express);
    }

    /// <summary>
    /// Allows at most one scheduled verification per card, and none once the row is ready.
    /// </summary>
    private static void scheduleCardOutboxVerification(long cardMessageId, double delay)
    {
        if (cardVerificationWorkItems.ContainsKey(cardMessageId)
            || !cardOutbox.TryGetValue(cardMessageId, out var entry)
            || entry.isReady) {
            return;
        }

        var workItem = new DispatchWorkItem(() => {
            cardVerificationWorkItems.Remove(cardMessageId);
            // The row may have been removed or marked ready during the delay, so it is checked
            // again before the network call.
            if (!cardOutbox.TryGetValue(cardMessageId, out var current) || current.isReady) {
                return;
            }
            // This HTTP check deliberately runs off the Postman queue. Its
            // result returns through that queue before changing durable state.
            checkCardSelectionAndResume(current);
        });
        cardVerificationWorkItems[cardMessageId] = workItem;
        DispatchWorkItemAcheron.asyncAfter(queue, delay, workItem);
    }

    /// <summary>
    /// Awaits the server check away from the queue. `current` is the row as it was when the work
    /// item ran.
    /// </summary>
    private static async void checkCardSelectionAndResume(CardOutboxEntry current)
    {
        var result = await DaltaliaAPI.verifyCardSelectionMessage(
            current.messageUUID,
            current.userId,
            current.assistantId,
            current.cardId,
            current.actionId,
            current.selectionMessage ?? current.message);
        // The UUID goes along so the handler can ignore a result for a row that was restaged under
        // a different message UUID.
        queue.async(() => handleCardOutboxVerification(result, current.cardMessageId, current.messageUUID));
    }

    /// <summary>
    /// Applies a verification result on the queue, ignoring it if the row has gone, changed UUID or
    /// already became ready.
    /// </summary>
    private static void handleCardOutboxVerification(
        DaltaliaAPI.CardSelectionMessageVerification result,
        long cardMessageId,
        string expectedMessageUUID)
    {
        if (!cardOutbox.TryGetValue(cardMessageId, out var entry)
            || entry.messageUUID != expectedMessageUUID
            || entry.isReady) {
            return;
        }

        switch (result) {
        // Marking the row ready lets scheduleNextCardOutboxEntry deliver it, or deliver an earlier
        // row first.
        case DaltaliaAPI.CardSelectionMessageVerification.ready:
            entry.isReady = true;
            cardOutbox[cardMessageId] = entry;
            cardVerificationAttempts.Remove(cardMessageId);
            persistCardOutbox();
            scheduleNextCardOutboxEntry(entry.userId, entry.assistantId);
            break;
        case DaltaliaAPI.CardSelectionMessageVerification.mismatch:
            // A mismatch drops the row. The removal then advances the next row and any pending
            // message.
            removeCardDeliveryOnQueue(cardMessageId);
            break;
        case DaltaliaAPI.CardSelectionMessageVerification.absent:
            // Only definite server misses are counted here; after the third one
            // the entry is converted into its embedded ordinary-message fallback.
            var attempts = cardVerificationAttempts.GetValueOrDefault(cardMessageId) + 1;
            cardVerificationAttempts[cardMessageId] = attempts;
            if (attempts >= 3) {
                // The fallback is queued before the removal, because removeCardDeliveryOnQueue
                // then calls schedulePendingMessageIfPossible, which sends it.
                enqueueRecoveredOrdinaryTransportIfNeeded(entry);
                removeCardDeliveryOnQueue(cardMessageId);
            }
            else {
                // The first miss waits 2 seconds and the second waits 8. The third miss converts
                // the row.
                scheduleCardOutboxVerification(cardMessageId, attempts == 1 ? 2 : 8);
            }
            break;
        case DaltaliaAPI.CardSelectionMessageVerification.unavailable:
            var unavailableAttempts = cardVerificationAttempts.GetValueOrDefault(cardMessageId) + 1;
            cardVerificationAttempts[cardMessageId] = unavailableAttempts;
            // Waits 2, 4, 8 and so on, doubling up to 256 seconds from the eighth count onward.
            // The count grows without limit here.
            scheduleCardOutboxVerification(cardMessageId, Math.Min(300, 2 * Math.Pow(2, Math.Min(unavailableAttempts - 1, 7))));
            break;
        }
    }

    /// <summary>
    /// Turns a card row that failed verification into an ordinary pending message carrying the text
    /// folded into it. The caller must schedule the send afterwards.
    /// </summary>
    private static void enqueueRecoveredOrdinaryTransportIfNeeded(CardOutboxEntry entry)
    {
        // stageCardDelivery sets currentMessageId to cardMessageId, so equal ids mean no ordinary
        // text was ever folded into this row.
        if (entry.currentMessageId == entry.cardMessageId) {
            return;
        }
        // A pending message for the same account that is at least as new already carries later
        // text, so the fallback is skipped.
        if (pendingMessages.TryGetValue(entry.assistantId, out var current)
            && current.userId == entry.userId
            && current.clientOrder >= entry.clientOrder) {
            return;
        }
        if (pendingWorkItems.Remove(entry.assistantId, out var workItem)) {
            workItem.cancel();
        }
        pendingMessages[entry.assistantId] = new PendingMessage {
            userId = entry.userId,
            message = entry.message,
            images = entry.images,
            attachments = entry.attachments,
            createdAt = entry.createdAt,
            replyToUUID = entry.replyToUUID,
            currentMessageId = entry.currentMessageId,
            cardId = null,
            actionId = null,
            cardMessageId = null,
            onDequeued = [],
            cardRetryAttempt = 0,
            notifiesOnSend = false,
            clientOrder = entry.clientOrder,
            express = false
        };
    }

    /// <summary>
    /// Entry point for a new outgoing message. It runs synchronously on the queue and blocks the
    /// caller until the message is merged and scheduled.
    /// </summary>
    public static void post(string userId, string message, List<string> images, List<string> attachments, long createdAt, long currentMessageId, string assistantId, string replyToUUID = null, string cardId = null, string actionId = null, long? cardMessageId = null, string cardMessageUUID = null, double? clientOrder = null, bool express = false, Action onDequeued = null)
    {
        var postingUserId = userId;
        var order = clientOrder ?? new Date().timeIntervalSince1970;
        // For an empty or non-current account, the callback runs at once on the caller's thread,
        // and no state is touched.
        if (postingUserId.Length == 0 || postingUserId != user.userId) {
            // Captured transport is not a durable intent. If its account differs
            // from the current user's account, this region must not open DB/socket.
            onDequeued?.Invoke();
            return;
        }
        queue.sync(() => {
            // Older captured executions are benign, but a newer task for another
            // user should not sit for the old account's linger interval. Drain
            // this synchronously on the queue as part of account replacement.
            if (pendingMessages.TryGetValue(assistantId, out var crossAccountPending)
                && crossAccountPending.userId != postingUserId) {
                if (pendingWorkItems.Remove(assistantId, out var crossAccountWorkItem))
                    crossAccountWorkItem.cancel();
                pendingMessages.Remove(assistantId);
                DispatchQueue.main.async(() => {
                    foreach (var callback in crossAccountPending.onDequeued) {
                        callback();
                    }
                });
            }

            // A card selection is staged durably before its first submit;
            // posting it marks the entry ready, creating it if it is missing.
            if (cardId is not null && actionId is not null && cardMessageId is { } selectedCardMessageId && cardMessageUUID is not null) {
                var existing = cardOutbox.TryGetValue(selectedCardMessageId, out var stagedEntry)
                    ? stagedEntry
                    : new CardOutboxEntry { userId = postingUserId, assistantId = assistantId, messageUUID = cardMessageUUID, selectionMessage = message, message = message, images = images, attachments = attachments, replyToUUID = replyToUUID, createdAt = createdAt, currentMessageId = selectedCardMessageId, cardId = cardId, actionId = actionId, cardMessageId = selectedCardMessageId, selectionOrder = order, clientOrder = order, isReady = true, hasAttempted = false };
                existing.isReady = true;
                cardOutbox[selectedCardMessageId] = existing;
                if (cardVerificationWorkItems.Remove(selectedCardMessageId, out var verificationWorkItem))
                    verificationWorkItem.cancel();
                cardVerificationAttempts.Remove(selectedCardMessageId);
                persistCardOutbox();
            }

            if (cardMessageId is null) {
                // Ordinary text is folded into the newest unattempted card row, so that row's
                // delivery carries it.
                snapshotUnattemptedCardOutboxes(postingUserId, assistantId, message, images, attachments, replyToUUID, createdAt, currentMessageId, order);
            }

            // Handles a post older than the pending message. For example, with pending at 100 and
            // an incoming card at 90, the card ids are grafted onto the pending message and the
            // newer text is kept.
            if (pendingMessages.TryGetValue(assistantId, out var currentPending) && currentPending.clientOrder > order) {
                // A newer pending message already exists: an older card selection
                // is folded into it, otherwise only the callback is chained on.
                if (cardId is not null && actionId is not null && cardMessageId is { } expectedCardId) {
                    // If the pending message already carried a different card, that card is
                    // retried on its own after 1.2 seconds, without the pending message's
                    // callbacks or onSend.
                    var targetChanged = hasCardDelivery(currentPending)
                                        && currentPending.cardMessageId != expectedCardId;
                    if (targetChanged) {
                        var displaced = currentPending;
                        displaced.onDequeued = [];
                        displaced.notifiesOnSend = false;
                        displaced.express = false;
                        scheduleStandaloneCardRetry(displaced, 1.2);
                    }
                    var replacement = currentPending;
                    replacement.cardId = cardId;
                    replacement.actionId = actionId;
                    replacement.cardMessageId = expectedCardId;
                    replacement.cardRetryAttempt = 0;
                    replacement.express = DeliveryPolicy.coalescedExpress(express, replacement.express, true);
                    if (onDequeued is not null) {
                        replacement.onDequeued = [..replacement.onDequeued, onDequeued];
                    }
                    pendingMessages[assistantId] = replacement;
                    snapshotCardOutbox(replacement);
                    // Only an express card reschedules at once. Otherwise the pending message's
                    // current debounce stands.
                    if (express) {
                        if (pendingWorkItems.Remove(assistantId, out var cardWorkItem))
                            cardWorkItem.cancel();
                        scheduleSend(assistantId, replacement.express);
                    }
                }
                else if (onDequeued is not null) {
                    var olderPending = currentPending;
                    olderPending.onDequeued = [.. olderPending.onDequeued, onDequeued];
                    pendingMessages[assistantId] = olderPending;
                }
                return;
            }

            // When a different card selection replaces the pending one, the
            // displaced card keeps its own durable outbox row and is retried
            // on its own, without the pending message's callbacks.
            var pending = pendingMessages.TryGetValue(assistantId, out var current) ? current : (PendingMessage?)null;
            // Displacement happens only when the incoming post carries a card id different from
            // the pending one.
            var displacesPendingCard = cardMessageId is not null && pending?.cardMessageId is { } pendingCardMessageId && pendingCardMessageId != cardMessageId;
            if (displacesPendingCard) {
                var stalePending = pending.Value;
                stalePending.onDequeued = [];
                stalePending.notifiesOnSend = false;
                stalePending.express = false;
                scheduleStandaloneCardRetry(stalePending, 1.2);
            }

            // An ordinary message posted over a pending card keeps the card ids, because cardId
            // and actionId below also fall back to the pending values.
            var preservesPendingCardMessageId = cardMessageId is null && pending?.cardMessageId is not null;
            // The previous pending message's callbacks carry over unless its card was displaced.
            List<Action> pendingCallbacks = !displacesPendingCard && pending?.onDequeued is { } pendingOnDequeued
                ? [..pendingOnDequeued]
                : [];
            if (onDequeued is not null) {
                pendingCallbacks.Add(onDequeued);
            }

            // An ordinary message that coalesces with a pending card keeps that
            // card's message id.
            var postContextCardMessageId = preservesPendingCardMessageId ? pending!.Value.cardMessageId : cardMessageId;
            var deliveryExpress = DeliveryPolicy.coalescedExpress(
                express, pending?.express ?? false, postContextCardMessageId is not null);
            var pendingMessage = new PendingMessage {
                userId = postingUserId,
                message = message,
                images = images,
                attachments = attachments,
                createdAt = createdAt,
                replyToUUID = replyToUUID,
                currentMessageId = currentMessageId,
                cardId = cardId ?? pending?.cardId,
                actionId = actionId ?? pending?.actionId,
                cardMessageId = postContextCardMessageId,
                onDequeued = pendingCallbacks,
                cardRetryAttempt = displacesPendingCard ? 0 : pending?.cardRetryAttempt ?? 0,
                notifiesOnSend = true,
                clientOrder = order,
                express = deliveryExpress
            };
            // The order matters: store first, then copy the text into the card row and the turn
            // row, then replace the debounce.
            pendingMessages[assistantId] = pendingMessage;
            snapshotCardOutbox(pendingMessage);
            stageTurnOutbox(pendingMessage, assistantId);
            pendingWorkItems.GetValueOrDefault(assistantId)?.cancel();
            scheduleSend(assistantId, deliveryExpress);
        });
    }

    /// <summary>
    /// Re-arms the debounce for a message that is still waiting, so text typed in quick bursts goes
    /// out together.
    /// </summary>
    public static void userIsTyping(string assistantId)
    {
        queue.sync(() => {
            // An express card delivery is not held back by typing; a trailing
            // typing event must not re-arm the debounce for it.
            if (!pendingMessages.TryGetValue(assistantId, out var pendingMessage)
                || !DeliveryPolicy.typingRestartsDebounce(pendingMessage.express, hasCardDelivery(pendingMessage))) {
                return;
            }
            var workItem = pendingWorkItems.GetValueOrDefault(assistantId);
            // When no work item exists, the message is already being sent, or is waiting on a
            // barrier or card row, so typing changes nothing.
            if (workItem is null) {
                return;
            }
            workItem.cancel();
            // Ordinary typing is a new semantic event, so reset to the 800ms
            // hold. A non-express network retry below deliberately uses a
            // different, capped exponential backoff instead.
            scheduleSend(assistantId, DeliveryPolicy.typingHold);
        });
    }

    /// <summary>
    /// A linear scan over every barrier. Any match holds the pair.
    /// </summary>
    private static bool hasMessageInsertBarrier(string assistantId, string userId)
    {
        return messageInsertBarriers.Values.Any(barrier => barrier.assistantId == assistantId && barrier.userId == userId);
    }

    /// <summary>
    /// Registers a barrier that holds deliveries for this assistant and user
    /// until the matching <see cref="endMessageInsert"/> call.
    /// </summary>
    public static string beginMessageInsert(string assistantId, string userId)
    {
        // While the barrier exists, send checks again every 0.15 seconds and card retries every
        // 1.2 seconds. The returned id must be passed to endMessageInsert.
        string reservationId = StringAcheron.uuid();
        queue.sync(() => {
            messageInsertBarriers[reservationId] = new MessageInsertBarrier(assistantId, userId);
        });
        return reservationId;
    }

    public static void endMessageInsert(string reservationId)
    {
        queue.sync(() => {
            // An unknown or already ended reservation id is ignored.
            if (!messageInsertBarriers.Remove(reservationId, out var barrier)) {
                return;
            }
            var assistantId = barrier.assistantId;
            // Only removing the last barrier for the pair triggers a send, using the pending
            // message's own express delay.
            if (hasMessageInsertBarrier(assistantId, barrier.userId)
                || !pendingMessages.TryGetValue(assistantId, out var pending)
                || pending.userId != barrier.userId) {
                return;
            }
            pendingWorkItems.GetValueOrDefault(assistantId)?.cancel();
            scheduleSend(assistantId, pending.express);
        });
    }

    /// <summary>
    /// Resumes only the current account's card outbox.
    /// </summary>
    public static void resumeCardOutbox()
    {
        // An empty current account means there is nothing to resume.
        var currentUserId = user.userId;
        if (currentUserId.Length == 0) {
            return;
        }
        queue.async(() => {
            // Takes the current account's rows across all assistants in selection order.
            var ordered = cardOutbox.Values
                .Where(entry => entry.userId == currentUserId)
                .OrderBy(cardSelectionOrder)
                .ToList();
            for (var i = 0; i < ordered.Count; i++) {
                var entry = ordered[i];
                // Rows with a request outstanding or work already scheduled are left alone, so
                // resuming twice does not duplicate work.
                if (cardDeliveriesInFlight.Contains(entry.cardMessageId)
                    || cardRetryWorkItems.ContainsKey(entry.cardMessageId)
                    || cardVerificationWorkItems.ContainsKey(entry.cardMessageId)) {
                    continue;
                }
                // Staggers starts by a quarter second: indexes 0, 1 and 2 start at 0, 0.25 and 0.5
                // seconds. scheduleCardOutboxRetry still skips any row with an earlier row for the
                // same assistant.
                var delay = 0.25 * i;
                if (entry.isReady) {
                    scheduleCardOutboxRetry(entry.cardMessageId, delay);
                }
                else {
                    scheduleCardOutboxVerification(entry.cardMessageId, delay);
                }
            }
        });
    }

    /// <summary>
    /// Synchronously clears account-owned pending state. A caller that also
    /// persists the account's username/language/default-view preference must
    /// queue that write after this region so nothing from the old account can be
    /// re-enqueued after the barrier.
    /// </summary>
    public static void reset()
    {
        // Callbacks are collected before the dictionaries are cleared, then run on main, so
        // abandoned callers are released. All work items are cancelled and both outboxes are
        // emptied and persisted, which removes their UserDefaults keys.
        queue.sync(() => {
            var abandonedCallbacks = pendingMessages.Values.SelectMany(pending => pending.onDequeued).ToList();
            foreach (var workItem in pendingWorkItems.Values)
                workItem.cancel();
            foreach (var workItem in cardRetryWorkItems.Values)
                workItem.cancel();
            foreach (var workItem in cardVerificationWorkItems.Values)
                workItem.cancel();
            pendingMessages.Clear();
            pendingWorkItems.Clear();
            messageInsertBarriers.Clear();
            cardRetryAttempts.Clear();
            cardRetryWorkItems.Clear();
            cardVerificationAttempts.Clear();
            cardVerificationWorkItems.Clear();
            cardDeliveriesInFlight.Clear();
            cardOutbox.Clear();
            persistCardOutbox();
            foreach (var workItem in turnRetryWorkItems.Values)
                workItem.cancel();
            turnRetryWorkItems.Clear();
            turnRetryAttempts.Clear();
            turnFirstAttemptAt.Clear();
            turnOutbox.Clear();
            persistTurnOutbox();
            DispatchQueue.main.async(() => {
                foreach (var callback in abandonedCallbacks) {
                    callback();
                }
            });
        });
    }

    /// <summary>
    /// Rewrites the whole outbox on every call. An empty outbox removes the key, so the next
    /// restore finds nothing.
    /// </summary>
    private static void persistCardOutbox()
    {
        if (cardOutbox.Count == 0) {
            UserDefaults.standard.removeObject(cardOutboxDefaultsKey);
            return;
        }
        UserDefaults.standard.@set(cardOutbox.Values.Select(entry => (object)entry.toJSON()).ToList(), cardOutboxDefaultsKey);
    }

    /// <summary>
    /// Same scale as the default clientOrder, which resumeTurnOutbox relies on when it compares the
    /// two.
    /// </summary>
    private static double now() => new Date().timeIntervalSince1970;

    private static void persistTurnOutbox()
    {
        if (turnOutbox.Count == 0) {
            UserDefaults.standard.removeObject(turnOutboxDefaultsKey);
            return;
        }
        UserDefaults.standard.@set(turnOutbox.Values.Select(entry => (object)entry.toJSON()).ToList(), turnOutboxDefaultsKey);
    }

    /// <summary>
    /// Keeps only the newest ordinary turn per assistant. A post older than the staged row leaves
    /// that row in place.
    /// </summary>
    private static void stageTurnOutbox(PendingMessage pendingMessage, string assistantId)
    {
        // A card delivery is kept in the card outbox instead.
        if (hasCardDelivery(pendingMessage)) {
            return;
        }
        if (turnOutbox.TryGetValue(assistantId, out var current)
            && current.userId == pendingMessage.userId
            && current.clientOrder > pendingMessage.clientOrder) {
            return;
        }

        // The scheduled replay would send the old row, so it is cancelled before the row is
        // replaced.
        if (turnRetryWorkItems.Remove(assistantId, out var retry)) {
            retry.cancel();
        }
        turnOutbox[assistantId] = new TurnOutboxEntry {
            userId = pendingMessage.userId,
            assistantId = assistantId,
            message = pendingMessage.message,
            images = pendingMessage.images,
            attachments = pendingMessage.attachments,
            replyToUUID = pendingMessage.replyToUUID,
            createdAt = pendingMessage.createdAt,
            currentMessageId = pendingMessage.currentMessageId,
            clientOrder = pendingMessage.clientOrder
        };
        persistTurnOutbox();
    }

    /// <summary>
    /// Forgets the retry bookkeeping for the delivered message id. It removes the staged row only
    /// when the row is not newer than what was delivered: a staged row at 105 survives a delivery
    /// at 100.
    /// </summary>
    private static void clearTurnOutbox(PendingMessage deliveredThrough, string assistantId)
    {
        turnFirstAttemptAt.Remove(deliveredThrough.currentMessageId);
        turnRetryAttempts.Remove(deliveredThrough.currentMessageId);
        if (!turnOutbox.TryGetValue(assistantId, out var staged)
            || staged.userId != deliveredThrough.userId
            || staged.clientOrder > deliveredThrough.clientOrder) {
            return;
        }
        if (turnRetryWorkItems.Remove(assistantId, out var retry)) {
            retry.cancel();
        }
        turnOutbox.Remove(assistantId);
        persistTurnOutbox();
    }

    /// <summary>
    /// Builds the replay copy of a staged turn. It is express so it goes out at once, and has no
    /// callbacks or onSend because the original post already ran them.
    /// </summary>
    private static PendingMessage pendingMessage(TurnOutboxEntry entry)
    {
        return new PendingMessage {
            userId = entry.userId,
            message = entry.message,
            images = entry.images,
            attachments = entry.attachments,
            createdAt = entry.createdAt,
            replyToUUID = entry.replyToUUID,
            currentMessageId = entry.currentMessageId,
            onDequeued = [],
            notifiesOnSend = false,
            clientOrder = entry.clientOrder,
            express = true
        };
    }

    /// <summary>
    /// Replaces any earlier replay for the assistant.
    /// </summary>
    private static void scheduleTurnRetry(string assistantId, double delay)
    {
        if (turnRetryWorkItems.Remove(assistantId, out var existing)) {
            existing.cancel();
        }
        var work = new DispatchWorkItem(() => {
            turnRetryWorkItems.Remove(assistantId);
            // A pending message already present will restage the turn itself when posted, so the
            // replay steps aside.
            if (!turnOutbox.TryGetValue(assistantId, out var staged) || pendingMessages.ContainsKey(assistantId)) {
                return;
            }
            pendingMessages[assistantId] = pendingMessage(staged);
            // Calls send directly, so insert barriers and earlier card rows still hold the replay.
            send(assistantId);
        });
        turnRetryWorkItems[assistantId] = work;
        if (delay == 0) {
            DispatchWorkItemAcheron.@async(queue, work);
        }
        else {
            DispatchWorkItemAcheron.asyncAfter(queue, delay, work);
        }
    }

    /// <summary>
    /// Ignores the failure when the staged row has since been replaced by a different message id.
    /// </summary>
    private static void handleTurnFailure(PendingMessage pendingMessage, string assistantId)
    {
        if (!turnOutbox.TryGetValue(assistantId, out var staged)
            || staged.userId != pendingMessage.userId
            || staged.currentMessageId != pendingMessage.currentMessageId) {
            return;
        }
        var messageId = pendingMessage.currentMessageId;
        var attempt = turnRetryAttempts.GetValueOrDefault(messageId) + 1;
        turnRetryAttempts[messageId] = attempt;
        // Without a recorded first attempt the elapsed time counts from now, so the window cannot
        // close on this call.
        var first = turnFirstAttemptAt.TryGetValue(messageId, out var seenFirst) ? seenFirst : now();

        // For example, a third failure 10 seconds after the first attempt retries in 4 seconds. At
        // 120 seconds or more, onFailure fires and the row stays staged for retryUndeliveredTurn.
        if (now() - first >= DeliveryPolicy.turnRetryWindow) {
            // Two minutes after the first attempt the turn is reported as failed.
            turnRetryAttempts.Remove(messageId);
            turnFirstAttemptAt.Remove(messageId);
            DispatchQueue.main.async(() => {
                onFailure?.Invoke(assistantId);
            });
            return;
        }

        scheduleTurnRetry(assistantId, DeliveryPolicy.turnRetryDelay(attempt));
    }

    /// <summary>
    /// Forcibly retries the current staged turn. Re-enqueueing an exact pending
    /// copy preserves ordering while retaining express delivery and the same
    /// message/current ids.
    /// </summary>
    public static void retryUndeliveredTurn(string assistantId)
    {
        // Does nothing when no turn is staged for the assistant.
        queue.async(() => {
            if (turnOutbox.ContainsKey(assistantId)) {
                scheduleTurnRetry(assistantId, 0);
            }
        });
    }

    public static void resumeTurnOutbox()
    {
        // An empty current account means there is nothing to resume.
        var currentUserId = user.userId;
        if (currentUserId.Length == 0) {
            return;
        }
        queue.async(() => {
            var observedAt = now();
            foreach (var entry in turnOutbox.Values.Where(entry => entry.userId == currentUserId).ToList()) {
                // The last persisted time is seconds since 1970. A stale value
                // is removed rather than replayed.
                if (observedAt - entry.clientOrder > DeliveryPolicy.turnRelaunchWindow) {
                    turnOutbox.Remove(entry.assistantId);
                }
                else if (!turnRetryWorkItems.ContainsKey(entry.assistantId)) {
                    scheduleTurnRetry(entry.assistantId, 0);
                }
            }
            // Persists even when nothing was dropped.
            persistTurnOutbox();
        });
    }

    /// <summary>
    /// Copies the pending message's latest text into its card row, so a retry or fallback carries
    /// it. selectionMessage and selectionOrder are left unchanged.
    /// </summary>
    private static void snapshotCardOutbox(PendingMessage pendingMessage)
    {
        if (!hasCardDelivery(pendingMessage) || pendingMessage.cardMessageId is not { } cardMessageId
            || !cardOutbox.TryGetValue(cardMessageId, out var entry)
            || entry.userId != pendingMessage.userId) {
            return;
        }
        entry.message = pendingMessage.message;
        entry.images = pendingMessage.images;
        entry.attachments = pendingMessage.attachments;
        entry.replyToUUID = pendingMessage.replyToUUID;
        entry.createdAt = pendingMessage.createdAt;
        entry.currentMessageId = pendingMessage.currentMessageId;
        entry.clientOrder = pendingMessage.clientOrder;
        cardOutbox[cardMessageId] = entry;
        persistCardOutbox();
    }

    /// <summary>
    /// Only rows never attempted and not newer than the incoming text take the text.
    /// </summary>
    private static void snapshotUnattemptedCardOutboxes(string userId, string assistantId, string message, List<string> images, List<string> attachments, string replyToUUID, long createdAt, long currentMessageId, double clientOrder)
    {
        var unattempted = cardOutbox.Values
            .Where(entry => entry.userId == userId
                && entry.assistantId == assistantId
                && entry.hasAttempted != true
                && entry.clientOrder <= clientOrder)
            .ToList();
        if (unattempted.Count == 0) {
            return;
        }
        // Multiple unattempted entries are represented by the latest selection;
        // only that one carries the new text.
        var candidate = unattempted.MaxBy(cardSelectionOrder)!;
        candidate.message = message;
        candidate.images = images;
        candidate.attachments = attachments;
        candidate.replyToUUID = replyToUUID;
        candidate.createdAt = createdAt;
        candidate.currentMessageId = currentMessageId;
        candidate.clientOrder = clientOrder;
        cardOutbox[candidate.cardMessageId] = candidate;
        persistCardOutbox();
    }

    /// <summary>
    /// Durably records an explicit card delivery. The row is held until the
    /// displayed card message UUID has been verified server-side.
    /// </summary>
    public static void stageCardDelivery(string userId, string message, long createdAt, long cardMessageId, string cardMessageUUID, string cardId, string actionId, double clientOrder, string assistantId)
    {
        // An empty account is ignored. The row starts unready, with currentMessageId equal to
        // cardMessageId, and nothing is scheduled here. Verification starts from resumeCardOutbox
        // or scheduleNextCardOutboxEntry.
        if (userId.Length == 0) {
            return;
        }
        // The caller owns the message UUID that identifies this card in the DB.
        stageCardDelivery(new CardOutboxEntry {
            userId = userId,
            assistantId = assistantId,
            messageUUID = cardMessageUUID,
            selectionMessage = message,
            message = message,
            images = [],
            attachments = [],
            replyToUUID = null,
            createdAt = createdAt,
            currentMessageId = cardMessageId,
            cardId = cardId,
            actionId = actionId,
            cardMessageId = cardMessageId,
            selectionOrder = clientOrder,
            clientOrder = clientOrder,
            isReady = false,
            hasAttempted = false
        });
    }

    /// <summary>
    /// Overwrites any row with the same card id, including a ready one.
    /// </summary>
    private static void stageCardDelivery(CardOutboxEntry entry)
    {
        queue.sync(() => {
            cardOutbox[entry.cardMessageId] = entry;
            persistCardOutbox();
        });
    }

    public static void discardCardDelivery(long cardMessageId)
    {
        queue.sync(() => removeCardDeliveryOnQueue(cardMessageId));
    }

    /// <summary>
    /// Must run on the queue. It drops the row and every counter, work item and in-flight mark for
    /// it, then advances the next row and the assistant's pending message when a row was actually
    /// present.
    /// </summary>
    private static void removeCardDeliveryOnQueue(long cardMessageId)
    {
        var removed = cardOutbox.TryGetValue(cardMessageId, out var removedEntry);
        if (cardRetryWorkItems.Remove(cardMessageId, out var workItem)) {
            workItem.cancel();
        }
        if (cardVerificationWorkItems.Remove(cardMessageId, out var verificationWorkItem)) {
            verificationWorkItem.cancel();
        }
        cardRetryAttempts.Remove(cardMessageId);
        cardVerificationAttempts.Remove(cardMessageId);
        cardDeliveriesInFlight.Remove(cardMessageId);
        cardOutbox.Remove(cardMessageId);
        persistCardOutbox();
        if (removed) {
            scheduleNextCardOutboxEntry(removedEntry.userId, removedEntry.assistantId);
            schedulePendingMessageIfPossible(removedEntry.userId, removedEntry.assistantId);
        }
    }

    /// <summary>
    /// Builds the retry message for a card row. It carries no callbacks or onSend and is never
    /// express.
    /// </summary>
    private static PendingMessage pendingMessage(CardOutboxEntry entry, int retryAttempt)
    {
        return new PendingMessage {
            userId = entry.userId,
            message = entry.message,
            images = entry.images,
            attachments = entry.attachments,
            createdAt = entry.createdAt,
            replyToUUID = entry.replyToUUID,
            currentMessageId = entry.currentMessageId,
            cardId = entry.cardId,
            actionId = entry.actionId,
            cardMessageId = entry.cardMessageId,
            onDequeued = [],
            cardRetryAttempt = retryAttempt,
            notifiesOnSend = false,
            clientOrder = entry.clientOrder,
            express = false
        };
    }

    /// <summary>
    /// Body of every debounce work item.
    /// </summary>
    private static void send(string assistantId)
    {
        // Removed first, so userIsTyping sees no work item while this send decides what to do.
        pendingWorkItems.Remove(assistantId);
        if (!pendingMessages.TryGetValue(assistantId, out var pendingMessage)) {
            return;
        }
        // An assistant-scoped message insert is in progress; try again later
        // and leave the entry in place.
        if (hasMessageInsertBarrier(assistantId, pendingMessage.userId)) {
            // The message stays queued and send checks again after 0.15 seconds.
            scheduleSend(assistantId, false);
            return;
        }
        // removeCardDeliveryOnQueue and scheduleNextCardOutboxEntry resume this message later.
        if (hasBlockingCardOutbox(pendingMessage, assistantId)) {
            // An earlier card delivery for this assistant goes first; this
            // pending message is resumed once that one is done.
            return;
        }
        pendingMessages.Remove(assistantId);
        deliver(pendingMessage, assistantId);
    }

    /// <summary>
    /// Runs on the queue. A card delivery takes the in-flight mark for its id and records the
    /// attempt durably. An ordinary delivery records its first attempt time. The request itself is
    /// built and sent on the main queue.
    /// </summary>
    private static void deliver(PendingMessage pendingMessage, string assistantId)
    {
        // An explicit server message id is the single-in-flight lease for its
        // outbox identity. Ordinary typing must not encroach behind it.
        long? cardMessageId = hasCardDelivery(pendingMessage) ? pendingMessage.cardMessageId : null;
        if (cardMessageId is { } deliveryId) {
            if (cardDeliveriesInFlight.Contains(deliveryId)) {
                // Held until the in-flight delivery completes; its completion
                // resumes this pending message.
                pendingMessages[assistantId] = pendingMessage;
                return;
            }
            // With no row left for the card, the message is dropped and only its callbacks run.
            if (!cardOutbox.TryGetValue(deliveryId, out var entry)) {
                DispatchQueue.main.async(() => {
                    foreach (var callback in pendingMessage.onDequeued) {
                        callback();
                    }
                });
                return;
            }
            // The row is updated before sending, so a later retry resends exactly this text.
            entry.message = pendingMessage.message;
            entry.images = pendingMessage.images;
            entry.attachments = pendingMessage.attachments;
            entry.replyToUUID = pendingMessage.replyToUUID;
            entry.createdAt = pendingMessage.createdAt;
            entry.currentMessageId = pendingMessage.currentMessageId;
            entry.clientOrder = pendingMessage.clientOrder;
            entry.hasAttempted = true;
            cardOutbox[deliveryId] = entry;
            persistCardOutbox();
            cardDeliveriesInFlight.Add(deliveryId);
        } else if (!turnFirstAttemptAt.ContainsKey(pendingMessage.currentMessageId)) {
            turnFirstAttemptAt[pendingMessage.currentMessageId] = now();
        }

        DispatchQueue.main.async(() => {
            var pars = buildParamsOnMainThread(pendingMessage, assistantId);
            // The account changed before the request was built, so only the in-flight mark is
            // released on the queue and the callbacks run.
            if (pars is null) {
                // Requeue/completion mutations belong to the captured account's
                // queue context; do not touch another account's pending entry.
                queue.async(() => {
                    if (cardMessageId is not null) {
                        cardDeliveriesInFlight.Remove(cardMessageId.Value);
                    }
                });
                foreach (var callback in pendingMessage.onDequeued) {
                    callback();
                }
                return;
            }

            // Blocks the main queue briefly. A pending message whose currentMessageId matches the
            // row's text is already carried by this request, so it is removed here and its
            // callbacks fire below.
            var cancelledPendingMessage = cardMessageId is { } coveredId
                ? queue.sync(() => {
                    if (!cardOutbox.TryGetValue(coveredId, out var current)
                        || !pendingMessages.TryGetValue(assistantId, out var replacement)
                        || replacement.userId != current.userId
                        || replacement.currentMessageId != current.currentMessageId) {
                        return null;
                    }
                    if (pendingWorkItems.Remove(assistantId, out var workItem)) {
                        workItem.cancel();
                    }
                    pendingMessages.Remove(assistantId);
                    return (PendingMessage?)replacement;
                })
                : null;

            // Success runs on the queue. A card removes its row, which advances the next work. An
            // ordinary turn clears its staged row, then lets the card outbox continue.
            DaltaliaAPI.message(pars, () => {
                queue.async(() => {
                    if (cardMessageId is not null) {
                        cardDeliveriesInFlight.Remove(cardMessageId.Value);
                        clearTurnOutbox(pendingMessage, assistantId);
                        removeCardDeliveryOnQueue(cardMessageId.Value);
                    }
                    else {
                        clearTurnOutbox(pendingMessage, assistantId);
                        scheduleNextCardOutboxEntry(pendingMessage.userId, assistantId);
                    }
                });
            }, () => {
                // A failed card gets a backoff retry. A failed ordinary turn goes through
                // handleTurnFailure.
                if (cardMessageId is not null) {
                    var id = cardMessageId.Value;
                    queue.async(() => {
                        cardDeliveriesInFlight.Remove(id);
                        requeueCardDelivery(id);
                    });
                }
                else {
                    queue.async(() => {
                        handleTurnFailure(pendingMessage, assistantId);
                        scheduleNextCardOutboxEntry(pendingMessage.userId, assistantId);
                    });
                }
            });

            // onSend and the callbacks fire once the request has been started, before any response
            // arrives.
            if (pendingMessage.notifiesOnSend) {
                onSend?.Invoke(assistantId);
            }
            foreach (var callback in pendingMessage.onDequeued) {
                callback();
            }
            if (cancelledPendingMessage is { } cancelled) {
                if (cancelled.notifiesOnSend) {
                    onSend?.Invoke(assistantId);
                }
                foreach (var callback in cancelled.onDequeued) {
                    callback();
                }
            }
        });
    }

    /// <summary>
    /// Without a card row of its own, a message is blocked by any row for the same account and
    /// assistant whose selection order is not after it: a row at 50 blocks a message at 60. With
    /// its own row, only rows sorting before that row block it.
    /// </summary>
    private static bool hasBlockingCardOutbox(PendingMessage pendingMessage, string assistantId)
    {
        var ordered = cardOutbox.Values
            .Where(entry => entry.userId == pendingMessage.userId && entry.assistantId == assistantId)
            .ToList();
        if (pendingMessage.cardMessageId is not { } pendingCardMessageId
            || !cardOutbox.TryGetValue(pendingCardMessageId, out var pendingEntry)) {
            return ordered.Any(entry => cardSelectionOrder(entry) <= pendingMessage.clientOrder);
        }
        return ordered.Any(entry => {
            if (entry.cardMessageId == pendingCardMessageId) {
                return false;
            }
            var candidateOrder = cardSelectionOrder(entry);
            var pendingOrder = cardSelectionOrder(pendingEntry);
            return candidateOrder < pendingOrder
                   || (candidateOrder == pendingOrder && entry.cardMessageId < pendingCardMessageId);
        });
    }

    /// <summary>
    /// Blank card or action ids do not count, even when a card message id is set.
    /// </summary>
    private static bool hasCardDelivery(PendingMessage pendingMessage)
    {
        return pendingMessage.cardMessageId is not null
               && !string.IsNullOrWhiteSpace(pendingMessage.cardId)
               && !string.IsNullOrWhiteSpace(pendingMessage.actionId);
    }

    /// <summary>
    /// A row that is gone gets no retry.
    /// </summary>
    private static void requeueCardDelivery(long cardMessageId)
    {
        if (!cardOutbox.ContainsKey(cardMessageId)) {
            return;
        }
        var attempt = cardRetryAttempts.GetValueOrDefault(cardMessageId) + 1;
        cardRetryAttempts[cardMessageId] = attempt;
        // Waits 1.2, 2.4, 4.8 and so on, reaching 153.6 seconds at attempt 8. From attempt 9, 1.2
        // × 256 = 307.2 is capped to 300.
        var delay = Math.Min(300, 1.2 * Math.Pow(2, Math.Min(attempt - 1, 8)));
        scheduleCardOutboxRetry(cardMessageId, delay);
    }

    /// <summary>
    /// A newer bubble may replace the pending payload that carried a card. The
    /// card remains an independently durable intent; schedule only that outbox
    /// row, not the ordinary bubble's onSend or cancellation callbacks.
    /// </summary>
    private static void scheduleStandaloneCardRetry(PendingMessage pendingMessage, double delay)
    {
        // Only a message carrying a card id has an outbox row to retry, and unready rows are
        // skipped by the scheduler.
        if (pendingMessage.cardMessageId is not { } cardMessageId) {
            return;
        }
        scheduleCardOutboxRetry(cardMessageId, delay);
    }

    private static void scheduleCardOutboxRetry(long cardMessageId, double delay)
    {
        // Allows one retry per card, and only for ready rows with no earlier row. The earlier
        // row's completion schedules this one through scheduleNextCardOutboxEntry.
        if (cardRetryWorkItems.ContainsKey(cardMessageId) || !cardOutbox.TryGetValue(cardMessageId, out var entry) || !entry.isReady || hasEarlierCardOutboxEntry(entry)) {
            return;
        }
        var workItem = new DispatchWorkItem(() => {
            cardRetryWorkItems.Remove(cardMessageId);
            // Rechecked after the delay, because the row may have been removed, displaced or sent
            // meanwhile.
            if (!cardOutbox.TryGetValue(cardMessageId, out var staged) || !staged.isReady || hasEarlierCardOutboxEntry(staged) || cardDeliveriesInFlight.Contains(cardMessageId)) {
                return;
            }
            if (hasMessageInsertBarrier(staged.assistantId, staged.userId)) {
                // A message insert is in progress, so the retry checks again after 1.2 seconds.
                scheduleCardOutboxRetry(cardMessageId, 1.2);
                return;
            }
            deliver(pendingMessage(staged, cardRetryAttempts.GetValueOrDefault(cardMessageId)), staged.assistantId);
        });
        cardRetryWorkItems[cardMessageId] = workItem;
        DispatchWorkItemAcheron.asyncAfter(queue, delay, workItem);
    }

    private static void scheduleSend(string assistantId, bool express)
    {
        // Maps the express flag to a delay in seconds.
        scheduleSend(assistantId, DeliveryPolicy.delay(express));
    }

    /// <summary>
    /// Records the item so send, typing and cancellation can find it. Each caller cancels or
    /// removes the previous item first, because this only overwrites the reference.
    /// </summary>
    private static void scheduleSend(string assistantId, double delay)
    {
        var workItem = new DispatchWorkItem(() => {
            send(assistantId);
        });
        pendingWorkItems[assistantId] = workItem;
        // A zero delay dispatches at once, skipping the timed dispatch.
        if (delay == 0) {
            DispatchWorkItemAcheron.@async(queue, workItem);
        }
        else {
            DispatchWorkItemAcheron.asyncAfter(queue, delay, workItem);
        }
    }
}
