/*
 * Serves the tag analytics report to signed-in users through a single GET endpoint. GetTags fills
 * in defaults for missing query values, builds a tag-grouped report query for the chosen team and
 * users, and runs the tag report. It then turns the result into a view model. If the current user
 * has a server tag timeline, stored group lists and groups replace the row colours in place;
 * otherwise the view model's own colours are kept.
 */
using Oblatix.CyveTor.Shared.Client;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Tags;

[Route("ui-api/analytics/tags")]
public class TagsController : Controller
{
    private readonly TagReports _tagReports;
    private readonly AnalyticsService _analyticsService;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly IUserAccessor _userAccessor;
    private readonly EntityReportDatabase _entityReportDatabase;
    private readonly IClientContextAccessor _clientContextAccessor;

    public TagsController(
        TagReports tagReports,
        AnalyticsService analyticsService,
        ServerTagTimelineService serverTagTimelineService,
        IUserAccessor userAccessor,
        EntityReportDatabase entityReportDatabase,
        IClientContextAccessor clientContextAccessor)
    {
        _tagReports = tagReports;
        _analyticsService = analyticsService;
        _serverTagTimelineService = serverTagTimelineService;
        _userAccessor = userAccessor;
        _entityReportDatabase = entityReportDatabase;
        _clientContextAccessor = clientContextAccessor;
    }

    [Authorize]
    [HttpGet]
    [Route("getTags")]
    public async Task<TagReportViewModel> GetTags(
        DateOnly? from,
        DateOnly? to,
        int? teamId,
        string[] userIds,
        string? groupBy,
        string? startTags,
        string daysOfWeek,
        string hoursOfDay,
        int billableFilter,
        CancellationToken cancellationToken)
    {
        // A null, empty or unparsed groupBy falls back to daily totals.
        if (!Enum.TryParse(groupBy, out TagReportTotalBy tagReportTotalBy))
        {
            tagReportTotalBy = TagReportTotalBy.Day;
        }

        // A missing bound defaults to the client context's current date, so when both are omitted
        // the report covers one day.
        var fromDate = from.HasValue ? from.Value : SharedDateTimeHelper.ToDateOnly(_clientContextAccessor.Context.Time);
        var toDate = to.HasValue ? to.Value : SharedDateTimeHelper.ToDateOnly(_clientContextAccessor.Context.Time);
        // Normalises the comma list, for example " a, b ,c" becomes "a, b, c" and null becomes "".
        // The same string goes to the query and to the view model.
        startTags = startTags == null ? "" : string.Join(", ", startTags.Split(',').Select(s => s.Trim()));

        // Restricts the report to the team and users given, grouped by tag.
        var reportQuery = await _analyticsService.CreateReportQueryAsync([ReportGroupType.Tag], teamId, userIds, cancellationToken);

        var reportResult = await _tagReports.GetAsync(new GetTagsQuery(
                                                          fromDate,
                                                          toDate,
                                                          AnalyticsService.ParseDaysOfWeek(daysOfWeek),
                                                          AnalyticsService.ParseHoursOfDay(hoursOfDay),
                                                          startTags,
                                                          tagReportTotalBy,
                                                          new TagLabelFilter(TagLabels.Billable, (TagLabelFilterType)billableFilter),
                                                          reportQuery),
                                                      cancellationToken);

        // The view model is built first, because colouring later overwrites its row colours in
        // place.
        var result = TagReportViewModel.CreateFromResult(reportResult, startTags);
        var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(_userAccessor.User.UserId, cancellationToken);
        // Without a timeline for the current user, rows keep the colours CreateFromResult
        // assigned.
        if (serverTagTimeline == null)
        {
            return result;
        }

        await SetColorsFromServerTagTimelineAsync(serverTagTimeline.PublishKey, reportResult, result, cancellationToken);

        return result;
    }

    private async Task SetColorsFromServerTagTimelineAsync(string serverTagTimelinePublishKey, TagReportResult reportResult, TagReportViewModel reportViewModel, CancellationToken cancellationToken)
    {
        // Row keys are de-duplicated ignoring case, so each group list is requested only once.
        var groupListArray = await _entityReportDatabase.GetGroupListsAsync(
                                 serverTagTimelinePublishKey,
                                 reportResult.Rows.Select(r => r.Key).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                                 cancellationToken);

        // The lookup ignores case to match the row keys; two lists whose keys differ only in case
        // would make ToDictionary throw.
        var groupLists = groupListArray.ToDictionary(gl => gl.Key, StringComparer.OrdinalIgnoreCase);

        // A second query loads every group referenced by any fetched list, de-duplicated, so
        // GetColor can resolve member ids through groupsById.
        var groups = await _entityReportDatabase.GetGroupsAsync(
                         GetGroupsQuery.ByGroupIds(serverTagTimelinePublishKey, groupLists.Values.SelectMany(g => g.GroupIds).Distinct().ToArray()),
                         cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);

        // Groups are indexed by id for list members and by key, ignoring case, for matching row
        // names.
        var groupsById = groups.ToDictionary(g => g.GroupId);
        var groupsByKey = groups.ToDictionary(g => g.Key, StringComparer.OrdinalIgnoreCase);

        // Every row's colour is reassigned; GetColor returns the existing colour when nothing
        // matches.
        reportViewModel.Rows.Each(r => r.Color = GetColor(r, groupLists, groupsByKey, groupsById));
    }

    /// <summary>
    /// Chooses a row colour in order: the group list for a last-level row, then a group named like
    /// the row, then the row's current colour.
    /// </summary>
    private string GetColor(
        TagReportViewModelRow row,
        Dictionary<string, ReportGroupList> groupLists,
        Dictionary<string, ReportGroup> groupsByKey,
        Dictionary<int, ReportGroup> groupsById)
    {
        // A last-level row looks up its list by LastKey. TagUtil.GetColor receives the list's own
        // colour and the member groups, with each group's Color and SkipColor.
        if (row.IsLast && groupLists.TryGetValue(row.LastKey, out var reportGroupList))
        {
            return "#" + TagUtil.GetColor(reportGroupList.Color, reportGroupList.GroupIds.Select(gid => groupsById[gid]).ToArray(), g => g.Color, g => g.SkipColor);
        }

        // Otherwise a group matched by row name, ignoring case, supplies its colour, when it has
        // one; stored colours lack the leading "#".
        if (groupsByKey.TryGetValue(row.Name, out var reportGroup) && reportGroup.Color != null)
        {
            return "#" + reportGroup.Color;
        }

        // Nothing matched, so the colour set by CreateFromResult stays.
        return row.Color;
    }
}
