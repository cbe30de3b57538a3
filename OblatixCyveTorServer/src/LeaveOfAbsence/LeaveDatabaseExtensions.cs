/*
 * Looks up the leave type marked as annual leave.
 */
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public static class LeaveDatabaseExtensions
{
    public static async Task<LeaveType> GetAnnualLeaveType(this LeaveTypeDatabase leaveTypeDatabase, CancellationToken cancellationToken = default)
    {
        var leaveTypes = await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Single throws if no leave type, or more than one, is marked as annual leave.
        return leaveTypes.Single(lt => lt.SpecialType == SpecialLeaveType.AnnualLeave);
    }
}
