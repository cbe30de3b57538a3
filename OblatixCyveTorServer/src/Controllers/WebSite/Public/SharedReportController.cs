/*
 * Serves a report that is looked up by its hash in three ways: its display settings, one tag
 * report per stored tag combination, and a table of hours grouped by day, week, month, year or in
 * total. Each action first loads the shared report by hash. When multitenancy is enabled, the rest
 * of the action runs inside a user context scope built from the report owner, and the report query
 * is limited to that owner. The table action reads activities from every timeline in the query and
 * keeps those matching the first tag combination. It feeds them to a tree builder and then splits
 * the tree into per-column groups, capped at a requested number of items.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public;

[Route("ui-api/sharedReport")]
public class SharedReportController : Controller
{

    /// <summary>
    /// Every action starts by resolving the hash through this database.
    /// </summary>
    readonly SharedReportsDatabase _sharedReportsDatabase;

    readonly TagReports _tagReports;

    readonly AnalyticsService _analyticsService;

    readonly MTGrammarWrapper _queryParser;

    readonly TimeSheetActivityReader _timeSheetActivityReader;

    readonly IUserDatabase _userDatabase;
    readonly ITimelineService _timelineService;
    readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    readonly GlobalAppSettings _globalAppSettings;
    readonly IMultitenancySettings _multitenancySettings;
    readonly TranslationCache _translationCache;
    /// <summary>
    /// Together with the context factory, this lets an action run as the report owner when
    /// multitenancy is on.
    /// </summary>
    readonly IUserContextScopeFactory _userContextScopeFactory;
    readonly UserContextFactory _userContextFactory;

    public SharedReportController(
        SharedReportsDatabase sharedReportsDatabase, 
        TagReports tagReports, 
        AnalyticsService analyticsService, 
        MTGrammarWrapper queryParser, 
        TimeSheetActivityReader timeSheetActivityReader,
        IUserDatabase userDatabase, 
        ITimelineService timelineService, 
        TimelineEnvironmentDatabase timelineEnvironmentDatabase, 
        GlobalAppSettings globalAppSettings, 
        IMultitenancySettings multitenancySettings,
        TranslationCache translationCache, 
        IUserContextScopeFactory userContextScopeFactory, 
        UserContextFactory userContextFactory)
    {
        _sharedReportsDatabase = sharedReportsDatabase;
        _tagReports = tagReports;
        _analyticsService = analyticsService;
        _queryParser = queryParser;
        _timeSheetActivityReader = timeSheetActivityReader;
        _userDatabase = userDatabase;
        _timelineService = timelineService;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _globalAppSettings = globalAppSettings;
        _multitenancySettings = multitenancySettings;
        _userContextScopeFactory = userContextScopeFactory;
        _userContextFactory = userContextFactory;
        _translationCache = translationCache;
    }

    [HttpGet("{hash}/settings")]
    public async Task<IActionResult> GetSettings(string hash, CancellationToken cancellationToken)
    {
        SharedReport? sharedReport = await _sharedReportsDatabase.GetSharedReportByHashAsync(hash, cancellationToken);

        if (sharedReport is null)
        {
            return new StatusCodeResult(404);
        }
        // The using block disposes the owner's scope, or an empty disposable when multitenancy is
        // off, once the settings have been read.
        using (CreateUserContextScope(await CreateUserContextIfMultitenatAsync(sharedReport.OwnerId, cancellationToken)))
        {
            // The snapshot is taken inside the scope, so it is read while the owner's user context
            // is active.
            IGlobalAppSettingsSnapshot settings = _globalAppSettings.GetSnapshot();
            return new ObjectResult(SharedReportSettings.CreateFromServerSettings(settings));
        }
    }

    [HttpGet("getSharedReport")]
    public async Task<IActionResult> GetSharedReport(DateOnly from, DateOnly to, string groupBy, string hash, CancellationToken cancellationToken)
    {
        SharedReport? sharedReport = await _sharedReportsDatabase.GetSharedReportByHashAsync(hash, cancellationToken);

        if (sharedReport is null)
        {
            // An unknown hash gives 403 here, as in the table action, while the settings action
            // gives 404.
            return new StatusCodeResult(403);
        }
        using (CreateUserContextScope(await CreateUserContextIfMultitenatAsync(sharedReport.OwnerId, cancellationToken)))
        {
            // A groupBy that names no TagReportTotalBy member falls back to Day; Enum.TryParse
            // also accepts numeric strings.
            if (!Enum.TryParse<TagReportTotalBy>(groupBy, out TagReportTotalBy totalBy)) totalBy = TagReportTotalBy.Day;

            DateOnly fromDate = from;
            DateOnly toDate = to;

            // With multitenancy on, the query is limited to the owner's id; with it off, null is
            // passed for the owners.
            string[]? sharedReportOwners = _multitenancySettings.Enabled ? [sharedReport.OwnerId] : null;

            CommonReportQuery reportQuery = await _analyticsService.CreateReportQueryAsync([ReportGroupType.Shared], null, sharedReportOwners, cancellationToken);

            List<Tuple<string, TagReportResult>> tagReportResultByTagCombination = [];

            // One tag report is built per stored combination, in stored order, all with the same
            // dates, grouping and billable filter. The stored integer filter type is cast straight
            // to TagLabelFilterType.
            foreach (string tagCombination in sharedReport.TagCombinations)
            {
                TagReportResult tagReportResult = await _tagReports.GetAsync(
                    new GetTagsQuery(fromDate, toDate, null, null, tagCombination, totalBy, 
                        new TagLabelFilter(TagLabels.Billable, (TagLabelFilterType)sharedReport.BillableFilterType), reportQuery), cancellationToken);

                tagReportResultByTagCombination.Add(Tuple.Create(tagCombination, tagReportResult));
            }

            // The report name and the pairs of combination and result form the view model; an
            // empty combination list gives an empty array.
            return new ObjectResult(SharedReportViewModel.Create(sharedReport.Name, [.. tagReportResultByTagCombination]));
        }
    }

    [HttpGet("getSharedReportTable")]
    public async Task<IActionResult> GetSharedReportTable(DateOnly from, DateOnly to, string groupBy, string hash, int maxResultCount, CancellationToken cancellationToken)
    {
        SharedReport? sharedReport = await _sharedReportsDatabase.GetSharedReportByHashAsync(hash, cancellationToken);

        if (sharedReport is null)
        {
            return new StatusCodeResult(403);
        }
        using (CreateUserContextScope(await CreateUserContextIfMultitenatAsync(sharedReport.OwnerId, cancellationToken)))
        {
            IGlobalAppSettingsSnapshot settingsSnapshot = _globalAppSettings.GetSnapshot();

            // The same shift is used for the read range, for per-date durations and for the note
            // ranges in the groups.
            DayStartShift dayStartShift = settingsSnapshot.GetDayStartShift();

            string[]? sharedReportOwners = _multitenancySettings.Enabled ? [sharedReport.OwnerId] : null;
            CommonReportQuery reportQuery = await _analyticsService.CreateReportQueryAsync([ReportGroupType.Shared], null, sharedReportOwners, cancellationToken);

            // Only the first tag combination drives the table, so a report with no combinations
            // fails here. An activity matches when its tag combination starts with it, whatever
            // the casing.
            Func<TimeSheetActivity, bool> queryMatcher = a => (a.Values.Value<string>("tagCombination") ?? "").StartsWith(sharedReport.TagCombinations[0], StringComparison.OrdinalIgnoreCase);

            // Only the With filter makes the reader skip non-billable activities; any other stored
            // filter type reads all of them.
            bool onlyBillable = sharedReport.BillableFilterType == (int)TagLabelFilterType.With;

            // The groupBy string becomes the column granularity of the totals, so it decides how
            // many groups the table can have.
            TotalType totalByEnum = GetTimeSheetTotalByFromGroupByParam(groupBy);
            TotalsColumnGenerator totalsColumnGenerator = new(settingsSnapshot.GetGeneralFirstDayOfWeek(), totalByEnum, false, from, to);

            Translation translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
            ColumnOption[] columns = ColumnOptions.GetColumns(translation, [ColumnType.AllTags]);

            // An activity's seconds for a date are its duration within that date after both its
            // ends are moved back by the day start shift, truncated to int.
            TimeSheetTreeBuilder timeSheetTreeBuilder = new(columns, includeFirstLastOccurrence: false, includeNotes: true, totalsColumnGenerator, dayStartShift,
                (a, date) => (int)SharedDateTimeHelper.GetDateDuration(date, a.StartTime.DateTime - dayStartShift, a.EndTime.DateTime - dayStartShift).TotalSeconds);

            await AddActivitesToTimesheetTreeBuilderAsync(reportQuery, from, to, onlyBillable, queryMatcher, timeSheetTreeBuilder, dayStartShift, cancellationToken);

            // Rounded totals are updated before the tree is read, because the grouping below
            // filters and sums on RoundedPartialTotals.
            timeSheetTreeBuilder.UpdateRoundedTotals(new TimeSheetRounding(false, 0, RoundingOption.Nearest, false));

            List<TagNode>? timeSheetNodes = timeSheetTreeBuilder.GetTreeList(true, false, translation);

            // When there are no nodes, the response body is null rather than an empty group list.
            if (timeSheetNodes is null || !timeSheetNodes.Any())
            {
                return new ObjectResult(null);
            }

            SharedReportTableGroupViewModel[] groups = GetSharedReportTableGroups(totalsColumnGenerator, timeSheetNodes, maxResultCount, dayStartShift, from);

            return new ObjectResult(new SharedReportTableViewModel() { Groups = groups });
        }
    }

    /// <summary>
    /// Walks every timeline in the report query and, for each one, loads its owner, the full
    /// timeline and its environment. It then streams that timeline's activities from the shifted
    /// start of fromDate to the shifted end of toDate. Only activities the matcher accepts reach
    /// the tree builder. Timelines are read one after another, so the builder gets activities in
    /// timeline order.
    /// </summary>
    private async Task AddActivitesToTimesheetTreeBuilderAsync(CommonReportQuery reportQuery, DateOnly fromDate, DateOnly toDate, bool onlyBillable,
        Func<TimeSheetActivity, bool> queryMatcher, TimeSheetTreeBuilder timeSheetTreeBuilder, DayStartShift shiftDayStart, CancellationToken cancellationToken)
    {
        foreach (Timeline commonTimeline in reportQuery.Timelines)
        {
            // Single throws unless exactly one user comes back for the timeline's owner.
            ServerUser user = (await _userDatabase.GetUsersAsync(cancellationToken, commonTimeline.OwnerId)).Single();

            Timeline timeline = await _timelineService.GetTimelineAsync(commonTimeline.TimelineKey, cancellationToken);
            TimelineEnvironment environment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken);

            await _timeSheetActivityReader.EnumerateActivitiesAsync(user, timeline, environment,
                fromDate.StartDateTime(shiftDayStart), toDate.EndDateTime(shiftDayStart), onlyBillable, shiftDayStart, activity =>
                {
                    if (queryMatcher(activity))
                    {
                        timeSheetTreeBuilder.AddActivity(activity);
                    }
                }, CancellationToken.None);
        }
    }

    /// <summary>
    /// Builds one group per totals column that has hours. The counter i tracks the column index
    /// into each node's RoundedPartialTotals, so empty columns must still advance it. Items are the
    /// non-total nodes with hours in that column, sorted by hours descending, each with notes
    /// joined by ";". Notes come from this column's day start up to the next column's day start,
    /// open at the start for a default date and open at the end for the last column.
    /// </summary>
    private SharedReportTableGroupViewModel[] GetSharedReportTableGroups(TotalsColumnGenerator totalsColumnGenerator, List<TagNode> nodes, int maxResultCount, DayStartShift shiftDayStart, DateOnly fromDate)
    {
        int resultCount = 0, i = 0;

        List<SharedReportTableGroupViewModel> groups = [];

        foreach (TotalsColumn column in totalsColumnGenerator.Columns)
        {
            SharedReportTableGroupItemViewModel[] groupItems =
            [
                .. nodes
                    .Where(n => !n.IsTotalsNode && n.RoundedPartialTotals[i] > 0)
                    .Select(n => new SharedReportTableGroupItemViewModel(TagNode.GetDisplayName(n), NotesUtil.CombineNotes(n.GetDistinctCommentsInRange(
                        column.Date == default ? null : column.Date.RealDayStartTime(shiftDayStart),
                        totalsColumnGenerator.Columns.Count <= i + 1 ? null : totalsColumnGenerator.Columns[i + 1].Date.RealDayStartTime(shiftDayStart)), ";"),
                        TimeSpan.FromSeconds(n.RoundedPartialTotals[i]).TotalHours))
                    .OrderByDescending(x => x.TotalHours)
            ];

            // Empty columns produce no group but still move i on, keeping it aligned with the
            // column list.
            if (groupItems.Length == 0)
            {
                i++;
                continue;
            }

            // For example 1.5 + 2.25 = 3.75 hours.
            double totalHoursInGroup = groupItems.Sum(t => t.TotalHours);

            // Hitting the cap exactly also takes this branch. For example, with max 10, 7 items
            // already placed and 5 here, 7 + 5 >= 10, so 3 items are kept and no later column is
            // read. totalHoursInGroup was summed before the cut, so it still counts all 5 items. A
            // zero or negative remainder leaves the group empty.
            if (resultCount + groupItems.Length >= maxResultCount)
            {
                groupItems = [.. groupItems.Take(maxResultCount - resultCount)];
                // The capped group is added with false as its last argument. A column with a
                // default date is labelled with fromDate at midnight.
                groups.Add(new SharedReportTableGroupViewModel(column.Date == default ? fromDate.ToDateTime(TimeOnly.MinValue) : column.Date.ToDateTime(TimeOnly.MinValue), groupItems, totalHoursInGroup, false));
                break;
            }

            // The whole group fits, so it is counted and added with true as its last argument.
            resultCount += groupItems.Length;
            groups.Add(new SharedReportTableGroupViewModel(column.Date == default ? fromDate.ToDateTime(TimeOnly.MinValue) : column.Date.ToDateTime(TimeOnly.MinValue), groupItems, totalHoursInGroup, true));
            ++i;
        }

        return [.. groups];
    }

    /// <summary>
    /// Maps the groupBy string onto the time sheet total type. An unknown name, or a number outside
    /// the listed members, falls back to Day, and Total maps to All.
    /// </summary>
    TotalType GetTimeSheetTotalByFromGroupByParam(string groupBy)
    {
        if (!Enum.TryParse(groupBy, out TagReportTotalBy totalBy)) totalBy = TagReportTotalBy.Day;
        return totalBy switch
        {
            TagReportTotalBy.Day => TotalType.Day,
            TagReportTotalBy.Week => TotalType.Week,
            TagReportTotalBy.Month => TotalType.Month,
            TagReportTotalBy.Year => TotalType.Year,
            TagReportTotalBy.Total => TotalType.All,
            _ => TotalType.Day
        };
    }

    /// <summary>
    /// Creates user context from the provided user ID if multitenancy is enabled. Method returns null if multitenancy is not enabled.
    /// </summary>
    async Task<UserContext?> CreateUserContextIfMultitenatAsync(string? userId, CancellationToken cancellationToken = default)
    {
        if (!_multitenancySettings.Enabled)
        {
            return null;
        }

        // With multitenancy on, a report with no owner is an error rather than a fallback to no
        // context.
        if (userId is null)
        {
            throw new InvalidOperationException("Shared report owner is null.");
        }

        // The owner id is parsed as an int, so a non-numeric id throws FormatException before any
        // lookup.
        ServerUser? user = (await _userDatabase.GetUsersAsync(cancellationToken, int.Parse(userId))).SingleOrDefault();
        if (user is null)
        {
            throw new InvalidOperationException($"User {userId} not found.");
        }

        return await _userContextFactory.CreateAsync(user, cancellationToken);
    }

    /// <summary>
    /// Gives the caller something to dispose in both cases, so the using blocks in the actions work
    /// whether or not a context was created.
    /// </summary>
    IDisposable CreateUserContextScope(UserContext? userContext)
    {
        return userContext is not null ? _userContextScopeFactory.Create(userContext) : Disposable.Empty;
    }

}
