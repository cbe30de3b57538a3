using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// Deletes one of the current user's saved timesheets.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record DeleteTimesheetRequest(int TimesheetId) : IRequest<Unit>;
