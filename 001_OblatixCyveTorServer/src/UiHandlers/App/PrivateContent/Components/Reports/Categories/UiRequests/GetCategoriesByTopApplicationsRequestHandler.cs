using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// Lists top applications per category for the same range, people, team and weekday filters;
/// StartAt, Filter and CategoryIds narrow the result.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetCategoriesByTopApplicationsRequest(
    DateOnly From,
    DateOnly To,
    string[] UserIds,
    int? TeamId,
    string DaysOfWeek,
    string HoursOfDay,
    int StartAt,
    string? Filter,
    int[]? CategoryIds
) : IRequest<GetCategoriesByTopApplicationsResponse>;

public record GetCategoriesByTopApplicationsResponse(CategoriesByTopApplicationsModel[] Items);
