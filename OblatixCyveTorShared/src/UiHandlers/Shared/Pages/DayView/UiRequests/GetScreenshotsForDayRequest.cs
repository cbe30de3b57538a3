using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// A device's screenshots From..To (page clock times in milliseconds, 0 for no bound, at the UTC
/// offset Offset in minutes), only those after UpdatedAfterTimestamp when it is given.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetScreenshotsForDayRequest(string EnvironmentId, long From, long To, int Offset, string? UpdatedAfterTimestamp) : IRequest<GetScreenshotsForDayResponse>;

public record GetScreenshotsForDayResponse(string EnvironmentId, TimelineScreenshotModel[]? Screenshots, string? Timestamp);
