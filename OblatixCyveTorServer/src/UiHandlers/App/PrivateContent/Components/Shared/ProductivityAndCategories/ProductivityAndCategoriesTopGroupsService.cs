/*
 * Builds a list of top application groups, each tagged with an assigned type, and can also export
 * that list as a file. With custom assignments, it reads per-hour group time from the selected
 * timelines, sums it by common group and assigned type, then sorts and pages the whole set in
 * memory. Otherwise it streams the async top-groups report in report order, drops browser groups
 * and looks up each group key in the assignment dictionary. The export method calls the listing
 * method with no result limit, adds the header row and writes the rows to a temp file. It returns
 * that file as a stream.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Models.Grouping;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.DataExport;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;

public class ProductivityAndCategoriesTopGroupsService
{
    private readonly AnalyticsService _analyticsService;

    private readonly AsyncTopGroupsReports _asyncTopGroupsReports;
    
    private readonly GlobalAppSettings _globalAppSettings;

    private readonly UserHourGroupTimeReader _userHourGroupTimeReader;

    private readonly TimelineFilterFactory _timelineFilterFactory;

    private readonly IActivityReportDatabase _activityReportDatabase;
    
    private readonly FileDataExportService _fileDataExportService;
    
    private readonly TempFileHandler _tempFileHandler;

    public ProductivityAndCategoriesTopGroupsService(
        AnalyticsService analyticsService,
        AsyncTopGroupsReports asyncTopGroupsReports,
        GlobalAppSettings globalAppSettings,
        UserHourGroupTimeReader userHourGroupTimeReader,
        TimelineFilterFactory timelineFilterFactory,
        IActivityReportDatabase activityReportDatabase,
        FileDataExportService fileDataExportService,
        TempFileHandler tempFileHandler)
    {
        _analyticsService = analyticsService;
        _asyncTopGroupsReports = asyncTopGroupsReports;
        _globalAppSettings = globalAppSettings;
        _userHourGroupTimeReader = userHourGroupTimeReader;
        _timelineFilterFactory = timelineFilterFactory;
        _activityReportDatabase = activityReportDatabase;
        _fileDataExportService = fileDataExportService;
        _tempFileHandler = tempFileHandler;
    }

    public async Task<TResult[]> GetTopGroupsAsync<TResult, T>(DateOnly from, DateOnly to, string[] userIds, int? teamId,
        DayOfWeek[]? daysOfWeek, string? hoursOfDay, string? filter, int startAt, int? maxResultCount,
        Dictionary<string, T?> assignmentsByGroupKey, bool hasCustomAssignments,
        Func<AssignmentValue, T?> getActivityType, T ignoreActivityType, IReadOnlySet<T> types,
        Func<CommonGroupTotalSeconds, T, TResult> createModel, CancellationToken cancellationToken)
        where TResult : ITopApplicationsModel
        where T : struct
    {
        // The query built here supplies the timeline publish keys for the report path below.
        var commonQuery =
            await _analyticsService.CreateReportQueryAsync([ReportGroupType.MainGroup, ReportGroupType.Application],
                teamId, userIds, cancellationToken);
        
        IAsyncEnumerable<CommonGroupTotalSeconds> topGroups;
        if (hasCustomAssignments)
        {
            var timelineFilter = await _timelineFilterFactory.CreateAsync(Operation.ViewAnyTimeline,
                TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds), true, cancellationToken)
                .ConfigureAwait(false);

            // The rows are materialized into an array because they are read twice: once for the
            // distinct common group ids and once for the grouping.
            var groupHours = await _userHourGroupTimeReader.GetAsync<T>(
                    new UserHourGroupTimeQuery(from, to, timelineFilter, daysOfWeek?.ToHashSet(),
                        AnalyticsService.ParseHoursOfDays(hoursOfDay)), getActivityType, ignoreActivityType,
                    cancellationToken)
                .ToArrayAsync(cancellationToken);

            var unassignedCommonGroups = await _activityReportDatabase.GetCommonGroupsAsync(
                    groupHours.Select(g => g.CommonGroupId).Distinct(), cancellationToken)
                .ConfigureAwait(false);

            var groupsByCommonId = unassignedCommonGroups.ToDictionary(g => g.CommonId);

            // GroupId carries the assigned type here, so one common group can give several models,
            // one per type. The times are summed as long, so two rows of 1800 and 3600 seconds for
            // the same group and type give one model with 5400. The filter is a substring test on
            // the group key.
            var models = groupHours
                .GroupBy(g => new { g.CommonGroupId, AssignmentType = g.GroupId })
                .Where(g =>
                    (filter is null || groupsByCommonId[g.Key.CommonGroupId].Key.Contains(filter)) &&
                    types.Contains(g.Key.AssignmentType))
                .Select(g => createModel(
                    new CommonGroupTotalSeconds(groupsByCommonId[g.Key.CommonGroupId], g.Sum(x => (long)x.TotalTime)),
                    g.Key.AssignmentType));

            // Sorting needs every model, so paging happens only after the whole set is built. For
            // example, startAt 20 with maxResultCount 10 returns items 21 to 30 by descending
            // time.
            return models
                .OrderByDescending(g => g.TotalTime)
                .Skip(startAt)
                .Take(maxResultCount ?? int.MaxValue)
                .ToArray();
        }

        // With no custom assignments, the report supplies the totals, grouped by the same two
        // group types. Its days are shifted by the day-start setting from the current settings
        // snapshot.
        topGroups = _asyncTopGroupsReports.GetAsync(
            new AsyncTopGroupsQuery(
                from,
                to,
                daysOfWeek,
                AnalyticsService.ParseHoursOfDay(hoursOfDay),
                null,
                filter,
                [ReportGroupType.MainGroup, ReportGroupType.Application],
                commonQuery.GetTimelinePublishKeys(),
                _globalAppSettings.GetSnapshot().GetDayStartShift()),
            cancellationToken);

        // The local iterator captures topGroups and the filter arguments, and it runs only when
        // the return statement below enumerates it.
        async IAsyncEnumerable<TResult> GetModelsAsync()
        {
            var count = 0;
            await foreach (var g in topGroups
                               .Where(g => !Browsers.IsBrowser(g.Group.Key))
                               .WithCancellation(cancellationToken)
                               .ConfigureAwait(false))
            {
                // A group key missing from the dictionary, or mapped to null, leaves the type as
                // null, so the next check skips that group.
                T? assignedType = null;
                if (assignmentsByGroupKey.TryGetValue(g.Group.Key, out var tempAssignedType))
                    assignedType = tempAssignedType;
                // Groups that are skipped are not counted, so paging works only over groups whose
                // type is set, is not the ignore type and is in the requested set.
                if (assignedType is not { } a || ignoreActivityType.Equals(a) || !types.Contains(a))
                    continue;

                yield return createModel(g, a);

                count++;
                // The sum is computed as long so that startAt plus a large max cannot overflow
                // int. With startAt 20 and max 10, enumeration ends after the 30th match instead
                // of reading the rest of the report.
                if (maxResultCount is { } max && count >= (long)startAt + max)
                    break;
            }
        }

        // GetModelsAsync stops once startAt plus maxResultCount matches have been yielded, so Skip
        // and Take page over the matches in report order. A null maxResultCount means no limit.
        return await GetModelsAsync().Skip(startAt).Take(maxResultCount ?? int.MaxValue).ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<FileStreamResponse> ExportTopGroupsAsync<TTopGroupsResult, T>(DateOnly from, DateOnly to, 
        string[] userIds, int? teamId, DayOfWeek[]? daysOfWeek, string? hoursOfDay, string? filter, int startAt,
        Dictionary<string, T?> assignmentsByGroupKey, bool hasCustomAssignments,
        Func<AssignmentValue, T?> getActivityType, T ignoreActivityType, IReadOnlySet<T> types,
        Func<CommonGroupTotalSeconds, T, TTopGroupsResult> createModel, ExportType exportType,
        object[] headers, Func<TTopGroupsResult, object[]> createRow,
        CancellationToken cancellationToken)
        where TTopGroupsResult : ITopApplicationsModel
        where T : struct
    {
        _tempFileHandler.EnsureTempDirectoryExists();
        // A new GUID gives each export its own file in the temp directory. Excel exports get an
        // xlsx extension and any other type gets csv.
        var fileName = _tempFileHandler.GetFullPath($"{Guid.NewGuid()}.{(exportType is ExportType.Excel ? "xlsx" : "csv")}");
        
        // Passing null as maxResultCount returns every match after startAt, not just one page.
        var topGroupsResult = await GetTopGroupsAsync(from, to, userIds, teamId, daysOfWeek,
            hoursOfDay, filter, startAt, null, assignmentsByGroupKey,
            hasCustomAssignments, getActivityType, ignoreActivityType, types, createModel, cancellationToken).ConfigureAwait(false);

        // The header row goes first, and one row per result follows it in the order
        // GetTopGroupsAsync returned.
        var rows = new List<object[]>(1) { headers };
        rows.AddRange(topGroupsResult.Select(createRow));

        await _fileDataExportService.GetExportFileAsync(fileName,
            exportType, _globalAppSettings.GetSnapshot().GetExportSettings(), rows.ToArray(), cancellationToken).ConfigureAwait(false);

        // DeleteOnClose removes the temp file when the returned stream is disposed, so whoever
        // consumes the response controls its lifetime. FileShare.Delete lets the file be deleted
        // while it is open, and a buffer size of 0 turns off FileStream's own buffering.
        var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Delete, bufferSize: 0, FileOptions.DeleteOnClose);
        return new FileStreamResponse(file);
    }
}
