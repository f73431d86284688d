/*
 * Keeps an index of calls fetched from DaltaliaAPI and derives three published lists from it in
 * onIndexLoaded: non-archived calls, the live subset of those, and archived calls. initialLoad
 * fetches the first page and the archived calls. fetchMore pages on from pageNo while hasMore is
 * set and no fetch is running. refreshActive and loadFull fetch single calls with fetchCall.
 * Incoming batches pass through loadObserveds, which drops entries that are older than the indexed
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia {
    public class CallsObserver: Observer<Call> {
        /// <summary>
        /// Holds only non-deleted, non-archived calls, newest start first, as assigned in
        /// onIndexLoaded.
        /// </summary>
        public readonly Published<List<Call>> callsFlow = new([]);

        public readonly Published<List<Call>> activeCallsFlow = new([]);
        public readonly Published<List<Call>> archivedCallsFlow = new([]);

        /// <summary>
        /// The next page to request. initialLoad sets it to 1 only while it is 0 or 1, so it does
        /// not rewind pages that fetchMore has already advanced past.
        /// </summary>
        public int pageNo = 0;
        private bool isFetching;
        private bool hasMore = true;
        /// <summary>
        /// Ids with a fetchCall still pending from refreshActive. An id leaves this set when its
        /// callback runs, whatever the result.
        /// </summary>
        private readonly HashSet<string> refreshing = new();

        public List<Call> calls {
            get => callsFlow.value; // list rows + promoted (openProfile)
            private set => callsFlow.value = value;
        }
        public List<Call> activeCalls {
            get => activeCallsFlow.value;
            private set => activeCallsFlow.value = value;
        }
        public List<Call> archivedCalls {
            get => archivedCallsFlow.value;
            private set => archivedCallsFlow.value = value;
        }

        // Bare-ConversationStruct view for legacy code.
        public List<ConversationStruct> callViews => calls.Select(call => call.raw).ToList();
        public List<ConversationStruct> activeDaltaliaCalls =>
            activeCalls.Select(call => call.raw).ToList();

        /// <summary>
        /// Tests Call.isActive on the raw struct, while activeCalls uses isLive, so this value and
        /// activeCalls.Count can disagree.
        /// </summary>
        public bool isCallInProgress => calls.Any(call => Call.isActive(call.raw));
        public bool hasActiveCalls => isCallInProgress;

        // --- Observation

        // Per-call observation: a single call's entry within `calls`. Re-fires when the call is
        // re-loaded or promoted.
        public Publisher<Call> publisher(string callId) {
            // Every callsFlow emission is mapped to an index lookup, which is null for an unknown
            // id. removeDuplicates drops emissions that repeat the previous entry.
            return callsFlow
                .map(_ => index.GetValueOrDefault(callId))
                .removeDuplicates();
        }

        public Publisher<List<Call>> activeCallsPublisher() {
            return activeCallsFlow.removeDuplicates((a, b) => a.SequenceEqual(b));
        }

        public Call call(string callId) {
            return index.GetValueOrDefault(callId);
        }

        // --- Data load

        public override void initialLoad(Action<List<Call>> complete) {
            DaltaliaAPI.fetchCalls(0, (raws, serverCount) => {
                var calls = raws.Select(raw => new Call(raw, true)).ToList();
                // A count of exactly 1000 means another page may exist: 1000 sets hasMore, while
                // 999 clears it.
                bool more = serverCount == 1000; // mirror fetchMore
                DispatchQueue.main.async(() => {
                    if (pageNo <= 1) {
                        hasMore = more;
                        pageNo = 1;
                    }
                    complete(calls);
                });
            }, () => {
                DispatchQueue.main.async(() => {
                    // On failure, complete still runs, with an empty list.
                    complete([]);
                });
            });

            DaltaliaAPI.fetchArchivedCalls(raws => {
                var calls = raws.Select(raw => new Call(raw, true)).ToList();

                // Archived calls go to publish instead of the complete callback.
                publish(calls);
            });
        }

        public void refreshActive() {
            // Covers calls the list shows as active plus the voip observer's current call, even if
            // that call is not in calls.
            var wanted = calls.Where(call => call.isActive()).Select(call => call.raw.id).ToHashSet();
            string? activeId = Observers.voip.activeCallId;
            if (activeId != null) {
                wanted.Add(activeId);
            }

            // fetchCall bypasses the listing projection, giving the current activeState.
            foreach (var id in wanted.Except(refreshing)) {
                refreshing.Add(id);
                DaltaliaAPI.fetchCall(id, raw => {
                    refreshing.Remove(id);
                    if (raw is not null) {
                        loadObserveds([new Call(raw, false)]);
                    }
                });
            }
        }

        public void fetchMore() {           
            if (!hasMore || isFetching) return;
            isFetching = true;
            DaltaliaAPI.fetchCalls(pageNo, (raws, serverCount) => {
                var calls = raws.Select(raw => new Call(raw, true)).ToList();
                bool more = serverCount == 1000;
                DispatchQueue.main.async(() => {
                    hasMore = more;
                    pageNo += 1;
                    isFetching = false;
                    loadObserveds(calls);
                });
            }, () => {
                // Clears the guard so that a later fetchMore can retry the same page. pageNo and
                // hasMore stay as they were.
                isFetching = false;
            });
        }

        public override void loadObserveds(List<Call> observeds) {
            var accepted = observeds.Where(incoming => {
                // An id missing from the index is always accepted.
                if (index.GetValueOrDefault(incoming.iden) is not {} existing) {
                    return true;
                }

                if (incoming.updatedAt < existing.updatedAt) {
                    return false;
                }

                // Same age: a list row does not replace an already hydrated Call.
                return !incoming.isListRow || existing.isListRow || incoming.updatedAt > existing.updatedAt;
            }).ToList();
            base.loadObserveds(accepted);
        }

        public bool isListRow(string callId) {
            return index.GetValueOrDefault(callId)?.isListRow ?? false;
        }

        // Promote a list-row Call to the full object. No-op when unknown.
        public void loadFull(string callId, Action<Call?> complete) {
            var existing = index.GetValueOrDefault(callId);
            // For an unknown id, complete is never invoked.
            if (existing is null) return;

            if (!existing.isListRow) {
                complete(existing);
                return;
            }

            DaltaliaAPI.fetchCall(callId, raw => {
                if (raw is null) {
                    // A null fetch result also leaves complete uninvoked.
                    return;
                }

                var full = new Call(raw, false);
                loadObserveds([full]);
                // Reads back from the index because loadObserveds may have rejected full in favour
                // of a newer entry.
                complete(index.GetValueOrDefault(callId) ?? full);
            });
        }
        
        public override void onIndexLoaded() {
            calls = index.Values
                .Where(call => !call.raw.deleted)
                .Where(call => call.raw.body.flags?.archived != true)
                .OrderByDescending(call => call.start_timestamp ?? long.MinValue)
                .ToList();

            bool wasInProgress = activeCalls.Count > 0;
            activeCalls = calls.Where(call => call.isLive()).ToList();
            // Bursts the delta poller when the last live call ends, and calls burstOn when the
            // first live call appears.
            if (activeCalls.Count == 0 && wasInProgress) {
                Daltalia.deltaPoller.burst();
            } else if (activeCalls.Count > 0 && !wasInProgress) {
                Daltalia.deltaPoller.burstOn();
            }

            archivedCalls = index.Values
                .Where(call => !call.raw.deleted)
                .Where(call => call.raw.body.flags?.archived == true)
                .OrderByDescending(call => call.start_timestamp ?? long.MinValue)
                .ToList();
        }
    }
}
