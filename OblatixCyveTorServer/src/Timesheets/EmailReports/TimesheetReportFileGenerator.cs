/*
 * Turns an email report's parameters and date interval into a temporary export file. Day-start
 * shift, first day of week, decimal separator and time span format are taken from a single
 * settings snapshot. ExportTimesheetService writes the file and returns its path or null. The
 * sender deletes the file after mailing it.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Intervals;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public class TimesheetReportFileGenerator
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ExportTimesheetService _exportTimesheetService;

    public TimesheetReportFileGenerator(
        GlobalAppSettings globalAppSettings,
        ExportTimesheetService exportTimesheetService)
    {
        _globalAppSettings = globalAppSettings;
        _exportTimesheetService = exportTimesheetService;
    }

    public async Task<string?> CreateTempReportFile(TimesheetParameters timesheet, Interval<DateOnly> interval, ExportType exportType, CancellationToken cancellationToken)
    {
        // A single snapshot keeps every setting below consistent with the others.
        IGlobalAppSettingsSnapshot globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();

        GenerateTimesheetParameters parameters = new(
            timesheet.DataSources,
            timesheet.GroupBy,
            timesheet.TotalBy,
            timesheet.IncludeFirstLastOccurence,
            timesheet.IncludeNotes,
            timesheet.Rounding,
            timesheet.Filter,
            timesheet.OnlyBillable,
            interval.Start,
            interval.End,
            globalAppSettingsSnapshot.GetDayStartShift(),
            globalAppSettingsSnapshot.GetGeneralFirstDayOfWeek(),
            globalAppSettingsSnapshot.GetDisplayDecimalSeparator(),
            globalAppSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat());

        // Export settings and the first day of week are passed to the export service as well,
        // alongside the parameters.
        return await _exportTimesheetService
            .CreateTempExportFile(parameters, exportType, globalAppSettingsSnapshot.GetExportSettings(), globalAppSettingsSnapshot.GetGeneralFirstDayOfWeek(), cancellationToken)
            .ConfigureAwait(false);
    }
}
