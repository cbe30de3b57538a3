/*
 * Builds the per-user rows of the reports overview for one selected day. Create walks each user
 * key in the work-summary map and merges that user's day summaries, last-active time, running
 * stopwatch client states, required presence and expected work hours into one record, matching the
 * other inputs by user id. Private helpers turn the last-active time into an idle count, and the
 * day status set plus any leave type into a translated label and an icon color. Week and month
 * deltas are summed from the same summary arrays, so only days present in those arrays are
 * counted.
 */
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Overview;

public record OverviewUserModel(
    string UserId,
    string UserDisplayName,
    string Status,
    string? IconColor,
    int? StartTime,
    int? EndTime,
    bool IsStartTimeOk,
    int? ExpectedStartTime,
    int? AwayDuringWork,
    int? SecondsSinceLastActiveTime,
    StopwatchModel[] Stopwatch,
    int? ExpectedUserWorkHoursInSeconds,
    int? Duration,
    int? DeltaWeek,
    int? DeltaMonth,
    bool? HasOvertime,
    decimal? PercentAway,
    UserDayStatus[] UserStatus
    )
{
    /// <summary>
    /// The date parameter is the day being shown, while clientNow decides what counts as today; the
    /// two differ when a past day is viewed. Each map entry yields exactly one result row.
    /// </summary>
    public static OverviewUserModel[] Create(DateOnly date, DateTime clientNow, DateTime utcNow, DateOnly weekStartDate, DateOnly monthStartDate, GetLastActiveTimeGroup[] lastActiveTimeResult, bool requiredPresenceEnabled, TimeOnlySeconds? requiredPresenceFrom, double generalExpectedUserWorkHours, ClientState[] clientStates, Dictionary<int, RequiredPresence> expectedPresenceByUser, Dictionary<int, int> expectedWorkHoursByUser, Dictionary<ServerUser, DayWorkSummary[]> dayWorkSummaryMapWithUsernames, Translation translation)
    {
        var today = DateOnly.FromDateTime(clientNow);
        // Converts the shared default from hours to whole seconds, e.g. 7.5 h gives 27000; it is
        // used only for users without their own entry in expectedWorkHoursByUser.
        var generalExpectedUserWorkHoursInSeconds = Convert.ToInt32(TimeSpan.FromHours(generalExpectedUserWorkHours).TotalSeconds);
        const int percentFactor = 100;
        return
        [
            ..dayWorkSummaryMapWithUsernames.Select(x =>
            {
                // Keeps only days with some activity or an expected presence, so dayWorkSummary
                // and the week and month sums ignore empty non-work days.
                var allDayWorkSummaries = x.Value.Where(ad => ad.ActiveTime > TimeSpanSeconds.Zero || ad.ShouldBeAtWork).ToArray();
                // SingleOrDefault throws if a user has two summaries for the same date; a
                // filtered-out day leaves this null, so times, work and away values become null.
                var dayWorkSummary = allDayWorkSummaries.SingleOrDefault(d => d.Date == date);

                var userIdAsString = x.Key.UserId.ToString();
                // Last-active groups are keyed by the user id as a string; a user with no group
                // gets a null last-active time.
                var lastActiveTime = lastActiveTimeResult.SingleOrDefault(g => g.GroupId == userIdAsString)?.LastActiveTime;
                var secondsSinceLastActiveTime = GetSecondsSinceLastActiveTime(date, clientNow, lastActiveTime);

                // Looks up the same date in the unfiltered array, so leave type and status are
                // still found for a day that the filter above dropped.
                var userDay = dayWorkSummaryMapWithUsernames[x.Key].SingleOrDefault(d => d.Date == date);

                var leaveType = userDay?.LeaveType;
                var userStatus = userDay.GetUserDayStatus(clientNow, lastActiveTime);
                var userStatusString = GetUserStatusString(userStatus, leaveType, translation, date, today);
                var iconColor = GetIconColor(userStatus, leaveType);

                // Falls back to the global requiredPresenceFrom when the user has no entry in
                // expectedPresenceByUser.
                var requiredPresence = CustomWorkTimeSettingsHelper.GetRequiredPresenceForUser(x.Key.UserId, new(requiredPresenceFrom, null), expectedPresenceByUser);
                int? fromPresence = requiredPresenceEnabled ? requiredPresence.FromTotalSeconds : null;
                var startTime = dayWorkSummary?.DayInterval is not null ? (int)dayWorkSummary.DayInterval.Start.ToTimeSpanSeconds() : (int?)null;
                var endTime = dayWorkSummary?.DayInterval is not null ? (int)dayWorkSummary.DayInterval.End.ToTimeSpanSeconds() : (int?)null;
                // Counts as on time when either value is missing; otherwise the start must not be
                // later than the required time, e.g. 08:05 (29100) against 08:00 (28800) is late.
                var isStartTimeOk = startTime is null || fromPresence is null || startTime <= fromPresence;

                // One entry per client state of this user; the duration is the number of seconds
                // from the stopwatch's UTC start to utcNow, and the color is derived from the
                // tags.
                var userStopwatch = clientStates.Where(c => c.UserId == x.Key.UserId).Select(s => new StopwatchModel(
                        Tags: s.StopwatchState.Tags, 
                        Duration: (int)(utcNow - s.StopwatchState.StartTime.UtcDateTime).TotalSeconds, 
                        Notes: s.StopwatchState.Notes, 
                        Color: "#" + ColorHelper.ToRgbString(RandomColorGenerator.GetRandomColor(s.StopwatchState.Tags))
                        )).ToArray();

                // A zero work time is treated the same as no work time.
                var workingTimeToday =
                    dayWorkSummary?.WorkTime is { } && dayWorkSummary?.WorkTime != TimeSpanSeconds.Zero
                        ? (int)dayWorkSummary.WorkTime
                        : (int?)null;

                var employeeExpectedWorkHoursInSeconds = CustomWorkTimeSettingsHelper.GetExpectedDurationForUser(x.Key.UserId, expectedWorkHoursByUser)
                                                         ?? generalExpectedUserWorkHoursInSeconds;

                var awayDuringWork = dayWorkSummary?.AwayTime is null ? (int?)null : (int)dayWorkSummary.AwayTime;
                // Null when either value is missing. A zero work time becomes null above, where
                // workingTimeToday is set, so this never divides by zero. Example: away 1800 s and
                // worked 28800 s give 6.25, which rounds to 6.2 because decimal rounding defaults to
                // round-half-to-even.
                var percentAway =
                    awayDuringWork is { } && workingTimeToday is { }
                        ? Math.Round((decimal)awayDuringWork.Value / workingTimeToday.Value * (decimal)percentFactor, 1)
                        : (decimal?)null;

                // Both ranges have no upper bound and exclude only today's date, so a past
                // selected day is included in the sums.
                var lastWeek = allDayWorkSummaries.Where(d => d.Date >= weekStartDate && d.Date != today).ToArray();
                var lastMonth = allDayWorkSummaries.Where(d => d.Date >= monthStartDate && d.Date != today).ToArray();
                var sumWeekExpectedWork = (int?)lastWeek.Sum(wd => wd.ExpectedWorkTime);
                var sumMonthExpectedWork = (int?)lastMonth.Sum(wd => wd.ExpectedWorkTime);
                var lastWeekWorkTime = (int?)lastWeek.Sum(wd => wd.WorkTime);
                var lastMonthWorkTime = (int?)lastMonth.Sum(wd => wd.WorkTime);
                // Worked minus expected: three days expected at 28800 s each (86400) with 90000
                // worked gives +3600.
                var calculateDeltaWeek = lastWeekWorkTime - sumWeekExpectedWork;
                var calculateDeltaMonth = lastMonthWorkTime - sumMonthExpectedWork;
                // Always true or false, never null here; true only with presence enabled, a
                // positive expectation and more work than expected, e.g. 30000 against 28800.
                var hasOvertime = requiredPresenceEnabled && employeeExpectedWorkHoursInSeconds > 0 && workingTimeToday is { } &&
                                  workingTimeToday - employeeExpectedWorkHoursInSeconds is { } maybe && maybe > 0;

                return new OverviewUserModel(
                    x.Key.UserId.ToString(),
                    x.Key.DisplayName,
                    userStatusString,
                    iconColor,
                    startTime,
                    endTime,
                    isStartTimeOk,
                    fromPresence,
                    awayDuringWork,
                    secondsSinceLastActiveTime,
                    userStopwatch,
                    employeeExpectedWorkHoursInSeconds,
                    workingTimeToday,
                    calculateDeltaWeek,
                    calculateDeltaMonth,
                    hasOvertime,
                    percentAway,
                    [.. userStatus]
                );
            })
        ];
    }

    private static int? GetSecondsSinceLastActiveTime(DateOnly dayDate, DateTime now, DateTime? lastActiveTime)
    {
        // Only meaningful when the shown day is the client's today.
        if (lastActiveTime is null || dayDate != DateOnly.FromDateTime(now)) return null;

        const int lessThanMinutes = 10;
        var minutesAgoDateTime = now.AddMinutes(-lessThanMinutes);

        // Activity strictly within the last ten minutes counts as current and returns 0; at 12:00,
        // last active 11:55 gives 0, and 11:40 gives 1200.
        return minutesAgoDateTime < lastActiveTime ? 0 : Convert.ToInt32((now - lastActiveTime.Value).TotalSeconds);
    }

    private static string GetUserStatusString(IReadOnlySet<UserDayStatus> userStatus, LeaveType? leaveType, Translation translation, DateOnly date, DateOnly today)
    {
        // Checked in order: leave name, then Present (active text today, present text on other
        // days), Away, then leave text when Absent is missing, and absent text otherwise.
        return leaveType is not null ? leaveType.Name :
            userStatus.Contains(UserDayStatus.Present) ? date == today ? translation.Mapper.GetValueOrDefault("userDayStateOptions.active") : translation.Mapper.GetValueOrDefault("presentAtWork") :
            userStatus.Contains(UserDayStatus.Away) ? translation.Mapper.GetValueOrDefault("userDayStateOptions.away") :
            !userStatus.Contains(UserDayStatus.Absent) ? translation.Mapper.GetValueOrDefault("userDayStateOptions.leave") : translation.Mapper.GetValueOrDefault("userDayStateOptions.absent");
    }

    private static string GetIconColor(IReadOnlySet<UserDayStatus> userStatus, LeaveType? leaveType)
    {
        // A set without Present, Away or a leave type gets the absent color, even when
        // GetUserStatusString shows the leave text for it.
        return leaveType is not null ? leaveType.Color : (userStatus.Contains(UserDayStatus.Present) ? "var(--status-active-background)" 
            : userStatus.Contains(UserDayStatus.Away) ? "var(--status-away-background)" : "var(--status-absent-background)");
    }
}
