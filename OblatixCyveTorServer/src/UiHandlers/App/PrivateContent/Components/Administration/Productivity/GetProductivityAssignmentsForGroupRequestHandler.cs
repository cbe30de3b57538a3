/*
 * Returns the productivity assignments set for one group, with the lookup lists needed to show
 * them, to an admin caller. The handler checks the caller's token, loads all users and teams, then
 * filters the non-browser assignments down to those whose key group equals the requested group. A
 * fixed sort order is applied before each assignment is mapped to a view model.
 */
#nullable enable

using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;
public class GetProductivityAssignmentsForGroupRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserDatabase userDatabase, TeamDatabase teamDatabase, TranslationCache translationCache, ProductivityAssignmentsReader productivityAssignmentsReader)
    : IRequestHandler<GetProductivityAssignmentsForGroupRequest, GetProductivityAssignmentsForGroupResponse>
{
    public async Task<GetProductivityAssignmentsForGroupResponse> Handle(GetProductivityAssignmentsForGroupRequest request, CancellationToken cancellationToken)
    {
        // This check runs before any data is loaded.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.IsAdmin);

        var users = await userDatabase.GetAllUsersAsync(cancellationToken);
        var teams = await teamDatabase.GetAllAsync(cancellationToken);

        // The request's group type is converted so the group can be compared for equality with
        // stored assignment keys.
        var requestAssignmentGroup = new AssignmentGroup(request.GroupType.ToAssignmentGroupType(), request.GroupKey);

        var assignments = (await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false))
            .AllExcludingBrowsers
            .Where(a => a.Key.Group == requestAssignmentGroup)
            .OrderBy(a => a.Key.Assignee is null ? 0 : 1).ThenBy(a => a.Key.Assignee?.Type == AssigneeType.User ? 0 : 1).ThenBy(a => a.Key.Assignee?.Id)
            .ToArray();
        var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

        // Team and user name lists are each sorted by name for display.
        return new(
            AssigneeTypeNames.Get(translation).Select(AssigneeTypeNameModel.Create).ToArray(),
            teams.Select(AssigneeNameModel.Create).OrderBy(a => a.Name).ToArray(),
            users.Select(AssigneeNameModel.Create).OrderBy(a => a.Name).ToArray(),
            assignments.Select(GroupAssignmentModel.Create).ToArray()
        );
    }
}
