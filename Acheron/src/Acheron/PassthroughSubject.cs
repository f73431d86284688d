/*
 * Forwards each sent value to the subscriptions present at that moment. There is no buffering or
 * replay, so a subscriber never sees values sent before it subscribed.
 */
namespace Acheron;

public class PassthroughSubject<T> : Publisher<T> {
    public void send(T value) {
        // The array copy lets a handler add or cancel subscriptions during delivery; the lock is
        // re-entrant on the same thread.
        lock (subscriptions)
            foreach (Subscription<T> subscription in subscriptions.ToArray())
                subscription.deliver(value);
    }

    readonly List<Subscription<T>> subscriptions = [];

    public override IDisposable subscribe(Action<T> action) {
        var subscription = new Subscription<T>(action, gone => {
            lock (subscriptions)
                subscriptions.Remove(gone);
        });
        lock (subscriptions)
            subscriptions.Add(subscription);
        return subscription;
    }
}

public static class PassthroughSubjectAcheron {
    /// <summary>
    /// Lets a subject of ValueTuple signal with send() and no argument.
    /// </summary>
    public static void send(this PassthroughSubject<ValueTuple> subject) => subject.send(default);
}
