using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.ServerUiRequests.TimelinesAll;

/// <summary>
/// The timelines of the types (all when none) that existed on the date, of the team's members or
/// the users (everyone when neither is given), that the current user may see, by user.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetAllTimelinesRequest(string[]? TimelineTypes, int? TeamId, string[]? UserIds, DateOnly Date) : IRequest<GetAllTimelinesResponse>;

public record GetAllTimelinesResponse(TimeSpan ShiftDayStart, TimelinesUserModel[] Users);
