using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;

namespace Oblatix.CyveTor.Server.Timesheets;

/// <summary>
/// Writes a timesheet, as the report page shows it, to a CSV file or an Excel workbook in the temp
/// folder.
/// </summary>
public class ExportTimesheetService(TimesheetReportGenerator timesheetReportGenerator, FileDataExportService fileDataExportService, TempFileHandler tempFileHandler)
{
    /// <summary>
    /// The file's path, which the caller deletes; null when the timesheet has no rows.
    /// </summary>
    public async Task<string?> CreateTempExportFile(GenerateTimesheetParameters parameters, ExportType exportType, ExportSettings exportSettings, DayOfWeek firstDayOfWeek,
        CancellationToken cancellationToken)
    {
        var report = await timesheetReportGenerator.GenerateAsync(parameters with { GeneralFirstDayOfWeek = firstDayOfWeek }, cancellationToken).ConfigureAwait(false);
        if (report == null)
        {
            return null;
        }

        tempFileHandler.EnsureTempDirectoryExists();
        var fileName = tempFileHandler.GetFullPath($"timesheet_{parameters.From:yyyy-MM-dd}_{parameters.To:yyyy-MM-dd}_{Guid.NewGuid():N}.{(exportType == ExportType.Excel ? "xlsx" : "csv")}");
        await fileDataExportService.GetExportFileAsync(fileName, exportType, exportSettings, [report.Headers.Select(h => h.Value).ToArray(), .. report.Data], cancellationToken)
            .ConfigureAwait(false);
        return fileName;
    }
}
