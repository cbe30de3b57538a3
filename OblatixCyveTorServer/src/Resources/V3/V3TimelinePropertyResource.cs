using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A timeline property. Answers carry its value hash, and its value only when asked for; an update
/// may carry the action "delete".
/// </summary>
public class V3TimelinePropertyResource
{
    public string Name { get; set; }

    public string? Value { get; set; }

    public string? ValueHash { get; set; }

    public string? Action { get; set; }

    public static V3TimelinePropertyResource CreateDefault(TimelineProperty property) => new() { Name = property.Name, ValueHash = property.ValueHash };

    /// <summary>
    /// With the values, but for those whose hash the client already knows.
    /// </summary>
    public static Func<TimelineProperty, V3TimelinePropertyResource> CreateWithAllPropertyValues(string[]? knownValueHashes)
    {
        return property => new V3TimelinePropertyResource
        {
            Name = property.Name,
            ValueHash = property.ValueHash,
            Value = knownValueHashes?.Contains(property.ValueHash) == true ? null : property.Value
        };
    }
}
