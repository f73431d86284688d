using System;
using System.Collections.Generic;
using System.Linq;

namespace Acheron {

/// A dictionary readable and writable from any thread. Every access takes
/// the lock.
public class SafeMap<T> {
    private readonly Dictionary<string, T> map = new Dictionary<string, T>();

    /// <summary>
    /// A missing key reads as default. Setting null removes the key, so null is never stored.
    /// </summary>
    public T this[string key] {
        get {
            lock (map) {
                return map.TryGetValue(key, out var value) ? value : default;
            }
        }
        set {
            lock (map) {
                if (value == null) {
                    map.Remove(key);
                } else {
                    map[key] = value;
                }
            }
        }
    }

    /// <summary>
    /// Returns a copy, so callers may iterate it without holding the lock.
    /// </summary>
    public List<T> values {
        get {
            lock (map) {
                return map.Values.ToList();
            }
        }
    }

    public int count {
        get {
            lock (map) {
                return map.Count;
            }
        }
    }

    /// Removes the entry and hands it back.
    public T removeValue(string key) {
        lock (map) {
            return map.Remove(key, out var value) ? value : default;
        }
    }

    public void removeAll() {
        lock (map) {
            map.Clear();
        }
    }
}

/// A set readable and writable from any thread. Every access takes the lock.
public class SafeSet<T> {
    private readonly HashSet<T> set = new HashSet<T>();

    public bool contains(T value) {
        lock (set) {
            return set.Contains(value);
        }
    }

    /// Inserts the value and reports whether it was newly added.
    public bool insert(T value) {
        lock (set) {
            return set.Add(value);
        }
    }

    /// Removes the value and reports whether it was there.
    public bool remove(T value) {
        lock (set) {
            return set.Remove(value);
        }
    }

    public List<T> values {
        get {
            lock (set) {
                return set.ToList();
            }
        }
    }

    public int count {
        get {
            lock (set) {
                return set.Count;
            }
        }
    }

    public void removeAll() {
        lock (set) {
            set.Clear();
        }
    }
}

/// A set that only references its objects weakly: an object leaves on its own
/// once nothing else retains it.
public class WeakSet<T> : IEnumerable<T> where T : class {
    private readonly List<WeakReference<T>> references = new List<WeakReference<T>>();

    public List<T> allObjects {
        get {
            // Prunes dead references on every read, so count and enumeration see only live
            // objects.
            references.RemoveAll(reference => !reference.TryGetTarget(out _));
            return references.Select(reference => reference.TryGetTarget(out var value) ? value : null).OfType<T>().ToList();
        }
    }

    public int count { get { return allObjects.Count; } }

    /// <summary>
    /// Matches by reference, not by Equals.
    /// </summary>
    public bool contains(T @object) {
        return allObjects.Any(member => ReferenceEquals(member, @object));
    }

    public void insert(T @object) {
        if (!contains(@object)) {
            references.Add(new WeakReference<T>(@object));
        }
    }

    public void remove(T @object) {
        // Also drops any dead references while removing.
        references.RemoveAll(reference => !reference.TryGetTarget(out var value) || ReferenceEquals(value, @object));
    }

    public void removeAll() {
        references.Clear();
    }

    public IEnumerator<T> GetEnumerator() {
        return allObjects.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
}

}
