/*
 * Exposes timeline listing as an MCP tool. GetTimelinesServerMcpRequest carries the caller's
 * arguments, and its Description attributes document the field selectors and OData filter syntax
 * for whoever calls the tool. The tool converts that request into a shared mediator request and
 * sends it through the injected mediator. It then maps the reply field by field into
 * GetTimelinesServerMcpResponse, which is returned as structured content. No filtering or field
 * checking happens here; request values are passed on as given.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelines;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using ModelContextProtocol.Server;

#pragma warning disable CS1591

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelines;

public record GetTimelinesServerMcpRequest(
    [property: Description("Fields to include. " +
                           "Available fields: " +
                           "key, " +
                           "type, " +
                           "lastUpdatedUtcTime, " +
                           "firstActivityStartTime, " +
                           "lastActivityEndTime, " +
                           "environment/id, " +
                           "environment/name, " +
                           "environment/application, " +
                           "environment/operatingSystem, " +
                           "user/id, " +
                           "user/username, " +
                           "user/name, " +
                           "user/displayName, " +
                           "user/email, " +
                           "user/status. " +
                           "When environment fields are requested, the timelines table includes environmentRef and the response includes an environments table. " +
                           "Requesting any user/* field adds an ownerRef column to the timelines table pointing to the matching row in the users table. " +
                           "user/displayName is a computed value: user/name if non-empty, else user/username without domain.")]
    string[] Fields,
    [property: Description("OData $filter to apply to the results. All fields can be used. " +
                           "Use case-insensitive filtering by default. " +
                           "Local times: 'YYYY-MM-DDTHH:MM:SS' (with quotes). " +
                           "UTC times: YYYY-MM-DDTHH:MM:SSZ (no quotes). " +
                           "Examples:\n" +
                           "- type eq 'CyveTor/Applications'\n" +
                           "- environment/id eq '3fa85f64-5717-4562-b3fc-2c963f66afa6'\n" +
                           "- key eq '7c9e6679-7425-40de-944b-e07fc1f90ae7'\n" +
                           "- firstActivityStartTime gt '2024-01-01T00:00:00'\n" +
                           "- lastActivityEndTime ge '2024-12-01T00:00:00'\n" +
                           "- lastUpdatedUtcTime gt 2024-01-01T00:00:00Z\n" +
                           "- type eq 'CyveTor/Documents' and environment/id eq '3fa85f64-5717-4562-b3fc-2c963f66afa6'\n" +
                           "- contains(tolower(type), 'cyvetor')\n" +
                           "- owner/email eq 'user@example.com' (note: filter uses owner/* even though field selectors use user/*)")]
    string? Filter = null,
    [property: Description("Whose data to include. Defaults to currentUser. currentUser - only data for the current user. allUsers - data for all users the current user is authorized to see. selectedUsers - only data for the user IDs listed in userIds.")]
    UserFilterScopeModel UserScope = UserFilterScopeModel.CurrentUser,
    [property: Description("User IDs to include. Use only when scope is selectedUsers, must include at least one ID.")]
    int[]? UserIds = null
    )
{
    // Fields and Filter are forwarded untouched. The user scope and UserIds become one user
    // filter, so how a selectedUsers scope with missing IDs behaves is decided by
    // CreateUserFilter, not here.
    public GetTimelinesForMcpRequest CreateMediatorRequest()
    {
        return new GetTimelinesForMcpRequest(
            Fields,
            Filter,
            UserScope.CreateUserFilter(UserIds));
    }
}

/// <summary>
/// All tables default to null. Environments and Users are described as present only when
/// environment or user fields were requested, so callers should expect them to be absent otherwise.
/// </summary>
public record GetTimelinesServerMcpResponse(
    [property: Description("Result notes.")]
    string? Notes = null,
    [property: Description("Timelines table. Columns depend on selected fields. Includes environmentRef when environment fields are requested. Includes ownerRef when user fields are requested.")]
    McpTableModel? Timelines = null,
    [property: Description("Environments table. Contains environments referenced by timelines table. Only returned when environment fields are requested. Fields: ref, id, name, application, operatingSystem.")]
    McpTableModel? Environments = null,
    [property: Description("Users table referenced from the timelines table via ownerRef. Emitted only when any user/* field is requested. Includes owners of returned timelines.")]
    McpTableModel? Users = null
    )
{
    /// <summary>
    /// Copies Notes, Timelines, Environments and Users one to one, in the constructor's positional
    /// order; a new table on the mediator response needs a matching parameter and argument here.
    /// </summary>
    public static GetTimelinesServerMcpResponse CreateFromMediatorResponse(GetTimelinesForMcpResponse response)
    {
        return new GetTimelinesServerMcpResponse(
            response.Notes,
            response.Timelines,
            response.Environments,
            response.Users
            );
    }
}

/// <summary>
/// McpServerToolType marks this class so the MCP server library can find its tool methods; the
/// mediator is supplied through the constructor.
/// </summary>
[McpServerToolType]
public class GetTimelinesServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;

    public GetTimelinesServerMcpTool(IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    /// <summary>
    ///     Returns list of timelines for current user.
    /// </summary>
    /// <param name="cancellationToken">Cancel the request.</param>
    /// <returns>A response.</returns>
    [McpServerTool(UseStructuredContent = true, Destructive = false), Description(
        "Returns list of timelines for current user.")]
    public async Task<GetTimelinesServerMcpResponse> GetTimelines(GetTimelinesServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        // Destructive = false on the tool attribute declares the call as non-destructive. The
        // method builds the mediator request, awaits the mediator with the caller's cancellation
        // token, and wraps the reply.
        var timelinesRequest = request.CreateMediatorRequest();
        var response = await _mcpMediator.SendAsync(timelinesRequest, cancellationToken);
        return GetTimelinesServerMcpResponse.CreateFromMediatorResponse(response);
    }
}
