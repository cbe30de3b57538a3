/*
 * Fetches the current user's saved timesheets from the timesheet database and maps each to a
 * SavedTimesheetModel, returned in one response.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <exclude />
public class GetSavedTimesheetDataRequestHandler(ITimesheetDatabase timesheetDatabase, IUserAccessor userAccessor)
    : IRequestHandler<GetSavedTimesheetDataRequest, GetSavedTimesheetDataResponse>
{
    /// <summary>
    /// Lists only the timesheets owned by the signed-in user; the request carries no owner id.
    /// </summary>
    public async Task<GetSavedTimesheetDataResponse> Handle(GetSavedTimesheetDataRequest request, CancellationToken cancellationToken)
    {
        // ConfigureAwait(false) lets the rest of the method resume without the captured
        // synchronization context.
        var timesheets = await timesheetDatabase.GetAllByOwnerIdAsync(userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);

        // ToArray runs the mapping once, so the response holds a fixed array; an owner with no
        // timesheets gets an empty array.
        var savedTimesheets = timesheets.Select(SavedTimesheetModel.Create).ToArray();

        return new(savedTimesheets);
    }
}
