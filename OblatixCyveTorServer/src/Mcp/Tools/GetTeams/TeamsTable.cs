using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// Teams table layout. Each team row carries only its member user IDs (MemberRefs); user details
/// accumulate in the separate "users" table (<see cref="UserTable"/>), so members appearing in
/// many teams are stored once.
/// </summary>
public static class TeamsTable
{
	/// <summary>
	/// Output order is fixed (id, name, externalSourceName, memberRefs) regardless of the order
	/// fields were requested in.
	/// </summary>
	public static IEnumerable<string> GetFields(IReadOnlySet<string> fields)
	{
		if (fields.Contains("id")) yield return "id";
		if (fields.Contains("name")) yield return "name";
		if (fields.Contains("externalSourceName")) yield return "externalSourceName";

		// Teams carry member refs whenever any user property is wanted, so members can be joined
		// back to the "users" table (which holds the requested user fields).
		if (UserTable.ContainsAnyUserFields(fields))
			yield return "memberRefs";
	}

	/// <summary>
	/// Lookup ignores case, so "Name" and "name" select the same column; keys match the names
	/// yielded by GetFields.
	/// </summary>
	public static readonly IReadOnlyDictionary<string, Func<Row, object?>> FieldSelectors =
		new Dictionary<string, Func<Row, object?>>(StringComparer.OrdinalIgnoreCase)
		{
			["id"]                 = t => t.Id,
			["name"]               = t => t.Name,
			["externalSourceName"] = t => t.ExternalSourceName,
			["memberRefs"]         = t => t.MemberRefs,
		};

	/// <summary>
	/// MemberRefs is null when no user field was requested, and then the column is not emitted.
	/// </summary>
	public record Row(int Id, string Name, string? ExternalSourceName, int[]? MemberRefs);
}
