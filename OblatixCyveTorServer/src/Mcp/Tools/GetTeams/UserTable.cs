/*
 * Describes the user table for team results, mapping requested field paths with a "user/" prefix
 * to user columns and reading each column from a referenced row.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

public static class UserTable
{
    public static bool ContainsAnyUserFields(IReadOnlySet<string> fields)
    {
        return fields.Any(f => f.StartsWith("user/", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Always yields "ref" first, then each selected user column in a fixed order. For example,
    /// {"user/email", "team/name"} yields "ref" and "email". Matching here follows the comparer of
    /// the given set, while the prefix check above ignores case.
    /// </summary>
    public static IEnumerable<string> GetFields(IReadOnlySet<string> fields)
    {
        yield return "ref";

        if (fields.Contains("user/id"))
            yield return "id";
        if (fields.Contains("user/username"))
            yield return "username";
        if (fields.Contains("user/name"))
            yield return "name";
        if (fields.Contains("user/displayName"))
            yield return "displayName";
        if (fields.Contains("user/email"))
            yield return "email";
        if (fields.Contains("user/status"))
            yield return "status";
        if (fields.Contains("user/primaryTeamId"))
            yield return "primaryTeamId";
    }

    /// <summary>
    /// Column names are matched without regard to case. The status column holds the enum's name as
    /// a string.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, Func<RefRow<Row>, object?>> FieldSelectors = new Dictionary<string, Func<RefRow<Row>, object?>>(StringComparer.OrdinalIgnoreCase)
    {
        { "ref", u => u.Ref },
        { "id", u => u.Data.Id },
        { "username", u => u.Data.Username },
        { "name", u => u.Data.Name },
        { "displayName", u => u.Data.DisplayName },
        { "email", u => u.Data.Email },
        { "status", u => u.Data.Status.ToString() },
        { "primaryTeamId", u => u.Data.PrimaryTeamId },
    };

    public record Row(int Id, string? Username, string? Name, string? DisplayName, string? Email, UserStatusModel Status, int? PrimaryTeamId)
    {
        /// <summary>
        /// Copies the user's fields into a row without changing them, and keeps the status as the
        /// enum value.
        /// </summary>
        public static Row Create(UserModel user)
        {
            return new Row(user.Id, user.Username, user.Name, user.DisplayName, user.Email, user.Status, user.PrimaryTeamId);
        }
    }
}
