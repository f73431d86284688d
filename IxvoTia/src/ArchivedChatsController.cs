/*
 * Runs the network actions behind the archived assistants list and writes the results into the
 * shared Observers.assistants store. The view controller refreshes by observing that store rather
 * than by receiving results from these methods. The vc back-reference is set by
 * ArchivedChatsViewController.
 */
using System;
using Acheron;

namespace IxvoTia;

public class ArchivedChatsController
{
    public ArchivedChatsViewController? vc;

    // MARK: - FETCH
    public void fetchArchivedChats()
    {
        DaltaliaAPI.fetchArchivedAssistants(assistants =>
        {
            Observers.assistants.loadObserveds(assistants);
        });
    }

    // MARK: - ACTIONS
    public async void onUnarchiveThreadTapped(Assistant assistant)
    {
        try
        {
            await DaltaliaAPI.setAssistantArchived(assistant.id, false);
            // The local flag and index notification change only after the server call succeeds,
            // and they run on the main queue.
            DispatchQueue.main.async(() =>
            {
                assistant.raw.archived = false;
                Observers.assistants.onIndexLoaded();
            });
        }
        catch (Exception)
        {
            // On failure the error is only logged, and local state is left unchanged.
            Log.print("onUnarchiveThreadTapped failed");
        }
    }

    public void onDeleteThreadTapped(Assistant assistant)
    {
        DaltaliaAPI.deleteAssistant(assistant.id, () =>
        {
            // Removes the entry keyed by iden, not id.
            Observers.assistants.index.Remove(assistant.iden);
            Observers.assistants.onIndexLoaded();
        }, () =>
        {
            Log.print("onDeleteThreadTapped failed");
        });
    }
}
