using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Whether the user (the current one without UserId) has timelines the day view does not list yet.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record CheckForNewTimelinesRequest(string[] ExistingTimelineKeys, int? UserId) : IRequest<CheckForNewTimelinesResponse>;

public record CheckForNewTimelinesResponse(bool HasNewTimelines);
