using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Productivity;

/// <summary>
/// A device's productivity or categories (TimelineKey "CyveTor/Productivity:{environmentId}" or
/// "CyveTor/Categories:{environmentId}") on a day, as a day view timeline.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetProductivityAndCategoriesActivitiesRequest(string TimelineKey, DateOnly Date) : IRequest<GetProductivityAndCategoriesActivitiesResponse>;

public record GetProductivityAndCategoriesActivitiesResponse(TimelineDetailsModel Timeline);
