using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// The kind of a change log (what its entities are), and the kind it inherits from.
/// </summary>
public record ChangeLogSchema(ChangeLogSchemaType Type, ChangeLogSchemaType? BaseType)
{
    public ChangeLogSchema CreateInherited(string name, Version version) => new(new ChangeLogSchemaType(name, version), Type);
}

public record ChangeLogSchemaType(string Name, [property: JsonConverter(typeof(VersionConverter))] Version Version);
