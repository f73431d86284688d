/*
 * Builds the photo, video, audio, document and link lists shown on an assistant's detail screen,
 * and lists that assistant's tasks. A fresh load first shows items built from up to 300 locally
 * cached trailing messages, then pages through the server's shared messages 300 rows at a time.
 * Each batch of rows is turned into items by AssistantSharedItemBuilder on a background task, and
 * the result is merged back on the main queue. A generation number is captured when a fresh load
 * starts and checked in every callback, so results from a superseded load are dropped. A remote
 * page replaces every item from the messages it covers, while cached items are added only for
 * messages no remote page has covered yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia {
    public class AssistantDetailController {
        public AssistantDetailViewController vc;
        public readonly string assistantId;
        public Assistant assistant;
        public bool isLoading { get; private set; }
        public bool hasMore { get; private set; } = true;
        public bool loadFailed { get; private set; }

        /// <summary>
        /// Items grouped by kind; each list is re-sorted with displayOrder after every merge, so it
        /// stays newest first.
        /// </summary>
        private readonly Dictionary<AssistantSharedItem.Kind, List<AssistantSharedItem>> sharedItems = new();
        /// <summary>
        /// Message ids covered by any remote page since the last fresh load; a cache merge that
        /// finishes late skips these messages and so cannot bring back items the server page
        /// replaced.
        /// </summary>
        private readonly HashSet<string> processedRemoteMessageIds = new();
        private bool hasLoadedSharedItems;
        /// <summary>
        /// Bumped only by a fresh load; loadMore and the failure retry reuse the current value, so
        /// their pages still count as part of the same load.
        /// </summary>
        private int loadGeneration;
        /// <summary>
        /// Advanced by the number of rows the server returned, not by the number of items built,
        /// because rows that are skipped or carry no links still use up offset.
        /// </summary>
        private int nextFetchOffset;
        private const int pageLimit = 300;

        private enum SharedPageSource {
            cache,
            remote,
        }

        public AssistantDetailController(string assistantId) {
            this.assistantId = assistantId;
            assistant = Observers.assistants.assistant(assistantId);
        }

        public void refreshAssistant() {
            assistant = Observers.assistants.assistant(assistantId);
            vc?.reloadDetail();
        }

        /// <summary>
        /// Starts a fresh load unless one is running or already done; after a failure it goes to
        /// reloadSharedItems, which retries the failed page instead of starting over.
        /// </summary>
        public void loadSharedItemsIfNeeded() {
            if (loadFailed) {
                reloadSharedItems();
                return;
            }
            if (isLoading || hasLoadedSharedItems) return;
            // Resets all paging and merge state before any callback of the new generation can run,
            // so pages from the previous generation are ignored and the lists start empty.
            loadGeneration += 1;
            nextFetchOffset = 0;
            hasMore = true;
            processedRemoteMessageIds.Clear();
            sharedItems.Clear();
            isLoading = true;
            loadFailed = false;
            vc?.reloadSharedItems();
            var generation = loadGeneration;
            var localRows = Observers.messages.trailing(assistantId).Take(pageLimit)
                .Select(message => new DaltaliaAPI.AssistantSharedMessageRow(message.raw)).ToList();
            // The cache pass has no completion, so it never clears isLoading; only the remote
            // fetch that follows ends the load.
            if (localRows.Count > 0) process(localRows, SharedPageSource.cache, generation, null);
            fetchMessages(0, pageLimit, generation);
        }

        /// <summary>
        /// Skipped until the first remote page has landed, when the last page was short, while a
        /// fetch is running, or after a failure.
        /// </summary>
        public void loadMore() {
            if (!hasLoadedSharedItems || !hasMore || isLoading || loadFailed) return;
            isLoading = true;
            vc?.reloadSharedItems();
            fetchMessages(nextFetchOffset, pageLimit, loadGeneration);
        }

        /// <summary>
        /// With no failure this clears hasLoadedSharedItems and runs a full fresh load; after a
        /// failure it refetches from nextFetchOffset under the same generation and keeps the items
        /// already merged.
        /// </summary>
        public void reloadSharedItems() {
            if (isLoading) return;
            if (!loadFailed) {
                hasLoadedSharedItems = false;
                loadSharedItemsIfNeeded();
                return;
            }
            isLoading = true;
            loadFailed = false;
            vc?.reloadSharedItems();
            fetchMessages(nextFetchOffset, pageLimit, loadGeneration);
        }

        /// <summary>
        /// The info and tasks tabs have no shared items; every other tab shows audio, documents and
        /// links together.
        /// </summary>
        public List<AssistantSharedItem> items(AssistantDetailTab tab) =>
            tab switch {
                AssistantDetailTab.info => new(),
                AssistantDetailTab.media => items(AssistantSharedItem.Kind.photo, AssistantSharedItem.Kind.video),
                AssistantDetailTab.tasks => new(),
                _ => items(AssistantSharedItem.Kind.audio, AssistantSharedItem.Kind.document, AssistantSharedItem.Kind.link)
            };

        /// <summary>
        /// Schedules with no due date sort last because they use long.MaxValue; the rest run from
        /// earliest to latest due time.
        /// </summary>
        public List<Schedule> tasks() =>
            Observers.schedules.schedules.Where(schedule => schedule.raw.assistantId == assistantId && schedule.isTask)
                .OrderBy(schedule => schedule.raw.dueAt?.millis ?? long.MaxValue).ToList();

        public void delete(Schedule task) {
            var id = task.raw.id;
            // The local index changes only after the server confirms the delete; on failure the
            // task stays and only a log line is written.
            DaltaliaAPI.deleteSchedule(id, () => {
                Observers.schedules.index.Remove(id);
                Observers.schedules.onIndexLoaded();
            }, () => Log.print("AssistantDetailController::delete(task) failed"));
        }

        /// <summary>
        /// Each kind's list is already sorted, but lists from different kinds are concatenated, so
        /// the combined list is sorted again.
        /// </summary>
        private List<AssistantSharedItem> items(params AssistantSharedItem.Kind[] kinds) {
            var items = kinds.SelectMany(kind => sharedItems.GetValueOrDefault(kind) ?? new List<AssistantSharedItem>()).ToList();
            items.Sort(displayOrder);
            return items;
        }

        private void fetchMessages(int offset, int limit, int generation) =>
            DaltaliaAPI.fetchAssistantSharedMessages(assistantId, offset, limit, (page, serverRowCount) => {
                // Drops the page if a newer fresh load started while this request was in flight.
                if (loadGeneration != generation) return;
                process(page, SharedPageSource.remote, generation, () => {
                    if (loadGeneration != generation) return;
                    // Example: a fetch at offset 300 that returns 300 rows sets the next offset to
                    // 600 and keeps hasMore true; if it returns 120 rows, the offset becomes 420
                    // and hasMore becomes false.
                    nextFetchOffset = offset + serverRowCount;
                    hasMore = serverRowCount == limit;
                    hasLoadedSharedItems = true;
                    isLoading = false;
                    loadFailed = false;
                    vc?.reloadSharedItems();
                });
            }, () => {
                if (loadGeneration != generation) return;
                isLoading = false;
                loadFailed = true;
                vc?.reloadSharedItems();
            });

        /// <summary>
        /// Building items runs off the main queue; merging, the view refresh and completion run on
        /// the main queue, and the generation is checked again because a fresh load may have
        /// started during the build.
        /// </summary>
        private void process(List<DaltaliaAPI.AssistantSharedMessageRow> rows, SharedPageSource source, int generation, Action completion = null) =>
            Task.Run(() => {
                var result = AssistantSharedItemBuilder.build(rows);

                DispatchQueue.main.async(() => {
                    if (loadGeneration != generation) return;
                    merge(result, source);
                    vc?.reloadSharedItems();
                    completion?.Invoke();
                });
            });

        private List<AssistantSharedItem> bucket(AssistantSharedItem.Kind kind) {
            if (!sharedItems.TryGetValue(kind, out var rows)) sharedItems[kind] = rows = new List<AssistantSharedItem>();
            return rows;
        }

        /// <summary>
        /// Goes over every kind, not just those in the result, so a remote page can empty a bucket
        /// whose messages now produce no items of that kind.
        /// </summary>
        private void merge(AssistantSharedBuildResult result, SharedPageSource source) {
            foreach (AssistantSharedItem.Kind kind in Enum.GetValues(typeof(AssistantSharedItem.Kind))) {
                var mine = bucket(kind);
                var incoming = result.items.GetValueOrDefault(kind) ?? new List<AssistantSharedItem>();
                if (source == SharedPageSource.cache) {
                    var existingIds = mine.Select(item => item.id).ToHashSet();
                    mine.AddRange(incoming.Where(item =>
                        !processedRemoteMessageIds.Contains(item.messageId) && !existingIds.Contains(item.id)));
                } else {
                    // result.messageIds holds every row in the page, including rows the builder
                    // skipped, so a message that is now deleted, cancelled or hidden also loses
                    // the items built for it earlier.
                    mine.RemoveAll(item => result.messageIds.Contains(item.messageId));
                    mine.AddRange(incoming);
                }
                mine.Sort(displayOrder);
            }
            // Recorded only after all kinds are merged, so cache merges that come later filter out
            // these messages.
            if (source == SharedPageSource.remote) processedRemoteMessageIds.UnionWith(result.messageIds);
        }

        /// <summary>
        /// Newest createdAt first, and items without a date count as distant past, so they go last.
        /// Ties sort by message id, compared case-insensitively in descending order, and then by
        /// item id in ascending order, which keeps the order stable.
        /// </summary>
        private static int displayOrder(AssistantSharedItem left, AssistantSharedItem right) {
            Date leftDate = left.createdAt ?? Date.distantPast;
            Date rightDate = right.createdAt ?? Date.distantPast;
            if (leftDate != rightDate) return rightDate.CompareTo(leftDate);
            var messageComparison = string.CompareOrdinal(right.messageId.ToUpperInvariant(), left.messageId.ToUpperInvariant());
            return messageComparison == 0 ? string.CompareOrdinal(left.id, right.id) : messageComparison;
        }
    }

    /// <summary>
    /// Items from one build, grouped by kind, plus the ids of every row in the batch.
    /// </summary>
    internal sealed class AssistantSharedBuildResult {
        public readonly Dictionary<AssistantSharedItem.Kind, List<AssistantSharedItem>> items = new();
        public HashSet<string> messageIds = new();
        public void append(AssistantSharedItem item) {
            if (!items.TryGetValue(item.kind, out var rows)) items[item.kind] = rows = new List<AssistantSharedItem>();
            rows.Add(item);
        }
    }

    internal static class AssistantSharedItemBuilder {
        public static AssistantSharedBuildResult build(List<DaltaliaAPI.AssistantSharedMessageRow> rows) {
            // Every row id goes in here before any filtering; the remote merge relies on that to
            // clear stale items.
            var result = new AssistantSharedBuildResult { messageIds = rows.Select(row => row.id).ToHashSet() };
            foreach (var row in rows) {
                // Rows from exchanges or external sources, hidden interaction events, deleted
                // messages and cancelled or errored messages produce no items.
                if (row.exchange != null || row.external != null || Message.isHiddenInteractionEvent(row.role, row.message, row.replyToId != null, row.images, row.attachments, row.card, row.interaction) || row.deleted == true || row.status is "cancelled" or "error") continue;

                // These sets are created again for each row, so duplicates are removed only within
                // one message; the same URL in two messages gives two items with different ids.
                var seenMedia = new HashSet<string>();
                var seenLinks = new HashSet<string>();
                var queuedLinks = new HashSet<string>();
                var textLinks = new List<(Uri Url, string Title)>();

                foreach (string image in row.images ?? new List<string>()) addMedia(image, AssistantSharedItem.Kind.photo, result, row, seenMedia, seenLinks);
                foreach (string attachment in row.attachments ?? new List<string>()) addMedia(attachment, kind(attachment), result, row, seenMedia, seenLinks);

                var raw = row.message ?? "";
                // User messages can carry a reply quote (which may contain link text);
                // strip it before scanning for shareable assistant links.
                string text = row.role == "user" &&
                              Message.ReplyQuote.parse(raw) is ({ }, { } body) ? body : raw;

                // A cheap check on the text; the regex and link detection run only when it looks
                // as if a URL might be present. The domain regex runs only when the text contains
                // a dot.
                if (hasPotentialURL(text)) {
                    var rendered = new List<TextRange>();

                    // Markdown images always become media, because forcedImage makes embeddedKind
                    // fall back to photo. Their URL ranges are recorded so plain-link detection
                    // does not pick them up again.
                    foreach (Match match in markdownImageRegex.Matches(text)) {
                        var group = match.Groups[2];
                        var url = normalizedURL(group.Value);
                        if (url == null) continue;
                        rendered.Add(new TextRange(group.Index, group.Length));
                        addMedia(url.OriginalString, embeddedKind(url, forcedImage: true) ?? AssistantSharedItem.Kind.photo, result, row, seenMedia, seenLinks);
                    }

                    // The lookbehind keeps image syntax out of this pass. Links that point at
                    // media files become media items, and the rest are queued with the bracket
                    // text as their title.
                    foreach (Match match in markdownLinkRegex.Matches(text)) {
                        var group = match.Groups[2];
                        var url = normalizedURL(group.Value);
                        if (url == null || isSandboxDownload(url)) continue;
                        rendered.Add(new TextRange(group.Index, group.Length));
                        if (embeddedKind(url, forcedImage: false) is { } kind) addMedia(url.OriginalString, kind, result, row, seenMedia, seenLinks);
                        else queueTextLink(url, match.Groups[1].Value, ref textLinks, queuedLinks);
                    }

                    // Ranges are treated as half-open: an existing range at 10 with length 10 and
                    // a detected one at 15 overlap, since 10 < 25 and 15 < 20; one that starts at
                    // 20 does not, since 20 < 20 is false.
                    foreach ((TextRange range, string raw_url) in Message.detectedLinks(text)) {
                        // Skip links that overlap URLs already taken from Markdown.
                        if (rendered.Any(existing =>
                                existing.location < range.location + range.length &&
                                range.location < existing.location + existing.length)) continue;
                        var url = normalizedURL(raw_url);
                        if (url == null || isSandboxDownload(url)) continue;
                        if (embeddedKind(url, forcedImage: false) is { } kind) addMedia(url.OriginalString, kind, result, row, seenMedia, seenLinks);
                        else queueTextLink(url, text.Substring(range.location, range.length), ref textLinks, queuedLinks);
                    }
                }

                // Source links are added before the queued text links, so when both carry the same
                // URL, seenLinks keeps the source's title.
                foreach (var source in row.sources ?? new List<string>()) if (sourceLink(source) is (var title, var url)) addLink(url, title, result, row, seenMedia, seenLinks);
                foreach ((var url, var title) in textLinks) addLink(url, title, result, row, seenMedia, seenLinks);
            }
            return result;
        }

        private static readonly System.Text.RegularExpressions.Regex markdownImageRegex = new(@"!\[([^\]]*)\]\(([^)]+)\)");
        private static readonly System.Text.RegularExpressions.Regex markdownLinkRegex = new(@"(?<!!)\[([^\]]+)\]\(([^)]+)\)");
        /// <summary>
        /// Matches bare host names such as a dotted domain with a 2 to 24 letter ending and an
        /// optional path, so text without a scheme or www still passes the prefilter.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex domainHintRegex = new(@"(?i)\b(?:[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z]{2,24}(?:[/?:#][^\s]*)?");

        private static bool hasPotentialURL(string text) => text.Contains("://") || text.Contains("www.") || text.Contains("](") || text.Contains("mailto:") || text.Contains("tel:") || text.Contains("/media/sign") || (text.Contains('.') && domainHintRegex.IsMatch(text));

        private static Uri normalizedURL(string value) {
            var candidate = value.Trim(' ', '<', '>', '\n', '\r', '\t');
            if (candidate.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) return Uri.TryCreate("https://" + candidate, UriKind.Absolute, out var bareWeb) ? bareWeb : null;
            return candidate.Length > 0 && Uri.TryCreate(candidate, UriKind.RelativeOrAbsolute, out var uri) ? uri : null;
        }

        /// <summary>
        /// For relative URLs the path is cut at the first ? or #; for example, files/a.pdf?x=1
        /// gives files/a.pdf.
        /// </summary>
        private static string path(Uri url) => url.IsAbsoluteUri ? url.AbsolutePath : url.OriginalString.Split('?', '#')[0];

        private static AssistantSharedItem.Kind kind(string attachment) => AttachmentKindMitra.from(attachment) switch {
            AttachmentKind.image => AssistantSharedItem.Kind.photo, AttachmentKind.video => AssistantSharedItem.Kind.video,
            AttachmentKind.audio => AssistantSharedItem.Kind.audio, _ => AssistantSharedItem.Kind.document };
        /// <summary>
        /// Returns null for an ordinary web link that is not media, unless forcedImage is set, in
        /// which case anything unrecognized counts as a photo. Paths ending in /media/sign count as
        /// documents.
        /// </summary>
        private static AssistantSharedItem.Kind? embeddedKind(Uri url, bool forcedImage) {
            switch (AttachmentKindMitra.from(url.OriginalString)) {
                case AttachmentKind.image: return AssistantSharedItem.Kind.photo;
                case AttachmentKind.video: return AssistantSharedItem.Kind.video;
                case AttachmentKind.audio: return AssistantSharedItem.Kind.audio;
                case AttachmentKind.pdf:
                case AttachmentKind.document:
                case AttachmentKind.spreadsheet:
                case AttachmentKind.presentation:
                case AttachmentKind.archive:
                case AttachmentKind.text:
                    return AssistantSharedItem.Kind.document;
            }
            if (path(url).EndsWith("/media/sign", StringComparison.Ordinal)) return AssistantSharedItem.Kind.document;
            return forcedImage ? AssistantSharedItem.Kind.photo : (AssistantSharedItem.Kind?)null;
        }
        /// <summary>
        /// Only relative URLs can match, so an absolute URL whose path contains sandbox-downloads
        /// is still kept.
        /// </summary>
        private static bool isSandboxDownload(Uri url) => !url.IsAbsoluteUri && (path(url).StartsWith("sandbox-downloads", StringComparison.Ordinal) || url.OriginalString.StartsWith("sandbox-downloads", StringComparison.Ordinal));

        /// <summary>
        /// URLs whose path ends in /media/sign are keyed by Attachment.clipIdentity, not by their
        /// full text; addLink uses the same key to skip links that were already added as media.
        /// </summary>
        private static string mediaIdentity(Uri url) =>
            path(url).EndsWith("/media/sign", StringComparison.Ordinal) ? Attachment.clipIdentity(url.OriginalString) : url.OriginalString;

        private static AssistantSharedItem mediaItem(DaltaliaAPI.AssistantSharedMessageRow row, Uri url, AssistantSharedItem.Kind kind, string identity) {
            var filename = AttachmentKindMitra.filename(url.OriginalString);
            // When the URL has no file name, the title falls back to the localized kind label, or
            // to the host or the raw URL for any other kind.
            var title = filename.Length == 0 ? kind switch { AssistantSharedItem.Kind.photo => DaltaliaL10n.photo, AssistantSharedItem.Kind.video => DaltaliaL10n.video,
                AssistantSharedItem.Kind.audio => DaltaliaL10n.audio, AssistantSharedItem.Kind.document => DaltaliaL10n.document, _ => url.IsAbsoluteUri ? url.Host : url.OriginalString } : filename;
            // The item id joins the upper-cased message id, the kind and the identity, so it
            // matches across rebuilds of the same message; the cache merge uses this to skip items
            // it already has.
            return new(row.id.ToUpperInvariant() + ":" + kind + ":" + identity, row.id, kind, url, title, AttachmentKindMitra.extractExtension(url.OriginalString).ToUpperInvariant(), row.createdAt);
        }

        private static (string Title, Uri Url)? sourceLink(string rawSource) {
            var value = rawSource.Trim();
            if (value.LastIndexOf(" || ", StringComparison.Ordinal) is var separator and >= 0) {
                var url = normalizedURL(value.Substring(separator + 4));
                return url == null ? null : (value.Substring(0, separator), url);
            }
            var only = normalizedURL(value);
            return only == null ? null : ("", only);
        }

        private static void addMedia(string urlString, AssistantSharedItem.Kind kind, AssistantSharedBuildResult result, DaltaliaAPI.AssistantSharedMessageRow row, HashSet<string> seenMedia, HashSet<string> seenLinks) {
            var url = normalizedURL(urlString);
            if (url == null || isSandboxDownload(url)) return;
            var identity = mediaIdentity(url);
            if (!seenMedia.Add(identity)) return;
            result.append(mediaItem(row, url, kind, identity));
        }

        /// <summary>
        /// Keeps the first title seen for a URL; later duplicates in the same message are dropped.
        /// </summary>
        private static void queueTextLink(Uri url, string title, ref List<(Uri Url, string Title)> textLinks, HashSet<string> queuedLinks) {
            if (queuedLinks.Add(url.OriginalString)) textLinks.Add((url, title));
        }

        private static void addLink(Uri url, string title, AssistantSharedBuildResult result, DaltaliaAPI.AssistantSharedMessageRow row, HashSet<string> seenMedia, HashSet<string> seenLinks) {
            var identity = url.OriginalString;
            // Skips URLs already added as media in this message and repeated links. An empty
            // trimmed title falls back to the host, or to the raw URL for relative links.
            if (seenMedia.Contains(mediaIdentity(url)) || !seenLinks.Add(identity)) return;
            var cleanTitle = title.Trim();
            result.append(new(row.id.ToUpperInvariant() + ":link:" + identity, row.id, AssistantSharedItem.Kind.link, url, cleanTitle.Length == 0 ? (url.IsAbsoluteUri ? url.Host : identity) : cleanTitle, identity, row.createdAt));
        }
    }
}
