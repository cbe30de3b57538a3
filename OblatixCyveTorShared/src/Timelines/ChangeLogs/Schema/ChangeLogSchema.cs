using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// The kind of a change log (what its entities are), and the kind it inherits from.
/// </summary>
public record ChangeLogSchema(ChangeLogSchemaType Type, ChangeLogSchemaType? BaseType)
{
    public ChangeLogSchema CreateInherited(string name, Version version) => new(new ChangeLogSchemaType(name, version) { BaseType = Type }, Type);
}

/// <summary>
/// A kind of change log, with the kind it inherits from when that is known; two are the same kind
/// by name and version alone.
/// </summary>
public record ChangeLogSchemaType(string Name, [property: JsonConverter(typeof(VersionConverter))] Version Version)
{
    public ChangeLogSchemaType? BaseType { get; init; }

    public virtual bool Equals(ChangeLogSchemaType? other) => other is not null && Name == other.Name && Version == other.Version;

    public override int GetHashCode() => HashCode.Combine(Name, Version);
}
