/*
 * Forwards memory, folder and knowledge-source deletions to the API with no-op callbacks. Every
 * path then ends in `saveRawContext`, which uploads the serialized context of `store`, so `store`
 * must be set first. Two flags shared across calls keep one upload in flight at a time. A save
 * requested meanwhile is held and runs once afterwards. A failed send is retried, up to three
 * sends in total. The user is refetched only after a successful save with nothing held.
 */
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
    public class MemoriesController
    {
        public MemoryStore store;
        bool isUpdatingContext;
        bool hasPendingContextSave;

        public void clearAllMemories(string allMemories)
        {
            // An empty string skips the forget request, but the context is still saved.
            if (allMemories.Length > 0)
            {
                DaltaliaAPI.forgetAllMemories(allMemories, () => { }, () => { });
            }
            saveUpdatedContext();
        }

        public void forgetMemory(string memory)
        {
            DaltaliaAPI.forgetMemory(memory, () => { }, () => { });
            saveUpdatedContext();
        }

        /// <summary>
        /// Forgets a set of memories, then saves the updated context.
        /// </summary>
        public void forgetMemories(IReadOnlyList<string> memories)
        {
            // An empty list returns without saving the context, unlike `clearAllMemories`.
            if (memories.Count == 0) { return; }
            // All memories go in one request, for example `["a", "b"]` becomes `"a, b"`.
            DaltaliaAPI.forgetAllMemories(string.Join(", ", memories), () => { }, () => { });
            saveUpdatedContext();
        }

        /// <summary>
        /// Cleanup for knowledge-folder deletion: forgets the folder's facts, deletes the
        /// monitor schedules of its website sources, then saves the updated context.
        /// </summary>
        public void forgetFolder(IReadOnlyList<string> memories, IEnumerable<KnowledgeSource> sources)
        {
            if (memories.Count > 0)
            {
                DaltaliaAPI.forgetAllMemories(string.Join(", ", memories), () => { }, () => { });
            }
            // Only website sources have schedules; a non-null `sourceId` serves as the schedule
            // id.
            foreach (var source in sources.Where(source => source.type == "website"))
            {
                if (source.sourceId is { } scheduleId)
                {
                    DaltaliaAPI.deleteSchedule(scheduleId, () => { }, () => { });
                }
            }
            saveUpdatedContext();
        }

        public void saveContextFromRawItems()
        {
            saveRawContext();
        }

        public void removeKnowledgeSource(string title, string type, string sourceId)
        {
            if (type == "website" && sourceId != null)
            {
                DaltaliaAPI.deleteSchedule(sourceId, () => { }, () => { });
            }
            saveContextFromRawItems();
        }

        void saveRawContext()
        {
            // A save requested while one is running is held and runs once the current one
            // finishes.
            if (isUpdatingContext) { hasPendingContextSave = true; return; }
            isUpdatingContext = true;

            var jsonString = store.serializedContext();
            // There is nothing to upload, so the busy flag is cleared and nothing is sent.
            if (jsonString == null)
            {
                isUpdatingContext = false;
                return;
            }

            // `attempts` is shared by every retry of this save. Failures raise it to 1 and then 2,
            // which trigger resends; the third failure stops at 3, so three sends in total.
            var attempts = 0;
            void send()
            {
                DaltaliaAPI.setUserContext(jsonString, () =>
                {
                    isUpdatingContext = false;
                    // A held save goes first and refetches once it lands, so no older user
                    // arrives after it.
                    if (hasPendingContextSave) { hasPendingContextSave = false; saveRawContext(); return; }
                    // Reached only when no save is held, so the refetched user reflects the latest
                    // upload.
                    refetchUser();
                }, () =>
                {
                    attempts++;
                    if (attempts < 3) { send(); return; }
                    isUpdatingContext = false;
                    // After the third failure there is no refetch, but a held save still runs.
                    if (hasPendingContextSave) { hasPendingContextSave = false; saveRawContext(); }
                });
            }
            send();
        }

        public void deleteAllWebMonitorSchedules()
        {
            DaltaliaAPI.deleteAllWebMonitorSchedules(() => { }, () => { });
        }

        void saveUpdatedContext()
        {
            saveContextFromRawItems();
        }

        static void refetchUser()
        {
            DaltaliaAPI.fetchUsers(raws =>
            {
                DispatchQueue.main.async(() =>
                {
                    // An empty result is ignored, and only the first user is loaded, on the main
                    // queue.
                    if (raws.Count == 0) { return; }
                    Observers.user.loadObserveds([new User(raws[0])]);
                });
            });
        }
    }
}
