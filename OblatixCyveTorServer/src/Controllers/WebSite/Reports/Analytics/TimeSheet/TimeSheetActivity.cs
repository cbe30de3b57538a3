using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// A tag activity as timesheets read it: its tags but the Billable label, whether it is billable,
/// its notes, and the names of its owner and device.
/// </summary>
public class TimeSheetActivity : ActivityReportActivity
{
    public TimeSheetActivity(ActivityReportActivity activity, string[] tags, bool isBillable, string notes, string userName, string sourceName)
    {
        (ActivityId, EntityId, Timeline, StartTime, EndTime) = (activity.ActivityId, activity.EntityId, activity.Timeline, activity.StartTime, activity.EndTime);
        (GroupId, GroupListId, Name, Values) = (activity.GroupId, activity.GroupListId, activity.Name, activity.Values);
        (Tags, IsBillable, Notes, UserName, SourceName) = (tags, isBillable, notes, userName, sourceName);
    }

    public string[] Tags { get; }

    public bool IsBillable { get; }

    public string Notes { get; }

    public string UserName { get; }

    public string SourceName { get; }
}
