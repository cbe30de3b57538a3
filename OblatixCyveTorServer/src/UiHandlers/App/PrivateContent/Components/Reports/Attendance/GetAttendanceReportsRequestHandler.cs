/*
 * Builds an attendance report for a date range. It parses the hour and day filters, restricts the
 * query to timelines the caller may view, and fetches grouped daily work summaries that stop at
 * today. It separately loads leave records, grouped by user, and the teams the caller's token
 * authorizes for viewing any timeline. These, together with the work days of the range, go to
 * AttendanceItem.CreateFromResult. Its items supply both the per-group rows and the totals header,
 * so the two always agree.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Client;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance
{
    public class GetAttendanceReportsRequestHandler : IRequestHandler<GetAttendanceReportsRequest, GetAttendanceReportResponse>
    {
        private readonly IUserAccessor _userAccessor;
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly TimelineFilterFactory _timelineFilterFactory;
        private readonly GroupDayWorkSummaryReport _groupDayWorkSummaryReport;
        private readonly LeaveService _leaveService;
        private readonly IClientContextAccessor _clientContextAccessor;
        private readonly TeamDatabase _teamDatabase;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        public GetAttendanceReportsRequestHandler(IUserAccessor userAccessor, RangeServiceProvider rangeServiceProvider, TimelineFilterFactory timelineFilterFactory, GroupDayWorkSummaryReport groupDayWorkSummaryReport, LeaveService leaveService, IClientContextAccessor clientContextAccessor, TeamDatabase teamDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor)
        {
            _userAccessor = userAccessor;
            _rangeServiceProvider = rangeServiceProvider;
            _timelineFilterFactory = timelineFilterFactory;
            _groupDayWorkSummaryReport = groupDayWorkSummaryReport;
            _leaveService = leaveService;
            _clientContextAccessor = clientContextAccessor;
            _teamDatabase = teamDatabase;
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        public async Task<GetAttendanceReportResponse> Handle(GetAttendanceReportsRequest request, CancellationToken cancellationToken)
        {
            var hoursOfDay = AnalyticsService.ParseHoursOfDays(request.HoursOfDay);
            var daysOfWeek = AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek);

            // When the request carries no grouping, results are grouped per day.
            var groupBy = (GroupByUnit?)request.GroupBy ?? GroupByUnit.Day;
            
            // Work days are counted over the full requested range, unlike the work summary query
            // below, which may stop at today.
            var workDays = _rangeServiceProvider.Create().GetWorkDays(request.From, request.To);

            // The filter combines the caller's ViewAnyTimeline permission with the requested team
            // and user selection.
            var timelineFilter = await _timelineFilterFactory.CreateAsync(
                Operation.ViewAnyTimeline, 
                TimelineFilterUiFactory.CreateTimelineFilters(request.TeamId, request.UserIds), 
                false, 
                cancellationToken);

            // Today is the client context's time converted to a date, not the server's clock.
            var today = _clientContextAccessor.Context.Time.ToDateOnly();

            // Both comparisons are strict, so the end is clamped only when today lies strictly
            // inside the range. For example, From 1 Mar, To 31 Mar and today 15 Mar give to = 15
            // Mar. If today is 1 Mar, 31 Mar or outside the range, To is kept.
            var to = request.From < today && today < request.To ? today : request.To;
            var query =
                new GroupDayWorkSummaryQuery(
                    request.From, 
                    to, 
                    timelineFilter, 
                    groupBy, 
                    daysOfWeek?.ToHashSet(),
                    hoursOfDay,
                    request.TeamId);
            var groupedDayWorkSummaries = await _groupDayWorkSummaryReport.GetAsync(query, cancellationToken);

            // Unlike the work query, leave is requested for the full From..To range and is scoped
            // with the current user's id.
            var leaveQuery = await _leaveService
                .CreateLeaveQueryAsync(
                    request.TeamId,
                    request.UserIds,
                    _userAccessor.User.UserId,
                    request.From,
                    request.To,
                    groupBy,
                    cancellationToken)
                .ConfigureAwait(false);
            
            var leaves = await _leaveService.GetWithUserAsync(leaveQuery, cancellationToken).ConfigureAwait(false);
            // Produces one group per distinct User value, using that type's equality.
            var leavesGroupedByUser = leaves
                .GroupBy(x => x.User)
                .ToArray();
            
            var authorizedTeamIds = _authorizationTokenAccessor.Token.GetAuthorizedTeamIds(Operation.ViewAnyTimeline);
            var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            // Only teams whose id appears in the token's authorized list for ViewAnyTimeline are
            // kept. This query is lazy and is materialized by ToArray in the next call.
            var authorizedTeams = teams.Where(x => authorizedTeamIds.Contains(x.TeamId));
            
            // A second range service is created here instead of reusing the one used for the work
            // days.
            var items = AttendanceItem.CreateFromResult(request.From, request.To, request.TeamId, today, request.UserIds, _userAccessor.User.UserId, groupBy, _rangeServiceProvider.Create(), authorizedTeams.ToArray(), leavesGroupedByUser, workDays, groupedDayWorkSummaries);            
            var header = new AttendanceHeader(items);

            return new GetAttendanceReportResponse(
                items.Select(x => new AttendanceReportItemModel(x.GroupId, x.GroupName, x.ActiveWorkdayCount, x.AbsentWorkdayCount, x.ActiveWorkFreeDayCount, x.LeaveWorkdaysCount, x.TotalWorkdayCount)).ToArray(),
                new AttendanceReportHeaderModel(header.TotalWorkdays, header.TotalActiveWorkdays, header.TotalAbsentWorkdays, header.TotalActiveWorkFreeDays, header.TotalLeaveDays, header.PercentWorkdaysWorked)
                );
        }
    }
}
