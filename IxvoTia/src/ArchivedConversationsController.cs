/*
 * Supplies the archived-calls list rows. They come from the locally observed archived calls, or
 * from server search results while a query is active. Search text arrives through searchText,
 * which debounces server searches by 0.35 seconds and drops responses for a query that is no
 * longer current. Unarchive and delete call the API, then update the shared calls index and call
 * onIndexLoaded.
 */
using Acheron;
using Microsoft.UI.Xaml;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;


public class ArchivedConversationsController
{
    public ArchivedConversationsViewController? vc;
    public List<ConversationStruct> filteredCalls = new();
    private DispatchWorkItem? searchDebounceWork;
    private string currentSearchQuery = "";
    private string searchTextValue = "";

    /// <summary>
    /// Clearing the text cancels any pending search, resets the query and shows the local archived
    /// list at once, without waiting for the debounce.
    /// </summary>
    public string searchText
    {
        get => searchTextValue;
        set
        {
            searchTextValue = value;
            if (value.Length == 0)
            {
                searchDebounceWork?.cancel();
                currentSearchQuery = "";
                filterCalls();
                return;
            }
            debounceSearch(value);
        }
    }

    public void fetchArchivedCalls()
    {
        DaltaliaAPI.fetchArchivedCalls(raws =>
        {
            Observers.calls.loadObserveds(raws.Select(raw => new Call(raw, isListRow: true)).ToList());
        });
    }

    private void debounceSearch(string query)
    {
        searchDebounceWork?.cancel();
        var work = new DispatchWorkItem(() => performServerSearch(query));
        searchDebounceWork = work;
        // Each keystroke cancels the previous work item, so only the last query left unchanged for
        // 0.35 s is sent.
        DispatchQueue.main.asyncAfter(0.35, work);
    }

    private void performServerSearch(string query)
    {
        currentSearchQuery = query;
        DaltaliaAPI.searchArchivedCalls(query, results =>
        {
            DispatchQueue.main.async(() =>
            {
                // Discards stale responses. If "ab" is typed and then "abc", results for "ab" that
                // arrive late are ignored.
                if (currentSearchQuery != query) return;
                filteredCalls = results;
                vc?.reloadTable();
            });
        });
    }

    public void filterCalls()
    {
        // While a query is active, a refresh repeats the server search instead of replacing its
        // results with the full local list.
        if (currentSearchQuery.Length > 0)
        {
            performServerSearch(currentSearchQuery);
            return;
        }
        filteredCalls = Observers.calls.archivedCalls.Select(c => c.raw).ToList();
        vc?.reloadTable();
    }

    public void onUnarchiveCallTapped(ConversationStruct call)
    {
        var callId = call.id;
        DaltaliaAPI.unarchiveCall(callId, () =>
        {
            // If the call is loaded locally, its archived flag is cleared before observers are
            // notified.
            if (Observers.calls.index.GetValueOrDefault(callId) is { } liveCall)
                liveCall.raw = liveCall.raw.withArchived(false);
            Observers.calls.onIndexLoaded();
        },
        () => Log.print("onUnarchiveCallTapped::unarchiveCall failed"));
    }

    public void onDeleteCallTapped(ConversationStruct call)
    {
        var callId = call.id;
        DaltaliaAPI.deleteCall(callId, () =>
        {
            Observers.calls.index.Remove(callId);
            Observers.calls.onIndexLoaded();
        },
        () => Log.print("onDeleteCallTapped::deleteCall failed"));
    }
}
