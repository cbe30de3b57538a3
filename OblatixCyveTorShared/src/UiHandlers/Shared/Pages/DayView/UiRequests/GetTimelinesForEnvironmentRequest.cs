using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The users and timelines of a device that the current user may see, and the hour the day starts.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetTimelinesForEnvironmentRequest(string EnvironmentId) : IRequest<GetTimelinesForEnvironmentResponse>;

public record GetTimelinesForEnvironmentResponse(int ShiftDayStartHours, TimelinesUserModel[] Users, bool ServerTimelineExists);
