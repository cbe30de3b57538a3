/*
 * Returns the saved timesheet email reports, each converted to a UI model, together with the
 * global flag for whether mailing is enabled. The handler only reads a settings snapshot and
 * writes nothing, so it runs synchronously and returns an already completed task.
 */
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

// ReSharper disable once CheckNamespace
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

[UiRequest(UiRequestAccess.Modify)]
public record GetSavedTimesheetEmailsRequest : IRequest<GetSavedTimeSheetEmailResponse>;

public record GetSavedTimeSheetEmailResponse(TimesheetEmailReportModel[] TimesheetEmails, bool MailingEnabled);

public class GetSavedTimesheetEmailsRequestHandler : IRequestHandler<GetSavedTimesheetEmailsRequest, GetSavedTimeSheetEmailResponse>
{
    private readonly GlobalAppSettings _appSettings;

    public GetSavedTimesheetEmailsRequestHandler(GlobalAppSettings appSettings) {
        _appSettings = appSettings;
    }

    public Task<GetSavedTimeSheetEmailResponse> Handle(GetSavedTimesheetEmailsRequest request, CancellationToken cancellationToken) {
        var globalSettingsSnaphot = _appSettings.GetSnapshot();
        // When no reports are stored, the null-conditional yields null, so TimesheetEmails in the
        // response is null rather than an empty array.
        var timesheetEmailData = globalSettingsSnaphot.GetEmailTimesheetReports()?.Select(s => s.CreateModel()).ToArray();
        var model = new GetSavedTimeSheetEmailResponse(timesheetEmailData, globalSettingsSnaphot.GetMailingEnabled());

        return Task.FromResult(model);
    }
}
