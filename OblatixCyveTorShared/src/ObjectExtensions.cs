using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Shared;

public static class ObjectExtensions
{
    public static bool IsAnyOf<T>(this T value, IEqualityComparer<T> comparer, params T[] values)
    {
        return values.Contains(value, comparer);
    }

    /// <summary>
    /// The value; a null one throws, naming the expression it came from.
    /// </summary>
    public static T MustNotBeNull<T>(this T? value, [CallerArgumentExpression(nameof(value))] string? name = null) where T : class => value ?? throw new ArgumentNullException(name);

    public static T MustNotBeNull<T>(this T? value, [CallerArgumentExpression(nameof(value))] string? name = null) where T : struct => value ?? throw new ArgumentNullException(name);

    /// <summary>
    /// The value; another one throws.
    /// </summary>
    public static int MustBe(this int value, int expected) => value == expected ? value : throw new ArgumentException($"{value} is not {expected}.");
}
