using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

/// <summary>
/// The schema of a timeline that a client of protocol version 2 publishes: type "ActivityTimeline"
/// with the activity type "{schema}Activity" as its generic type, for the schemas such a device
/// records.
/// </summary>
public static class LegacyTimelineTypeSchemaMap
{
    private static readonly ChangeLogSchema[] Schemas = [ChangeLogSchemas.Application, ChangeLogSchemas.Document, ChangeLogSchemas.ComputerUsage, ChangeLogSchemas.Tag];

    public static ChangeLogSchema? GetSchema(string? typeName, string? genericTypeName)
    {
        return typeName == "ActivityTimeline"
            ? Schemas.FirstOrDefault(s => s.Type.Name + "Activity" == genericTypeName)
            : null;
    }
}
