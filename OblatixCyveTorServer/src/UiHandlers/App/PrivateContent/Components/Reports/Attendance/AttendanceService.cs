/*
 * Builds attendance reports for a date range. GetAttendanceAndLeaveDetailsAsync reads a settings
 * snapshot, the users' leaves and a per-group day work summary, and turns them into
 * AttendanceDetails through AttendanceDetails.CreateFromResult. For screen views all groups are
 * merged under one empty key, while for exports each group gets its own entry.
 * GetExportTableWithOvertimeDetailsForUsersAsync streams that export as rows: a translated header
 * first, then one row per group and day, with GetStatus choosing the status text.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

/// <summary>
/// Receives its collaborators through the primary constructor and copies each into a readonly
/// field; it keeps no other state between calls.
/// </summary>
public class AttendanceService(
	RangeServiceProvider rangeServiceProvider,
	GlobalAppSettings globalAppSettings,
	GroupDayWorkSummaryReport groupDayWorkSummaryReport,
	TimelineFilterFactory timelineFilterFactory,
	TranslationCache translationCache,
	LeaveService leaveService
)
{	
	private readonly RangeServiceProvider _rangeServiceProvider = rangeServiceProvider;
	private readonly GlobalAppSettings _globalAppSettings = globalAppSettings;
	private readonly TimelineFilterFactory _timelineFilterFactory = timelineFilterFactory;	
	private readonly GroupDayWorkSummaryReport _groupDayWorkSummaryReport = groupDayWorkSummaryReport;
	private readonly TranslationCache _translationCache = translationCache;
	private readonly LeaveService _leaveService = leaveService;
	
	public async Task<Dictionary<DayWorkSummaryGroup, AttendanceDetails>> GetAttendanceAndLeaveDetailsAsync(
		DateOnly from,
		DateOnly to,
		int? teamId,
		string[] userIds,
		GroupByUnit groupBy,
		DayOfWeek[] daysOfWeek,
		TimeOnlyHoursInterval hoursOfDay,
		string attendanceFilter,
		bool singleUserDetails,
		DateOnly today,
		bool exporting,
		int currentUserId,
		CancellationToken cancellationToken
	)
	{
		// One snapshot is read per call, so every setting used below comes from the same settings
		// state.
		var snapshot = _globalAppSettings.GetSnapshot();

		// Converts the Hours value of the expected work time setting into whole seconds, so a
		// value of 8 gives 28800.
		var expectedUserWorkSeconds = Convert.ToInt32(
			TimeSpan
				.FromHours(snapshot.GetWorkTimeExpectedWorkHours().Hours)
				.TotalSeconds
		);

		var rangeService = _rangeServiceProvider.Create();
		// A filter that does not parse as an integer leaves the value at 0 rather than throwing.
		int.TryParse(attendanceFilter, out var attendanceFilterValue);
		var leaves = Array.Empty<LeaveWithUser>();
		
		// The condition reduces to groupBy != Day || singleUserDetails. Leaves are skipped only
		// for a day grouping that is not a single user view, and in that case the empty array is
		// passed on.
		if (groupBy != GroupByUnit.Day && !singleUserDetails || singleUserDetails)
		{
			leaves = await GetForUsersAsync(teamId, userIds, currentUserId, groupBy, cancellationToken).ConfigureAwait(false);
		}

		var timelineFilter = await _timelineFilterFactory.CreateAsync(
			Operation.ViewAnyTimeline,
			TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds),
			false,
			cancellationToken
		);

		// When from lies before today, the summary is queried up to today instead of up to to;
		// otherwise to is the end date.
		var queryToDate = from < today ? today : to;

		var dayStartShift = snapshot.GetDayStartShift();

		var result = await _groupDayWorkSummaryReport.GetAsync(
			new(
				from,
				queryToDate,
				timelineFilter,
				groupBy,
				daysOfWeek?.ToHashSet(),
				hoursOfDay,
				teamId
			),
			cancellationToken
		);

		// With team grouping and a team given, only the group whose GroupId equals the team id as
		// text is kept, so team 5 keeps group "5".
		if (groupBy == GroupByUnit.Team && teamId is not null)
		{
			result = result
				.Where(x => x.Key.GroupId == teamId.Value.ToString())
				.ToDictionary(x => x.Key, x => x.Value);
		}

		var attendanceDetails = new Dictionary<DayWorkSummaryGroup, AttendanceDetails>();

		var additionalWorkDays = snapshot.GetAdditionalWorkDays();

		if (exporting)
		{
			// Each group is wrapped in its own one-entry dictionary, so CreateFromResult sees a
			// single group, and true is passed as singleUserDetails for every group.
			foreach (var (group, summary) in result)
			{
				attendanceDetails.Add(
					group,
					AttendanceDetails.CreateFromResult(
						from,
						to,
						today,
						expectedUserWorkSeconds,
						attendanceFilterValue,
						rangeService,
						leaves,
						true,
						snapshot.GetWorkFreeDays(),
						additionalWorkDays,
						new() { { group, summary } },
						dayStartShift
					)
				);
			}
		}
		else
		{
			// The whole summary goes into one entry keyed by a group with a null id and an empty
			// name.
			attendanceDetails.Add
			(
				new DayWorkSummaryGroup(null, string.Empty),
				AttendanceDetails.CreateFromResult(
					from,
					to,
					today,
					expectedUserWorkSeconds,
					attendanceFilterValue,
					rangeService,
					leaves,
					singleUserDetails,
					snapshot.GetWorkFreeDays(),
					additionalWorkDays,
					result,
					dayStartShift
				)
			);
		}

		return attendanceDetails;
	}

	public async IAsyncEnumerable<object[]> GetExportTableWithOvertimeDetailsForUsersAsync(
		DateOnly from,
		DateOnly to,
		int? teamId,
		string[] userIds,
		GroupByUnit groupBy,
		DayOfWeek[] daysOfWeek,
		TimeOnlyHoursInterval hoursOfDay,
		string attendanceFilter,
		DateOnly today,
		int currentUserId,
		[System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken
	)
	{
		var snapshot = _globalAppSettings.GetSnapshot();
		var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);

		// The header row is yielded before any report query runs, using the translations for the
		// keys name, date and status.
		yield return [
			translation.Mapper["name"],
			translation.Mapper["date"],
			translation.Mapper["status"]
		];
		
		var result = new Dictionary<DayWorkSummaryGroup, AttendanceDetails>();

		if (teamId.HasValue)
		{
			// With a team, every group the call returns is added; there may be none or several.
			foreach (var (group, details) in (await GetAttendanceAndLeaveDetailsAsync(
				from,
				to,
				teamId,
				userIds,
				groupBy,
				daysOfWeek,
				hoursOfDay,
				attendanceFilter,
				false,
				today,
				true,
				currentUserId,
				cancellationToken
				).ConfigureAwait(false)))
			{
				result.Add(group, details);
			}
		}
		else
		{
			result = await GetAttendanceAndLeaveDetailsAsync(
				from,
				to,
				null,
				userIds,
				groupBy,
				daysOfWeek,
				hoursOfDay,
				attendanceFilter,
				false,
				today,
				true,
				currentUserId,
				cancellationToken
			).ConfigureAwait(false);
		}

		// Flattens every group's Items and pairs each item with its group, so each row carries the
		// group's name; groups with no items produce no rows.
		foreach (var item in result.SelectMany(d => d.Value.Items, (d, n) => new { d.Key, n }))
		{
			// The date is taken at midnight and formatted with the snapshot's export date time
			// format and display date format.
			yield return [
				item.Key.Name,
				ServerExportHelper.GetDateString(item.n.Date.ToDateTime(TimeOnly.MinValue), snapshot.GetExportDateTimeFormat(), snapshot.GetDisplayDateFormat()),
				GetStatus(item.n, translation),
			];
		}
	}
	
	private async Task<LeaveWithUser[]> GetForUsersAsync(
		int? teamId,
		string[] userIds,
		int currentUserId,
		GroupByUnit groupByUnit,
		CancellationToken cancellationToken
	)
	{
		// Leaves are queried over the full DateOnly range, from MinValue to MaxValue, so they are
		// not limited to the report's dates.
		var leaveQuery = await _leaveService
			.CreateLeaveQueryAsync(
				teamId, 
				userIds,  
				currentUserId, 
				DateOnly.MinValue, 
				DateOnly.MaxValue, 
				groupByUnit, 
				cancellationToken
			)
			.ConfigureAwait(false);
		
		return await _leaveService.GetWithUserAsync(leaveQuery, cancellationToken).ConfigureAwait(false);
	}
	
	/// <summary>
	/// A leave takes precedence: when LeaveTypesWithUsers is set, the first entry's type name is
	/// the status. Otherwise the pattern [not null] matches only a Users list holding exactly one
	/// non-null user, whose AttendanceStatus is camel-cased into a translation key under
	/// attendance.attendanceStatus. No users, several users or a single null user give "-".
	/// </summary>
	private static string GetStatus(AttendanceDetailsItem item, ITranslation translation)
	{
		if (item.LeaveTypesWithUsers != null)
		{
			return item.LeaveTypesWithUsers[0].Type.Name;
		}

		if (item.Users is [not null])
		{
			return translation.Translate("attendance.attendanceStatus." + item.Users[0].AttendanceStatus.ToString().ToCamelCase());
		}

		return "-";
	}
}
