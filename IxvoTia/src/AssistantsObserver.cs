using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia
{
	/// <summary>
	/// The user's assistants (chat threads): the visible list, the archived list, the receptionist,
	/// unread state and the organising writes (archive, hide, mark unread, memory, model).
	/// Local state changes first and the server write follows; a failed write fetches the
	/// assistant again so the list shows what the server holds.
	/// </summary>
	public class AssistantsObserver : Observer<Assistant>
	{
		public readonly Published<List<Assistant>> assistantsFlow = new([]);
		public readonly Published<List<Assistant>> archivedAssistantsFlow = new([]);
		/// <summary>
		/// Assistants whose memory is being edited by instruction right now.
		/// </summary>
		public readonly Published<HashSet<string>> memoryUpdatingAssistantIdsFlow = new([]);

		/// <summary>
		/// Neither deleted nor archived, oldest first. The archived list is newest-changed first;
		/// screens order either by activity themselves.
		/// </summary>
		public List<Assistant> assistants {
			get => assistantsFlow.value;
			private set => assistantsFlow.value = value;
		}

		public List<Assistant> archivedAssistants {
			get => archivedAssistantsFlow.value;
			private set => archivedAssistantsFlow.value = value;
		}

		// MARK: - Lookup

		public Assistant? assistant(string id) =>
			id == null ? null : index.GetValueOrDefault(id) ?? index.Values.FirstOrDefault(assistant => string.Equals(assistant.id, id, StringComparison.OrdinalIgnoreCase));

		/// <summary>
		/// The assistant that answers incoming calls: the user's chosen one while it is in the
		/// list, else the oldest assistant; null before any assistant exists.
		/// </summary>
		public Assistant? receptionist {
			get {
				if (Observers.user.user?.raw.receptionistAssistantId is { } chosen
					&& assistants.FirstOrDefault(assistant => string.Equals(assistant.id, chosen, StringComparison.OrdinalIgnoreCase)) is { } found)
					return found;
				return assistants.FirstOrDefault();
			}
		}

		public string? receptionistId => receptionist?.id;

		// MARK: - Loading

		public override void initialLoad(Action<List<Assistant>> complete)
		{
			DaltaliaAPI.fetchAssistants(0, complete);
			// Archived assistants come in on their own, independent of the first page.
			DaltaliaAPI.fetchArchivedAssistants(archived => publish(archived));
		}

		/// <summary>
		/// Keeps the device-only preview (last message and its time) when a server row replaces an
		/// assistant, and never lets an older row replace a newer one.
		/// </summary>
		public override void loadObserveds(List<Assistant> observeds)
		{
			var accepted = new List<Assistant>();
			foreach (var incoming in observeds)
			{
				if (index.GetValueOrDefault(incoming.iden) is { } existing)
				{
					if (incoming.updatedAt < existing.updatedAt) continue;
					incoming.lastMessage ??= existing.lastMessage;
					incoming.lastMessageAt ??= existing.lastMessageAt;
				}
				accepted.Add(incoming);
			}
			base.loadObserveds(accepted);
		}

		public override void onIndexLoaded()
		{
			var live = index.Values.Where(assistant => !assistant.deleted).ToList();
			assistants = live.Where(assistant => !assistant.archived).OrderBy(assistant => assistant.raw.createdAt).ToList();
			archivedAssistants = live.Where(assistant => assistant.archived).OrderByDescending(assistant => assistant.updatedAt).ToList();
		}

		/// <summary>
		/// Fetches one assistant again; completion runs whether or not the fetch succeeded.
		/// </summary>
		public void refresh(string id, Action? completion = null)
		{
			var generation = Observers.generation;
			DaltaliaAPI.fetchAssistant(id, fetched => DispatchQueue.main.async(() =>
			{
				if (fetched != null && generation == Observers.generation) loadObserveds([fetched]);
				completion?.Invoke();
			}));
		}

		/// <summary>
		/// A newly created assistant joins the list at once.
		/// </summary>
		public void add(Assistant assistant)
		{
			index[assistant.iden] = assistant;
			onIndexLoaded();
		}

		/// <summary>
		/// Saves an edited assistant (name, voice, avatar, instructions, topic, proactivity).
		/// </summary>
		public void update(AssistantStruct draft)
		{
			if (assistant(draft.id) is { } current)
			{
				current.raw = draft;
				onIndexLoaded();
			}
			write(draft.id, () => DaltaliaAPI.updateAssistant(draft));
		}

		/// <summary>
		/// Runs a server write; a failure logs and fetches the assistant again.
		/// </summary>
		void write(string id, Func<Task> work)
		{
			async void run()
			{
				try { await work(); }
				catch (Exception error)
				{
					Log.print($"AssistantsObserver: write for {id} failed: {error.Message}");
					DispatchQueue.main.async(() => refresh(id));
				}
			}
			run();
		}

		// MARK: - Organising

		public void archive(string id, bool archived)
		{
			if (assistant(id) is not { } current) return;
			current.raw.archived = archived;
			onIndexLoaded();
			write(id, () => DaltaliaAPI.setAssistantArchived(id, archived));
		}

		public void setHidden(string id, bool hidden)
		{
			if (assistant(id) is not { } current) return;
			current.raw.body.isHidden = hidden ? true : null;
			onIndexLoaded();
			write(id, () => DaltaliaAPI.setAssistantHidden(id, hidden));
		}

		public void setMarkedUnread(string id, bool markedUnread)
		{
			if (assistant(id) is not { } current) return;
			current.raw.body.isMarkedUnread = markedUnread ? true : null;
			onIndexLoaded();
			Observers.messages.threadStatsChanged.send();
			write(id, () => DaltaliaAPI.setAssistantMarkedUnread(id, markedUnread));
		}

		/// <summary>
		/// Stores the assistant's memory documents (serialised JSON) and then fetches the assistant
		/// so its parsed memory is the server's.
		/// </summary>
		public void setMemory(string id, string memory)
		{
			async void run()
			{
				try
				{
					await DaltaliaAPI.setAssistantMemory(id, memory);
				}
				catch (Exception error)
				{
					Log.print($"AssistantsObserver: memory for {id} failed: {error.Message}");
				}
				DispatchQueue.main.async(() => refresh(id));
			}
			run();
		}

		/// <summary>
		/// The chat model and its thinking level; null model means the default model, and null
		/// thinking the model's default level.
		/// </summary>
		public void setModel(string? model, string? thinking, string id)
		{
			if (assistant(id) is { } current)
			{
				current.raw.body.model = model;
				current.raw.body.thinking = thinking;
				onIndexLoaded();
			}
			write(id, async () =>
			{
				await bodySet(id, "model", model);
				await bodySet(id, "thinking", thinking);
			});
		}

		static Task bodySet(string id, string field, object? value) =>
			DaltaliaAPI.dataWrapper.rows("device/assistant/bodySet", new Dictionary<string, object?>
			{
				["id"] = id,
				["path"] = new List<string> { field },
				["value"] = value,
			});

		/// <summary>
		/// Makes an assistant the receptionist, then reloads the user, whose record names it.
		/// </summary>
		public async Task setReceptionist(string id)
		{
			await DaltaliaAPI.setReceptionist(id);
			await Observers.user.refreshUser();
			DispatchQueue.main.async(onIndexLoaded);
		}

		// MARK: - Memory edits

		public bool isMemoryUpdateActive(string id) => memoryUpdatingAssistantIdsFlow.value.Contains(id.ToLowerInvariant());

		/// <summary>
		/// Edits an assistant's memory by instruction. Returns false, and calls neither callback,
		/// while an edit for the same assistant is still running.
		/// </summary>
		public bool updateMemory(string id, string content, Dictionary<string, string> scope, Action<MemoryUpdateResponse> success, Action<string> failure)
		{
			var key = id.ToLowerInvariant();
			if (memoryUpdatingAssistantIdsFlow.value.Contains(key)) return false;
			memoryUpdatingAssistantIdsFlow.value = [.. memoryUpdatingAssistantIdsFlow.value, key];
			void finish() => DispatchQueue.main.async(() =>
			{
				memoryUpdatingAssistantIdsFlow.value = memoryUpdatingAssistantIdsFlow.value.Where(other => other != key).ToHashSet();
				refresh(id);
			});
			DaltaliaAPI.updateMemory(content, scope.ToDictionary(pair => pair.Key, pair => pair.Value), response =>
			{
				finish();
				success(response);
			}, reason =>
			{
				finish();
				failure(reason);
			}, assistantId: id);
			return true;
		}

		// MARK: - Unread and activity

		/// <summary>
		/// Whether a reply arrived after the assistant was last read: in the rows on this device,
		/// or in the server's stats for the thread.
		/// </summary>
		public bool hasUnread(string id)
		{
			if (assistant(id) is not { } current) return false;
			var readAt = current.lastReadAt ?? Date.distantPast;
			if (Observers.messages.trailing(id).Any(message => !message.syncPending && message.countsForUnread && message.raw.createdAt > readAt))
				return true;
			return Observers.messages.stats(id)?.unreadCount > 0;
		}

		/// <summary>
		/// The unread dot: real unread replies, or the user's own "mark as unread".
		/// </summary>
		public bool showsUnread(Assistant assistant) => assistant.isMarkedUnread || hasUnread(assistant.id);

		/// <summary>
		/// The latest of the assistant's creation, its last message and the newest row of its
		/// thread, for ordering the lists by activity.
		/// </summary>
		public Date lastActivityDate(Assistant assistant)
		{
			var latest = assistant.raw.createdAt;
			if (assistant.lastMessageAt is { } lastMessageAt && lastMessageAt > latest) latest = lastMessageAt;
			if (Observers.messages.trailing(assistant.id).FirstOrDefault(message => !message.isHiddenFromThread) is { } newest && newest.raw.createdAt > latest)
				latest = newest.raw.createdAt;
			if (Observers.messages.stats(assistant.id)?.lastCreatedAt is { } lastCreatedAt && new Date(lastCreatedAt) > latest)
				latest = new Date(lastCreatedAt);
			return latest;
		}

		/// <summary>
		/// Marks the thread read now. The server is told when there was something unread, or always
		/// with postState. A "mark as unread" flag is cleared too.
		/// </summary>
		public void markAsRead(string id, bool postState = false)
		{
			if (assistant(id) is not { } current) return;
			var wasUnread = hasUnread(id);
			var now = new Date();
			current.raw.lastReadAt = now;
			if (current.isMarkedUnread)
			{
				current.raw.body.isMarkedUnread = null;
				write(id, () => DaltaliaAPI.setAssistantMarkedUnread(id, false));
			}
			Observers.messages.clearUnread(id);
			if (postState || wasUnread) DaltaliaAPI.markAssistantAsRead(id, now);
			onIndexLoaded();
			Observers.messages.threadStatsChanged.send();
		}
	}
}
