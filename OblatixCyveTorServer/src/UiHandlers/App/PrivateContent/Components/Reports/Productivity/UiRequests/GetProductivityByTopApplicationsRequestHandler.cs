/*
 * Answers the top-applications productivity report request. It loads the productivity assignments
 * (browsers excluded) and checks whether any of them belong to an assignee. It then passes the
 * request's filters and a group-key lookup to the shared top-groups service. The service returns
 * the ranked groups, each one built into a ProductivityByTopApplicationsModel by the projection
 * supplied here, and the result is wrapped in the response.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

public class GetProductivityByTopApplicationsRequestHandler : IRequestHandler<GetProductivityByTopApplicationsRequest, GetProductivityByTopApplicationsResponse>
{
    private readonly ProductivityAssignmentsReader _productivityAssignmentsReader;
    private readonly ProductivityAndCategoriesTopGroupsService _productivityAndCategoriesTopGroupsService;

    public GetProductivityByTopApplicationsRequestHandler(
        ProductivityAssignmentsReader productivityAssignmentsReader,
        ProductivityAndCategoriesTopGroupsService productivityAndCategoriesTopGroupsService)
    {
        _productivityAssignmentsReader = productivityAssignmentsReader;
        _productivityAndCategoriesTopGroupsService = productivityAndCategoriesTopGroupsService;
    }

    public async Task<GetProductivityByTopApplicationsResponse> Handle(GetProductivityByTopApplicationsRequest request, CancellationToken cancellationToken)
    {
        var assignments = await _productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
        var assignmentsGroups = assignments.AllExcludingBrowsers;
        // This is true as soon as any single assignment has a non-null assignee, so one
        // per-assignee entry switches the whole request into the mode where no group-key lookup is
        // built.
        var allAssignmentsAreForTeams = assignmentsGroups.Any(a => a.Key.Assignee is not null);
        // Maps each lower-cased group key to its assigned type, so lookups ignore case, and stays
        // empty in assignee mode. Two group keys that differ only in case would make ToDictionary
        // throw.
        var assignedProductivityTypesByGroupKey = allAssignmentsAreForTeams
            ? []
            : assignmentsGroups.ToDictionary(a => a.Key.Group.Key.ToLowerInvariant(), a => (ProductivityType?)a.Value.ProductivityType);
        
        // Along with the request filters and the parsed weekday list, the service receives the
        // lookup, the assignee flag, a selector reading ProductivityType, ProductivityType.None
        // and the set of requested types. The last lambda builds one model per returned group,
        // hashing Icon16 only when it is set and leaving the hash null otherwise.
        var top = await _productivityAndCategoriesTopGroupsService.GetTopGroupsAsync<ProductivityByTopApplicationsModel, ProductivityType>(
            request.From,
            request.To,
            request.UserIds,
            request.TeamId,
            AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
            request.HoursOfDay,
            request.Filter,
            request.StartAt,
            50,
            assignedProductivityTypesByGroupKey,
            allAssignmentsAreForTeams,
            x => x.ProductivityType,
            ProductivityType.None,
            request.ProductivityTypes.Select(t => t.ToProductivityType()).ToHashSet(),
            (group, productivityType) => new ProductivityByTopApplicationsModel(
                group.Group.Name,
                productivityType.ToProductivityTypeModel(),
                TimeSpanSeconds.FromSeconds(group.TotalSeconds),
                (int)group.Group.CommonKey.ReportGroupType,
                group.Group.Key,
                group.Group.Icon16 is not null ? HashHelper.GetIconHash(group.Group.Icon16) : null,
                group.Group.Color),
            cancellationToken).ConfigureAwait(false);

        return new GetProductivityByTopApplicationsResponse(top);
    }
}
