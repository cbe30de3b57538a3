namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave;

public static class LeaveUserHelper
{
    /// <summary>
    /// Archived users are shown only when asked for, or when they have leave.
    /// </summary>
    public static bool ShouldDisplayUser(bool isArchived, bool showArchived, bool hasLeaves) => !isArchived || showArchived || hasLeaves;
}
