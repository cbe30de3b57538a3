using Oblatix.CyveTor.Shared.Databases.Timelines;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A change of a change log: set ("set", the default) an entity to the values, or delete it.
/// </summary>
public class V3ChangeResource
{
    public string? ChangeId { get; set; }

    public string EntityId { get; set; }

    public string? Action { get; set; }

    public EntityValues? Values { get; set; }

    public Change CreateChange()
    {
        // Case does not matter, so "Delete" is accepted. Any other value throws
        // ValidationException, which names the value as it was sent.
        var action = Action?.ToLowerInvariant() switch
        {
            null or "set" => ChangeAction.Set,
            "delete" => ChangeAction.Delete,
            _ => throw new System.ComponentModel.DataAnnotations.ValidationException($"Invalid change action '{Action}'.")
        };

        // Any ChangeId sent by the client is ignored, and the new change has no id.
        return new Change(null, EntityId, action, Values);
    }

    public static V3ChangeResource Create(Change change)
    {
        return new V3ChangeResource
        {
            ChangeId = change.ChangeId?.Format(),
            EntityId = change.EntityId,
            Action = change.Action == ChangeAction.Delete ? "delete" : "set",
            Values = change.Values
        };
    }
}
