using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Deletes the tracked data of the devices in the times (and the screenshots taken then), the
/// current user's or, as one who edits their timelines, another user's.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record DeleteDataByDayRequest(int? UserId, string[] EnvironmentIds, TimeInterval[] TimeIntervals) : IRequest<DeleteDataByDayResponse>;

/// <summary>
/// The timelines that changed, with their last change.
/// </summary>
public record DeleteDataByDayResponse(TimelineLastChangeModel[] ChangedTimelines);
