namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public static class LeaveExtensions
{
    /// <summary>
    /// With onlyApproved, the leave that counts: approved, or all of it when no approval is
    /// required.
    /// </summary>
    public static IEnumerable<Leave> OnlyApproved(this IEnumerable<Leave> leaves, bool onlyApproved, Func<bool> approvalRequired)
    {
        return onlyApproved && approvalRequired() ? leaves.Where(l => l.ApprovalStatus is LeaveApprovalStatus.Approved or LeaveApprovalStatus.DeleteRequested) : leaves;
    }

    public static decimal ToDayFractionValue(this DayFractionType dayFractionType) => dayFractionType == DayFractionType.HalfDay ? 0.5m : 1m;
}
