using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// What the team reports share: which timelines a report on a team or users reads.
/// </summary>
public class AnalyticsService(ITimelineService timelineService, TimelineFilterFactory timelineFilterFactory)
{
    /// <summary>
    /// Active time is read from the timelines of applications and the like, not from tags.
    /// </summary>
    public ReportGroupType[] GetActiveTimeReportGroupTypes() => [ReportGroupType.MainGroup];

    /// <summary>
    /// The timelines of the team's members or of the users (everyone's when neither is given)
    /// that the current user may see reports of, of the kinds of group: tags for Tag, the others
    /// for MainGroup and Application.
    /// </summary>
    public async Task<CommonReportQuery> CreateReportQueryAsync(ReportGroupType[] groupTypes, int? teamId, string[]? userIds, CancellationToken cancellationToken)
    {
        var filter = await timelineFilterFactory.CreateAsync(Operation.ViewReports, TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds), cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return new CommonReportQuery((await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => filter(t) && groupTypes.Any(g => IsOfGroupType(t, g))).ToArray());
    }

    public GetLastActiveTimeQuery CreateGetLastActiveTimeQuery(GroupByUnit groupBy, CommonReportQuery query) => new(groupBy, query);

    private static bool IsOfGroupType(Timeline timeline, ReportGroupType groupType) => groupType switch
    {
        ReportGroupType.Tag => timeline.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name,
        ReportGroupType.Shared => false,
        _ => timeline.Schema.Type.Name != ChangeLogSchemas.Tag.Type.Name && timeline.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name
    };
}
