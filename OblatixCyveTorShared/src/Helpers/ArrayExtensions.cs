namespace Oblatix.CyveTor.Shared.Helpers;

public static class ArrayExtensions
{
    /// <summary>
    /// The numbers from one to the other, both included.
    /// </summary>
    public static IEnumerable<int> Through(int from, int to) => Enumerable.Range(from, Math.Max(0, to - from + 1));
}
