/*
 * Answers the group summary tool request. It checks fields, the row limit and the date order, then
 * picks the timelines of the one requested summary type through the groups handler's timeline
 * lookup. The date range is split into periods when grouping by time; otherwise one period covers
 * it all. For each period it streams the top groups report over those timelines' publish keys and
 * keeps the groups that pass the key and minimum-duration filters, tagging each with a 1-based
 * bucket ref. The bucket totals and the overall total use every kept summary, while the summary
 * table is cut to the row limit. Errors are logged and returned as a message-only response.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Mcp.Tools.GetGroups;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroupSummary;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroupSummary;

/// <summary>
/// Sums the time of each group (keyed as get_groups keys it) through the top groups report, once
/// for the whole range or once per time bucket; the longest first within each bucket, the latest
/// bucket first.
/// </summary>
public class GetGroupSummaryForMcpRequestHandler(
    ILogger<GetGroupSummaryForMcpRequestHandler> logger,
    TimelineServiceHelper timelineServiceHelper,
    AsyncTopGroupsReports topGroupsReports,
    IUserAccessor userAccessor,
    GlobalAppSettings appSettings)
    : IRequestHandler<GetGroupSummaryForMcpRequest, GetGroupSummaryForMcpResponse>
{
    /// <summary>
    /// timeBucketRef is left out here, so a caller cannot request it; it is appended as a column
    /// only when grouping by time.
    /// </summary>
    private static readonly string[] AllFields = ["key", "name", "duration"];

    private static readonly IReadOnlyDictionary<string, Func<Summary, object?>> FieldSelectors = new Dictionary<string, Func<Summary, object?>>(StringComparer.OrdinalIgnoreCase)
    {
        ["key"] = s => s.Key,
        ["name"] = s => s.Name,
        ["duration"] = s => s.Duration,
        ["timeBucketRef"] = s => s.TimeBucketRef,
    };

    /// <summary>
    /// These are the columns of the bucket table, whose ref matches the summaries' timeBucketRef.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<(int Ref, DateOnly Date, TimeSpan TotalDuration), object?>> TimeBucketSelectors =
        new Dictionary<string, Func<(int Ref, DateOnly Date, TimeSpan TotalDuration), object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = b => b.Ref,
            ["date"] = b => b.Date,
            ["totalDuration"] = b => b.TotalDuration,
        };

    public async Task<GetGroupSummaryForMcpResponse> Handle(GetGroupSummaryForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            McpRequestChecks.CheckFields(request.Fields, AllFields);
            McpRequestChecks.CheckMaxRowCount(request.MaxRowCount);
            // An inverted range fails early, and the catch below turns it into the response
            // message.
            if (request.To < request.From)
            {
                throw new ArgumentException("toDate must not be before fromDate.");
            }

            // Both settings come from one snapshot, so they stay consistent with each other for
            // this request.
            var snapshot = appSettings.GetSnapshot();
            var dayStartShift = snapshot.GetDayStartShift();
            var firstDayOfWeek = snapshot.GetGeneralFirstDayOfWeek();
            var timelines = await GetGroupsForMcpRequestHandler.GetTimelinesAsync(timelineServiceHelper, userAccessor, request.UserFilter, [request.SummaryType], request.TimelineKeys,
                cancellationToken).ConfigureAwait(false);
            var publishKeys = timelines.Keys.Select(t => t.PublishKey).ToArray();
            // The request's enum is mapped to GroupByTime by member name through ToString and
            // Enum.Parse, so both enums need matching names.
            var periods = request.GroupByTime is { } groupByTime
                ? Enum.Parse<GroupByTime>(groupByTime.ToString()).GetPeriods(request.From, request.To, firstDayOfWeek, null).ToArray()
                : [(request.From, request.To)];

            var summaries = new List<Summary>();
            // The index gives each period its bucket ref; three weekly periods get refs 1, 2 and
            // 3.
            foreach (var (period, index) in periods.Select((p, i) => (p, i)))
            {
                // The report covers main groups, applications and tags over only the selected
                // timelines' publish keys.
                var query = new AsyncTopGroupsQuery(period.From, period.To, null, null, null, null, [ReportGroupType.MainGroup, ReportGroupType.Application, ReportGroupType.Tag],
                    publishKeys, dayStartShift);
                await foreach (var total in topGroupsReports.GetAsync(query, cancellationToken).ConfigureAwait(false))
                {
                    // TotalSeconds becomes a TimeSpan. The bucket ref is null when not grouping by
                    // time, so every row then sorts as one bucket.
                    var summary = new Summary(total.Group.CommonId.ToString(), total.Group.Name, TimeSpan.FromSeconds(total.TotalSeconds), request.GroupByTime == null ? null : index + 1);
                    // A null GroupKeys keeps every group, and a null MinTotalDuration sets the
                    // threshold to zero.
                    if ((request.GroupKeys == null || request.GroupKeys.Contains(summary.Key)) && summary.Duration >= (request.MinTotalDuration ?? TimeSpan.Zero))
                    {
                        summaries.Add(summary);
                    }
                }
            }

            // Higher bucket refs, meaning later positions in the period list, come first; within a
            // bucket the longest comes first.
            var rows = summaries.OrderByDescending(s => s.TimeBucketRef).ThenByDescending(s => s.Duration).ToArray();
            // Each bucket's total sums all kept summaries with its ref, including those later cut
            // by MaxRowCount. Its date is the period's start.
            var buckets = request.GroupByTime == null
                ? null
                : periods.Select((p, i) => (Ref: i + 1, Date: p.From, TotalDuration: TimeSpan.FromTicks(summaries.Where(s => s.TimeBucketRef == i + 1).Sum(s => s.Duration.Ticks)))).ToArray();
            // Columns keep the order of AllFields, whatever order the request gives.
            string[] columns = [..AllFields.Where(f => request.Fields.Contains(f, StringComparer.OrdinalIgnoreCase)), ..buckets != null ? ["timeBucketRef"] : Array.Empty<string>()];
            // With 120 kept summaries and a MaxRowCount of 50, the note reads "Only the first 50
            // of 120 summaries are returned."
            var notes = rows.Length == 0 ? "No activities found."
                : rows.Length > request.MaxRowCount ? $"Only the first {request.MaxRowCount} of {rows.Length} summaries are returned." : null;

            // The day start shift is reported only when it is non-zero, and the first day of week
            // only for weekly grouping, because only then does it shape the buckets.
            return new GetGroupSummaryForMcpResponse(notes, TimeSpan.FromTicks(summaries.Sum(s => s.Duration.Ticks)),
                buckets == null ? null : McpTableFactory.Create(buckets, ["ref", "date", "totalDuration"], TimeBucketSelectors, false),
                McpTableFactory.Create(rows.Take(request.MaxRowCount), columns, FieldSelectors, false),
                dayStartShift.Shift == TimeSpan.Zero ? null : dayStartShift.Shift,
                request.GroupByTime == GroupByTimeModel.Week ? firstDayOfWeek : null);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting group summary");
            return new GetGroupSummaryForMcpResponse(e.Message);
        }
    }

    private record Summary(string Key, string Name, TimeSpan Duration, int? TimeBucketRef);
}
