/*
 * Built-in leave kinds; AnnualLeave marks the seeded annual leave type.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public enum SpecialLeaveType
{
    AnnualLeave
}
