/*
 * Totals the time spent in each combined activity for the MCP summary request. The date range
 * becomes clock times from the first day's start to the start of the day after the last, both
 * moved by the configured day start shift. Each block is then cut at time bucket boundaries, and
 * each span is added to every projected activity the block contains. Totals under MinDuration are
 * dropped and the rest are sorted longest first and cut to MaxRowCount; only those get activity
 * refs before the tables are built. Errors are logged and returned as their message.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;

/// <summary>
/// Sums the time of each combined activity (the selected fields of an activity) over the blocks it
/// runs in, once for the whole range or per time bucket (days start at the day start shift); the
/// longest first.
/// </summary>
public class GetCombinedActivitySummaryForMcpRequestHandler(
    ILogger<GetCombinedActivitySummaryForMcpRequestHandler> logger,
    CombinedActivitiesReader combinedActivitiesReader,
    GlobalAppSettings appSettings)
    : IRequestHandler<GetCombinedActivitySummaryForMcpRequest, GetCombinedActivitySummaryForMcpResponse>
{
    /// <summary>
    /// duration always leads the columns, and timeBucketRef is listed only when grouping by time.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<(int? TimeBucketRef, int ActivityRef, TimeSpan Duration), object?>> RowSelectors =
        new Dictionary<string, Func<(int? TimeBucketRef, int ActivityRef, TimeSpan Duration), object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["duration"] = r => r.Duration,
            ["timeBucketRef"] = r => r.TimeBucketRef,
            ["activityRef"] = r => r.ActivityRef,
        };

    /// <summary>
    /// datetime is the bucket start in shifted-back clock time, that is, with the day start shift
    /// removed.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<(int Ref, DateTime Start, TimeSpan TotalDuration), object?>> BucketSelectors =
        new Dictionary<string, Func<(int Ref, DateTime Start, TimeSpan TotalDuration), object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = b => b.Ref,
            ["datetime"] = b => b.Start.ToString("yyyy-MM-dd'T'HH:mm:ss"),
            ["totalDuration"] = b => b.TotalDuration,
        };

    public async Task<GetCombinedActivitySummaryForMcpResponse> Handle(GetCombinedActivitySummaryForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            McpRequestChecks.CheckFields(request.Fields.Select(f => f.Name).ToArray(), CombinedActivityProjection.ActivityFieldNames);
            McpRequestChecks.CheckMaxRowCount(request.MaxRowCount);
            if (request.ToDate < request.FromDate)
            {
                throw new ArgumentException("toDate must not be before fromDate.");
            }

            var snapshot = appSettings.GetSnapshot();
            var timeZone = snapshot.GetTimeZoneInfoOrLocal();
            var shift = snapshot.GetDayStartShift().Shift;
            var firstDayOfWeek = snapshot.GetGeneralFirstDayOfWeek();
            // Example: with a shift of 04:00 and one day requested, the range runs from 04:00 that
            // day to 04:00 the next day.
            var fromClock = request.FromDate.ToDateTime(TimeOnly.MinValue) + shift;
            var toClock = request.ToDate.AddDays(1).ToDateTime(TimeOnly.MinValue) + shift;
            var (blocks, _) = await combinedActivitiesReader
                .ReadAsync(new DateTimeOffset(fromClock, timeZone.GetUtcOffset(fromClock)), new DateTimeOffset(toClock, timeZone.GetUtcOffset(toClock)), request.SummaryTypes,
                    request.TimelineKeys, request.GroupKeys, request.Filter, request.UserId, false, timeZone, cancellationToken).ConfigureAwait(false);

            var projection = new CombinedActivityProjection(request.Fields);
            var buckets = new TableRows<DateTime>();
            // Keyed by bucket and projected activity, so record equality merges the same combined
            // activity across blocks.
            var totals = new Dictionary<(int? TimeBucketRef, CombinedActivityProjection.ActivityRow Activity), TimeSpan>();
            foreach (var block in blocks)
            {
                var blockActivities = projection.GetActivities(block);
                // A block none of whose activities has an applying field adds nothing.
                if (blockActivities.Length == 0)
                {
                    continue;
                }

                // Clock times moved back by the day start shift, so that a bucket's day starts at midnight.
                for (var start = block.StartTime.DateTime - shift; start < block.EndTime.DateTime - shift;)
                {
                    // Without grouping, bucketStart is null and the whole block is one span.
                    // Example for Day grouping with a 04:00 shift: a block 02:00–06:00 becomes
                    // 22:00–02:00 after the shift and is split into 22:00–00:00 for the first day
                    // and 00:00–02:00 for the next, 2 hours each.
                    var bucketStart = request.GroupByTime is { } groupByTime ? GetBucketStart(start, groupByTime, firstDayOfWeek) : (DateTime?) null;
                    var end = bucketStart is { } b && GetNextBucketStart(b, request.GroupByTime!.Value) < block.EndTime.DateTime - shift
                        ? GetNextBucketStart(b, request.GroupByTime!.Value)
                        : block.EndTime.DateTime - shift;
                    // Buckets are numbered in the order they are first met, which follows block
                    // order.
                    var bucketRef = bucketStart is { } s ? buckets.GetOrAdd(s).Value : (int?) null;
                    foreach (var activity in blockActivities)
                    {
                        // Each activity in the block gets the full span, so the totals of
                        // concurrent activities overlap and their sum can exceed the elapsed time.
                        totals[(bucketRef, activity)] = totals.GetValueOrDefault((bucketRef, activity)) + (end - start);
                    }

                    start = end;
                }
            }

            // Only the kept and returned summaries get refs, and they get them before
            // CreateTables, so the activities table lists just those.
            var summaries = totals.Where(t => t.Value >= (request.MinDuration ?? TimeSpan.Zero)).OrderByDescending(t => t.Value).Take(request.MaxRowCount)
                .Select(t => (t.Key.TimeBucketRef, ActivityRef: projection.GetRef(t.Key.Activity), Duration: t.Value)).ToArray();
            // Holds all totals that meet MinDuration, before the cut to MaxRowCount; they give the
            // overall duration and the count shown in the note.
            var kept = totals.Values.Where(d => d >= (request.MinDuration ?? TimeSpan.Zero)).ToArray();
            var (activities, timelines, groups) = projection.CreateTables();
            string[] columns = ["duration", ..request.GroupByTime != null ? ["timeBucketRef"] : Array.Empty<string>(), "activityRef"];
            var notes = summaries.Length == 0 ? "No activities found."
                : kept.Length > request.MaxRowCount ? $"Only the first {request.MaxRowCount} of {kept.Length} summaries are returned." : null;

            // Each bucket's total sums only the returned summaries in it, so a bucket whose rows
            // were cut off can show zero. The shift is reported only when nonzero, and the first
            // day of the week only for week grouping.
            return new GetCombinedActivitySummaryForMcpResponse(notes, TimeSpan.FromTicks(kept.Sum(d => d.Ticks)),
                McpTableFactory.Create(summaries, columns, RowSelectors, false), activities, timelines, groups,
                request.GroupByTime == null
                    ? null
                    : McpTableFactory.Create(buckets.Rows().Select(b => (b.Ref, b.Data, TimeSpan.FromTicks(summaries.Where(s => s.TimeBucketRef == b.Ref).Sum(s => s.Duration.Ticks)))),
                        ["ref", "datetime", "totalDuration"], BucketSelectors, false),
                shift == TimeSpan.Zero ? null : shift,
                request.GroupByTime == CombinedActivitySummaryGroupByTime.Week ? firstDayOfWeek : null);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting combined activity summary");
            return new GetCombinedActivitySummaryForMcpResponse(e.Message);
        }
    }

    /// <summary>
    /// Week example: with Monday as the first day and a Sunday time, (0 − 1 + 7) % 7 = 6, so the
    /// bucket starts six days earlier, on Monday. Any other grouping value buckets by hour.
    /// </summary>
    private static DateTime GetBucketStart(DateTime time, CombinedActivitySummaryGroupByTime groupByTime, DayOfWeek firstDayOfWeek) => groupByTime switch
    {
        CombinedActivitySummaryGroupByTime.Year => new DateTime(time.Year, 1, 1),
        CombinedActivitySummaryGroupByTime.Month => new DateTime(time.Year, time.Month, 1),
        CombinedActivitySummaryGroupByTime.Week => time.Date.AddDays(-(((int) time.DayOfWeek - (int) firstDayOfWeek + 7) % 7)),
        CombinedActivitySummaryGroupByTime.Day => time.Date,
        _ => time.Date.AddHours(time.Hour)
    };

    /// <summary>
    /// Must advance from a start that GetBucketStart produced for the same grouping; the hour case
    /// again covers any other value.
    /// </summary>
    private static DateTime GetNextBucketStart(DateTime bucketStart, CombinedActivitySummaryGroupByTime groupByTime) => groupByTime switch
    {
        CombinedActivitySummaryGroupByTime.Year => bucketStart.AddYears(1),
        CombinedActivitySummaryGroupByTime.Month => bucketStart.AddMonths(1),
        CombinedActivitySummaryGroupByTime.Week => bucketStart.AddDays(7),
        CombinedActivitySummaryGroupByTime.Day => bucketStart.AddDays(1),
        _ => bucketStart.AddHours(1)
    };
}
