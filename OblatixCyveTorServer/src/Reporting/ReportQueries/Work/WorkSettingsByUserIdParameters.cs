/*
 * Gathers the inputs for a set of users over a From/To date range into one positional record:
 * default work settings, overrides, calendar exceptions, leaves and leave types.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// Expected worktime and required presence each pair a default with an int-keyed override
/// dictionary; work-free and additional work days are keyed by date.
/// </summary>
public record WorkSettingsByUserIdParameters(
    int[] UserIds,
    DateOnly From,
    DateOnly To,
    DayStartShift DayStartShift,
    TimeSpanSeconds ExpectedWorkDayWorktime,
    IReadOnlyDictionary<int, TimeSpanSeconds> CustomExpectedWorkDayWorktimes,
    TimeOnlyInterval WorkDayRequiredPresence,
    IReadOnlyDictionary<int, TimeOnlyInterval> CustomWorkDayRequiredPresence,
    ActiveTimeSource ActiveTimeSource,
    IReadOnlyDictionary<DateOnly, WorkDayWithName> WorkFreeDays,
    IReadOnlyDictionary<DateOnly, WorkDayWithName> AdditionalWorkDays,
    Leave[] Leaves,
    LeaveType[] LeaveTypes);
