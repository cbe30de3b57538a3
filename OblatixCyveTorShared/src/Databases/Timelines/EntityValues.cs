using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.Databases.Timelines;

/// <summary>
/// The values of an entity of a change log (such as an activity's start, end and name), by name.
/// </summary>
[JsonConverter(typeof(EntityValuesConverter))]
public class EntityValues : Dictionary<string, JToken?>
{
    public EntityValues()
        : base(StringComparer.OrdinalIgnoreCase)
    {
    }
}
