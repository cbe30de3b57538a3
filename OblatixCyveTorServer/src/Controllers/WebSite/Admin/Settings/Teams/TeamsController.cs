/*
 * Serves the admin API for teams: loading a team as editable text lines, saving such lines back as
 * members, and deleting a team. Every action asserts EditServerSettings. A member is a user id,
 * optionally tied to a device environment. GetEnvironmentIdOrDeviceDisplayName builds the lookup
 * in either direction: the GET turns environment ids into display names, and the POST turns names
 * back into ids. FormatTeamMember and the POST's line parser share the same "username;device" line
 * form.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Teams;

[Route("ui-api/teams")]
public class TeamsController : Controller
{
    private readonly IUserDatabase _userDatabase;
    private readonly TeamDatabase _teamDatabase;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;

    public TeamsController(
        IUserDatabase userDatabase,
        TeamDatabase teamDatabase,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase)
    {
        _userDatabase = userDatabase;
        _teamDatabase = teamDatabase;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
    }

    [Authorize]
    [HttpGet]
    [Route("edit")]
    public async Task<object> Edit(int? teamId, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);

        // Without a teamId a new, unsaved team is used, and the returned Name is blank rather than
        // that team's placeholder name.
        var team = teamId == null ? Team.CreateNew("new team", null) : await _teamDatabase.GetAsync(teamId.Value, cancellationToken);

        var deviceDisplayNamesByEnvironmentIds = await GetEnvironmentIdOrDeviceDisplayName(false).ConfigureAwait(false);
        var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken);
        // AllUsers lists each username once, ignoring case, in sorted order. Members whose user id
        // matches no user are dropped. A member with an environment id is shown as
        // "username;name", and if that name is null the line is the username alone. An environment
        // id missing from the lookup makes the indexer throw.
        return new SaveTeamGetModel()
        {
            Name = teamId == null ? "" : team.Name,
            AllUsers = allUsers.Select(u => u.Username).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToArray(),
            Users = team.Members.Select(gm => new { User = allUsers.FirstOrDefault(u => u.UserId == gm.UserId), SourceName = string.IsNullOrEmpty(gm.EnvironmentId) ? null : deviceDisplayNamesByEnvironmentIds[gm.EnvironmentId] })
                .Where(x => x.User != null)
                .Select(x => FormatTeamMember(x.User!.Username, x.SourceName))
                .ToArray()
        };
    }

    /// <summary>
    /// Creates the team (no teamId) or renames it, and replaces its members with the lines of
    /// users ("username" or "username;device"); unknown users and devices are left out and named.
    /// </summary>
    [Authorize]
    [HttpPost]
    [Route("edit")]
    public async Task<TeamsHandler_AddUsers> Edit(int? teamId, string name, string? users)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);

        // Like Delete, the save ignores request cancellation.
        var team = teamId == null
            ? Team.CreateNew(name, null)
            : await _teamDatabase.GetAsync(teamId.Value, CancellationToken.None) ?? throw new NotFoundException($"No team {teamId}.");
        // Display names map to environment ids, so each line's device part is resolved by exact
        // name.
        var environmentIdsByDeviceDisplayNames = await GetEnvironmentIdOrDeviceDisplayName(true).ConfigureAwait(false);
        var allUsers = await _userDatabase.GetAllUsersAsync(CancellationToken.None);

        var missingUsers = new List<string>();
        var members = new List<TeamMember>();
        // A null users value gives no lines, so the team is saved with no members. Blank lines are
        // skipped and each line is trimmed.
        foreach (var line in (users ?? "").SplitIntoLines(StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Splits at the first ';' only, so "ann; Lab PC" gives user "ann" and device "Lab PC",
            // and any further ';' stays in the device part.
            var parts = line.Split(';', 2, StringSplitOptions.TrimEntries);
            var user = allUsers.FirstOrDefault(u => u.Username.EqualsIgnoringCase(parts[0]));
            string? environmentId = null;
            // The whole line is rejected when the user is unknown or its device name is not found.
            // Usernames match ignoring case, but device names must match the dictionary keys
            // exactly, case included.
            if (user == null || (parts.Length > 1 && !environmentIdsByDeviceDisplayNames.TryGetValue(parts[1], out environmentId)))
            {
                missingUsers.Add(line);
                continue;
            }

            members.Add(new TeamMember(user.UserId, environmentId));
        }

        // Distinct relies on TeamMember's own equality to drop repeated entries. NoOfInsertedUsers
        // and GroupId are read from the team that SaveAsync returns.
        team = await _teamDatabase.SaveAsync(team with { Name = name, Members = members.Distinct().ToArray() }, CancellationToken.None);
        return new TeamsHandler_AddUsers { MissingUsers = missingUsers.ToArray(), NoOfInsertedUsers = team.Members.Length, GroupId = team.TeamId };
    }

    [Authorize]
    [HttpPost]
    [Route("delete")]
    public async Task Delete(int teamId)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);

        await _teamDatabase.DeleteAsync(teamId, CancellationToken.None);
    }

    /// <summary>
    /// Builds the inverse of the POST's line form: the username alone when there is no source name,
    /// else "username;source".
    /// </summary>
    private string FormatTeamMember(string username, string? sourceName)
    {
        if (sourceName == null)
        {
            return username;
        }

        return username + ';' + sourceName;
    }

    /// <summary>
    /// True maps display name (the owner's name for the device, else the client's) to environment
    /// id, false maps environment id to display name; in the first form two devices with the same
    /// display name make ToDictionary throw, and devices without a name are left out.
    /// </summary>
    private async Task<Dictionary<string, string>> GetEnvironmentIdOrDeviceDisplayName(bool getEnvironmentIdAsValue)
    {
        if (getEnvironmentIdAsValue)
        {
            var environments = await _timelineEnvironmentDatabase.GetAllAsync(CancellationToken.None).ConfigureAwait(false);
            return environments.Select(e => (Name: e.GetShownName(), e.Environment.EnvironmentId)).Where(e => e.Name != null)
                .ToDictionary(e => e.Name!, e => e.EnvironmentId);
        }
        else
        {
            var environments = await _timelineEnvironmentDatabase.GetAllAsync(CancellationToken.None).ConfigureAwait(false);
            return environments.ToDictionary(e => e.Environment.EnvironmentId, e => e.GetShownName());
        }
    }
}

/// <summary>
/// Result of the POST edit: the rejected lines, trimmed as typed, the member count after saving,
/// and the team's id.
/// </summary>
public class TeamsHandler_AddUsers
{
    public string[] MissingUsers { get; set; }
    public int NoOfInsertedUsers { get; set; }
    public int GroupId { get; set; }
}

/// <summary>
/// Key joins UserId with the fixed UserType 1, so user 7 gets the key "7;1".
/// </summary>
public class User
{
    public string Key { get; private set; }
    public string Name { get; private set; }
    public int UserId { get; private set; }
    public int UserType { get; private set; }
    public bool IsSelected { get; private set; }

    public User(int userId, string name, bool isSelected)
    {
        UserId = userId;
        Name = name;
        IsSelected = isSelected;
        UserType = 1;
        Key = $"{UserId};{UserType}";
    }
}
