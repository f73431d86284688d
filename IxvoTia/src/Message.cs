namespace IxvoTia;

using Acheron;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Windows.Foundation;

/// <summary>
/// UI model for chat message. Wraps raw message structure with UI-specific computed properties.
/// </summary>
public class Message : Observed
{
    static int arrivalSeqCounter = 0;

    /// <summary>
    /// Not synchronized; callers must use it from one thread, or sequence numbers may repeat.
    /// </summary>
    public static int nextArrivalSeq() {
        arrivalSeqCounter++;
        return arrivalSeqCounter;
    }

    // Browser cards kept on screen after they closed, by message id.
    public static HashSet<long> lingeringBrowserCards = new HashSet<long>();
    // Vault cards the reader dismissed, by card id.
    public static HashSet<string> dismissedVaultCards = new HashSet<string>();
    // Measured width of the chat table; zero until it has been laid out.
    public static double measuredTableWidth = 0;

    public MessageStruct raw;
    public AssistantCollaboration? collaboration;
    public Date? collaborationSortDate;
    public long? clientCreatedAtMs;
    public int? clientArrivalSeq;
    public string? assistantId;
    public long? overrideId;
    public long? overrideReplyToId;

    // Message-scoped computation cache: hasContent and strippedBody are read
    // many times per layout, so each body is walked once per message.
    private bool? cachedHasContent;
    private string? cachedStrippedBody;
    // Keyed on the effective content width so an orientation change
    // rebuilds sizes at the new width while repeated reads stay cache-hot.
    List<ChatItem>? cachedItems;
    double cachedAtTableWidth;

    // Width to size cells at: the measured chat table width once it is known,
    // else the full screen width.
    private static double currentTableWidth => measuredTableWidth > 0 ? measuredTableWidth : Screen.width;

    // Stable description of the collaboration row and its sort time for change detection.
    public string collaborationFingerprint => collaboration is not null
        ? collaboration.fingerprint + "|" + (collaborationSortDate?.timeIntervalSince1970 ?? 0).ToString("R", CultureInfo.InvariantCulture)
        : "";

    public Message(MessageStruct raw) {
        this.raw = raw;
    }

    // Unique identifier
    public long? id
    {
        get
        {
            var overrideId = this.overrideId;
            if (overrideId != null) return overrideId;
            return stableInt(raw.id);
        }
    }

    // Accessors mirroring the MessageStruct JSON shape
    public string? user_id => raw.userId;
    public string role => raw.role;
    public string message => raw.message ?? "";
    /// <summary>
    /// Collaboration rows are always completed, whatever the stored status, so they never render as
    /// thinking.
    /// </summary>
    public string status => collaboration is not null ? "completed" : (raw.status ?? "completed");
    public long created_at => (long)raw.createdAt.timeIntervalSince1970;
    public Date? updated_at => raw.updatedAt;
    public long? reply_to_id => overrideReplyToId ?? (raw.replyToId is {} replyToId ? stableInt(replyToId) : null);
    public string? call_id => raw.conversationId;
    public List<string> images => raw.body.images;
    public List<string> attachments => raw.body.attachments;
    public MessageCard? card => raw.body.card;
    public MessageInteraction? interaction => raw.body.interaction;
    public string? response_id => raw.body.responseId;
    public string? rating => raw.body.rating;
    public Tapback? tapback => Tapback.from(rating);
    /// <summary>
    /// Tapbacks need settled, visible, non-empty text, so pending, hidden and collaboration rows
    /// are excluded.
    /// </summary>
    public bool takesTapback => (role == "assistant" || role == "user") && status == "completed" && !syncPending && collaboration is null && !isExchange && !isExternal && message.Length > 0;
    public bool? is_shareable => raw.body.isShareable;
    public MessageFleet? fleet => raw.body.fleet;

    // Worker count from fleet, but only if at least 2 workers were used. Single workers are hidden from the UI.
    public int fleetWorkerCount => fleet?.workers is {} c && c >= 2 ? c : 0;

    // Stable description of the fleet progress state for change detection.
    public string fleetFingerprint => fleet is {} f ? $"{f.workers ?? 0}\u001F{f.done ?? 0}\u001F{f.label ?? ""}" : "";

    // True while a multi-worker fleet is running, driving the row's periodic status refresh.
    public bool fleetInProgress => fleetWorkerCount > 0 && fleet is {} f && (f.done ?? 0) < (f.workers ?? 0);

    // Stable description of the card's contents. Cards carry no update time in their
    // wire form, so the view diffs incoming records against this to detect an
    // in-place change.
    public string cardFingerprint => card is not {} c
        ? ""
        : string.Join("\u001F", new[] { c.id, c.kind, c.title, c.subtitle, c.detail, c.imageUrl, c.icon, string.Join("\u001D", (c.fields ?? new()).Select(cardField => cardField.label + "\u001E" + cardField.value)), string.Join("\u001D", (c.actions ?? new()).Select(action => string.Join("\u001E", new[] { action.id, action.label, action.responseText, action.style, action.url, action.intent }.Select(value => value ?? "")))) }.Select(value => value ?? ""));

    // Stable description of the latest reader response for change detection.
    public string interactionFingerprint => interaction is { } current
        ? $"{current.cardId ?? ""}\u001F{current.actionId ?? ""}\u001F{(current.hidden == true ? "true" : "false")}\u001F{tapback?.rawValue ?? ""}"
        : tapback?.rawValue ?? "";

    // Parsed host card, only valid on assistant rows. Browser task cards need their
    // takeover action; closed browser cards (done/stopped) are kept only while they
    // are lingering. Vault cards a reader has dismissed are hidden.
    public MessageCardContent? renderableCardContent => isUser || card is not {} c
        ? null
        : c.kind switch
        {
            "browser" when c.id is not { } taskId
                || (c.actions is not { } actions || !actions.Any(action => action.id == $"browser_takeover|{taskId}"))
                && (!isClosedBrowserCard || !(id is { } idValue && lingeringBrowserCards.Contains(idValue))) => null,
            "vault" when c.id is { } cardId && dismissedVaultCards.Contains(cardId) => null,
            _ => MessageCardContent.from(c, (assistantId is { } aid ? Observers.assistants.assistant(aid) : null)?.name ?? "Mitra"),
        };

    // A finished browser session record (done/stopped, no actions).
    public bool isClosedBrowserCard => card is { kind: "browser", } c && (c.subtitle == "Completed" || c.subtitle == "Stopped") && (c.actions is null || c.actions.Count == 0);

    // Computed properties
    public bool isUser => raw.role == "user";
    public bool isExchange => raw.body.exchange is not null;
    public bool isExternal => raw.body.external is not null;
    public bool isHiddenFromThread => isHiddenInteraction || isExchange || isExternal;
    // A hidden card response: the reader's tap reply that the thread does not show.
    public bool isHiddenInteraction => isHiddenInteractionEvent(role, message, reply_to_id != null, images, attachments, card, interaction);

    public static bool isHiddenInteractionEvent(string role, string? message, bool hasReply, List<string>? images, List<string>? attachments, MessageCard? card, MessageInteraction? interaction)
    {
        // Only a user's hidden tap reply qualifies; both ids must be non-blank after trimming.
        if (role != "user" || interaction is null || interaction.hidden != true) return false;
        if (interaction.cardId?.Trim() is not { } cardId || interaction.actionId?.Trim() is not { } actionId) return false;
        // Any reply target, media or card makes the event visible, so a normal message is never
        // hidden.
        return cardId.Length > 0 && actionId.Length > 0 && (message ?? "").Trim().Length > 0 && !hasReply
            && (images?.Count ?? 0) == 0 && (attachments?.Count ?? 0) == 0 && card is null;
    }

    // For badge count and chevron display
    public bool countsForUnread => !isUser && status == "completed" && hasContent;

    // Preview text only: hidden metadata and in-flight/cancelled states do not become conversation snippets.
    public bool showsInPreview => !isHiddenFromThread && !raw.deleted && status == "completed" && message.Trim().Length > 0;

    /// <summary>
    /// Over 120 seconds since the last update with nothing to render counts as abandoned.
    /// </summary>
    public bool isAbandonedThinking => !isUser && !hasContent && new Date().timeIntervalSince(raw.updatedAt) > 120; // A bubble with nothing to show, older than a
                                                                                                                    // response plausibly takes: the stream died and nothing resumed.

    // The single content classification: whatever has a cell has content.
    public bool hasContent
    {
        get
        {
            if (cachedHasContent is {} cached) return cached;
            var computed = computeHasContent();
            cachedHasContent = computed;
            return computed;
        }
    }

    private bool computeHasContent()
    {
        // Deletion is checked before collaboration, so a deleted collaboration row has no content.
        if (raw.deleted)
        {
            // Deleted messages still render only when they carry a closed browser card worth keeping in
            // the record.
            return renderableCardContent != null && isClosedBrowserCard;
        }
        if (collaboration is not null) return true;
        if (isHiddenFromThread) return false;
        // User messages test the raw text; assistant messages test the body with media links
        // stripped, so a reply made only of a media link falls through to the media check below.
        if ((isUser ? message : strippedBody).Length > 0) return true;
        if (parseReasoningSummary() != null) return true; // Reasoning blocks act as a visible header for the message.
        if ((attachments?.Count ?? 0) > 0 || (images?.Count ?? 0) > 0) return true;
        if (renderableCardContent != null) return true;
        // Embedded media links in the body count as content too.
        if (!isUser && extractEmbeddedMediaURLs(message) is (var imgs, var atts) && (imgs.Count > 0 || atts.Count > 0)) return true;
        return false;
    }

    // Display body: extracted media links stripped, then trimmed.
    // Cached once per message (hasContent and chatItems read it
    // several times per layout frame).
    public string strippedBody => cachedStrippedBody ??= stripMediaMarkdown(message);

    // Chat rows with estimated cell heights, cached per table width.
    // invalidateChatItemsCache drops them when something they derive from changes.
    public List<ChatItem> chatItems
    {
        get
        {
            var width = currentTableWidth;
            // Exact double compare on width: any width change, even a sub-pixel one, rebuilds the
            // items.
            if (cachedItems is {} cached && cachedAtTableWidth == width) return cached;
            var built = buildChatItems(width);
            cachedItems = built;
            cachedAtTableWidth = width;
            return built;
        }
    }

    // Lazily computed attributed text, cached until the Theme appearance
    // changes.
    AttributedString? cachedRichText;
    bool cachedRichTextIsDark = true;

    public AttributedString processedAttributedText()
    {
        // The cache is keyed only on theme darkness; text changes need the message replaced, since
        // nothing here clears cachedRichText.
        if (cachedRichText is {} cached && cachedRichTextIsDark == Theme.isDark) return cached;
        var style = MessageTextProcessor.style(isUser);
        var built = MessageTextProcessor.process(isUser ? message : strippedBody, style);
        cachedRichText = built;
        cachedRichTextIsDark = Theme.isDark;
        return built;
    }

    // Compact single-line rendering of the same text, for showing a message
    // inside another message (the reply quote). Cached like the full rendering.
    AttributedString? cachedReplyPreview;
    bool cachedReplyPreviewIsDark = true;

    public AttributedString replyPreviewText()
    {
        if (cachedReplyPreview is {} cached && cachedReplyPreviewIsDark == Theme.isDark) return cached;
        // Preview the stripped body, falling back to the raw text when nothing is left.
        var text = strippedBody is { Length: > 0 } body ? body : message;
        var built = MessageTextProcessor.previewLine(text, ChatItem.previewFont.size, Theme.textAssistant);
        cachedReplyPreview = built;
        cachedReplyPreviewIsDark = Theme.isDark;
        return built;
    }

    // Annotation ranges loaded into the process-wide message annotation store.
    // Empty for user messages, messages mid-render, a missing id, or a missing callId.
    public List<TextRange> annotationDisplayRanges()
    {
        // Only completed assistant messages get annotations; in-flight text could shift the
        // ranges.
        var serverId = !isUser && status == "completed" ? id : (long?)null;
        if (serverId is not {} sid || string.IsNullOrEmpty(call_id)) return [];
        return Observers.messageAnnotations.ranges(sid);
    }

    // processedAttributedText with annotation styling applied.
    public AttributedString annotatedAttributedText()
    {
        var ranges = annotationDisplayRanges();
        return MessageTextProcessor.applyAnnotationStyling(processedAttributedText(), ranges);
    }

    // Drop cached items when something they derive from has changed. The cache is also
    // keyed on width, so an orientation change rebuilds by itself.
    public void invalidateChatItemsCache() => cachedItems = null;

    // Wider for assistant responses than for user messages, which right-align and need padding.
    static double assistantMaxBubbleWidth(double tableWidth) => tableWidth - Units.s(96f);

    List<ChatItem> buildChatItems(double tableWidth)
    {
        if (collaboration is not null) return [new ChatItem(this, ChatItem.ItemType.collaboration) { contentHeight = CollaborationCell.contentHeight }];
        // Cancelled, errored and hidden rows produce no items, so they take no space in the list.
        if (status is "cancelled" or "error" || isHiddenFromThread) return [];
        var items = new List<ChatItem>();
        if (isUser)
        {
            var imgURLs = images ?? [];
            var attPaths = attachments ?? [];
            if (imgURLs.Count > 0 || attPaths.Count > 0)
            {
                var h = Attachment.attachmentRowHeight(imgURLs, attPaths, tableWidth) + Attachment.Constants.rowSlack;
                items.Add(new ChatItem(this, ChatItem.ItemType.attachments) { contentHeight = h });
            }
            if (message.Length > 0)
            {
                var maxW = tableWidth - Units.s(100f);
                var textH = Units.s(16f);
                Size sz;
                if (replyContent is {} reply)
                {
                    // The quote wraps 16 units narrower than the body, matching its inset; heights
                    // are ceiled so rows never clip.
                    var quoteH = Math.Ceiling(StringPen.size(reply.quoted, ChatItem.quotePen, maxW - Units.s(16f)).Height);
                    textH += quoteH + Units.s(24f);
                    var bodySz = StringPen.size(reply.body, ChatItem.bodyPen, maxW);
                    textH += Math.Ceiling(bodySz.Height);
                    sz = new Size(Math.Ceiling(bodySz.Width), Math.Ceiling(bodySz.Height));
                }
                else
                {
                    sz = MessageTextProcessor.bodyLabelSize(processedAttributedText(), maxW);
                    textH += sz.Height;
                }
                items.Add(new ChatItem(this, ChatItem.ItemType.userMessage) { contentHeight = Math.Ceiling(textH), intrinsicLabelSize = sz });
            }
        }
        else if (status != "completed")
        {
            // Measures a single line of thinking text; a running fleet grid can be taller, so the
            // larger is used.
            var y = Math.Ceiling(StringPen.size("X", ChatItem.thinkingPen, double.PositiveInfinity).Height);
            var lineHeight = fleetInProgress ? Math.Max(y, FleetGridView.squareSize) : y;
            items.Add(new ChatItem(this, ChatItem.ItemType.thinking) { contentHeight = Units.s(12f) + lineHeight + Units.s(12f) });
        }
        else
        {
            var (imgURLs, attURLs) = extractEmbeddedMediaURLs(message);
            var strippedText = strippedBody;
            var hasMedia = imgURLs.Count > 0 || attURLs.Count > 0;
            if (hasMedia)
                MediaLog.log(MediaLog.Stage.detect, $"chat id={id ?? -1} images=[{string.Join(", ", imgURLs.Select(url => MediaLog.brief(url)))}] attachments=[{string.Join(", ", attURLs.Select(url => MediaLog.brief(url)))}]");
            else if (message.Contains("http") || message.Contains("/media/sign"))
                MediaLog.log(MediaLog.Stage.detect, $"chat id={id ?? -1} NO media matched, raw: {message[..Math.Min(600, message.Length)]}");
            if (strippedText.Length > 0)
            {
                var h = Units.s(12f);
                // Assistant text wraps inside the bubble's 12-unit side padding on each side, 24
                // in all.
                var maxW = assistantMaxBubbleWidth(tableWidth) - Units.s(24f);
                var sz = MessageTextProcessor.bodyLabelSize(annotatedAttributedText(), maxW);
                h += sz.Height + Units.s(12f);
                items.Add(new ChatItem(this, ChatItem.ItemType.assistantMessage) { contentHeight = h, intrinsicLabelSize = sz });
            }
            // The order of text, then card, then media sets the order of the rows on screen.
            var card = renderableCardContent;
            if (card is not null)
            {
                var cardHeight = MessageCardCell.contentHeight(card, tableWidth);
                items.Add(new ChatItem(this, ChatItem.ItemType.assistantCard) { cardContent = card, contentHeight = cardHeight });
            }
            if (hasMedia)
            {
                var h = Attachment.attachmentRowHeight(imgURLs, attURLs, tableWidth) + Attachment.Constants.rowSlack;
                items.Add(new ChatItem(this, ChatItem.ItemType.assistantAttachments) { embeddedImageURLs = imgURLs, embeddedAttachmentURLs = attURLs, contentHeight = h });
            }
        }
        return items;
    }

    // Parse reasoning blocks into (summary?, full text). Returns null when empty.
    // Summary is derived from the last reasoning block only.
    public (string? summary, string expanded)? parseReasoningSummary()
    {
        if (raw.body.reasoning?.LastOrDefault() is not {} text) return null;
        var lines = text.Split('\n');
        var summary = "";
        var expanded = "";
        // If the first line is **Bold**, use it as the summary
        for (var i = 0; i < lines.Length; i++) {
            var l = lines[i];
            // The length check rules out "**" and "***", whose opening and closing markers
            // overlap. A later bold line overwrites an earlier one, so the last bold line wins.
            if (l.StartsWith("**", StringComparison.Ordinal) && l.EndsWith("**", StringComparison.Ordinal) && l.Length >= 4) {
                var token = l;
                summary = token[2..(token.Length - 2)];
            } else if (i > 0) {
                if (expanded.Length > 0) expanded += "\n";
                expanded += l;
            }
        }
        expanded = expanded.Trim();
        if (summary.Length > 0) return (summary, expanded);
        // If no bold, use the last complete sentence as the summary: a trailing fragment
        // without closing punctuation falls back to the sentence before it.
        var full = text.Trim();
        if (full.Length == 0) return null;
        var sentences = Sentences(full);
        if (sentences.LastOrDefault() is not { } last) return null;
        // When the last piece ends without a terminator and an earlier sentence exists, the one
        // before it is used. Example: "Checked logs. Now looking" gives "Checked logs.", while
        // "Done." alone gives "Done.".
        return (!(last.Length > 0 && sentenceTerminators.Contains(last[^1])) && sentences.Count > 1 ? sentences[^2] : last, full);
    }

    // Splits at closing punctuation followed by whitespace; quotation marks or brackets directly after a terminator
    // stay with the sentence they close. Line breaks and full-width
    // terminators split unconditionally, with no lookahead: some languages write no space after them.
    static readonly HashSet<char> sentenceTerminators = ['.', '!', '?', '。', '！', '？'];
    static readonly HashSet<char> fullWidthTerminators = ['。', '！', '？'];
    static readonly HashSet<char> closingMarks = ['"', '\'', '”', '’', ')', ']', '」', '』'];

    static List<string> Sentences(string text)
    {
        var sentences = new List<string>();
        var current = new StringBuilder();
        char? previous = null;
        foreach (var c in text)
        {
            // A full-width terminator splits before the next character even without whitespace. An
            // ASCII terminator splits only when whitespace follows, so "3.5" and "e.g.x" stay
            // whole.
            var boundary = c is '\n' or '\r' or '\u2028' or '\u2029'
                || previous is {} breakCh && fullWidthTerminators.Contains(breakCh)
                || char.IsWhiteSpace(c) && previous is {} p && sentenceTerminators.Contains(p);
            if (boundary)
            {
                sentences.Add(current.ToString());
                current.Clear();
            }
            // Whitespace that caused a split is dropped, and a line break or other whitespace is
            // never carried into the next sentence. A non-space character after a full-width
            // terminator opens the new sentence.
            if (!boundary || !char.IsWhiteSpace(c)) current.Append(c);
            // Closing marks do not update previous, so in `He said "stop." Then` the period still
            // counts before the space and the quote stays with its sentence.
            if (!closingMarks.Contains(c)) previous = c;
        }
        sentences.Add(current.ToString());
        // Each piece is trimmed, and empty ones from consecutive breaks are dropped, so the list
        // never holds blank sentences.
        return [.. sentences.Select(piece => piece.Trim()).Where(piece => piece.Length > 0)];
    }

    // True when `this` is a pending optimistic send and `other` is the same message under another id (its server echo).
    // Only stable fields are compared: sender, role, text, reply target, images, attachments, card and interaction
    // must all agree, so a changed draft or tap response is never taken for a twin.
    public bool isPendingTwin(Message other) => syncPending && assistantId == other.assistantId && user_id == other.user_id
        && role == other.role && message == other.message && reply_to_id == other.reply_to_id
        && SameList(images, other.images) && SameList(attachments, other.attachments)
        && cardFingerprint == other.cardFingerprint && interactionFingerprint == other.interactionFingerprint;
    /// <summary>
    /// Two nulls count as equal, while a null list never matches a non-null one, even an empty one.
    /// </summary>
    static bool SameList(List<string>? a, List<string>? b) => a is not null && b is not null ? a.SequenceEqual(b) : ReferenceEquals(a, b);

    public override string iden => (id ?? stableInt(raw.id)).ToString(CultureInfo.InvariantCulture);

    public override Date updatedAt => raw.updatedAt;

    public bool hasReplyQuote => ReplyQuote.parse(message) != null;

    public (string quoted, string body)? replyContent => ReplyQuote.parse(message);

    // Compose a new user body that quotes this message.
    public string embeddingUserComposition(string composition) => ReplyQuote.embed(message, composition);

    // Chronological order. A collaboration row sorts by its question's time (or its explicit sort date); other rows
    // sort by creation time, user rows by their update time. Ties fall back to the client creation time, then
    // confirmed before pending, then client arrival order, reply target and finally the text.
    /// Explicit ordering comparison replacing `ascending` closures for Acheron sorted APIs.
    public static readonly Comparison<Message> ascending = (lhs, rhs) => compare(lhs, rhs);

    /// True when `lhs` precedes `rhs`, matching the former <c>ascending</c> closure signature.
    public static bool isOrderedAscending(Message lhs, Message rhs) => compare(lhs, rhs) < 0;
    /// True when `lhs` follows `rhs` (descending order).
    public static bool isOrderedDescending(Message lhs, Message rhs) => compare(lhs, rhs) > 0;

    static int compare(Message lhs, Message rhs)
    {
        var l = orderingCreatedAt(lhs);
        var r = orderingCreatedAt(rhs);
        // Milliseconds are compared, so times that differ below a millisecond tie and fall to the
        // later keys.
        if (l != r) return l < r ? -1 : 1;
        // A message with a client creation time sorts ahead of one without.
        if (lhs.clientCreatedAtMs != rhs.clientCreatedAtMs)
        {
            // A missing client time sorts after a present one; two nulls compare equal here and
            // fall through.
            if (lhs.clientCreatedAtMs is not { } clientLhs) return 1;
            if (rhs.clientCreatedAtMs is not { } clientRhs) return -1;
            return clientLhs < clientRhs ? -1 : 1;
        }
        // A pending message sorts after a confirmed one at the same time.
        var syncPendingLhs = lhs.syncPending ? 1 : 0;
        var syncPendingRhs = rhs.syncPending ? 1 : 0;
        if (syncPendingLhs != syncPendingRhs) return syncPendingLhs < syncPendingRhs ? -1 : 1;
        if (lhs.clientArrivalSeq != rhs.clientArrivalSeq)
        {
            if (lhs.clientArrivalSeq is not { } seqLhs) return 1;
            if (rhs.clientArrivalSeq is not { } seqRhs) return -1;
            return seqLhs < seqRhs ? -1 : 1;
        }
        // A null reply target is treated as long.MinValue, so a non-reply sorts before replies at
        // the same time.
        if (lhs.reply_to_id != rhs.reply_to_id) return (lhs.reply_to_id ?? long.MinValue) < (rhs.reply_to_id ?? long.MinValue) ? -1 : 1;
        // Ordinal text comparison is the last tie-break, so only identical rows compare equal,
        // giving a deterministic order.
        if (lhs.message != rhs.message) return string.CompareOrdinal(lhs.message, rhs.message) < 0 ? -1 : 1;
        return 0;
    }

    static long orderingCreatedAt(Message message)
    {
        // Away-from-zero rounding keeps the conversion symmetric, e.g. 1.0005 s becomes 1001 ms.
        static long millis(Date date) => (long)Math.Round(date.timeIntervalSince1970 * 1000, MidpointRounding.AwayFromZero);
        // An explicit sort date wins over the question's time; both apply only to collaboration
        // rows.
        if ((message.collaborationSortDate ?? message.collaboration?.question.createdAt) is {} date) return millis(date);
        // User rows use updatedAt, so a re-sent or edited user message moves to its latest time.
        return message.isUser ? millis(message.raw.updatedAt) : millis(message.raw.createdAt);
    }

    // Helper to compute stable Int64 from UUID string
    public static long stableInt(string uuid)
    {
        // Dashes are removed first so both the hyphenated and the plain 32-hex form of the same
        // UUID map to the same id.
        var normalized = uuid.Replace("-", "");
        // UUID is 32 hex chars; parse as two halves into UInt64 then XOR and mask to Int64.
        if (normalized.Length == 32 &&
            ulong.TryParse(normalized[..16], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var high) &&
            ulong.TryParse(normalized[16..], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var low)) {
            // XOR folds the 128 bits into 64, then the mask clears the sign bit so ids are never
            // negative. Example: high 0x8000000000000001, low 0x1 gives 0x8000000000000000, masked
            // to 0.
            return (long)(high ^ low) & long.MaxValue;
        }
        // Compares pairs rather than hashes, so a 32-bit hash still working is fine: only equal
        // ids must map equal. The mask keeps the result non-negative, 0 to int.MaxValue, so it
        // stays apart from nothing but other fallback ids.
        return StringComparer.Ordinal.GetHashCode(uuid) & int.MaxValue; // Fallback: use string hash (should never happen with valid UUIDs)
    }

    // ===== Link & media extraction =====

    static bool classifiesAsImage(string url) => AttachmentKindMitra.from(url) == AttachmentKind.image;
    static bool classifiesAsAttachment(string url) => AttachmentKindMitra.from(url) switch {
        AttachmentKind.pdf or AttachmentKind.document or AttachmentKind.spreadsheet or AttachmentKind.presentation or AttachmentKind.video or AttachmentKind.text or AttachmentKind.other => true,
        _ => false,
    };

    static readonly Regex markdownImageRegex = new(@"!\[([^\]]*)\]\(([^)]+)\)", RegexOptions.Compiled);
    static readonly Regex bareImageURLRegex = new(@"https?://[^\s""<>\[\]]+\.(?:jpg|jpeg|png|gif|webp|heic|heif|bmp|tiff)(?:\?[^\s""<>\[\])]*)?", RegexOptions.Compiled);
    static readonly Regex markdownLinkRegex = new(@"(?<!!)\[([^\]]+)\]\(([^)]+)\)", RegexOptions.Compiled);

    static bool hasScheme(string url) => Uri.TryCreate(url, UriKind.Absolute, out var u) && !u.IsFile;

    static bool isMediaSign(string url)
    {
        // Relative or unparseable URLs fall back to the text before any query or fragment, so
        // "/media/sign?key=..." still matches.
        var path = Uri.TryCreate(url, UriKind.Absolute, out var u) && !u.IsFile ? u.AbsolutePath : url.Split('?', '#')[0];
        return path.EndsWith("/media/sign", StringComparison.Ordinal);
    }

    static bool isSandboxDownload(string url) => !hasScheme(url) && url.StartsWith("sandbox-downloads", StringComparison.Ordinal);

    // Scheme-prefixed or www-prefixed links, plus bare domains (DNS labels and a 2-24 letter TLD with an optional
    // port and path), case-insensitively.
    static readonly Regex linkRegex = new(@"(?:\b[a-z][a-z0-9+.-]*://|\bwww\.)[^\s<>""]+|\b(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z]{2,24}\b(?::\d+)?(?:/[^\s<>""]*)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    // File extensions that are also real TLDs: a name ending in one of them still detects as a domain link.
    static readonly HashSet<string> extensionTLDs = new(StringComparer.OrdinalIgnoreCase) { "md", "sh", "py", "zip", "mov" };

    static string balanced(string link)
    {
        var trimmed = link.TrimEnd('.', ',', ';', ':', '!', '?', '\'', '"');
        // A trailing ')' is dropped only while closers outnumber openers. "(see x.com)" becomes
        // "x.com" after the match, while a wiki path like "Foo_(bar)" keeps its balanced paren.
        while (trimmed.Count(c => c == ')') - trimmed.Count(c => c == '(') > 0 && trimmed.EndsWith(')'))
            trimmed = trimmed[..^1].TrimEnd('.', ',', ';', ':', '!', '?', '\'', '"');
        return trimmed;
    }

    /// <summary>
    /// A name like "report.pdf" with a known attachment extension is treated as a filename, not a
    /// domain. Extensions in extensionTLDs and unknown ones still count as domains.
    /// </summary>
    static bool isBareFilename(string raw) =>
        !raw.Contains('/') && !raw.Contains(':') &&
        Path.GetExtension(raw).TrimStart('.').ToLowerInvariant() is var ext &&
        !extensionTLDs.Contains(ext) && AttachmentKindMitra.fromExtension(ext) != AttachmentKind.other;

    public static List<(TextRange range, string href)> detectedLinks(string text)
    {
        var matches = new List<(TextRange range, string href)>();
        foreach (Match match in linkRegex.Matches(text))
        {
            var raw = balanced(match.Value);
            if (raw.Length == 0 || isBareFilename(raw)) continue;
            // The range keeps the match start and the trimmed length, so it always covers the
            // visible text. A link without a scheme is given one so it can be opened.
            matches.Add((new TextRange(match.Index, raw.Length), hasScheme(raw) ? raw : "http://" + raw));
        }
        return matches;
    }

    // Returns (imageURLs, attachmentURLs), deduplicated, in the order they appear. Also picks up plain links
    // whose URL matches a known media extension or the /media/sign path; image links go into imageURLs, the rest into attachmentURLs.
    public static (List<string> imageURLs, List<string> attachmentURLs) extractEmbeddedMediaURLs(string text)
    {
        var imgURLs = new List<string>();
        var attURLs = new List<string>();

        // Sandbox download paths are not embeddable media and are skipped.
        void appendMedia(string url)
        {
            // Markdown image targets that are attachment kinds go into the attachment list.
            // Everything else from image syntax is assumed to be an image, even with no image
            // extension.
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out _) || isSandboxDownload(url)) return;
            if (classifiesAsAttachment(url)) { if (!attURLs.Contains(url)) attURLs.Add(url); }
            else if (!imgURLs.Contains(url)) imgURLs.Add(url);
        }
        foreach (Match m in markdownImageRegex.Matches(text))
            appendMedia(m.Groups[2].Value);
        // Bare image URLs skip the sandbox and classification checks; the regex extension list
        // alone decides.
        foreach (Match m in bareImageURLRegex.Matches(text))
            if (!imgURLs.Contains(m.Value)) imgURLs.Add(m.Value);
        // Catch bare links that match known media extensions or look like /media/sign.
        foreach (var (range, href) in detectedLinks(text))
        {
            var raw = text.Substring(range.location, range.length);
            if (isSandboxDownload(href) || imgURLs.Contains(raw) || attURLs.Contains(raw)) continue;
            if (classifiesAsImage(href)) imgURLs.Add(raw);
            else if (classifiesAsAttachment(href) || isMediaSign(href)) attURLs.Add(raw);
        }
        // Pick up any [text](url) link whose URL also matches a known media extension (covers /media/sign/...?key=...).
        foreach (Match m in markdownLinkRegex.Matches(text))
        {
            var url = m.Groups[2].Value;
            if (imgURLs.Contains(url) || attURLs.Contains(url)) continue;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out _)) continue;
            if (isSandboxDownload(url)) continue;
            if (classifiesAsImage(url)) imgURLs.Add(url);
            else if (classifiesAsAttachment(url) || isMediaSign(url)) attURLs.Add(url);
        }

        return (imgURLs, attURLs);
    }

    // Removes markdown [text](url) and bare-URL image/video/attachment links pointing at media so the Body bubble doesn't
    // show a raw URL next to the preview. Cleans up the blank lines left behind.
    public static string stripMediaMarkdown(string text)
    {
        var result = markdownImageRegex.Replace(text, "");
        result = bareImageURLRegex.Replace(result, "");

        // Matches are removed last-to-first so earlier Index values stay valid after each Remove.
        var markdownLinks = markdownLinkRegex.Matches(result).OfType<Match>().Reverse().ToList();
        foreach (var m in markdownLinks)
        {
            var url = m.Groups[2].Value;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out _)) continue;
            if ((classifiesAsImage(url) || classifiesAsAttachment(url) || isMediaSign(url)) && !isSandboxDownload(url))
                result = result.Remove(m.Index, m.Length);
        }
        // Link ranges are detected again on the already-stripped text and removed in reverse, for
        // the same index reason.
        foreach (var (range, href) in detectedLinks(result).AsEnumerable().Reverse())
        {
            if ((classifiesAsImage(href) || classifiesAsAttachment(href) || isMediaSign(href)) && !isSandboxDownload(href))
                result = result.Remove(range.location, range.length);
        }

        while (result.Contains("\n\n\n")) result = result.Replace("\n\n\n", "\n\n");
        return result.Trim();
    }

    public static class ReplyQuote
    {
        // Embedded reply-quote marker. Stored body is:
        //
        //   "Replying to: " + quoted + "\n<<<REPLY_DELIMITER>>>\n" + composition
        //
        // The delimiter splits the displayed quote from the user's own composition.
        public const string prefix = "Replying to: ";
        public const string delimiter = "\n<<<REPLY_DELIMITER>>>\n";

        // Parse body into (quoted, body) when it follows the reply-to protocol. Returns null when the body is not a reply-quote.
        public static (string quoted, string body)? parse(string message)
        {
            if (!message.StartsWith(prefix, StringComparison.Ordinal))
                return null;
            var tail = message[prefix.Length..];
            // LastIndexOf is used so a quoted text that itself contains the delimiter stays in the
            // quote, and only the final split marks the composition.
            var sepIndex = tail.LastIndexOf(delimiter, StringComparison.Ordinal);
            if (sepIndex < 0)
                return null;
            var quoted = tail[..sepIndex];
            var orig = tail[(sepIndex + delimiter.Length)..].Trim();
            return (quoted, orig);
        }

        // Compose a new user body that quotes the target message's body.
        public static string embed(string intoBody, string composition) =>
            prefix + extractQuotedBody(intoBody) + delimiter + composition;

        // Extracts the quotable body from a target message's raw body. Plain messages are returned verbatim; for a reply
        // only its own composition is quoted, dropping the nested quote.
        static string extractQuotedBody(string message)
        {
            // Only the last composition is kept, so quoting a reply never nests quotes more than
            // one level deep.
            var sepIndex = message.LastIndexOf(delimiter, StringComparison.Ordinal);
            if (sepIndex < 0) return message;
            return message[(sepIndex + delimiter.Length)..].Trim();
        }
    }
}
