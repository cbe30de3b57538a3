namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

/// <summary>
/// Reads the activities of timelines with their groups.
/// </summary>
public interface IActivityReader
{
    IAsyncEnumerable<ActivityReportActivity> GetAsync(GetActivitiesQuery query, CancellationToken cancellationToken);

    Task<ActivityReaderResult> GetBatchAsync(GetActivitiesQuery query, CancellationToken cancellationToken);
}

public abstract record GetActivitiesQuery
{
    /// <summary>
    /// The activities of the timelines that overlap From..To (clock times of the server's time
    /// zone).
    /// </summary>
    public record General(string[] TimelineKeys, DateTime From, DateTime To) : GetActivitiesQuery;

    /// <summary>
    /// The activities of a timeline with those ids.
    /// </summary>
    public record ByActivityId(string TimelineKey, int[] ActivityIds) : GetActivitiesQuery;
}

/// <summary>
/// Activities by id, with their group lists and groups by id, and the query they were read by.
/// </summary>
public record ActivityReaderResult(GetActivitiesQuery Query, Dictionary<int, ActivityReportActivity> Activities, Dictionary<int, ReportGroupList> GroupLists, Dictionary<int, ReportGroup> Groups);
