namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// A named value of a timeline; IsUserProperty marks one its owner set.
/// </summary>
public record TimelineProperty(string Name, string? Value, string? ValueHash, bool IsUserProperty)
{
    public static TimelineProperty Create(string name, string? value, string? valueHash, bool isUserProperty) => new(name, value, valueHash, isUserProperty);
}
