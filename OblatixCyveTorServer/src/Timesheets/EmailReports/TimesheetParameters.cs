/*
 * Groups the typed settings of one email timesheet report, parsed from the stored settings
 * strings, which the file generator turns into export parameters.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.TimeSheet;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public record TimesheetParameters(
    TimesheetDataSource[] DataSources,
    TimesheetDateRangeType DateRangeType,
    ColumnOption[] GroupBy,
    TotalType TotalBy,
    bool IncludeFirstLastOccurence,
    bool IncludeNotes,
    TimesheetRounding? Rounding,
    string Filter,
    bool OnlyBillable);
