/*
 * Goes through every user and, for each email timesheet report in that user's settings, works out
 * from its schedule whether a report is due. If it is, the report is built, sent and its scheduled
 * and sent times are saved back to app settings. SendScheduledReportsAsync first calls CreateEmail
 * to parse the settings strings into typed parameters, then calls SendTimesheetMailAsync, which
 * creates a temporary export file, mails it as an attachment and deletes it. Settings, time zone
 * and translation are read inside a scope built from each user's context. A failure in one report
 * is logged and the loop moves on to the next report.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public class TimesheetReportEmailSender
{
    private readonly TimesheetReportFileGenerator _timesheetReportFileGenerator;
    private readonly TimesheetMailFactory _timesheetMailFactory;
    private readonly IMailSender _mailSender;

    /// <summary>
    /// Supplies both the report definitions and their reporting state; it is read through snapshots
    /// and written through an updater.
    /// </summary>
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;

    private readonly ILogger<TimesheetReportEmailSender> _logger;

    private readonly UserContextFactory _userContextFactory;
    private readonly IUserContextScopeFactory _userContextScopeFactory;

    private readonly TranslationCache _translationCache;

    public TimesheetReportEmailSender(
        TimesheetReportFileGenerator timesheetReportFileGenerator,
        TimesheetMailFactory timesheetMailFactory,
        IMailSender mailSender,
        GlobalAppSettings globalAppSettings,
        IUserDatabase userDatabase,
        ILogger<TimesheetReportEmailSender> logger,
        UserContextFactory userContextFactory,
        IUserContextScopeFactory userContextScopeFactory,
        TranslationCache translationCache)
    {
        _timesheetReportFileGenerator = timesheetReportFileGenerator;
        _timesheetMailFactory = timesheetMailFactory;
        _mailSender = mailSender;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
        _userContextFactory = userContextFactory;
        _userContextScopeFactory = userContextScopeFactory;
        _translationCache = translationCache;
    }

    /// <summary>
    /// utcNow serves two purposes: it decides which reports are due, and it is stored as the time
    /// the report was sent.
    /// </summary>
    public async Task SendScheduledReportsAsync(DateTimeSeconds utcNow, CancellationToken cancellationToken)
    {
        foreach (ServerUser serverUser in await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            UserContext userContext = await _userContextFactory.CreateAsync(serverUser, cancellationToken).ConfigureAwait(false);

            // The settings snapshot, time zone and translation below are read while this user's
            // scope is active; the scope is disposed once that user's reports are done.
            using (_userContextScopeFactory.Create(userContext))
            {
                IGlobalAppSettingsSnapshot globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
                TimesheetEmailReportingState[]? emailReportingStates = globalAppSettingsSnapshot.GetEmailTimesheetReportingState();

                // A duplicate Id would make ToDictionary throw here, outside the per-report try
                // block.
                Dictionary<string, TimesheetEmailReportingState>? emailReportingStatesByIds = emailReportingStates?.ToDictionary(
                    keySelector: e => e.Id,
                    elementSelector: e => e);

                TimesheetEmailReportSettings[]? emailTimesheetReports = globalAppSettingsSnapshot.GetEmailTimesheetReports();

                TimeZoneInfo timeZone = globalAppSettingsSnapshot.GetTimeZoneInfoOrLocal();

                Translation translation = await _translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);

                foreach (TimesheetEmailReportSettings emailTimesheetReport in emailTimesheetReports ?? Array.Empty<TimesheetEmailReportSettings>())
                {
                    try
                    {
                        TimesheetEmailReportingState? emailReportingState = emailReportingStatesByIds?.GetValueOrDefault(emailTimesheetReport.Id);

                        Schedule schedule = Schedule.CreateFromSettings(emailTimesheetReport.Schedule);

                        // The schedule is measured from the last scheduled occurrence if the
                        // report has state. Otherwise it is measured from the time the report
                        // settings were last updated.
                        DateTime nextUtcTime = schedule.GetNextScheduledUtcTime(
                            emailReportingState?.LastReportScheduledUtcTime ?? emailTimesheetReport.UpdatedUtcTime,
                            utcNow,
                            timeZone);

                        // For example, if the next occurrence is 09:00 and utcNow is 08:59, the
                        // report is skipped; at 09:00 or later it is sent.
                        if (nextUtcTime > utcNow)
                        {
                            continue;
                        }

                        // The date passed on is the scheduled occurrence in the configured time
                        // zone, not utcNow. For example, 23:30 UTC in a UTC+2 zone becomes the
                        // following day's date.
                        await SendTimesheetMailAsync(CreateEmail(emailTimesheetReport, translation), TimeZoneInfo.ConvertTimeFromUtc(nextUtcTime, timeZone).ToDateOnly(), cancellationToken).ConfigureAwait(false);

                        // This is reached only after sending succeeded. If sending throws, the
                        // stored state stays unchanged.
                        TimesheetEmailReportingState currentEmailReportingState
                            = (emailReportingState ?? new TimesheetEmailReportingState(emailTimesheetReport.Id, null, null))
                            with
                            {
                                // The occurrence time, not utcNow, is stored so that the next
                                // schedule calculation starts from the schedule itself.
                                LastReportScheduledUtcTime = nextUtcTime,
                                LastReportSentUtcTime = utcNow
                            };

                        // This replaces any entry with this report's Id, or appends a new one. The
                        // local array is reassigned so that later reports in the loop build on it.
                        emailReportingStates
                            = emailReportingStates?.Where(s => s.Id != emailReportingState?.Id).Append(currentEmailReportingState).ToArray()
                            ?? new[] { currentEmailReportingState };

                        using IGlobalAppSettingsUpdater updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
                        // The whole state array is written and committed for each report that is
                        // sent.
                        updater.SetEmailTimesheetReportingState(emailReportingStates);
                        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // The error is logged and the remaining reports and users are still
                        // processed.
                        _logger.LogError(e, e.Message);
                    }
                }
            }
        }
    }

    public async Task SendTimesheetMailAsync(TimesheetEmail timesheetEmail, DateOnly today, CancellationToken cancellationToken)
    {
        // The report's date range type turns the local date into a date interval, for example a
        // period ending on or around today.
        Interval<DateOnly> interval = timesheetEmail.Timesheet.DateRangeType.GetInterval(_globalAppSettings.GetSnapshot(), today);

        // A null file name means the mail is sent without an attachment.
        string? fileName = await _timesheetReportFileGenerator.CreateTempReportFile(timesheetEmail.Timesheet, interval, timesheetEmail.Email.AttachmentType, cancellationToken);

        try
        {
            // CSV files get text/plain and every other export type gets application/octet-stream.
            // The visible name keeps the temp file's extension.
            Attachment? attachment = fileName is not null
                ? new Attachment
                {
                    FileName = fileName,
                    ContentType = timesheetEmail.Email.AttachmentType == ExportType.Csv ? "text/plain" : "application/octet-stream",
                    Name = "Timesheet report" + Path.GetExtension(fileName)
                }
                : null;

            // The mail's own timestamp is taken from the current clock, not from the scheduler's
            // utcNow.
            Mail mail = await _timesheetMailFactory.Create(
                timesheetEmail.Email.Recipients,
                timesheetEmail.Name,
                timesheetEmail.Timesheet.DateRangeType,
                attachment,
                interval,
                DateTime.UtcNow,
                cancellationToken);

            // throwException is true so a send failure reaches the caller's catch block; the
            // finally block still runs first.
            await _mailSender.SendAsync(mail, throwException: true, cancellationToken);
        }
        finally
        {
            // The temporary file is deleted whether sending succeeded or failed.
            if (fileName is not null && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }

    /// <summary>
    /// Enum.Parse throws on an unknown name, so a bad settings string fails only this report.
    /// </summary>
    private TimesheetEmail CreateEmail(TimesheetEmailReportSettings settings, ITranslation translation)
    {
        // GroupBy holds comma-separated names; "A, B" becomes "A" and "B" after trimming. Unlike
        // the other enums, these are parsed case-sensitively.
        ColumnType[] columns = settings.Timesheet.GroupBy.Split(',', StringSplitOptions.TrimEntries).Select(Enum.Parse<ColumnType>).ToArray();

        return new TimesheetEmail(
            settings.Name,
            new TimesheetParameters(
                DataSources: settings.Timesheet.DataSources,
                DateRangeType: Enum.Parse<TimesheetDateRangeType>(settings.Timesheet.DateRangeType, ignoreCase: true),
                GroupBy: ColumnOptions.GetColumns(translation, columns),
                TotalBy: Enum.Parse<TotalType>(settings.Timesheet.TotalBy, ignoreCase: true),
                IncludeFirstLastOccurence: settings.Timesheet.IncludeFirstLastOccurrence,
                IncludeNotes: settings.Timesheet.IncludeNotes,
                Rounding: settings.Timesheet.Rounding is null
                    ? null
                    : new TimesheetRounding(
                        settings.Timesheet.Rounding.Accuracy,
                        Enum.Parse<RoundingOption>(settings.Timesheet.Rounding.Type, ignoreCase: true),
                        settings.Timesheet.Rounding.NeverRoundToZero,
                        settings.Timesheet.Rounding.IncludeNotRounded),
                Filter: settings.Timesheet.Filter,
                OnlyBillable: settings.Timesheet.OnlyBillable),
            new TimesheetEmailReportEmail(
                settings.Email.Recipients,
                Enum.Parse<ExportType>(settings.Email.AttachmentType, ignoreCase: true)));
    }
}
