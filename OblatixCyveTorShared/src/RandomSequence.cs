using System.Security.Cryptography;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A number that grows with each step, with a random part so that two writers that took the same
/// step still differ; written "{sequence}-{random}".
/// </summary>
public record RandomSequence(long Sequence, string Random)
{
    public static RandomSequence First() => new(1, NewRandom());

    public RandomSequence Next() => new(Sequence + 1, NewRandom());

    public string Format() => $"{Sequence}-{Random}";

    /// <summary>
    /// Null for null or empty text.
    /// </summary>
    public static RandomSequence? Parse(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        var separator = value.IndexOf('-');
        return new RandomSequence(long.Parse(value[..separator]), value[(separator + 1)..]);
    }

    public override string ToString() => Format();

    private static string NewRandom() => Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
}
