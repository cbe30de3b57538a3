/*
 * Answers the combined-activities MCP request. It validates the fields and row limit, turns the
 * local from and to times into offsets of the configured zone, reads the blocks, and projects each
 * block to sorted activity refs and screenshot refs. Touching blocks with equal activity refs are
 * joined into one row, so blocks that differ only in unselected fields merge. Any exception,
 * including one from bad input, is logged and returned as a response carrying only its message.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

/// <summary>
/// The blocks of combined activities with the selected fields; adjacent blocks that show the same
/// activities are joined.
/// </summary>
public class GetCombinedActivitiesForMcpRequestHandler(
    ILogger<GetCombinedActivitiesForMcpRequestHandler> logger,
    CombinedActivitiesReader combinedActivitiesReader,
    GlobalAppSettings appSettings)
    : IRequestHandler<GetCombinedActivitiesForMcpRequest, GetCombinedActivitiesForMcpResponse>
{
    /// <summary>
    /// These are the field names after the "screenshot/" prefix, and their order sets the
    /// screenshot table's columns.
    /// </summary>
    private static readonly string[] ScreenshotFields = ["sequence", "time", "width", "height", "fileSize", "mimeType"];

    /// <summary>
    /// Times are written as clock times without an offset, matching the local times the request
    /// uses. Screenshot refs are sorted on output.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<Row, object?>> RowSelectors = new Dictionary<string, Func<Row, object?>>(StringComparer.OrdinalIgnoreCase)
    {
        ["startTime"] = r => r.StartTime.ToString("yyyy-MM-dd'T'HH:mm:ss"),
        ["endTime"] = r => r.EndTime.ToString("yyyy-MM-dd'T'HH:mm:ss"),
        ["activityRefs"] = r => r.ActivityRefs,
        ["screenshotRefs"] = r => r.ScreenshotRefs.Order().ToArray(),
    };

    private static readonly IReadOnlyDictionary<string, Func<RefRow<(ScreenshotModel Screenshot, int? EnvironmentRef)>, object?>> ScreenshotSelectors =
        new Dictionary<string, Func<RefRow<(ScreenshotModel Screenshot, int? EnvironmentRef)>, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = s => s.Ref,
            ["sequence"] = s => s.Data.Screenshot.Sequence,
            ["time"] = s => s.Data.Screenshot.Time,
            ["width"] = s => s.Data.Screenshot.Width,
            ["height"] = s => s.Data.Screenshot.Height,
            ["fileSize"] = s => s.Data.Screenshot.FileSize,
            ["mimeType"] = s => s.Data.Screenshot.MimeType,
            ["environmentRef"] = s => s.Data.EnvironmentRef,
        };

    private static readonly IReadOnlyDictionary<string, Func<RefRow<string>, object?>> EnvironmentSelectors =
        new Dictionary<string, Func<RefRow<string>, object?>>(StringComparer.OrdinalIgnoreCase) { ["ref"] = e => e.Ref, ["id"] = e => e.Data };

    public async Task<GetCombinedActivitiesForMcpResponse> Handle(GetCombinedActivitiesForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            McpRequestChecks.CheckFields(request.Fields.Select(f => f.Name).ToArray(),
                [..CombinedActivityProjection.ActivityFieldNames, ..ScreenshotFields.Select(f => "screenshot/" + f), "environment/id"]);
            McpRequestChecks.CheckMaxRowCount(request.MaxRowCount);
            var timeZone = appSettings.GetSnapshot().GetTimeZoneInfoOrLocal();
            var from = ParseLocal(request.FromTime, timeZone);
            var to = ParseLocal(request.ToTime, timeZone);
            if (to <= from)
            {
                throw new ArgumentException("toTime must be after fromTime.");
            }

            var projection = new CombinedActivityProjection(request.Fields);
            // Screenshots are also read when only the filter mentions them, so a filter on
            // screenshots works. Screenshot refs and the screenshot table still follow the
            // selected fields alone.
            var withScreenshots = request.Fields.Any(f => f.Name.StartsWith("screenshot/", StringComparison.OrdinalIgnoreCase));
            var (blocks, screenshotEnvironments) = await combinedActivitiesReader
                .ReadAsync(from, to, request.SummaryTypes, request.TimelineKeys, request.GroupKeys, request.Filter, request.UserId,
                    withScreenshots || request.Filter?.Contains("screenshots/", StringComparison.OrdinalIgnoreCase) == true, timeZone, cancellationToken).ConfigureAwait(false);

            var screenshotRows = new TableRows<(ScreenshotModel Screenshot, int? EnvironmentRef)>();
            var withEnvironments = projection.Selected("environment/id");
            var rows = new List<Row>();
            foreach (var block in blocks)
            {
                // Refs are sorted so that SameRefs compares sets of activities. They are null when
                // no activity field is selected, which makes every pair of touching blocks join.
                var activityRefs = projection.HasActivityFields ? projection.GetActivities(block).Select(projection.GetRef).Order().ToArray() : null;
                // This sequence is lazy, so refs are assigned when AddRange or ToList below
                // enumerates it. The environment lookup cannot miss, because the reader first
                // offers each screenshot in a block to its dictionary.
                var screenshotRefs = withScreenshots
                    ? block.Screenshots.Select(s => screenshotRows.GetOrAdd((s, withEnvironments ? projection.Environments.GetOrAdd(screenshotEnvironments[s]).Value : null)).Value)
                    : [];
                // Only touching blocks are joined, and a gap keeps rows apart. Example: 09–10 {1,
                // 2} and 10–11 {1, 2} become one row 09–11, while a following 11–12 {1} starts a
                // new row.
                if (rows.Count > 0 && rows[^1].EndTime == block.StartTime && SameRefs(rows[^1].ActivityRefs, activityRefs))
                {
                    // The record copy shares the same ScreenshotRefs list, so the AddRange on the
                    // replaced row extends it.
                    rows[^1] = rows[^1] with { EndTime = block.EndTime };
                    rows[^1].ScreenshotRefs.AddRange(screenshotRefs);
                }
                else
                {
                    rows.Add(new Row(block.StartTime, block.EndTime, activityRefs, screenshotRefs.ToList()));
                }
            }

            // The activities table holds every activity given a ref, including those that appear
            // only in rows beyond MaxRowCount.
            var (activities, timelines, groups) = projection.CreateTables();
            string[] columns = ["startTime", "endTime", "activityRefs", ..withScreenshots ? ["screenshotRefs"] : Array.Empty<string>()];
            string[] screenshotColumns = ["ref", ..ScreenshotFields.Where(f => projection.Selected("screenshot/" + f)), ..withEnvironments ? ["environmentRef"] : Array.Empty<string>()];
            // The note reports the full row count when rows are cut to MaxRowCount.
            var notes = rows.Count == 0 ? "No activities found."
                : rows.Count > request.MaxRowCount ? $"Only the first {request.MaxRowCount} of {rows.Count} combined activities are returned." : null;

            return new GetCombinedActivitiesForMcpResponse(notes, McpTableFactory.Create(rows.Take(request.MaxRowCount), columns, RowSelectors, false),
                activities, timelines, groups,
                withScreenshots ? McpTableFactory.Create(screenshotRows.Rows(), screenshotColumns, ScreenshotSelectors, false) : null,
                withEnvironments ? McpTableFactory.Create(projection.Environments.Rows(), ["ref", "id"], EnvironmentSelectors, false) : null);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting combined activities");
            return new GetCombinedActivitiesForMcpResponse(e.Message);
        }
    }

    private static DateTimeOffset ParseLocal(string time, TimeZoneInfo timeZone)
    {
        // Forcing the kind to Unspecified makes GetUtcOffset treat the value as clock time of the
        // zone and lets the DateTimeOffset constructor accept any offset. An offset or Z in the
        // string is therefore not kept as given.
        var clockTime = DateTime.SpecifyKind(DateTime.Parse(time, CultureInfo.InvariantCulture), DateTimeKind.Unspecified);
        return new DateTimeOffset(clockTime, timeZone.GetUtcOffset(clockTime));
    }

    /// <summary>
    /// Equal when both are null, or when both hold the same refs in the same order.
    /// </summary>
    private static bool SameRefs(int[]? a, int[]? b) => a == null ? b == null : b != null && a.SequenceEqual(b);

    private record Row(DateTimeOffset StartTime, DateTimeOffset EndTime, int[]? ActivityRefs, List<int> ScreenshotRefs);
}
