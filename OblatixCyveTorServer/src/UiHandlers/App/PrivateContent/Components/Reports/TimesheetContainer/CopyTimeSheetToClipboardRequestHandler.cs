/*
 * Builds a timesheet report and returns it as tab-separated plain text for the clipboard. The
 * request's totals choice, rounding type and comma-separated group-by list are parsed, then turned
 * into translated columns and data sources for the team or users. These go into
 * GenerateTimesheetParameters along with display settings from one settings snapshot. A
 * TotalsColumnGenerator made from the same totals choice and date range is passed to the report
 * generator, and it is asked again later for header names. The tree list is flattened to a text
 * table and formatted with the export settings, and an empty tree list gives a null text.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.Timesheets;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport.PlainText;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <exclude />
public class CopyTimeSheetToClipboardRequestHandler(
    GlobalAppSettings globalAppSettings,
    IUserAccessor userAccessor,
    TranslationCache translationCache,
    TimesheetReportGenerator timesheetReportGenerator
) : IRequestHandler<CopyTimeSheetToClipboardRequest, CopyTimeSheetToClipboardResponse>
{
    public async Task<CopyTimeSheetToClipboardResponse> Handle(CopyTimeSheetToClipboardRequest request, CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();

        var totalByColumn = request.TotalBy.FromTotalTypeModel();
        var roundingType = request.RoundType.FromRoundingModel();
        // Each comma-separated entry is trimmed and parsed ignoring case, so "a, B" and "A,b" give
        // the same columns. An unknown name makes Enum.Parse throw, and so does an empty string,
        // because Split returns one empty entry.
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
                ? new(
                    new(request.RoundAccuracyInSeconds),
                    roundingType,
                    request.NeverRoundToZero,
                    request.IncludeNotRounded)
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
        // This one flag feeds both the totals generator and the text table, so the totals headers
        // and the table body agree on not-rounded values.
        var includeNotRounded = timesheetParameters.Rounding?.IncludeNotRounded ?? false;

        // The same instance must reach the tree builder and GetTotalsHeaderNames below, so that
        // the header names match the totals the tree was built with.
        var totalsColumnGenerator = new TotalsColumnGenerator(
            snapshot.GetGeneralFirstDayOfWeek(),
            timesheetParameters.TotalBy,
            includeNotRounded,
            timesheetParameters.From,
            timesheetParameters.To);

        var builder = await timesheetReportGenerator.GetTimesheetTreeBuilderAsync(timesheetParameters, totalsColumnGenerator, cancellationToken);

        var tagTreeList = builder.GetTreeList(false, false, translation);

        // When no rows match, the response carries null instead of an empty table.
        if (tagTreeList.Count == 0)
        {
            return new(null);
        }

        // The null, empty int array and false arguments are fixed for clipboard output. The
        // translated labels come from the same translation that was used for the column names.
        var textTable = TimeSheetToText.GetClipboardText(
            tagTreeList,
            builder.GetColumnNames(),
            totalsColumnGenerator.GetTotalsHeaderNames(translation),
            timesheetParameters.TotalBy != TotalType.All,
            timesheetParameters.IncludeFirstLastOccurence,
            timesheetParameters.IncludeNotes,
            includeNotRounded,
            timesheetParameters.DecimalSeparator,
            null,
            timesheetParameters.TimeSpanFormat,
            Array.Empty<int>(),
            false,
            translation.Mapper["timesheet.firstOccurrence"],
            translation.Mapper["timesheet.lastOccurrence"],
            translation.Mapper["notes"],
            translation.Mapper["total"],
            translation.Mapper["timesheet.notRounded"]);

        // Export settings are read from a new snapshot here, not from the one taken at the start.
        var plainTextTabSeparated = TsvPlainTextDataExporter.Format(
            textTable,
            globalAppSettings.GetSnapshot().GetExportSettings());

        return new(plainTextTabSeparated);
    }
}
