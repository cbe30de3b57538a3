/*
 * Removes one saved timesheet email report, together with its reporting state entry, from the
 * global app settings. The handler reads both lists from a snapshot, then takes an updater, writes
 * filtered copies of both lists and commits them together.
 */
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

// ReSharper disable once CheckNamespace
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

[UiRequest(UiRequestAccess.Modify)]
public record DeleteTimesheetEmailRequest(string TimesheetEmailId) : IRequest<Unit>;

public class DeleteTimesheetEmailRequestHandler : IRequestHandler<DeleteTimesheetEmailRequest, Unit>
{
    private readonly GlobalAppSettings _globalAppSettings;

    public DeleteTimesheetEmailRequestHandler(GlobalAppSettings globalAppSettings) {
        _globalAppSettings = globalAppSettings;
    }

    public async Task<Unit> Handle(DeleteTimesheetEmailRequest request, CancellationToken cancellationToken) {
        var snapshot = _globalAppSettings.GetSnapshot();
        var timesheetEmailData = snapshot.GetEmailTimesheetReports();
        var timesheetEmailState = snapshot.GetEmailTimesheetReportingState();
        var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        using (updater) {
            // Filtering by id keeps every other report; an unknown id leaves the contents
            // unchanged, and a null stored list is written back as an empty array.
            updater.SetEmailTimesheetReports((timesheetEmailData?.Where(t => t.Id != request.TimesheetEmailId).ToArray() ?? []));
            // The state list is filtered by the same id so no reporting state remains for the
            // deleted report.
            updater.SetEmailTimesheetReportingState((timesheetEmailState?.Where(t => t.Id != request.TimesheetEmailId).ToArray() ?? []));

            // Both setters run before this single commit, so reports and states are committed
            // together.
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        return Unit.Value;
    }
}
