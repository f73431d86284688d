using System;
using System.Collections.Generic;

namespace Acheron {

/// A collection of subscriptions cancelled together when the scope is
/// cancelled. A subscription added after that is disposed at once.
public class Scope {
    private readonly List<IDisposable> bag = new List<IDisposable>();
    private bool cancelled;

    public bool isCancelled {
        get {
            lock (bag) {
                return cancelled;
            }
        }
    }

    /// <summary>
    /// Dispose runs outside the lock so a subscription's own cleanup cannot deadlock against the
    /// scope.
    /// </summary>
    public void add(IDisposable subscription) {
        lock (bag) {
            if (!cancelled) {
                bag.Add(subscription);
                return;
            }
        }
        subscription.Dispose();
    }

    /// <summary>
    /// Only the first call disposes anything. The bag is copied and cleared under the lock and
    /// disposed outside it, so a Dispose that calls back into add sees the scope cancelled.
    /// </summary>
    public void cancel() {
        IDisposable[] subscriptions;
        lock (bag) {
            if (cancelled) {
                return;
            }
            cancelled = true;
            subscriptions = bag.ToArray();
            bag.Clear();
        }
        foreach (var subscription in subscriptions) {
            subscription.Dispose();
        }
    }
}

}
