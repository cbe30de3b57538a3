/*
 * Models alert groups for an analytics view. Each group has an id, a name, an array of dated alert
 * items and optional thresholds, and each item has a date plus optional start, end and duration
 * values. The paired factory methods decide which nullable fields are filled for each alert kind:
 * early leave, late arrival, expected duration or absent workdays. A group and its items describe
 * the same kind only when the matching group and item factories are used together.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Alerts;

/// <summary>
/// One dated entry in an alert group; the factories below fill at most one of its three nullable
/// values.
/// </summary>
public class AlertGroupItemViewModel
{
    public DateTime Date { get; set; }
    public int? StartTime { get; set; }
    public int? EndTime { get; set; }
    public int? Duration { get; set; }
    
    /// <summary>
    /// The public constructor accepts any mix of values; only the factories guarantee that a single
    /// value is set.
    /// </summary>
    public AlertGroupItemViewModel(DateTime date, int? startTime, int? endTime, int? duration)
    {
        Date = date;
        StartTime = startTime;
        EndTime = endTime;
        Duration = duration;
    }

    /// <summary>
    /// Early-leave items keep only the end time; the start time and duration stay null.
    /// </summary>
    public static AlertGroupItemViewModel CreateEarlyLeaveAlertItem(DateTime date, int endTime)
    {
        return new AlertGroupItemViewModel(date, null, endTime, null);
    }

    public static AlertGroupItemViewModel CreateLateArrivalAlertItem(DateTime date, int startTime)
    {
        return new AlertGroupItemViewModel(date, startTime, null, null);
    }

    public static AlertGroupItemViewModel CreateExpectedDurationAlertItem(DateTime date, int duration)
    {
        return new AlertGroupItemViewModel(date, null, null, duration);
    }

    /// <summary>
    /// Absent-workday items carry only the date.
    /// </summary>
    public static AlertGroupItemViewModel CreateAbsentWorkdaysAlertItem(DateTime date)
    {
        // For int? the default is null, so all three values here are null, exactly as if null had
        // been passed.
        return new AlertGroupItemViewModel(date, default, default, null);
    }
}

/// <summary>
/// A titled set of alert items together with the threshold for its alert kind.
/// </summary>
public class AlertGroupViewModel
{
    public string GroupId { get; set; }
    public string Name { get; set; }
    public AlertGroupItemViewModel[] Alerts { get; set; }
    public int? ExpectedDuration { get; set; }
    public int? RequiredPresenceFromInSeconds { get; set; }
    public int? RequiredPresenceToInSeconds { get; set; }
    
    public AlertGroupViewModel(string groupId, string name, AlertGroupItemViewModel[] alerts, int? expectedDuration, int? requiredPresenceFromInSeconds, int? requiredPresenceToInSeconds)
    {
        GroupId = groupId;
        Name = name;
        Alerts = alerts;
        ExpectedDuration = expectedDuration;
        RequiredPresenceFromInSeconds = requiredPresenceFromInSeconds;
        RequiredPresenceToInSeconds = requiredPresenceToInSeconds;
    }

    /// <summary>
    /// Pairs with CreateEarlyLeaveAlertItem: the group holds RequiredPresenceToInSeconds, and its
    /// items hold end times.
    /// </summary>
    public static AlertGroupViewModel CreateEarlyLeaveAlertGroup(string groupId, string name, int requiredPresenceToInSeconds, AlertGroupItemViewModel[] alerts)
    {
        return new AlertGroupViewModel(groupId, name, alerts, null, null, requiredPresenceToInSeconds);
    }

    /// <summary>
    /// Pairs with CreateLateArrivalAlertItem: only RequiredPresenceFromInSeconds is set on the
    /// group.
    /// </summary>
    public static AlertGroupViewModel CreateLateArrivalAlertGroup(string groupId, string name, int requiredPresenceFromInSeconds, AlertGroupItemViewModel[] alerts)
    {
        return new AlertGroupViewModel(groupId, name, alerts, null, requiredPresenceFromInSeconds, null);
    }

    public static AlertGroupViewModel CreateExpectedDurationAlertGroup(string groupId, string name, int expectedDuration, AlertGroupItemViewModel[] alerts)
    {
        return new AlertGroupViewModel(groupId, name, alerts, expectedDuration, null, null);
    }

    /// <summary>
    /// Absent-workday groups have no threshold, so all three nullable limits stay null.
    /// </summary>
    public static AlertGroupViewModel CreateAbsentWorkdaysAlertGroup(string groupId, string name, AlertGroupItemViewModel[] alerts)
    {
        return new AlertGroupViewModel(groupId, name, alerts, null, null, null);
    }
}
