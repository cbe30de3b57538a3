/*
 * Sends a one-off timesheet email built from the report model in the request, without reading or
 * writing stored settings. The handler loads translations, turns the model into an email with
 * those translations and the current user, and hands it to the timesheet report sender. The sender
 * also receives the date taken from the client context's current time.
 */
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Client;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Ui;

// ReSharper disable once CheckNamespace
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

[UiRequest(UiRequestAccess.Modify)]
public record SendTestTimesheetEmailRequest(TimesheetEmailReportModel TimesheetEmailReport) : IRequest<Unit>;

public class SendTestTimesheetEmailRequestHandler : IRequestHandler<SendTestTimesheetEmailRequest, Unit>
{
    private readonly TimesheetReportEmailSender _timesheetReportEmailSender;
    private readonly TranslationCache _translationCache;
    private readonly IUserAccessor _userAccessor;
    private readonly IClientContextAccessor _clientContextAccessor;

    public SendTestTimesheetEmailRequestHandler(TimesheetReportEmailSender timesheetReportEmailSender, TranslationCache translationCache, IUserAccessor userAccessor, IClientContextAccessor clientContextAccessor) {
        _timesheetReportEmailSender = timesheetReportEmailSender;
        _translationCache = translationCache;
        _userAccessor = userAccessor;
        _clientContextAccessor = clientContextAccessor;
    }

    public async Task<Unit> Handle(SendTestTimesheetEmailRequest request, CancellationToken cancellationToken) {
        // Translations are loaded first because CreateEmail needs them to build the email.
        var translationsModel = await _translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // Context.Time is reduced to a date with ToDateOnly, so the sender receives only the
        // client context's current day and no time of day.
        await _timesheetReportEmailSender.SendTimesheetMailAsync(request.TimesheetEmailReport.CreateEmail(translationsModel, _userAccessor), _clientContextAccessor.Context.Time.ToDateOnly(), cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
