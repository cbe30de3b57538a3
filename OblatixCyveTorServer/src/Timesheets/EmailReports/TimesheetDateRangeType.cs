using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// The days a timesheet e-mail covers, counted from the day it is sent.
/// </summary>
public enum TimesheetDateRangeType
{
    Today,
    Yesterday,
    ThisWeek,
    LastWeek,
    ThisMonth,
    LastMonth,
    ThisYear,
    LastYear
}

public static class TimesheetDateRangeTypeExtensions
{
    /// <summary>
    /// The days of the range, weeks starting on the general first day of the week.
    /// </summary>
    public static Interval<DateOnly> GetInterval(this TimesheetDateRangeType rangeType, IGlobalAppSettingsSnapshot settings, DateOnly today)
    {
        var week = today.WeekStart(settings.GetGeneralFirstDayOfWeek());
        var month = today.MonthStart();
        var year = new DateOnly(today.Year, 1, 1);
        return rangeType switch
        {
            TimesheetDateRangeType.Today => new(today, today),
            TimesheetDateRangeType.Yesterday => new(today.AddDays(-1), today.AddDays(-1)),
            TimesheetDateRangeType.ThisWeek => new(week, week.AddDays(6)),
            TimesheetDateRangeType.LastWeek => new(week.AddDays(-7), week.AddDays(-1)),
            TimesheetDateRangeType.ThisMonth => new(month, month.AddMonths(1).AddDays(-1)),
            TimesheetDateRangeType.LastMonth => new(month.AddMonths(-1), month.AddDays(-1)),
            TimesheetDateRangeType.ThisYear => new(year, year.AddYears(1).AddDays(-1)),
            TimesheetDateRangeType.LastYear => new(year.AddYears(-1), year.AddDays(-1)),
            _ => throw new ArgumentOutOfRangeException(nameof(rangeType), rangeType, null)
        };
    }

    /// <summary>
    /// The kind of period, for writing the range in a mail.
    /// </summary>
    public static MailingDateRangeType ToMailingDateRangeType(this TimesheetDateRangeType rangeType) => rangeType switch
    {
        TimesheetDateRangeType.Today or TimesheetDateRangeType.Yesterday => MailingDateRangeType.Day,
        TimesheetDateRangeType.ThisWeek or TimesheetDateRangeType.LastWeek => MailingDateRangeType.Week,
        TimesheetDateRangeType.ThisMonth or TimesheetDateRangeType.LastMonth => MailingDateRangeType.Month,
        _ => MailingDateRangeType.Year
    };
}
