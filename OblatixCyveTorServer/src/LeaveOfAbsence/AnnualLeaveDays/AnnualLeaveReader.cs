using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

/// <summary>
/// Each user's annual leave left in each year: the yearly allowance (setting leave.annualLeaveDays,
/// 20 unless set) less the working days of the annual leave and the planned leave in that year.
/// Year 0 is the current year.
/// </summary>
public class AnnualLeaveReader(GlobalAppSettings appSettings, RangeServiceProvider rangeServiceProvider)
{
    public async IAsyncEnumerable<AnnualLeaveRemaining> GetAnnualLeaveRemainingAsync(int from, int to, IEnumerable<int> userIds, IEnumerable<Leave> annualLeaves,
        UserLeaveInterval[] plannedLeaves, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await Task.CompletedTask.ConfigureAwait(false);
        (from, to) = (from == 0 ? DateTime.UtcNow.Year : from, to == 0 ? DateTime.UtcNow.Year : to);
        var allowance = appSettings.GetSnapshot().Get<decimal?>("leave.annualLeaveDays") ?? 20;
        var rangeService = rangeServiceProvider.Create();
        var leaves = annualLeaves.Select(l => new UserLeaveInterval(l.UserId, l.From, l.To, l.DayFractionType)).Concat(plannedLeaves).ToArray();

        foreach (var userId in userIds)
        {
            for (var year = from; year <= to; year++)
            {
                var (yearStart, yearEnd) = (new DateOnly(year, 1, 1), new DateOnly(year, 12, 31));
                var used = leaves.Where(l => l.UserId == userId && l.Start <= yearEnd && l.End >= yearStart)
                    .Sum(l => rangeService.GetWorkDays(l.Start > yearStart ? l.Start : yearStart, l.End < yearEnd ? l.End : yearEnd).Length * l.DayFractionType.ToDayFractionValue());
                yield return new AnnualLeaveRemaining(userId, year, allowance - used, null);
            }
        }
    }
}
