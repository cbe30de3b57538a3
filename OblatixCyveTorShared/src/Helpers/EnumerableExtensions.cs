/*
 * Small LINQ-style helpers for acting on each item, removing several items and dropping nulls.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class EnumerableExtensions
{
    public static void Each<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }

    /// <summary>
    /// The action on each item with its position.
    /// </summary>
    public static void Each<T>(this IEnumerable<T> items, Action<T, int> action)
    {
        // Positions count from zero in enumeration order.
        var index = 0;
        foreach (var item in items)
        {
            action(item, index++);
        }
    }

    /// <summary>
    /// Each listed item goes to Remove once; items not in the collection are skipped.
    /// </summary>
    public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Remove(item);
        }
    }

    /// <summary>
    /// There are two overloads because T? means Nullable&lt;T&gt; only under the struct constraint.
    /// </summary>
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : struct => items.Where(i => i.HasValue).Select(i => i!.Value);

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : class => items.Where(i => i != null).Select(i => i!);

    /// <summary>
    /// A null sequence counts as empty.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();

    public static IEnumerable<T> AppendIfNotNull<T>(this IEnumerable<T> items, T? item) where T : class => item == null ? items : items.Append(item);
}
