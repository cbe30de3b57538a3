using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A change log schema: its name and version, and for a custom one the base it inherits.
/// </summary>
public class V3SchemaResource
{
    public string? Name { get; set; }

    public string? Version { get; set; }

    public string? BaseName { get; set; }

    public string? BaseVersion { get; set; }

    /// <summary>
    /// Null for a schema the server does not know.
    /// </summary>
    public ChangeLogSchema? CreateSchema()
    {
        return ChangeLogSchemaHelper.Get(Name, Version == null ? null : System.Version.Parse(Version), BaseName,
            BaseVersion == null ? null : System.Version.Parse(BaseVersion));
    }

    public static V3SchemaResource Create(ChangeLogSchema schema)
    {
        return new V3SchemaResource
        {
            Name = schema.Type.Name,
            Version = schema.Type.Version.ToString(),
            BaseName = schema.BaseType?.Name,
            BaseVersion = schema.BaseType?.Version.ToString()
        };
    }
}
