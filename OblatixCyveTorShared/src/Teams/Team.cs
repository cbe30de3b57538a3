namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// A team of users, stored as a document. Source names the outside system a team is synced from.
/// </summary>
public record Team(int TeamId, string Name, TeamMember[] Members, TeamSource? Source)
{
    /// <summary>
    /// A team not stored yet (id 0), without members.
    /// </summary>
    public static Team CreateNew(string name, TeamSource? source) => new(0, name, [], source);
}

/// <summary>
/// A member of a team: a user, or one device (environment) of a user.
/// </summary>
public record TeamMember(int UserId, string? EnvironmentId)
{
    /// <summary>
    /// A user id ("5"), or a user id and a device ("5;pc1").
    /// </summary>
    public static TeamMember Parse(string value) =>
        value.Split(';', 2) is [var userId, var environmentId] ? new TeamMember(int.Parse(userId), environmentId) : new TeamMember(int.Parse(value), null);
}

public record TeamSource(string Name);
