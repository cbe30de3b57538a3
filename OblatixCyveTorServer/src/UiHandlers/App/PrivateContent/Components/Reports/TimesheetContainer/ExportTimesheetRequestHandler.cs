/*
 * Turns an export request into a stream over a temporary file that holds the timesheet in the
 * requested format. The request is parsed and packed into GenerateTimesheetParameters, using one
 * settings snapshot for the day-start shift, first day of week, decimal separator and time-span
 * format. ExportTimesheetService writes the file and returns its name. The file is then opened
 * read-only with DeleteOnClose, so it lasts only as long as the returned stream, which the caller
 * owns and must dispose.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.Timesheets;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <exclude />
public class ExportTimesheetRequestHandler(
    GlobalAppSettings globalAppSettings,
    IUserAccessor userAccessor,
    TranslationCache translationCache,
    ExportTimesheetService exportTimesheetService
) : IRequestHandler<ExportTimesheetRequest, FileStreamResponse>
{
    public async Task<FileStreamResponse> Handle(ExportTimesheetRequest request, CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();

        var totalByColumn = request.TotalBy.FromTotalTypeModel();
        var roundingType = request.RoundType.FromRoundingModel();
        // Entries are trimmed and parsed ignoring case. An unrecognised or empty entry makes
        // Enum.Parse throw before any file is made.
        var groupByIds = request.GroupBy
            .Split(',', StringSplitOptions.TrimEntries)
            .Select(e => Enum.Parse<ColumnType>(e, true))
            .ToArray();

        var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
        var columns = ColumnOptions.GetColumns(translation, groupByIds);
        var dataSources = TimesheetDataSourceExtensions.CreateDataSources(request.TeamId, request.UserIds, userAccessor);

        var timesheetParameters = new GenerateTimesheetParameters(
            dataSources,
            columns,
            totalByColumn,
            request.IncludeFirstLastOccurrence,
            request.IncludeNotes,
            request.EnableRounding
                ? new(new(request.RoundAccuracyInSeconds), roundingType, request.NeverRoundToZero, request.IncludeNotRounded)
                : null,
            request.Filter,
            request.OnlyBillable,
            request.From,
            request.To,
            snapshot.GetDayStartShift(),
            snapshot.GetGeneralFirstDayOfWeek(),
            snapshot.GetDisplayDecimalSeparator(),
            snapshot.GetDisplayStatisticsTimeSpanFormat()
        );

        // The request's numeric export type is cast straight to ExportType. The export settings
        // and first day of week come from the same snapshot as the parameters.
        var fileName = await exportTimesheetService
            .CreateTempExportFile(
                timesheetParameters,
                (ExportType)request.ExportType,
                snapshot.GetExportSettings(),
                snapshot.GetGeneralFirstDayOfWeek(),
                cancellationToken)
            .ConfigureAwait(false);

        // A null name means no file was written, and it is reported as an ArgumentNullException
        // with that message.
        if (fileName is null)
        {
            throw new ArgumentNullException(nameof(fileName), "Timesheet temp file creation failed");
        }

        // FileShare.Delete lets the file be removed while this handle is open, and bufferSize 0
        // turns off FileStream's own buffer. DeleteOnClose removes the file when the stream is
        // disposed, so a response stream that is never disposed leaves the temp file on disk.
        var stream = new FileStream(
            fileName,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Delete,
            bufferSize: 0,
            FileOptions.DeleteOnClose);

        return new(stream);
    }
}
