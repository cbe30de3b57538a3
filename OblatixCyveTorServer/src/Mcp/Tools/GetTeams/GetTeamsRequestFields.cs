/*
 * Constants for the field names the get-teams tool accepts, with team fields bare and member
 * fields under the "user/" prefix. All gathers every constant except the prefix into a
 * case-insensitive set. The handler checks requested fields against that set, so a field must be
 * added there to be accepted.
 */
namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// Known request fields.
/// </summary>
public static class GetTeamsRequestFields
{
    public const string UserPathPrefix = "user/";

    public const string Id = "id";
    public const string Name = "name";
    public const string ExternalSourceName = "externalSourceName";
    public const string UserId = "user/id";
    public const string UserUsername = "user/username";
    public const string UserName = "user/name";
    public const string UserDisplayName = "user/displayName";
    public const string UserEmail = "user/email";
    public const string UserStatus = "user/status";
    public const string UserPrimaryTeamId = "user/primaryTeamId";

    /// <summary>
    /// All known field names.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        Id,
        Name,
        ExternalSourceName,
        UserId,
        UserUsername,
        UserName,
        UserDisplayName,
        UserEmail,
        UserStatus,
        UserPrimaryTeamId,
    };
}
