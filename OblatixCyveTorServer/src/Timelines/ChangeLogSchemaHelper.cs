/*
 * Finds a change-log schema by name and version. It looks for a known non-base schema first. If
 * none matches, it builds an inherited schema from a base schema. Any version left null counts as
 * 1.0.0.0.
 */
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Timelines;

public static class ChangeLogSchemaHelper
{
	private static readonly ChangeLogSchema[] AllBase = [ ChangeLogSchemas.Group, ChangeLogSchemas.GroupList ];
	private static readonly ChangeLogSchema[] AllNonBase = [ ChangeLogSchemas.Application, ChangeLogSchemas.Document, ChangeLogSchemas.ComputerUsage, ChangeLogSchemas.Tag ];
	private static readonly Version DefaultSchemaVersion = new(1, 0, 0, 0);
	private static readonly ChangeLogSchema DefaultBaseSchema = ChangeLogSchemas.Group;

	public static ChangeLogSchema? Get(string? name, Version? version, string? baseName, Version? baseVersion)
	{
		if (name is null)
		{
			return null;
		}
		
		var schema = AllNonBase.FirstOrDefault(st => st.Type.Name == name && st.Type.Version == (version ?? DefaultSchemaVersion));
		if (schema is null)
		{
			var baseSchema = baseName is not null ? AllBase.FirstOrDefault(st => st.Type.Name == baseName && st.Type.Version == (baseVersion ?? DefaultSchemaVersion)) : DefaultBaseSchema;
			if (baseSchema is not null)
			{
				schema = baseSchema.CreateInherited(name, version ?? DefaultSchemaVersion);
			}
		}
		
		return schema;
	}
}
