/*
 * Defines a reference to a chat card's place, a process-wide loader for its map thumbnail, and the
 * chat cell that draws a message bubble. A reference is built only through its factory, which
 * normalises the title and location and derives a search query from them. The loader keys cached
 * results by user, assistant, card, query and whole-number size, and can wipe its memory cache and
 * a disk folder. The cell is filled by loadBase, wires menu and tapback gestures to its optional
 * callbacks, and in layoutSubviews stacks an optional reply preview above the bubble with the
 * timestamp centred beside it.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

public sealed record MessageCardMapThumbnailReference
{
    public required string cardId { get; init; }
    public required string title { get; init; }
    public required string location { get; init; }
    public required string searchQuery { get; init; }
    /// <summary>
    /// Returns null unless the id is valid and both fields are non-empty after cleaning; the query
    /// is "title, location" cut to 300 characters.
    /// </summary>
    public static MessageCardMapThumbnailReference? @from(string cardId, string title, string location)
    {
        var cleanTitle = clean(title);
        var cleanLocation = clean(location);
        if (!isValidCardId(cardId) || cleanTitle.Length == 0 || cleanLocation.Length == 0) return null;
        var searchQuery = cleanTitle + ", " + cleanLocation;
        return new()
        {
            cardId = cardId,
            title = cleanTitle,
            location = cleanLocation,
            searchQuery = searchQuery[..Math.Min(300, searchQuery.Length)],
        };
    }

    /// <summary>
    /// Splitting on null with RemoveEmptyEntries splits on all whitespace, so runs collapse to one
    /// space and ends are trimmed: "  Café \n Roma " becomes "Café Roma", and all-whitespace input
    /// becomes "" and fails the check in the factory.
    /// </summary>
    private static string clean(string value) => string.Join(" ", value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// The prefix is 10 characters, so a valid id carries exactly 24 characters after it, each a
    /// lowercase hex digit; uppercase hex is rejected by the ordinal checks.
    /// </summary>
    private static bool isValidCardId(string cardId)
        => cardId.StartsWith("chat_card_", StringComparison.Ordinal)
            && cardId.Length == 34
            && cardId[10..].All(c => "0123456789abcdef".Contains(c));
}

public sealed class MessageCardMapThumbnailLoader
{
    public static readonly MessageCardMapThumbnailLoader shared = new();

    private static string legacyDiskDirectory
        => Path.Combine(Acheron.AcheronApp.directory, "Caches", "MessageCardMaps");

    public sealed record Result(Image image, double latitude, double longitude, string title, string subtitle);

    public sealed class Request
    {
        private Action? cancellation;
        internal Request(Action cancellation) { this.cancellation = cancellation; }

        /// <summary>
        /// The action is swapped out under the lock and run outside it, so concurrent or repeated
        /// calls run it at most once and never while holding the lock.
        /// </summary>
        public void cancel()
        {
            Action? cancellation;
            lock (this)
            {
                cancellation = this.cancellation;
                this.cancellation = null;
            }
            cancellation?.Invoke();
        }
    }

    private readonly Dictionary<string, Result> memoryCache = [];
    private MessageCardMapThumbnailLoader() { }

    /// <summary>
    /// Returns nothing when the signed-in user differs from userId, so one user's entry is not
    /// handed to another.
    /// </summary>
    public Result? cachedResult(MessageCardMapThumbnailReference reference, string assistantId, string userId, Size targetSize)
    {
        if (Observers.user.userId != userId) return null;
        lock (memoryCache) return memoryCache.GetValueOrDefault(cacheKey(reference, assistantId, userId, targetSize));
    }

    public Request load(MessageCardMapThumbnailReference reference, string assistantId, string userId, Size targetSize, Action<Result?> completion)
    {
        DispatchQueue.main.@async(() => completion(null));
        return new Request(() => { });
    }

    public void clearMemoryCache() { lock (memoryCache) memoryCache.Clear(); }

    /// <summary>
    /// Memory is cleared at once; the folder is deleted recursively on a background task, and an
    /// IOException there is ignored, leaving the folder in place.
    /// </summary>
    public void clearAllIncludingDisk()
    {
        clearMemoryCache();
        Task.Run(() =>
        {
            try { if (Directory.Exists(legacyDiskDirectory)) Directory.Delete(legacyDiskDirectory, recursive: true); }
            catch (IOException) { }
        });
    }

    /// <summary>
    /// Sizes are truncated to integers, so 120.7 by 80.2 gives "120x80" and shares an entry with
    /// 120.2 by 80.9.
    /// </summary>
    private static string cacheKey(MessageCardMapThumbnailReference reference, string assistantId, string userId, Size targetSize)
        => $"{userId}|{assistantId}|{reference.cardId}|{reference.searchQuery}|{(int)targetSize.Width}x{(int)targetSize.Height}";
}

public class MessageCell : ChatCell
{
    public Message? message;
    public readonly BubbleView bubbleView = new();
    public readonly AttributedLabel messageLabel = new();
    public System.Action<Message>? onReply;
    public System.Action? onTapThread;
    public System.Action<Message, AEView, List<TapbackPicker.Item>>? onTapback;
    public BubblePosition bubblePosition { get; private set; }
    public bool isShowingReply { get; private set; }
    public double topPad = 4d.s();
    /// <summary>
    /// A height above zero makes layout use this size instead of measuring the label;
    /// prepareForReuse sets it back to zero.
    /// </summary>
    public Size labelIntrinsicSize = new(0, 0);
    public readonly Label timestampView = new(pen: null, text: null);
    public readonly AEView previewBubble = new();
    public readonly ColorView previewAccent = new(ColorAcheron.clear);
    public readonly AttributedLabel previewLabel = new() { numberOfLines = 2 };
    public virtual BubblePositionHelper.Side bubbleSide => BubblePositionHelper.Side.leading;
    
    public virtual double bubblePadH => 12d.s();
    public virtual double bubblePadV => 12d.s();


    public MessageCell()
    {
        // The lambda reads message at tap time, so after reuse it uses the assistant of the
        // message currently shown.
        messageLabel.onLink = url => LinkTapHelper.handleTap(url, messageLabel, MitraWebPresenter.assistantName(message?.assistantId));
        previewBubble.isHidden = true;
        previewLabel.alpha = 0.8;
        // The preview label ignores hits so taps land on previewBubble and trigger the thread
        // action.
        previewLabel.IsHitTestVisible = false;

        TimestampHelper.configureTimestampLabel(timestampView);

        previewBubble.addSubview(previewAccent);
        previewBubble.addSubview(previewLabel);
        contentView.addSubview(previewBubble);


        contentView.addSubview(bubbleView);
        bubbleView.contentView.addSubview(messageLabel);
        contentView.addSubview(timestampView);

        setupGestures();
    }


    public virtual string? copyText() => messageLabel.attributedText?.@string;
    public virtual void didConfigure(Message message) { }
    public virtual void showTapback(Message message) { this.message = message; }

    /// <summary>
    /// Order matters: message and callbacks are set first, the bubble position is applied before
    /// the reply preview, and didConfigure runs once all fields are in place so subclasses see the
    /// finished state; layout is then requested.
    /// </summary>
    public void loadBase(Message message, IndexPath indexPath, BubblePosition bubblePosition, System.Action<Message> onReplyToMessage, double topPad, Size? intrinsicLabelSize = null, ReplyContext? replyContext = null)
    {
        this.message = message;
        onReply = onReplyToMessage;
        messageLabel.attributedText = message.processedAttributedText();
        timestampView.text = TimestampHelper.format(message.created_at);
        // The timestamp starts hidden and is shown by updateTimestampReveal.
        timestampView.alpha = 0;


        setBubblePosition(bubblePosition);
        if (replyContext != null)
            showReplyPreview(replyContext);
        else
            hideReplyPreview();


        this.topPad = topPad;
        labelIntrinsicSize = intrinsicLabelSize ?? new(0, 0);
        didConfigure(message);
        setNeedsLayout();
    }

    public void setBubblePosition(BubblePosition position)
    {
        bubblePosition = position;
        BubblePositionHelper.apply(position, bubbleView, bubbleSide);
    }

    /// <summary>
    /// Clears every callback and per-message field and undoes shift and fades, so a recycled cell
    /// keeps nothing from its previous message.
    /// </summary>
    public override void prepareForReuse()
    {
        base.prepareForReuse();
        message = null;
        onReply = null;
        onTapThread = null;
        onTapback = null;
        timestampView.alpha = 0;
        timestampView.text = null;
        timestampView.Translation = System.Numerics.Vector3.Zero;
        hideReplyPreview();
        contentView.alpha = 1;
        setShift(Vector3.Zero);
        alpha = 1;
        messageLabel.attributedText = null;
        messageLabel.alpha = 1;
        labelIntrinsicSize = new(0, 0);
    }

    public virtual void updateTimestampReveal(double progress) => TimestampHelper.applyReveal(timestampView, progress);

    /// <summary>
    /// The helper moves the bubble; its resulting translation is read back and copied to the
    /// preview so both slide together.
    /// </summary>
    public void applyTimestampShift(double shift)
    {
        TimestampHelper.applyBubbleShift(bubbleView, shift);
        setShift(bubbleView.Translation);
    }

    private void setShift(Vector3 translation)
    {
        bubbleView.Translation = translation;
        previewBubble.Translation = translation;
    }

    public void showReplyPreview(ReplyContext ctx)
    {
        isShowingReply = true;
        previewBubble.isHidden = false;
        previewLabel.attributedText = ctx.preview;
        previewBubble.backgroundColor = Theme.textAssistant.alpha(0.08);
        previewAccent.backgroundColor = ctx.quotesUser ? ColorMitra.mitraAccent : Theme.textAssistant.alpha(0.45);
    }

    public void hideReplyPreview()
    {
        isShowingReply = false;
        previewBubble.isHidden = true;
        previewLabel.attributedText = null;
    }

    private void setupGestures()
    {
        // While a tapback handler is set the context menu yields null, so right-tap goes to the
        // tapback instead.
        bubbleView.addContextMenu(() => onTapback != null ? null : editMenu());

        bubbleView.RightTapped += (_, e) =>
        {
            if (openTapback())
                e.Handled = true;
        };
        // A double tap prefers the tapback; otherwise the edit menu opens at the tap point, and
        // the event stays unhandled if there is no message.
        bubbleView.DoubleTapped += (_, e) =>
        {
            if (openTapback())
            {
                e.Handled = true;
                return;
            }
            var menu = editMenu();
            if (menu == null) return;
            e.Handled = true;
            menu.present(bubbleView, e.GetPosition(bubbleView));
        };

        previewBubble.addAction(() => onTapThread?.Invoke());
        previewBubble.addContextMenu(editMenu);
    }

    private bool openTapback()
    {
        // Both a message and a handler are needed; otherwise the caller falls back to other
        // behaviour.
        if (message is not { } current || onTapback is not { } handler) return false;
        handler(current, bubbleView, menuItems(current));
        return true;
    }

    /// <summary>
    /// Builds the same actions as menuItems: Reply only when onReply is set, and Copy, which does
    /// nothing when copyText returns null and otherwise shows a banner whose tag depends on the
    /// bubble side.
    /// </summary>
    private Menu? editMenu()
    {
        if (message is not { } current) return null;
        var menu = new Menu();
        if (onReply is { } reply)
            menu.add("Reply".localized, () => reply(current), glyph: "\uE97A");
        menu.add("Copy".localized, () =>
        {
            if (copyText() is not { } text) return;
            Pasteboard.general.@string = text;
            showCopiedBanner(bubbleSide == BubblePositionHelper.Side.trailing ? 9997 : 9998);
        }, glyph: "\uE8C8");
        return menu;
    }

    public List<TapbackPicker.Item> menuItems(Message current)
    {
        var items = new List<TapbackPicker.Item>();
        if (onReply is { } reply)
            items.Add(new("Reply".localized, Image.named("ReplyConnector"), () => reply(current)));
        items.Add(new("Copy".localized, Image.named("Clipboard"), () =>
        {
            if (copyText() is not { } text) return;
            Pasteboard.general.@string = text;
            showCopiedBanner(bubbleSide == BubblePositionHelper.Side.trailing ? 9997 : 9998);
        }));
        return items;
    }

    public void showCopiedBanner(int tag)
    {
        // Without a current window no banner is shown.
        if (AEWindow.current is not { } window) return;
        BannerPresenter.show("Copied!".localized, tag, window, 3, BannerPresenter.PresentationStyle.topBanner);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        var contentWidth = contentView.width;
        var replyPreviewHeight = 0.0;
        if (isShowingReply)
        {
            // The preview is 29 wider than its measured label (19 left inset plus room on the
            // right) and 14 taller, with the 3-wide accent inset 8 from top and bottom.
            var size = previewLabel.sizeThatFits(replyPreviewLabelWidth(contentWidth));
            var labelH = size.Height;
            var width = size.Width + 29d.s();
            var height = labelH + 14d.s();
            if (bubbleSide == BubblePositionHelper.Side.trailing)
                previewBubble.topRight(-16d.s(), topPad, width, height);
            else
                previewBubble.topLeft(16d.s(), topPad, width, height);
            previewBubble.cornerRadius = 12d.s();
            previewAccent.topLeft(8d.s(), 8d.s(), 3d.s(), height - 16d.s());
            previewAccent.cornerRadius = 1.5.s();
            previewLabel.topLeft(19d.s(), 7d.s(), size.Width, labelH);
            replyPreviewHeight = MessageCell.replyPreviewHeight(labelH);
        }

        // The bubble starts below the preview plus a 4 gap, or right at topPad when no reply is
        // shown.
        var y = topPad + replyPreviewHeight;

        var px = bubblePadH;
        var py = bubblePadV;

        var labelMaxWidth = maxLabelWidth(contentWidth);
        // Example with content width 400, trailing side and s() taken as returning its input:
        // label max is 300; a 200-wide label gives bubble width min(324, max(60, 224)) = 224.
        var labelSize = labelIntrinsicSize.Height > 0 ? new Size(Math.Min(labelMaxWidth, labelIntrinsicSize.Width), labelIntrinsicSize.Height) : messageLabel.sizeThatFits(labelMaxWidth);
        var bubbleW = Math.Min(maxBubbleWidth(contentWidth), Math.Max(60d.s(), labelSize.Width + px * 2));
        var bubbleH = labelSize.Height + py * 2;
        if (bubbleSide == BubblePositionHelper.Side.trailing)
            bubbleView.topRight(-16d.s(), y, bubbleW, bubbleH);
        else
            bubbleView.topLeft(16d.s(), y, bubbleW, bubbleH);

        messageLabel.topLeft(px, py, bubbleW - px * 2, labelSize.Height);

        timestampView.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textChatMeta, alignment: Acheron.Alignment.right);
        var timestampSize = timestampView.pen.size(timestampView.text ?? "");
        var timestampWidth = Math.Max(40d.s(), timestampSize.Width);
        // The timestamp is right-aligned 16 in from the edge, at least 40 wide, and vertically
        // centred on the bubble.
        timestampView.topRight(-16d.s(), bubbleView.topEdge + bubbleH / 2 - timestampSize.Height / 2, timestampWidth, timestampSize.Height);

    }

    public double maxBubbleWidth(double tableWidth)
        => bubbleSide == BubblePositionHelper.Side.trailing ? tableWidth - 76d.s() : tableWidth - 96d.s();
    /// <summary>
    /// On the leading side the label limit is the bubble limit minus 24, twice the default 12
    /// padding; on the trailing side it is fixed at width minus 100.
    /// </summary>
    public double maxLabelWidth(double tableWidth)
        => bubbleSide == BubblePositionHelper.Side.trailing ? tableWidth - 100d.s() : maxBubbleWidth(tableWidth) - 24d.s();
    public static double replyPreviewLabelWidth(double tableWidth)
        => tableWidth * 0.55 - 29d.s();
    /// <summary>
    /// The preview's height (label plus 14) plus the 4 gap before the bubble.
    /// </summary>
    public static double replyPreviewHeight(double labelHeight)
        => labelHeight + 14d.s() + 4d.s();
}
