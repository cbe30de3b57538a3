namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

/// <summary>
/// The annual leave days a user has left in a year.
/// </summary>
public record AnnualLeaveRemaining(int UserId, int Year, decimal TotalDaysRemaining, AnnualLeaveCarryOver? CarryOver);

/// <summary>
/// Leave planned for a user, counted as if it were taken.
/// </summary>
public record UserLeaveInterval(int UserId, DateOnly Start, DateOnly End, DayFractionType DayFractionType);
