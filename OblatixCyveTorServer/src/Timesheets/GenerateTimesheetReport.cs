/*
 * Declares two immutable records: one bundling timesheet report options, one holding column
 * headers with string-valued rows.
 */
using System;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.TimeSheet;

namespace Oblatix.CyveTor.Server.Timesheets
{
    /// <summary>
    /// Record equality compares each member, but the array members compare by reference, so two
    /// parameter sets with equal array contents are not equal.
    /// </summary>
    public record GenerateTimesheetParameters(
        TimesheetDataSource[] DataSources,
        ColumnOption[] GroupBy,
        TotalType TotalBy,
        bool IncludeFirstLastOccurence,
        bool IncludeNotes,
        TimesheetRounding Rounding,
        string Filter,
        bool OnlyBillable,
        DateOnly From,
        DateOnly To,
        Shared.Time.DayStartShift DayStartShift,
        DayOfWeek GeneralFirstDayOfWeek,
        string DecimalSeparator,
        Shared.Time.TimeSpanFormat TimeSpanFormat);

    /// <summary>
    /// Nothing here ties the length of each Data row to the number of Headers.
    /// </summary>
    public record TimesheetReport(TimesheetHeader[] Headers, string[][] Data);
}
