/*
 * Builds the user picker model for the current caller. It loads every user, including archived
 * ones, along with the translations, then narrows the result by the caller's team-list permission.
 * Global permission keeps all teams and adds an everyone entry with id 0. Otherwise only teams
 * authorized on the token are loaded, and users are cut down to members of those teams. Teams
 * appear only if they have a member with no environment id, and the caller is returned separately
 * as a translated me entry.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;


namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

public class UserPickerUsersAndTeamsProvider
{
    private readonly IUserDatabase _userDatabase;
    private readonly TranslationCache _translationCache;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly TeamDatabase _teamDatabase;
    private readonly IUserAccessor _userAccessor;


    public UserPickerUsersAndTeamsProvider(
        IUserAccessor userAccessor,
        TeamDatabase teamDatabase,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUserDatabase userDatabase,
        TranslationCache translationCache)
    {
        _userAccessor = userAccessor;
        _teamDatabase = teamDatabase;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userDatabase = userDatabase;
        _translationCache = translationCache;
    }

    public async Task<UserPickerModel> Get(CancellationToken cancellationToken = default)
    {
        // Archived users are included here, so they stay in the list unless the team filter below
        // removes them.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = true },
            cancellationToken: cancellationToken).ConfigureAwait(false);
               
        var teams = Array.Empty<Team>();
        UserPickerTeamModel? everyone = null;

        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

        // With global team-list access, no filtering happens and every loaded user is kept.
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.GetTeamList))
        {
            teams = await _teamDatabase.GetAllAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            everyone = new(0, Translate("everyone"));
        }
        else
        {
            // The token may still grant the operation on specific teams. An empty set leaves teams
            // empty, and that empties the user list as well.
            var teamIds = _authorizationTokenAccessor.Token.GetAuthorizedTeamIds(Operation.GetTeamList);

            if (teamIds.Any())
            {
                var all = await _teamDatabase.GetAllAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                teams = all.Where(t => teamIds.Contains(t.TeamId)).ToArray();
            }

            // Only memberships with a null environment id count. For example, a user who is in
            // team 5 only through an environment-bound membership is dropped.
            var teamMemberIds = teams.SelectMany(t => t.Members.Where(tm => tm.EnvironmentId == null).Select(m => m.UserId)).ToHashSet();
            users = users.Where(u => teamMemberIds.Contains(u.UserId)).ToArray();
        }
        
        var me = new UserPickerUserModel(_userAccessor.User.UserId, _userAccessor.User.Name, Translate("me"));
        var teamModels = teams.Where(t => t.Members.Any(m => m.EnvironmentId == null)).Select(i => new UserPickerTeamModel(i.TeamId, i.Name)).OrderBy(t => t.TeamName).ToArray();
        // The caller is excluded here because it is already returned as the me entry; teams and
        // users are both sorted by name.
        var userModels = users.Where(u => u.UserId != _userAccessor.User.UserId).Select(i => new UserPickerUserModel(i.UserId, i.Name, i.Name)).OrderBy(u => u.UserName).ToArray();

        return new(everyone!, me, teamModels, userModels);

        string Translate(string s) => translation.Translate(s);
    }
}
