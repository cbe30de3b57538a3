/*
 * Creates or replaces a saved timesheet email report in the global app settings. A model without
 * an Id is appended as a new report, while one with an Id replaces the stored report with that Id
 * and drops that report's reporting state entry. The model is converted to settings before the
 * branch, using the other reports' names and the current user, and the changes go through one
 * updater commit.
 */
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

// ReSharper disable once CheckNamespace
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

[UiRequest(UiRequestAccess.Modify)]
public record SaveTimesheetEmailRequest(TimesheetEmailReportModel TimesheetEmailToSave) : IRequest<Unit>;

public class SaveTimesheetEmailRequestHandler : IRequestHandler<SaveTimesheetEmailRequest, Unit>
{
    private readonly IUserAccessor _userAccessor;
    private readonly GlobalAppSettings _globalAppSettings;

    public SaveTimesheetEmailRequestHandler(IUserAccessor userAccessor, GlobalAppSettings globalAppSettings) {
        _userAccessor = userAccessor;
        _globalAppSettings = globalAppSettings;
    }

    public async Task<Unit> Handle(SaveTimesheetEmailRequest request, CancellationToken cancellationToken) {
        var globalSettingsSnapshot = _globalAppSettings.GetSnapshot();
        // Null lists become empty arrays so the Where, Select and spread below need no null
        // checks.
        var emailReports = globalSettingsSnapshot.GetEmailTimesheetReports() ?? [];
        var emailReportingStates = globalSettingsSnapshot.GetEmailTimesheetReportingState() ?? [];
        var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        using (updater) {
            // The name set holds every other report's name, because the report being edited is
            // excluded by its Id; when Id is null no stored report matches, so every stored name
            // is included.
            var newTimesheetSettings = request.TimesheetEmailToSave.CreateSettings(
                emailReports.Where(r => r.Id != request.TimesheetEmailToSave.Id).Select(r => r.Name).ToHashSet(),
                _userAccessor);
            if (request.TimesheetEmailToSave.Id == null) {
                updater.SetEmailTimesheetReports([.. emailReports, newTimesheetSettings]);
            }
            else {
                // If no stored report has this Id, the Select replaces nothing and the new
                // settings are not added.
                updater.SetEmailTimesheetReports(
                    emailReports.Select(er => er.Id == request.TimesheetEmailToSave.Id ? newTimesheetSettings : er).ToArray()
                );
                // Removing the old state entry means the edited report keeps no reporting state
                // from before the edit.
                updater.SetEmailTimesheetReportingState(
                    emailReportingStates.Where(er => er.Id != request.TimesheetEmailToSave.Id).ToArray()
                );
            }

            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        return Unit.Value;
    }
}
