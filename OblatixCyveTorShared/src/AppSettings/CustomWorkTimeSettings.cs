using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// One user's own work time; a null part follows the settings for everyone.
/// </summary>
public class CustomWorkTimeSettings
{
    public int OwnerId { get; set; }

    public NullableExpectedWorkHoursSettings? ExpectedWorkHours { get; set; }

    public NullableRequiredPresenceSettings? RequiredPresence { get; set; }
}

public record NullableExpectedWorkHoursSettings(bool Enabled, double? Hours);

public record NullableRequiredPresenceSettings(bool Enabled, TimeOnlySeconds? StartTimeOfDay, TimeOnlySeconds? EndTimeOfDay);
