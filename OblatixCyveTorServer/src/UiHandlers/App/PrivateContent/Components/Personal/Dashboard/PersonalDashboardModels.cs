namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

/// <summary>
/// The day: the time with activity, its first start and last end (seconds into the day), and the
/// hours expected.
/// </summary>
public record PersonalDashboardTodayModel(DateOnly Date, int ActiveSeconds, int? StartTime, int? EndTime, int ExpectedSeconds);

/// <summary>
/// The month up to the day against as many days of the month before.
/// </summary>
public record PersonalDashboardDayWorkSummaryMonthlyComparisonModel(int ThisMonthActiveSeconds, int LastMonthActiveSeconds, int ThisMonthExpectedSeconds, int LastMonthExpectedSeconds);

/// <summary>
/// The day's time with activity that no tag lies on, and the rest of it.
/// </summary>
public record PersonalDashboardUntaggedTimeModel(int UntaggedSeconds, int TaggedSeconds);

/// <summary>
/// The week up to the day.
/// </summary>
public record PersonalDashboardWorkHistoryModel(PersonalDashboardWorkHistoryDayModel[] Days);

public record PersonalDashboardWorkHistoryDayModel(DateOnly Date, int ActiveSeconds, int ExpectedSeconds);

/// <summary>
/// What the dashboard shows: expected hours, required presence, tags.
/// </summary>
public record PersonalDashboardSettingsModel(bool ExpectedWorkHoursEnabled, bool RequiredPresenceEnabled, bool TagsEnabled);
