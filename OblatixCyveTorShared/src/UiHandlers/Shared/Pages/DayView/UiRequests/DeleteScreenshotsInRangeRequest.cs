using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Deletes the screenshots of the timelines' devices taken in the selections (page clock times in
/// milliseconds).
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record DeleteScreenshotsInRangeRequest(string[] TimelineKeys, Interval<long>[] Selections) : IRequest<Unit>;
