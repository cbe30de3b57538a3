using Oblatix.CyveTor.Shared.Databases.Timelines;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// One change of a change log: an entity (such as an activity with its start and end) is set to
/// the values, or deleted. ChangeId is given when the change is stored.
/// </summary>
public record Change(RandomSequence? ChangeId, string EntityId, ChangeAction Action, EntityValues? Values);

public enum ChangeAction
{
    Set,
    Delete
}
