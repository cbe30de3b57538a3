/*
 * Answers the environments tool request. It checks the requested fields, then keeps each device
 * that either is owned by a visible user matching the user filter or hosts a timeline in that
 * filter. The kept devices are filtered with the request's OData expression, sorted by id and laid
 * out as a table. When owner fields are asked for, owners move to a separate users table that each
 * environment row points to by number. The static constructor builds the OData model once for all
 * calls, and any exception is logged and returned as a response holding only its message.
 */
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;
using Oblatix.CyveTor.Server.Mcp.Tools.GetTimelines;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetEnvironments;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetEnvironments;

/// <summary>
/// Lists the devices owned by the users in the filter whom the current user may see, and those the
/// timelines in the filter that the current user may see are homed on; owners as refs into a users
/// table.
/// </summary>
public class GetEnvironmentsForMcpRequestHandler(
    ILogger<GetEnvironmentsForMcpRequestHandler> logger,
    TimelineServiceHelper timelineServiceHelper,
    TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    VisibleUsersChecker visibleUsersChecker,
    IUserAccessor userAccessor,
    GlobalAppSettings appSettings)
    : IRequestHandler<GetEnvironmentsForMcpRequest, GetEnvironmentsForMcpResponse>
{
    private static readonly IEdmModel EdmModel;
    private static readonly IEdmEntitySet EntitySet;

    /// <summary>
    /// Registers UserStatusModel and UserModel along with the Environments set, keyed by Id, so the
    /// filter expression can reach owner properties. Lower camel case makes the filter's property
    /// names match field names such as "operatingSystem".
    /// </summary>
    static GetEnvironmentsForMcpRequestHandler()
    {
        var builder = new ODataConventionModelBuilder().EnableLowerCamelCase();
        builder.EnumType<UserStatusModel>();
        builder.ComplexType<UserModel>();
        builder.EntitySet<EnvironmentModel>("Environments").EntityType.HasKey(x => x.Id);
        EdmModel = builder.GetEdmModel();
        // The name looked up here must equal the set name registered above.
        EntitySet = EdmModel.EntityContainer.FindEntitySet("Environments").MustNotBeNull();
    }

    public async Task<GetEnvironmentsForMcpResponse> Handle(GetEnvironmentsForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Owner fields use the "user/..." names of the timelines tool, so both tools accept
            // the same owner field names.
            string[] allFields = [..EnvironmentModel.Fields, ..GetTimelinesForMcpRequestHandler.UserFields];
            McpRequestChecks.CheckFields(request.Fields, allFields);

            // The set ignores case, so "Name" and "name" select the same column.
            var fields = request.Fields.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var matchesUser = UserFilterPredicate.Build(request.UserFilter, userAccessor);
            // The users are keyed by id so that the owner checks and lookups below are dictionary
            // hits.
            var users = (await visibleUsersChecker.GetAllUsersVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false))
                .Where(u => matchesUser(u.UserId)).ToDictionary(u => u.UserId, UserModel.Create);
            // These ids let a device through even when its owner is outside the visible, matching
            // users.
            var timelineEnvironmentIds = (await timelineServiceHelper.GetTimelinesInUserFilterAsync(request.UserFilter, userAccessor, cancellationToken).ConfigureAwait(false))
                .Select(t => t.EnvironmentId).ToHashSet();
            var serverEnvironmentId = appSettings.GetSnapshot().GetCurrentSystemEnvironment().EnvironmentId;

            // Because && binds tighter than ||, either condition alone keeps a device. A device
            // kept only for its timeline, whose owner is not in users, gets a null Owner. The
            // OData filter runs on the built models, so it sees the model's property names.
            var environments = (await timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
                .Where(e => e.OwnerId is { } ownerId && users.ContainsKey(ownerId) || timelineEnvironmentIds.Contains(e.Environment.EnvironmentId))
                .Select(e => EnvironmentModel.Create(e.Environment.EnvironmentId, e, serverEnvironmentId, e.OwnerId is { } ownerId ? users.GetValueOrDefault(ownerId) : null))
                .ApplyODataFilter(request.Filter, EdmModel, EntitySet)
                .OrderBy(e => e.Id, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            var includeUsers = UserTable.ContainsAnyUserFields(fields);
            var userRows = new TableRows<UserTable.Row>();
            // Only when owner fields were requested and an owner is known does the row get the
            // Value returned by GetOrAdd as its ownerRef.
            var rows = environments.Select(e => (Environment: e, OwnerRef: includeUsers && e.Owner != null ? userRows.GetOrAdd(UserTable.Row.Create(e.Owner)).Value : (int?) null)).ToArray();
            // Each environment selector is wrapped to read the environment out of the row tuple.
            // "ownerRef" is added separately because it is not one of EnvironmentModel.Fields.
            var selectors = EnvironmentModel.FieldSelectors.ToDictionary(s => s.Key, s => (Func<(EnvironmentModel Environment, int? OwnerRef), object?>) (r => s.Value(r.Environment)),
                StringComparer.OrdinalIgnoreCase);
            selectors["ownerRef"] = r => r.OwnerRef;

            // Columns follow the order of EnvironmentModel.Fields, not the order of the request,
            // and ownerRef comes last when owners are included.
            return new GetEnvironmentsForMcpResponse(
                rows.Length == 0 ? "No environments found." : null,
                McpTableFactory.Create(rows, [..EnvironmentModel.Fields.Where(fields.Contains), ..includeUsers ? ["ownerRef"] : Array.Empty<string>()], selectors, false),
                includeUsers ? McpTableFactory.CreateIfNotEmpty(userRows.Rows(), UserTable.GetFields(fields).ToArray(), UserTable.FieldSelectors, false) : null);
        }
        catch (Exception e)
        {
            // The exception message becomes the response's note, so the caller sees why the
            // request failed.
            logger.LogError(e, "Error getting environments");
            return new GetEnvironmentsForMcpResponse(e.Message);
        }
    }
}
