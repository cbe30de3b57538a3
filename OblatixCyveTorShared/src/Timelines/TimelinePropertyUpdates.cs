/*
 * Each Set or Delete returns a new instance with one more closure added to an immutable list, so a
 * shared value such as Empty is never changed. ApplyTo indexes the given properties by name and
 * runs the closures in the order they were added. Set then Delete of "a" leaves no "a"; Delete
 * then Set leaves the set one.
 */
using System.Collections.Immutable;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// Property changes to apply together, in order: properties to set and names to delete.
/// </summary>
public class TimelinePropertyUpdates
{
    public static readonly TimelinePropertyUpdates Empty = new(ImmutableList<Func<Dictionary<string, TimelineProperty>, bool>>.Empty);

    private readonly ImmutableList<Func<Dictionary<string, TimelineProperty>, bool>> _updates;

    private TimelinePropertyUpdates(ImmutableList<Func<Dictionary<string, TimelineProperty>, bool>> updates)
    {
        _updates = updates;
    }

    public TimelinePropertyUpdates Set(string name, string? value, string? valueHash, bool isUserProperty)
    {
        var property = TimelineProperty.Create(name, value, valueHash, isUserProperty);
        // The assignment is compared with null only to give the bool the closure type needs; Set
        // replaces any existing property of that name.
        return new TimelinePropertyUpdates(_updates.Add(properties => (properties[name] = property) != null));
    }

    public TimelinePropertyUpdates Delete(string name) => new(_updates.Add(properties => properties.Remove(name)));

    public TimelineProperty[] ApplyTo(IEnumerable<TimelineProperty> properties)
    {
        // ToDictionary throws ArgumentException when two input properties share a name.
        var byName = properties.ToDictionary(p => p.Name);
        _updates.ForEach(update => update(byName));
        return byName.Values.ToArray();
    }
}
