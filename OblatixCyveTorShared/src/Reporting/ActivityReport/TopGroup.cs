using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// A report group with the time of its activities.
/// </summary>
public record TopGroup(ReportGroupType ReportGroupType, string Key, string Name, string Color, bool HasIcon, TimeSpanSeconds TotalTime);

public static class ReportGroupTypeExtensions
{
    public static int ToIntValue(this ReportGroupType reportGroupType) => (int)reportGroupType;
}
