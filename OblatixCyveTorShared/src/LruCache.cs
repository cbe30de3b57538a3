/*
 * Keeps entries in a dictionary for lookup and in a linked list ordered from most to least
 * recently used, and both must hold the same keys. An entry's age counts from when it was added,
 * not from when it was last read.
 */
namespace Oblatix.CyveTor.Shared;

/// <summary>
/// Values by key that expire after the max age; past the capacity the least recently used value
/// goes. Not thread-safe: callers lock.
/// </summary>
public class LruCache<TKey, TValue>(TimeSpan maxAge, int capacity = 1000) where TKey : notnull
{
    private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime AddedUtc)>> _nodes = new();
    private readonly LinkedList<(TKey Key, TValue Value, DateTime AddedUtc)> _recentlyUsed = new();

    public bool TryGetValue(TKey key, out TValue value)
    {
        value = default!;
        if (!_nodes.TryGetValue(key, out var node))
        {
            return false;
        }

        // Unlinked first, so an expired entry stays removed and a live one is moved to the front.
        _recentlyUsed.Remove(node);
        // With a max age of 5 minutes, an entry added exactly 5 minutes ago has already expired.
        if (DateTime.UtcNow - node.Value.AddedUtc >= maxAge)
        {
            _nodes.Remove(key);
            return false;
        }

        _recentlyUsed.AddFirst(node);
        value = node.Value.Value;
        return true;
    }

    public void Add(TKey key, TValue value)
    {
        if (_nodes.Remove(key, out var existing))
        {
            _recentlyUsed.Remove(existing);
        }

        // Adding an existing key replaces it and resets its age. With a capacity of 2, adding a, b
        // and then c evicts a.
        _nodes[key] = _recentlyUsed.AddFirst((key, value, DateTime.UtcNow));
        if (_nodes.Count > capacity)
        {
            _nodes.Remove(_recentlyUsed.Last!.Value.Key);
            _recentlyUsed.RemoveLast();
        }
    }
}
