using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// A timeline as a day view shows it: its groups (for tags, the tag combinations) and its
/// activities of the day.
/// </summary>
public class TimelineDetailsModel(string timelineKey, string? type, string? typeName, bool elevateWhenRunning, bool storeAllActivities, string? lastChangeId, bool isLocked,
    TimelineGroupModel[]? groups, TimelineActivityModel[]? activities)
{
    public string TimelineKey { get; } = timelineKey;
    public string? Type { get; } = type;
    public string? TypeName { get; } = typeName;
    public bool ElevateWhenRunning { get; } = elevateWhenRunning;
    public bool StoreAllActivities { get; } = storeAllActivities;
    public string? LastChangeId { get; } = lastChangeId;
    public bool IsLocked { get; } = isLocked;
    public TimelineGroupModel[]? Groups { get; } = groups;
    public TimelineActivityModel[]? Activities { get; } = activities;
}

public record TimelineGroupModel(string? TimelineKey, string Id, string Name, bool? IsBillable, string Color, string? Icon = null, string? Description = null);

/// <summary>
/// An activity of the day, cut to the day, in its group.
/// </summary>
public record TimelineActivityModel(string Id, int? ActivityId, string? GroupId, string? Name, DateTime StartTime, DateTime EndTime, bool UntrackedTime, string? Icon, string? Notes, string? EditedBy)
{
    public static TimelineActivityModel Create(ActivityReportActivity activity, DateTimeOffset minDateTimeOffset, DateTimeOffset maxDateTimeOffset, bool untrackedTime, string? icon,
        ITranslation? translation, CalculatedActivityIdFactory calculatedActivityIdFactory) =>
        new(calculatedActivityIdFactory.Create(activity.ActivityId == 0 ? null : activity.ActivityId), activity.ActivityId == 0 ? null : activity.ActivityId, activity.GroupId?.ToString(),
            activity.Name, minDateTimeOffset.DateTime, maxDateTimeOffset.DateTime, untrackedTime, icon, activity.Values.Value<string>("notes"), activity.Values.Value<string>("editedBy"));

    /// <summary>
    /// A tag activity on the date: in the group of its tag combination, named by its tags.
    /// </summary>
    public static TimelineActivityModel CreateFromTag(ActivityReportActivity activity, List<ReportGroup> groups, DateOnly date, DayStartShift dayStartShift, string timelineType, string? icon,
        CalculatedActivityIdFactory calculatedActivityIdFactory, ReportGroupList groupList)
    {
        var dayStart = new DateTimeOffset(date.StartDateTime(dayStartShift), activity.StartTime.Offset);
        var dayEnd = new DateTimeOffset(date.EndDateTime(dayStartShift), activity.EndTime.Offset);
        return Create(activity, activity.StartTime < dayStart ? dayStart : activity.StartTime, activity.EndTime > dayEnd ? dayEnd : activity.EndTime, false, icon, null,
            calculatedActivityIdFactory) with { GroupId = groupList.GroupListId.ToString(), Name = groups.ToArray().GetTagName() };
    }
}

/// <summary>
/// Ids for the activities of one answer: an activity's own, else one made up.
/// </summary>
public class CalculatedActivityIdFactory
{
    private int _count;

    public string Create(int? activityId) => activityId?.ToString() ?? $"c{++_count}";
}
