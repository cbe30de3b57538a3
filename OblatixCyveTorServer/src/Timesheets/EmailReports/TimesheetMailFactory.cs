/*
 * Turns recipients, a name, a range and an optional attachment into a Mail. It loads the
 * translation and formats the range by the kind of period. It formats the creation time in the
 * settings' time zone, with its date and hour formats. The model's title is both the subject and
 * the heading.
 */
using System.Net;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport.Formatting;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// Writes a timesheet e-mail: the subject is its name and its range, the body says what is
/// attached (or that nothing is) and when it was made.
/// </summary>
public class TimesheetMailFactory(TranslationCache translationCache, GlobalAppSettings appSettings)
{
    public async Task<Mail> Create(string[] recipients, string name, TimesheetDateRangeType dateRangeType, Attachment? attachment, Interval<DateOnly> interval, DateTime utcNow, CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        var settings = appSettings.GetSnapshot();
        // Example: ThisWeek and LastWeek map to the Week kind, so the range is written as a week.
        var range = DateRangeHelper.Format(dateRangeType.ToMailingDateRangeType(), interval, translation);
        // SpecifyKind marks utcNow as UTC, because ConvertTimeFromUtc throws for a value whose
        // kind is Local.
        var createdTime = CustomDateTimeFormatter.Format(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcNow, DateTimeKind.Utc), settings.GetTimeZoneInfoOrLocal()),
            settings.GetDisplayDateFormat(), settings.GetDisplayHourFormat());
        var model = new TimesheetReportMailTemplateViewModel($"{name}: {range}",
            translation.Translate(attachment is null ? "timesheet.mail.noData" : "timesheet.mail.attached").Replace("{range}", range).Replace("{time}", createdTime));

        return new Mail
        {
            To = recipients,
            Subject = model.Title,
            HtmlBody = $"<html><body><h2>{WebUtility.HtmlEncode(model.Title)}</h2><p>{WebUtility.HtmlEncode(model.BodyText)}</p></body></html>",
            Attachments = attachment is null ? [] : [attachment]
        };
    }
}
