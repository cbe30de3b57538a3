/*
 * Names of the columns a users query may request.
 */
namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public static class GetUsersRequestFields
{
    public const string Id = "id";
    public const string Username = "username";
    public const string Name = "name";
    public const string DisplayName = "displayName";
    public const string Email = "email";
    public const string Status = "status";
    public const string PrimaryTeamId = "primaryTeamId";

    /// <summary>
    /// Case-insensitive set used to validate requested fields, so "ID" and "id" are both accepted.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(
        [Id, Username, Name, DisplayName, Email, Status, PrimaryTeamId],
        StringComparer.OrdinalIgnoreCase
    );
}
