/*
 * Deletes a timesheet by its id, passing the current user's id from IUserAccessor to
 * TimesheetDatabase.DeleteAsync with it. It returns Unit, since the caller gets no data back.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <exclude />
public class DeleteTimesheetRequestHandler(TimesheetDatabase timesheetDatabase, IUserAccessor userAccessor)
    : IRequestHandler<DeleteTimesheetRequest, Unit>
{
    public async Task<Unit> Handle(DeleteTimesheetRequest request, CancellationToken cancellationToken)
    {
        await timesheetDatabase.DeleteAsync(request.TimesheetId, userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
