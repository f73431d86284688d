using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
	/// <summary>
	/// Messages per assistant thread: the pages fetched so far, rows from the delta, optimistic
	/// (pending) sends, collaborations, held tapbacks and the server's thread stats. Everything is
	/// touched on the main queue.
	/// </summary>
	public class MessagesObserver : Observer<Message>
	{
		/// <summary>
		/// One published state of a thread: its visible messages, oldest first, and how many pages
		/// have been fetched (a higher count than before means older history arrived).
		/// </summary>
		public sealed record PageSnapshot(List<Message> page, int totalPages);

		/// <summary>
		/// The server's counts for a thread. Times are whole seconds since 1970.
		/// </summary>
		public sealed record ThreadStats(int messageCount, long? firstCreatedAt, long? lastCreatedAt, long? lastUpdatedAt, int unreadCount);

		/// <summary>
		/// Sent whenever any thread's stats or latest message change, so lists sorted by activity
		/// or showing unread dots can refresh.
		/// </summary>
		public readonly PassthroughSubject<ValueTuple> threadStatsChanged = new();

		sealed class Thread
		{
			public readonly Dictionary<string, Message> messages = new();
			public int pagesLoaded;
			public bool hasMore = true;
			public bool fetching;
			public bool statsLoading;
			public ThreadStats? stats;
			public List<AssistantCollaboration>? collaborations;
			public Published<PageSnapshot>? pages;
			public Published<List<Message>>? list;
			public Published<List<AssistantCollaboration>>? collaborationsFlow;
			public List<Message>? sorted;
		}

		readonly Dictionary<string, Thread> threads = new();
		/// <summary>
		/// Tapbacks shown before the server stored them, by message id. While one is held, rows of
		/// that message from the server keep the held rating; the last one is applied on release.
		/// </summary>
		readonly Dictionary<long, Message> heldTapbacks = new();
		readonly Dictionary<long, Message> deferredWhileHeld = new();
		static long nextPendingId = -1;

		static string key(string assistantId) => assistantId.ToLowerInvariant();

		Thread thread(string assistantId)
		{
			if (!threads.TryGetValue(key(assistantId), out var thread))
				threads[key(assistantId)] = thread = new Thread();
			return thread;
		}

		// MARK: - Loading

		/// <summary>
		/// Loads the first page of the current assistant's thread, if one is set; the other threads
		/// load when they are opened.
		/// </summary>
		public override void initialLoad(Action<List<Message>> complete)
		{
			if (Daltalia.currentAssistantId is not { } assistantId)
			{
				complete([]);
				return;
			}
			var thread = this.thread(assistantId);
			thread.fetching = true;
			DaltaliaAPI.fetchMessages(assistantId, 0, (rows, serverCount) =>
			{
				thread.fetching = false;
				thread.pagesLoaded = Math.Max(thread.pagesLoaded, 1);
				thread.hasMore = serverCount >= DaltaliaAPI.messagePageSize;
				complete(rows.Select(raw => new Message(raw)).ToList());
			}, () =>
			{
				thread.fetching = false;
				complete([]);
			});
		}

		/// <summary>
		/// Fetches a thread's newest page again; a fetch already running for it is not repeated.
		/// </summary>
		public void fetchFirstPage(string assistantId)
		{
			var thread = this.thread(assistantId);
			if (thread.fetching) return;
			thread.fetching = true;
			DaltaliaAPI.fetchMessages(assistantId, 0, (rows, serverCount) =>
			{
				thread.fetching = false;
				if (thread.pagesLoaded == 0) thread.hasMore = serverCount >= DaltaliaAPI.messagePageSize;
				thread.pagesLoaded = Math.Max(thread.pagesLoaded, 1);
				load(rows.Select(raw => new Message(raw)).ToList(), forcePublish: assistantId);
			}, () => thread.fetching = false);
		}

		/// <summary>
		/// Fetches the next older page. Returns false, and never calls completion, when there is
		/// nothing more or a fetch is already running.
		/// </summary>
		public bool fetchMore(string assistantId, Action completion)
		{
			var thread = this.thread(assistantId);
			if (!thread.hasMore || thread.fetching) return false;
			thread.fetching = true;
			var pageNo = thread.pagesLoaded;
			DaltaliaAPI.fetchMessages(assistantId, pageNo, (rows, serverCount) =>
			{
				thread.fetching = false;
				thread.hasMore = serverCount >= DaltaliaAPI.messagePageSize;
				thread.pagesLoaded = Math.Max(thread.pagesLoaded, pageNo + 1);
				load(rows.Select(raw => new Message(raw)).ToList(), forcePublish: assistantId);
				completion();
			}, () =>
			{
				// The page count stays, so the next call retries the same page.
				thread.fetching = false;
				completion();
			});
			return true;
		}

		public bool hasMore(string assistantId) => thread(assistantId).hasMore;

		public bool isFetchingMore(string assistantId) => thread(assistantId).fetching;

		public override void loadObserveds(List<Message> observeds) => load(observeds, null);

		void load(List<Message> observeds, string? forcePublish)
		{
			var touched = new HashSet<string>();
			var exchanges = new HashSet<string>();
			var previewsChanged = false;
			if (forcePublish != null) touched.Add(key(forcePublish));
			foreach (var incoming in observeds)
			{
				var threadKey = key(incoming.raw.assistantId);
				var thread = this.thread(threadKey);
				incoming.assistantId = incoming.raw.assistantId;
				thread.messages.TryGetValue(incoming.iden, out var existing);
				// An older copy never replaces a newer one.
				if (existing != null && !existing.syncPending && incoming.updatedAt < existing.updatedAt) continue;
				var stored = incoming;
				if (incoming.id is { } messageId && heldTapbacks.TryGetValue(messageId, out var held))
				{
					// The server's copy waits until the tapback is released; the shown copy keeps
					// the held rating.
					deferredWhileHeld[messageId] = incoming;
					stored = withRating(incoming, held.raw.body.rating);
				}
				if (!incoming.syncPending) removePendingTwin(thread, incoming);
				var isNew = existing == null;
				thread.messages[incoming.iden] = stored;
				index[incoming.iden] = stored;
				thread.sorted = null;
				touched.Add(threadKey);
				if (incoming.isExchange) exchanges.Add(threadKey);
				if (isNew && !incoming.syncPending) countNew(thread, stored);
				// The assistant's preview line follows its newest showable message.
				if (!incoming.syncPending && incoming.showsInPreview
					&& Observers.assistants.assistant(incoming.raw.assistantId) is { } assistant
					&& (assistant.lastMessageAt is not { } previewAt || incoming.raw.createdAt >= previewAt))
				{
					assistant.lastMessage = incoming.message;
					assistant.lastMessageAt = incoming.raw.createdAt;
					previewsChanged = true;
				}
			}
			if (previewsChanged) Observers.assistants.onIndexLoaded();
			foreach (var threadKey in touched) publish(threadKey);
			// Collaborations are rebuilt from all their rows, so a new exchange row refreshes them
			// for threads someone is watching.
			foreach (var threadKey in exchanges)
				if (threads[threadKey].collaborationsFlow != null || threads[threadKey].pages != null) refreshCollaborations(threadKey);
			if (touched.Count > 0) threadStatsChanged.send();
		}

		/// <summary>
		/// A message the server delivered replaces the oldest pending send it echoes.
		/// </summary>
		static void removePendingTwin(Thread thread, Message incoming)
		{
			var twin = thread.messages.Values
				.Where(message => message.syncPending && message.isPendingTwin(incoming))
				.OrderBy(message => message.clientCreatedAtMs ?? long.MaxValue)
				.FirstOrDefault();
			if (twin != null) thread.messages.Remove(twin.iden);
		}

		/// <summary>
		/// Keeps fetched stats current as new rows arrive, until the next fetch replaces them.
		/// </summary>
		void countNew(Thread thread, Message message)
		{
			if (thread.stats is not { } stats || message.raw.deleted) return;
			var created = (long)message.raw.createdAt.timeIntervalSince1970;
			var readAt = Observers.assistants.assistant(message.raw.assistantId)?.lastReadAt ?? Date.distantPast;
			var unread = message.countsForUnread && message.raw.createdAt > readAt ? 1 : 0;
			thread.stats = stats with
			{
				messageCount = stats.messageCount + 1,
				lastCreatedAt = Math.Max(stats.lastCreatedAt ?? created, created),
				unreadCount = stats.unreadCount + unread,
			};
		}

		// MARK: - Reading

		List<Message> sorted(Thread thread) => thread.sorted ??= thread.messages.Values
			.Where(message => !message.raw.deleted)
			.OrderBy(message => message, Comparer<Message>.Create(Message.ascending))
			.ToList();

		/// <summary>
		/// The visible thread, oldest first: hidden interactions, exchange rows and external rows
		/// are left out, and each collaboration shows as one projected row.
		/// </summary>
		List<Message> visible(Thread thread)
		{
			var all = sorted(thread);
			var rows = all.Where(message => !message.isHiddenFromThread).ToList();
			if (thread.collaborations is { } collaborations)
				rows.AddRange(collaborations.Select(collaboration => collaboration.messageProjection(all)));
			rows.Sort(Message.ascending);
			return rows;
		}

		void publish(string threadKey)
		{
			var thread = this.thread(threadKey);
			if (thread.pages == null && thread.list == null) return;
			var rows = visible(thread);
			if (thread.pages != null) thread.pages.value = new PageSnapshot(rows, thread.pagesLoaded);
			if (thread.list != null) thread.list.value = rows;
		}

		/// <summary>
		/// Every stored message of a thread, pending sends included, newest first.
		/// </summary>
		public List<Message> trailing(string assistantId)
		{
			var all = sorted(thread(assistantId));
			return Enumerable.Reverse(all).ToList();
		}

		/// <summary>
		/// The thread's visible messages, published on every change. The first subscriber of a
		/// thread that was never fetched starts its first page.
		/// </summary>
		public Publisher<List<Message>> subscribeTo(string assistantId)
		{
			var thread = this.thread(assistantId);
			thread.list ??= new Published<List<Message>>(visible(thread));
			if (thread.pagesLoaded == 0) fetchFirstPage(assistantId);
			return thread.list;
		}

		/// <summary>
		/// Like subscribeTo, with the number of pages fetched; also keeps the thread's
		/// collaborations current.
		/// </summary>
		public Publisher<PageSnapshot> subscribeToPages(string assistantId)
		{
			var thread = this.thread(assistantId);
			thread.pages ??= new Published<PageSnapshot>(new PageSnapshot(visible(thread), thread.pagesLoaded));
			if (thread.pagesLoaded == 0) fetchFirstPage(assistantId);
			if (thread.collaborations == null) refreshCollaborations(assistantId);
			return thread.pages;
		}

		// MARK: - Collaborations

		public Publisher<List<AssistantCollaboration>> subscribeToCollaborations(string assistantId)
		{
			var thread = this.thread(assistantId);
			thread.collaborationsFlow ??= new Published<List<AssistantCollaboration>>(thread.collaborations ?? []);
			refreshCollaborations(assistantId);
			return thread.collaborationsFlow;
		}

		/// <summary>
		/// Fetches every exchange this assistant took part in and groups them, seen from its side.
		/// </summary>
		public void refreshCollaborations(string assistantId)
		{
			var threadKey = key(assistantId);
			var generation = Observers.generation;
			DaltaliaAPI.fetchAssistantCollaborations(assistantId, rows =>
			{
				if (generation != Observers.generation) return;
				var thread = this.thread(threadKey);
				thread.collaborations = AssistantCollaboration.group(rows, null, id => Observers.assistants.assistant(id)?.name)
					.Select(collaboration => collaboration.viewed(threadKey))
					.ToList();
				if (thread.collaborationsFlow != null) thread.collaborationsFlow.value = thread.collaborations;
				publish(threadKey);
			}, () => Log.print("MessagesObserver: collaborations for " + assistantId + " failed"));
		}

		// MARK: - Pending sends

		/// <summary>
		/// Shows a message the user is sending before the server has it. Returns the pending row's
		/// id, which removePending and the chat's cancelPending take. The server's echo replaces it.
		/// imagePixelDimensions describes the images but is not kept: the images are measured when
		/// they load.
		/// </summary>
		public long addPending(
			string assistantId,
			string message,
			List<string>? images = null,
			List<string>? attachments = null,
			List<ImagePixelSize>? imagePixelDimensions = null,
			long? createdAt = null,
			MessageInteraction? interaction = null,
			long? replyToId = null)
		{
			var pendingId = nextPendingId--;
			var now = new Date();
			var sentAt = createdAt is { } seconds ? new Date(seconds) : now;
			var raw = new MessageStruct
			{
				id = StringAcheron.uuid(),
				userId = Observers.user.userId,
				assistantId = assistantId,
				role = "user",
				message = message,
				deleted = false,
				body = new MessageBody { images = images, attachments = attachments, interaction = interaction },
				createdAt = sentAt,
				updatedAt = sentAt,
			};
			var pending = new Message(raw)
			{
				syncPending = true,
				overrideId = pendingId,
				overrideReplyToId = replyToId,
				assistantId = assistantId,
				clientCreatedAtMs = now.millis,
				clientArrivalSeq = Message.nextArrivalSeq(),
			};
			var thread = this.thread(assistantId);
			thread.messages[pending.iden] = pending;
			thread.sorted = null;
			publish(key(assistantId));
			return pendingId;
		}

		public void removePending(string assistantId, long pendingId)
		{
			var thread = this.thread(assistantId);
			if (!thread.messages.Remove(pendingId.ToString(System.Globalization.CultureInfo.InvariantCulture))) return;
			thread.sorted = null;
			publish(key(assistantId));
		}

		// MARK: - Tapbacks

		static Message withRating(Message message, string? rating)
		{
			var copy = new Message(message.raw with { body = message.raw.body with { rating = rating } })
			{
				syncPending = message.syncPending,
				collaboration = message.collaboration,
				collaborationSortDate = message.collaborationSortDate,
				clientCreatedAtMs = message.clientCreatedAtMs,
				clientArrivalSeq = message.clientArrivalSeq,
				assistantId = message.assistantId ?? message.raw.assistantId,
				overrideId = message.overrideId,
				overrideReplyToId = message.overrideReplyToId,
			};
			return copy;
		}

		/// <summary>
		/// Shows a tapback at once and holds it against server rows until releaseTapback. Returns
		/// the updated message, or null when the message is not in its thread.
		/// </summary>
		public Message? setTapback(Tapback? tapback, Message message)
		{
			if (message.id is not { } messageId) return null;
			var thread = this.thread(message.raw.assistantId);
			if (!thread.messages.TryGetValue(message.iden, out var stored)) return null;
			var updated = withRating(stored, tapback?.rawValue);
			heldTapbacks[messageId] = updated;
			thread.messages[updated.iden] = updated;
			index[updated.iden] = updated;
			thread.sorted = null;
			return updated;
		}

		/// <summary>
		/// Ends the hold; a server row that arrived meanwhile is applied now.
		/// </summary>
		public void releaseTapback(long messageId)
		{
			if (!heldTapbacks.Remove(messageId)) return;
			if (deferredWhileHeld.Remove(messageId, out var deferred)) load([deferred], null);
		}

		// MARK: - Vault cards

		static bool isOpenVaultCard(Message message, out MessageCard card)
		{
			card = message.card;
			return card is { kind: "vault", id: { } cardId } && !Message.dismissedVaultCards.Contains(cardId) && !message.raw.deleted;
		}

		/// <summary>
		/// Hides a vault card once its entry is saved; the card's thread is published again.
		/// </summary>
		public void hideVaultCard(string cardId, string assistantId)
		{
			Message.dismissedVaultCards.Add(cardId);
			var thread = this.thread(assistantId);
			foreach (var message in thread.messages.Values.Where(message => message.card?.id == cardId))
				message.invalidateChatItemsCache();
			thread.sorted = null;
			publish(key(assistantId));
		}

		/// <summary>
		/// The open login cards (action vault_login|name|sign-in host) asking for the vault entry
		/// of this name, in any thread, whose site (the Host field, when given) is the entry's.
		/// </summary>
		public List<(string assistantId, string cardId, string siteName, string label, string? signIn)> openVaultLoginCards(string name, string origin)
		{
			var found = new List<(string, string, string, string, string?)>();
			foreach (var thread in threads.Values)
			{
				foreach (var message in thread.messages.Values)
				{
					if (!isOpenVaultCard(message, out var card)) continue;
					var parts = (card.actions?.FirstOrDefault()?.id ?? "").Split('|');
					if (parts[0] != "vault_login" || parts.Length < 2 || parts[1] != name) continue;
					var host = card.fields?.FirstOrDefault(field => field.label == "Host")?.value;
					if (!string.IsNullOrEmpty(host) && !VaultSites.sameSite(host, origin)) continue;
					var signIn = parts.Length >= 3 && parts[2].Length > 0 ? Uri.UnescapeDataString(parts[2]) : null;
					found.Add((message.raw.assistantId, card.id!, name, card.title ?? name, signIn));
				}
			}
			return found;
		}

		/// <summary>
		/// What a vault card asks to be filled in: the labels of its fields, less the Host and
		/// Signs in lines that only describe the site.
		/// </summary>
		public List<string> vaultCardFields(string cardId, string assistantId)
		{
			var card = thread(assistantId).messages.Values.Select(message => message.card).FirstOrDefault(card => card?.id == cardId);
			return card?.fields?
				.Select(field => field.label)
				.Where(label => !string.IsNullOrEmpty(label) && label != "Host" && label != "Signs in")
				.ToList() ?? [];
		}

		// MARK: - Stats

		/// <summary>
		/// The thread's stats when known. The first ask starts a fetch whose answer is announced
		/// through threadStatsChanged.
		/// </summary>
		public ThreadStats? stats(string assistantId)
		{
			var thread = this.thread(assistantId);
			if (thread.stats == null && !thread.statsLoading) refreshStats(assistantId);
			return thread.stats;
		}

		public void refreshStats(string assistantId)
		{
			var thread = this.thread(assistantId);
			thread.statsLoading = true;
			var generation = Observers.generation;
			var unreadAfter = Observers.assistants.assistant(assistantId)?.lastReadAt ?? Date.distantPast;
			DaltaliaAPI.fetchAssistantStats(assistantId, unreadAfter, (count, first, last, lastUpdated, unread) =>
			{
				if (generation != Observers.generation) return;
				thread.statsLoading = false;
				thread.stats = new ThreadStats(count, first, last, lastUpdated, unread);
				threadStatsChanged.send();
			});
		}

		/// <summary>
		/// The thread was read: its unread count is zero until new rows arrive.
		/// </summary>
		public void clearUnread(string assistantId)
		{
			var thread = this.thread(assistantId);
			if (thread.stats is not { unreadCount: > 0 } stats) return;
			thread.stats = stats with { unreadCount = 0 };
			threadStatsChanged.send();
		}
	}
}
