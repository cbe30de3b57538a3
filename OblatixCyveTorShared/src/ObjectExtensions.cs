namespace Oblatix.CyveTor.Shared;

public static class ObjectExtensions
{
    public static bool IsAnyOf<T>(this T value, IEqualityComparer<T> comparer, params T[] values)
    {
        return values.Contains(value, comparer);
    }
}
