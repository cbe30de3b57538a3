/*
 * Produces a timesheet report as header and row models for display. A missing From or To falls
 * back to today's date from the client context. Group-by values arrive as models and are mapped to
 * ColumnType, and the same parameter record as the other timesheet handlers is built from the
 * request and one settings snapshot. TimesheetReportGenerator.GenerateAsync makes the report. A
 * null result gives a response with null content; otherwise each header becomes a type and string
 * pair and each data row is copied into an array.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.Timesheets;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Client;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <exclude />
public class GenerateTimesheetRequestHandler(
    IUserAccessor userAccessor,
    TimesheetReportGenerator timesheetReportGenerator,
    GlobalAppSettings globalAppSettings,
    TranslationCache translationCache,
    IClientContextAccessor clientContextAccessor) : IRequestHandler<GenerateTimesheetRequest, GenerateTimesheetResponse>
{
    public async Task<GenerateTimesheetResponse> Handle(GenerateTimesheetRequest request, CancellationToken cancellationToken)
    {
        var settingsSnapshot = globalAppSettings.GetSnapshot();
        // Today comes from the client's time, not the server's. If neither date is given, for
        // example, From and To are both that one day.
        var currentDate = clientContextAccessor.Context.Time.ToDateOnly();
        var fromDate = request.From ?? currentDate;
        var toDate = request.To ?? currentDate;
        var totalByColumn = request.TotalBy.FromTotalTypeModel();
        var roundingType = request.RoundType.FromRoundingModel();
        // Unlike the clipboard and export handlers, group-by here is a sequence of models mapped
        // one by one, not a comma-separated string.
        var groupByIds = request.GroupBy
            .Select(g => g.FromColumnTypeModel())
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
            fromDate,
            toDate,
            settingsSnapshot.GetDayStartShift(),
            settingsSnapshot.GetGeneralFirstDayOfWeek(),
            settingsSnapshot.GetDisplayDecimalSeparator(),
            settingsSnapshot.GetDisplayStatisticsTimeSpanFormat()
        );

        var timeSheet = await timesheetReportGenerator.GenerateAsync(timesheetParameters, cancellationToken);

        if (timeSheet == null)
        {
            return new(null);
        }

        // Header values are turned to text with ToString, and a null value stays null.
        var headers = timeSheet.Headers
                .Select(h => new TimesheetReportHeaderModel(h.Type, h.Value?.ToString()))
                .ToArray();
        // If Data is null, dataRows is null as well. Select(v => v).ToArray() copies each row's
        // cells into a new array for the model.
        var dataRows = timeSheet.Data?
            .Select(c =>
                new TimeSheetRowModel(c.Select(v => v).ToArray()))
            .ToArray();

        return new(new(headers, dataRows));
    }
}
