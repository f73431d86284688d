/*
 * Turns each page snapshot of an assistant's messages into ChatCommand batches for a ChatSpace by
 * diffing it against the previous snapshot. subscribe cancels the prior subscriptions, clears
 * tracking and starts a fresh scope. Each snapshot then flows through onMessages, which either
 * reloads the whole list or builds removals, prepends, thinking transitions, status pushes,
 * new-message pushes and header refreshes. remember stores ids, statuses, call ids and
 * fingerprints for the next diff, so it must run after all comparisons. Annotation updates are
 * forwarded separately as applyAnnotations commands.
 */
using Acheron;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IxvoTia;

public class ChatDispatch
{
	Scope scope = new();
	/// <summary>
	/// Starts in the far future, so the elapsed time before any subscribe is negative. subscribe
	/// stamps the current time, and for two seconds after that, non-history snapshots reload
	/// wholesale and onMessagesChanged is not called.
	/// </summary>
	Date threadSwitchedAt = Date.distantFuture;
	/// <summary>
	/// -1 means no page has been seen yet, so the first snapshot is never treated as a history
	/// page.
	/// </summary>
	int previousPage = -1;
	/// <summary>
	/// Ids already reported through onServerError, so each failed message alerts once until
	/// tracking resets.
	/// </summary>
	HashSet<long> alertedErrorIds = [];

	/// <summary>
	/// State of the last remembered message set. Each collection is keyed by message id, and
	/// remember rebuilds them together.
	/// </summary>
	HashSet<long> knownIds = [];
	HashSet<long> knownCollaborationIds = [];
	Dictionary<long, string> knownStatuses = [];
	Dictionary<long, string> knownCallIds = [];
	Dictionary<long, string> knownCardInteractions = [];
	ChatSpace? chatSpace;

	/// <summary>
	/// Id of the message currently shown as thinking, plus the fingerprint last sent for it. A
	/// think command is emitted only when its summary or fleet data changes.
	/// </summary>
	long? thinkingMessageId;
	string? lastThinkingFingerprint;

	/// <summary>
	/// previousCount and previousFirstId let computePrependPrefix detect older rows added at the
	/// top.
	/// </summary>
	int previousCount;
	long? previousFirstId;

	public void subscribe(string assistantId, ChatSpace chatSpace)
	{
		this.chatSpace = chatSpace;
		threadSwitchedAt = new();
		resetTracking();
		// The old scope is cancelled before a new one is made, so sinks from the previous thread
		// stop delivering into the reset state.
		scope.cancel();
		scope = new();
		Observers.messages.subscribeToPages(assistantId).sink(scope, snapshot =>
		{
			onMessages(snapshot.page, snapshot.totalPages, assistantId);
		});

		Observers.messageAnnotations.updates.sink(scope, messageId =>
		{
			this.chatSpace?.apply([ChatCommand.applyAnnotations(messageId)]);
		});
	}

	public void tearDown()
	{
		scope.cancel();
		resetTracking();
	}

	void resetTracking()
	{
		thinkingMessageId = null;
		lastThinkingFingerprint = null;
		previousPage = -1;
		previousCount = 0;
		previousFirstId = null;
		knownIds = [];
		knownCollaborationIds = [];
		knownStatuses = [];
		knownCallIds = [];
		knownCardInteractions = [];
		alertedErrorIds = [];
	}

	void onMessages(List<Message> rawMessages, int page, string assistantId)
	{
		if (this.chatSpace is not { } chatSpace)
			return;

		// Read before any command is applied, so onMessagesChanged learns the scroll position from
		// before this update.
		var wasAtBottom = chatSpace.isAtBottom;
		// The welcome state counts as empty only when both the snapshot and the remembered set
		// have no messages.
		var messageSetEmpty = rawMessages.Count == 0 && knownIds.Count == 0;
		chatSpace.onWelcomeStateChange?.Invoke(messageSetEmpty, null);

		// Empty completed messages are dropped from the snapshot. Only those already known need a
		// cancelThinking to remove them; unseen ones simply never appear.
		List<long> emptyCompletedAssistantIds = [];
		foreach (var message in rawMessages)
		{
			if (isEmptyCompletedAssistant(message) && message.id is { } id && knownIds.Contains(id))
				emptyCompletedAssistantIds.Add(id);
		}

		var snapshot = rawMessages.Where(message => !isEmptyCompletedAssistant(message)).ToList();
		HashSet<long> snapshotCollaborationIds = [.. snapshot.Where(message => message.collaboration != null).Select(message => message.id).OfType<long>()];
		// A page number larger than last time marks a batch of older history rather than a live
		// update.
		var isHistoryPage = previousPage >= 0 && page > previousPage;
		previousPage = page;

		// Right after a thread switch, or when the prior set held no synced messages, the list is
		// loaded whole and no diff is run.
		if (!isHistoryPage && (previousCount == 0 || new Date().timeIntervalSince(threadSwitchedAt) <= 2))
		{
			chatSpace.apply([ChatCommand.load(snapshot)]);
			remember(snapshot, snapshotCollaborationIds);
			refreshThinkingState(snapshot);
			return;
		}

		// Collaboration messages that vanished from the snapshot are removed first.
		var commands = knownCollaborationIds.Except(snapshotCollaborationIds)
			.Select(ChatCommand.removeCollaboration)
			.ToList();

		var prefix = computePrependPrefix(snapshot, isHistoryPage);
		var prefixIds = prefix.Select(message => message.id).OfType<long>().ToHashSet();
		if (prefix.Count > 0)
			commands.Add(ChatCommand.prepend(prefix));

		// Kept so the later loops leave that message to this block, even after thinkingMessageId
		// is cleared.
		var previousThinkingId = thinkingMessageId;
		if (thinkingMessageId is { } prevId)
		{
			if (emptyCompletedAssistantIds.Contains(prevId))
			{
				commands.Add(ChatCommand.cancelThinking(prevId));
				thinkingMessageId = null;
				lastThinkingFingerprint = null;
			}
			else if (snapshot.FirstOrDefault(candidate => candidate.id == prevId) is { } message)
			{
				// A cancelled or error status ends thinking by pushing the final message; any
				// other non-thinking state ends it with endThinking.
				if (isHiddenTerminalStatus(message.status))
				{
					if (message.status == "error")
						emitServerError(message);
					commands.Add(ChatCommand.push(message));
					thinkingMessageId = null;
					lastThinkingFingerprint = null;
				}
				else if (isThinking(message))
				{
					var fp = thinkingFingerprint(message);
					if (fp != lastThinkingFingerprint)
					{
						commands.Add(ChatCommand.think(message));
						lastThinkingFingerprint = fp;
					}
				}
				else
				{
					commands.Add(ChatCommand.endThinking(message));
					thinkingMessageId = null;
					lastThinkingFingerprint = null;
				}
			}
		}

		foreach (var id in emptyCompletedAssistantIds)
		{
			if (id != previousThinkingId)
				commands.Add(ChatCommand.cancelThinking(id));
		}

		// Status transitions for known messages: reaching completed, or newly reaching cancelled
		// or error, pushes the message again.
		foreach (var message in snapshot)
		{
			if (message.id is not { } id)
				continue;
			if (!knownStatuses.TryGetValue(id, out var status))
				continue;
			if (id == previousThinkingId)
				continue;

			var newStatus = message.status ?? "";

			if (status != "completed" && newStatus == "completed")
			{
				commands.Add(ChatCommand.push(message));
			}
			else if (!isHiddenTerminalStatus(status) && isHiddenTerminalStatus(newStatus))
			{
				commands.Add(ChatCommand.push(message));
				if (newStatus == "error")
					emitServerError(message);
			}
		}

		var currentIds = snapshot.Select(message => message.id).OfType<long>().ToHashSet();
		// Prefix ids are excluded because the prepend command already places them.
		var newIds = currentIds.Except(knownIds).Except(prefixIds).ToHashSet();
		if (newIds.Count > 0)
		{
			foreach (var message in snapshot.Where(message => message.id is { } messageId && newIds.Contains(messageId)))
			{
				if (message.status == "error")
					emitServerError(message);
				// A new message that is still thinking becomes the tracked thinking message; when
				// there are several, the last one wins.
				if (isThinking(message))
				{
					commands.Add(ChatCommand.startThinking(message));
					thinkingMessageId = message.id;
					lastThinkingFingerprint = thinkingFingerprint(message);
				}
				else
				{
					commands.Add(ChatCommand.push(message));
				}
			}
		}

		var pushedByInteraction = new HashSet<long>();
		foreach (var message in snapshot)
		{
			if (message.id is not { } id)
				continue;
			if (!knownIds.Contains(id) || newIds.Contains(id) || prefixIds.Contains(id))
				continue;
			if (id == previousThinkingId)
				continue;

			// Messages whose status changed are left to the status loop. Only messages with an
			// unchanged status are checked for card, interaction, fleet or collaboration changes.
			if (knownStatuses.GetValueOrDefault(id) != (message.status ?? ""))
				continue;
			var newInteractionFingerprint = cardInteractionFingerprint(message);
			if (knownCardInteractions.GetValueOrDefault(id) != newInteractionFingerprint)
			{
				commands.Add(ChatCommand.push(message));
				pushedByInteraction.Add(id);
			}
		}

		foreach (var message in snapshot)
		{
			if (message.id is not { } id)
				continue;
			if (!knownIds.Contains(id) || newIds.Contains(id) || prefixIds.Contains(id))
				continue;
			// Skipped when the interaction loop already pushed it in this batch.
			if (pushedByInteraction.Contains(id))
				continue;
			if (id == previousThinkingId)
				continue;

			if ((knownCallIds.GetValueOrDefault(id) ?? "") != (message.call_id ?? ""))
				commands.Add(ChatCommand.refreshCallHeader(message));
		}

		// Remembered only after all comparisons, because they read the previous knownIds and
		// knownStatuses.
		remember(snapshot, snapshotCollaborationIds);

		if (commands.Count > 0)
		{
			chatSpace.apply(commands);
			// Annotation runs after apply and uses the messages carried by Push and EndThinking
			// commands.
			annotateCompletedAssistantMessages(commands, snapshot);
		}

		// Suppressed for two seconds after a thread switch.
		if (new Date().timeIntervalSince(threadSwitchedAt) > 2)
			chatSpace.onMessagesChanged?.Invoke(wasAtBottom);
	}

	void remember(List<Message> messages, HashSet<long> collaborationIds)
	{
		knownIds = [.. messages.Select(message => message.id).OfType<long>()];
		knownCollaborationIds = collaborationIds;
		knownStatuses = [];
		knownCallIds = [];
		knownCardInteractions = [];
		foreach (var message in messages)
		{
			if (message.id is not { } id)
				continue;
			knownStatuses[id] = message.status ?? "";
			knownCallIds[id] = message.call_id ?? "";
			knownCardInteractions[id] = cardInteractionFingerprint(message);
		}
		// Pending sends are not counted: a thread holding only those loads the server's first rows
		// whole, rather than prepending them before the pending twin they replace.
		previousCount = messages.Count(message => !message.syncPending);
		previousFirstId = messages.FirstOrDefault()?.id;
	}

	void refreshThinkingState(List<Message> messages)
	{
		// On a full load, the last thinking message in the list becomes the tracked one.
		if (messages.LastOrDefault(isThinking) is { } thinking)
		{
			thinkingMessageId = thinking.id;
			lastThinkingFingerprint = thinkingFingerprint(thinking);
		}
		else
		{
			thinkingMessageId = null;
			lastThinkingFingerprint = null;
		}
	}

	/// <summary>
	/// Example: the previous first id is 10 with 5 messages, and a new list [7, 8, 9, 10, ...] has
	/// 8 messages. That gives idx 3 and a prefix of [7, 8, 9]. With no previous first id, or when
	/// that id is gone from the list, the whole list is returned. An unchanged first id or no
	/// growth returns nothing.
	/// </summary>
	List<Message> computePrependPrefix(List<Message> messages, bool isHistoryPage)
	{
		if (isHistoryPage)
		{
			// For a history page, every id not already known is part of the prefix, wherever it
			// sits in the list.
			return messages.Where(message => message.id is { } messageId && !knownIds.Contains(messageId)).ToList();
		}

		var firstIdChanged = messages.FirstOrDefault()?.id != previousFirstId;
		if (!firstIdChanged || messages.Count <= previousCount)
			return [];

		if (previousFirstId is not { } firstId)
			return messages;

		var idx = messages.FindIndex(message => message.id == firstId);
		if (idx < 0)
			return messages;

		return messages.Take(idx).ToList();
	}

	static bool isThinking(Message message) => !message.isUser && !message.isExchange && !message.isExternal
		&& message.status != "completed" && !isHiddenTerminalStatus(message.status);

	static bool isHiddenTerminalStatus(string? status) => status == "cancelled" || status == "error";

	/// <summary>
	/// The separator character keeps the summary and fleet parts from running together; a null
	/// summary concatenates as an empty string.
	/// </summary>
	static string thinkingFingerprint(Message message) => (message.parseReasoningSummary()?.summary) + "\u001D" + message.fleetFingerprint;

	static string cardInteractionFingerprint(Message message) => $"{message.cardFingerprint}\u001C{message.interactionFingerprint}\u001C{message.fleetFingerprint}\u001C{message.collaborationFingerprint}";

	static void annotateCompletedAssistantMessages(List<ChatCommand> commands, List<Message> messages)
	{
		foreach (var command in commands)
		{
			if (command is not ChatCommand.Push and not ChatCommand.EndThinking)
				continue;

			var message = command switch
			{
				ChatCommand.Push push => push.message,
				ChatCommand.EndThinking stopped => stopped.message,
				_ => null
			};
			if (message == null)
				continue;

			// Up to 50 messages before this one serve as context. If it is absent from the list,
			// the last 50 other messages are used instead.
			var index = messages.FindIndex(candidate => candidate.raw.id == message.raw.id);
			var preceding = index >= 0
				? messages.Take(index).TakeLast(50).ToList()
				: messages.Where(candidate => candidate.raw.id != message.raw.id).TakeLast(50).ToList();
			Observers.messageAnnotations.annotate(message, preceding);
		}
	}

	void emitServerError(Message message)
	{
		// HashSet.Add returns false for a repeated id, so duplicate errors return early; messages
		// without an id never alert.
		if (message.id is not { } id || !alertedErrorIds.Add(id))
			return;
		chatSpace?.onServerError?.Invoke();
	}

	/// <summary>
	/// True for a completed non-user, non-collaboration message with no text left after stripping
	/// media markdown, no reasoning summary, attachments, images or card content, and no embedded
	/// audio or video.
	/// </summary>
	static bool isEmptyCompletedAssistant(Message message)
	{
		if (message.isUser || message.collaboration != null)
			return false;
		if (message.status != "completed")
			return false;
		if (Message.stripMediaMarkdown(message.message).Length > 0)
			return false;
		if (message.parseReasoningSummary()?.summary != null)
			return false;
		if ((message.attachments?.Count ?? 0) > 0)
			return false;
		if ((message.images?.Count ?? 0) > 0)
			return false;
		if (message.renderableCardContent != null)
			return false;
		var (audios, videos) = Message.extractEmbeddedMediaURLs(message.message);
		return audios.Count == 0 && videos.Count == 0;
	}
}
