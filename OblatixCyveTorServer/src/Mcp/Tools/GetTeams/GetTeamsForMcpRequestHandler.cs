using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// Handles the GetTeamsForMcp request and returns the list of teams.
/// </summary>
public class GetTeamsForMcpRequestHandler(
    ILogger<GetTeamsForMcpRequestHandler> logger,
    TeamDatabase teamDatabase,
    IUserDatabase userDatabase,
    IAuthorizationTokenAccessor authorizationTokenAccessor)
    : IRequestHandler<GetTeamsForMcpRequest, GetTeamsForMcpResponse>
{
    /// <inheritdoc />
    public async Task<GetTeamsForMcpResponse> Handle(GetTeamsForMcpRequest request, CancellationToken cancellationToken = default)
    {
        // Invalid fields, filter failures and database errors all end in the catch below, so
        // callers always receive a response rather than an exception.
        try
        {
            ValidateFields(request.Fields);

            // The set is case-insensitive, so "ID" and "id" count as one selected field.
            IReadOnlySet<string> fields = request.Fields.ToHashSet(StringComparer.OrdinalIgnoreCase);
            bool includeUsers = UserTable.ContainsAnyUserFields(fields);
            bool filterReferencesMembers = request.Filter != null
                && request.Filter.Contains("members/", StringComparison.OrdinalIgnoreCase);

            var visibleTeams = await GetVisibleTeamsAsync(cancellationToken).ConfigureAwait(false);
            // Without either need, an empty map is passed and no user query runs.
            Dictionary<int, UserModel> userById = (includeUsers || filterReferencesMembers)
                ? await GetReferencedUsersAsync(visibleTeams, cancellationToken).ConfigureAwait(false)
                : [];

            // Filtering runs on the built TeamModel objects, after member users are attached, and
            // sorting by Id happens after filtering.
            var teamModels = visibleTeams
                .Select(t => TeamModel.Create(t, userById))
                .ApplyODataFilter(request.Filter)
                .OrderBy(t => t.Id)
                .ToArray();

            var teamRowsBuilder = new TeamTableRowBuilder(includeUsers);
            foreach (var teamModel in teamModels)
            {
                teamRowsBuilder.Add(teamModel);
            }

            var teamsTable = McpTableFactory.Create(
                teamRowsBuilder.Teams,
                TeamsTable.GetFields(fields).ToArray(),
                TeamsTable.FieldSelectors,
                false);

            var usersTable = includeUsers
                ? McpTableFactory.CreateIfNotEmpty(
                    teamRowsBuilder.Users,
                    UserTable.GetFields(fields).ToArray(),
                    UserTable.FieldSelectors,
                    false)
                : null;

            return GetTeamsForMcpResponse.Success(teamsTable, usersTable);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting teams");
            return GetTeamsForMcpResponse.Error(e.Message);
        }
    }

    /// <summary>
    /// Loads every team, then narrows the result. Full UserMembership_Edit authorization returns
    /// all teams; otherwise only teams whose ids the token authorizes for that operation are kept,
    /// and no such ids gives an empty array.
    /// </summary>
    private async Task<Team[]> GetVisibleTeamsAsync(CancellationToken cancellationToken)
    {
        var token = authorizationTokenAccessor.Token;
        var allTeams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

        if (token.IsAuthorized(Operation.UserMembership_Edit))
        {
            return allTeams;
        }

        var teamIds = token.GetAuthorizedTeamIds(Operation.UserMembership_Edit);
        if (teamIds.Length == 0)
        {
            return [];
        }

        return allTeams
            .Where(t => teamIds.Contains(t.TeamId))
            .ToArray();
    }

    /// <summary>
    /// The hash set removes duplicates: two teams that both contain user 5 cause user 5 to be
    /// queried once. When there are no members, the method returns early without querying the
    /// database.
    /// </summary>
    private async Task<Dictionary<int, UserModel>> GetReferencedUsersAsync(IEnumerable<Team> teams, CancellationToken cancellationToken)
    {
        var userIds = teams
            .SelectMany(t => t.Members)
            .Select(m => m.UserId)
            .ToHashSet();

        if (userIds.Count == 0)
        {
            return [];
        }

        var users = await userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserIds([.. userIds]),
            cancellationToken).ConfigureAwait(false);

        return users.ToDictionary(u => u.UserId, UserModel.Create);
    }

    /// <summary>
    /// All uses OrdinalIgnoreCase, so "Name" passes while "team" throws an ArgumentException that
    /// lists every valid field.
    /// </summary>
    private static void ValidateFields(string[] fields)
    {
        var invalid = fields
            .Where(f => !GetTeamsRequestFields.All.Contains(f))
            .ToArray();

        if (invalid.Any())
        {
            throw new ArgumentException(
                $"Invalid fields: {string.Join(", ", invalid)}. " +
                $"Valid fields are: {string.Join(", ", GetTeamsRequestFields.All)}",
                nameof(fields));
        }
    }
}
