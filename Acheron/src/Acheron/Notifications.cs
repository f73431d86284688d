/*
 * Delivers named notifications through one shared list of name and subscription pairs. post finds
 * the observers for a name only when its block runs on the main queue, so a subscription added
 * before that still receives the notification. The removal callback given to each Subscription
 * deletes its entry by reference.
 */
namespace Acheron;

public class Notification(string name, Dictionary<string, object?>? userInfo = null) {
    public readonly string name = name;
    public readonly Dictionary<string, object?>? userInfo = userInfo;
}

public static class NotificationCenter {
    static readonly List<(string Name, Subscription<Notification> Subscription)> observers = [];

    public static void post(string name, Dictionary<string, object?>? userInfo = null) {
        Notification notification = new(name, userInfo);
        DispatchQueue.main.async(() => {
            Subscription<Notification>[] delivered;
            lock (observers)
                delivered = observers.Where(o => o.Name == name).Select(o => o.Subscription).ToArray();
            foreach (Subscription<Notification> subscription in delivered) // Outside the lock, so a handler may register or cancel observers of its own.
                subscription.receive(notification);
        });
    }

    /// <summary>
    /// Each call returns a new publisher. Nothing is registered until subscribe is called.
    /// </summary>
    public static Publisher<Notification> publisher(string name) => new NamePublisher(name);

    class NamePublisher(string name) : Publisher<Notification> {
        public override IDisposable subscribe(Action<Notification> action) {
            var subscription = new Subscription<Notification>(action, gone => {
                lock (observers)
                    observers.RemoveAll(o => ReferenceEquals(o.Subscription, gone));
            });
            lock (observers)
                observers.Add((name, subscription));
            return subscription;
        }
    }
}
