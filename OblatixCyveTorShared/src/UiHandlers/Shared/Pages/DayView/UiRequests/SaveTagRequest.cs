using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Tags the times (clock times of the server's time zone; one time repeated on each day, or each
/// weekday, with EachDay) on the server tag timeline of the current user or of a user whose
/// timelines they edit, replacing the tag activity ActivityId when it is set. The answer is the
/// tag timeline on Date, or Status 406 when the tags are not approved.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SaveTagRequest(int? UserId, TagTimeInterval[] TimeIntervals, string TagCombination, bool IsBillable, string Notes, int? ActivityId, bool EachDay, bool OnlyWeekdays, DateOnly Date)
    : IRequest<SaveTagResponse>;

public record TagTimeInterval(DateTime Start, DateTime End);

public record SaveTagResponse(TimelineDetailsModel? Timeline, int? Status = null);
