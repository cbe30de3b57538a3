/*
 * Derives the set of status flags for a user's day from a work summary, the current time and the
 * last active time. Leave or a missing day interval yields a single status; otherwise there is one
 * presence status plus any late-arrival, early-leave and overtime flags.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Overview;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public static class DayWorkSummaryExtensions
{
    public static IReadOnlySet<UserDayStatus> GetUserDayStatus(this DayWorkSummary dayWorkSummary, DateTime now,
        DateTime? lastActiveTime)
    {
        var today = DateOnly.FromDateTime(now);
        return UserDayStatuses().ToHashSet();

        IEnumerable<UserDayStatus> UserDayStatuses()
        {
            // Leave outranks everything; a null summary passes this check and ends as Absent
            // below.
            if (dayWorkSummary?.LeaveType != null)
            {
                yield return UserDayStatus.Leave;
                yield break;
            }

            if (dayWorkSummary?.DayInterval == null)
            {
                yield return UserDayStatus.Absent;
                yield break;
            }

            if (dayWorkSummary.Date != today)
            {
                yield return UserDayStatus.Present;
            }
            else
            {
                // Today counts as Working only if activity was within the last ten minutes: at
                // 12:00, 11:55 gives Working, while 11:45 or null gives Present.
                yield return now.AddMinutes(-10) < lastActiveTime
                    ? UserDayStatus.Working
                    : UserDayStatus.Present;
            }

            if (dayWorkSummary.ArrivedLate)
                yield return UserDayStatus.LateArrival;
            if (dayWorkSummary.LeftEarly)
                yield return UserDayStatus.EarlyLeave;
            if (dayWorkSummary.OvertimeViolation)
                yield return UserDayStatus.OvertimeViolation;
        }
    }
}
