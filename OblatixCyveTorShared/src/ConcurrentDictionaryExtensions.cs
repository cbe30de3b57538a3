/*
 * Removes given pairs from a concurrent dictionary, each only where its key still maps to that
 * value.
 */
using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Shared;

public static class ConcurrentDictionaryExtensions
{
    public static void RemoveRange<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        where TKey : notnull
    {
        // The items are copied first, so they may be a query over the same dictionary.
        foreach (var item in items.ToArray())
        {
            dictionary.TryRemove(item);
        }
    }
}
