/*
 * A request with no parameters for the current user's saved timesheets, which are answered as the
 * models the UI shows.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// The current user's saved timesheets.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetSavedTimesheetDataRequest : IRequest<GetSavedTimesheetDataResponse>;

public record GetSavedTimesheetDataResponse(SavedTimesheetModel[] Timesheets);
