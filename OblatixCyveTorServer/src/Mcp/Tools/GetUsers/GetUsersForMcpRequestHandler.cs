/*
 * Answers a users query for the MCP tool: it checks the requested field names, loads the users
 * visible to the current user, keeps those passing the user filter and then the OData filter,
 * sorts them by id and builds a table holding only the requested columns. Any exception, an
 * invalid field included, is logged and returned as an error response carrying its message.
 */
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public class GetUsersForMcpRequestHandler(
    ILogger<GetUsersForMcpRequestHandler> logger,
    VisibleUsersChecker visibleUsersChecker,
    IUserAccessor userAccessor
) : IRequestHandler<GetUsersForMcpRequest, GetUsersForMcpResponse>
{
    public async Task<GetUsersForMcpResponse> Handle(
        GetUsersForMcpRequest request,
        CancellationToken cancellationToken = default
    )
    {
        try
        {
            ValidateFields(request.Fields);
            // Deduplicates case-insensitively, so ["id", "ID"] yields one id column.
            var fields = request.Fields.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var visibleUsers = await visibleUsersChecker
                .GetAllUsersVisibleToCurrentUserAsync(cancellationToken)
                .ConfigureAwait(false);

            // The user filter needs only ids, so it runs before mapping to UserModel; the OData
            // filter runs after the mapping.
            var matchesUser = UserFilterPredicate.Build(request.UserFilter, userAccessor);
            var users = visibleUsers
                .Where(u => matchesUser(u.UserId))
                .Select(UserModel.Create)
                .ApplyODataFilter(request.Filter)
                .OrderBy(u => u.Id)
                .ToArray();

            var table = McpTableFactory.Create(users, [.. UsersTable.GetFields(fields)], UsersTable.FieldSelectors);

            return GetUsersForMcpResponse.Success(table);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error getting users");
            return GetUsersForMcpResponse.Error(ex.Message);
        }
    }

    private static void ValidateFields(string[] fields)
    {
        // Matching uses the case-insensitive comparer of All, so "Email" passes while "mail" is
        // listed in the error message.
        string[] invalidFields = [.. fields.Where(f => !GetUsersRequestFields.All.Contains(f))];
        if (invalidFields.Any())
        {
            throw new ArgumentException(
                $"Invalid fields: {string.Join(", ", invalidFields)}. "
                    + $"Valid fields are: {string.Join(", ", GetUsersRequestFields.All)}",
                nameof(fields)
            );
        }
    }
}
