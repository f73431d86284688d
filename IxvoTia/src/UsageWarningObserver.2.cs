using Acheron;
using System;
using System.Threading.Tasks;

namespace IxvoTia;

public class UsageWarningObserver
{
    // The warning the banner shows — a Published, so every screen in the
    // app shares one fetch and one dismissal rather than each polling the
    // server for itself.
    public readonly Published<UsageWarning> warningFlow = new Published<UsageWarning>(null);

    public UsageWarning warning
    {
        get => warningFlow.value;
        private set => warningFlow.value = value;
    }

    // Whether the user has chatted out during this process.
    public bool chatOut { get; private set; } = false;

    private bool fetching = false;
    private DateTime fetchedAt = DateTime.MinValue;

    // Keeps the warning current. `within` turns that from refetching on
    // every call into refetching at most every that-many seconds.
    public async void refresh(double within = 0)
    {
        // Drops overlapping calls rather than queuing them, so at most one fetch is in flight from
        // refresh.
        if (fetching) return;
        // With within 0 this never returns, since the elapsed time is never negative; fetchedAt
        // starts at MinValue so the first call always fetches.
        if ((DateTime.UtcNow - fetchedAt).TotalSeconds < within) return;
        fetching = true;
        try
        {
            // Failures are swallowed and leave the last warning and fetchedAt as they were, so the
            // next refresh tries again.
            apply(await DaltaliaAPI.fetchUsageWarning());
        }
        catch (Exception)
        {
        }
        fetching = false;
    }

    // Refetches and returns the up-to-date chat-out flag.
    public async Task<bool> confirmChatOut()
    {
        try
        {
            apply(await DaltaliaAPI.fetchUsageWarning());
        }
        catch (Exception)
        {
            // A failed fetch reports false, not the cached flag.
            return false;
        }
        return chatOut;
    }

    // Records a chat-out.
    public void markChatOut() => chatOut = true;

    /// <summary>
    /// Both fields and the fetch time move together, so a dismissal response also resets the
    /// refresh throttle.
    /// </summary>
    private void apply(UsageWarningState state)
    {
        warning = state.warning;
        chatOut = state.chatOut;
        fetchedAt = DateTime.UtcNow;
    }

    // Clears the shown warning at once, then asks the server to remember the
    // dismissal; if the request fails the warning comes back, so the banner
    // never reports a dismissal the server doesn't have.
    public async void dismiss()
    {
        var closing = warning;
        if (closing == null) return;

        // Cleared before the request so the banner hides at once.
        warning = null;
        try
        {
            // The response replaces the warning with whatever the server now holds, which may be a
            // different warning.
            apply(await StripeBilling.dismissUsageWarning(closing.kind));
        }
        catch (Exception)
        {
            // Restores the dismissed warning, even if a refresh changed it while the request was
            // out.
            warning = closing;
        }
    }
}
