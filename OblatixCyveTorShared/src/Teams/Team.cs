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
    /// A member as the user pickers write it: "userId;environmentId" ("5;" or "5" without a device;
    /// user 0 when no user id is there).
    /// </summary>
    public static TeamMember Parse(string value)
    {
        var parts = value.Split(';');
        return new TeamMember(int.TryParse(parts[0], out var userId) ? userId : 0, parts.Length > 1 && parts[1].Length > 0 ? parts[1] : null);
    }
}

public record TeamSource(string Name);
