/*
 * Holds carried-over annual leave days with their expiry date; Create yields null unless both the
 * days and the date are supplied.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

public record AnnualLeaveCarryOver(decimal Days, DateOnly ExpirationDate)
{
    public static AnnualLeaveCarryOver? Create(decimal? days, DateOnly? expirationDate)
    {
        if (days is null || expirationDate is null)
            return null;

        return new AnnualLeaveCarryOver(days.Value, expirationDate.Value);
    }
}
