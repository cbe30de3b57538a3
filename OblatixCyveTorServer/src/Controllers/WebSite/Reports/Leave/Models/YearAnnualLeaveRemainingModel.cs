/*
 * A user's annual leave left for a year, with any carry-over days and their expiry flattened into
 * nullable fields.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

public record YearAnnualLeaveRemainingModel(int UserId, int Year, decimal TotalDaysRemaining, decimal? CarryOverDaysRemaining, DateOnly? CarryOverExpirationDate)
{
    public static YearAnnualLeaveRemainingModel Create(AnnualLeaveRemaining remaining) =>
        new(remaining.UserId, remaining.Year, remaining.TotalDaysRemaining, remaining.CarryOver?.Days, remaining.CarryOver?.ExpirationDate);

    /// <summary>
    /// For a user and year with no record: zero days left and no carry-over.
    /// </summary>
    public static YearAnnualLeaveRemainingModel CreateEmpty(int userId, int year) => new(userId, year, 0, null, null);
}
