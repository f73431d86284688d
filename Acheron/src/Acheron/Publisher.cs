using System;
using System.Collections.Generic;

namespace Acheron {

/// A stream of values, the counterpart of Combine's AnyPublisher.
public abstract class Publisher<T> {
    public abstract IDisposable subscribe(Action<T> action);

    /// <summary>
    /// Ties the subscription's lifetime to the scope. If the scope is already cancelled, it is
    /// disposed at once.
    /// </summary>
    public IDisposable sink(Scope scope, Action<T> action) {
        var subscription = subscribe(action);
        scope.add(subscription);
        return subscription;
    }

    /// Subscribes an owner that can drop out from under the stream. The
    /// subscription holds only a weak reference: once the owner is gone the
    /// value is dropped and the subscription disposes itself.
    public IDisposable sink<O>(Scope scope, O owner, Action<O, T> action) where O : class {
        var weak = new WeakReference<O>(owner);
        // Assigned after subscribe returns. A value delivered before then cannot dispose it, hence
        // the null check.
        IDisposable subscription = null;
        subscription = subscribe(value => {
            if (weak.TryGetTarget(out var live)) {
                action(live, value);
            } else {
                subscription?.Dispose();
            }
        });
        scope.add(subscription);
        return subscription;
    }

    public Publisher<T> dropFirst() {
        return new DropFirst(this);
    }

    /// <summary>
    /// Skips the first value each subscriber receives. With Published, that is the current value
    /// sent on subscribing.
    /// </summary>
    private class DropFirst : Publisher<T> {
        private readonly Publisher<T> upstream;
        public DropFirst(Publisher<T> upstream) { this.upstream = upstream; }

        public override IDisposable subscribe(Action<T> action) {
            // Kept per subscription, so every subscriber skips its own first value.
            var first = true;
            return upstream.subscribe(value => {
                if (first) {
                    first = false;
                    return;
                }
                action(value);
            });
        }
    }
}

internal class Subscription<T> : IDisposable {
    private readonly Action<T> action;
    private readonly Action<Subscription<T>> remove;
    /// <summary>
    /// Volatile because Dispose may run on another thread than the main thread that reads it in
    /// receive.
    /// </summary>
    private volatile bool cancelled;

    public Subscription(Action<T> action, Action<Subscription<T>> remove) {
        this.action = action;
        this.remove = remove;
    }

    /// Delivers a value on the main thread, unless this was cancelled before
    /// it arrives.
    public void deliver(T value) {
        // The flag is checked when the value runs on the main thread, not when it is queued, so
        // disposing in between still drops it.
        DispatchQueue.main.async(() => receive(value));
    }

    public void receive(T value) {
        if (!cancelled) {
            action(value);
        }
    }

    public void Dispose() {
        // A second Dispose does nothing, so remove runs once.
        if (cancelled) {
            return;
        }
        cancelled = true;
        remove(this);
    }
}

/// Publisher operators mirroring the Combine ones the app uses.
public static class PublisherOperators {
    /// Transforms each value, the same as Combine's map.
    public static Publisher<U> map<T, U>(this Publisher<T> upstream, Func<T, U> transform) {
        return new Map<T, U>(upstream, transform);
    }

    /// Drops a value equal to the one before it, the same as Combine's
    /// removeDuplicates: the first value always passes, and a later one is a
    /// duplicate when isDuplicate says it matches the one before. The first
    /// argument is the earlier value, the second the later one.
    public static Publisher<T> removeDuplicates<T>(this Publisher<T> upstream, Func<T, T, bool> isDuplicate = null) {
        // Without a comparer, the type's default equality is used.
        var equal = isDuplicate ?? EqualityComparer<T>.Default.Equals;
        return new RemoveDuplicates<T>(upstream, equal);
    }

    private class Map<T, U> : Publisher<U> {
        private readonly Publisher<T> upstream;
        private readonly Func<T, U> transform;
        public Map(Publisher<T> upstream, Func<T, U> transform) {
            this.upstream = upstream;
            this.transform = transform;
        }

        public override IDisposable subscribe(Action<U> action) {
            return upstream.subscribe(value => action(transform(value)));
        }
    }

    private class RemoveDuplicates<T> : Publisher<T> {
        private readonly Publisher<T> upstream;
        private readonly Func<T, T, bool> isDuplicate;
        public RemoveDuplicates(Publisher<T> upstream, Func<T, T, bool> isDuplicate) {
            this.upstream = upstream;
            this.isDuplicate = isDuplicate;
        }

        public override IDisposable subscribe(Action<T> action) {
            // Kept per subscription, so each subscriber compares against its own last value.
            var started = false;
            T last = default;
            return upstream.subscribe(value => {
                if (started && isDuplicate(last, value)) {
                    return;
                }
                started = true;
                last = value;
                action(value);
            });
        }
    }
}

/// A publisher that always holds a value, sending its current value to a new
/// subscriber, the same as CurrentValueSubject. Values are delivered on the
/// main thread.
public class Published<T> : Publisher<T> {
    private readonly List<Subscription<T>> subscriptions = new List<Subscription<T>>();
    private T _value;
    public Published(T initial) { _value = initial; }

    public T value {
        get {
            lock (subscriptions) {
                return _value;
            }
        }
        set {
            // Delivery is queued while the lock is held, so each subscriber's queued values keep
            // the order of the assignments.
            lock (subscriptions) {
                _value = value;
                foreach (var subscription in subscriptions) {
                    subscription.deliver(value);
                }
            }
        }
    }

    public override IDisposable subscribe(Action<T> action) {
        var subscription = new Subscription<T>(action, gone => {
            lock (subscriptions) {
                subscriptions.Remove(gone);
            }
        });
        // The current value is queued under the lock, so a concurrent set cannot queue its newer
        // value ahead of it.
        lock (subscriptions) {
            subscriptions.Add(subscription);
            subscription.deliver(_value);
        }
        return subscription;
    }
}

}
