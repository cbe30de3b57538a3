namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The groups with those ids of the activities of a timeline (known by its publish key).
/// </summary>
public record GetGroupsQuery(string TimelinePublishKey, int[] GroupIds)
{
    public static GetGroupsQuery ByGroupIds(string timelinePublishKey, int[] groupIds) => new(timelinePublishKey, groupIds);
}
