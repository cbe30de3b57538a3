using Oblatix.CyveTor.Shared.Models.Grouping;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// A report group of all timelines together, whatever the casing of its key: CommonId and the key
/// are made from the key in lower case; Name is the key as first seen. Icon16 is the group's 16
/// pixel icon, when one is known.
/// </summary>
public record ActivityReportCommonGroup(int CommonId, CommonKey CommonKey, string Name, string Color, byte[]? Icon16 = null)
{
    public string Key => CommonKey.Key;

    public static ActivityReportCommonGroup Create(ReportGroupType reportGroupType, string key) =>
        new(GetCommonId(key), new CommonKey(reportGroupType, key.ToLowerInvariant()), key, ApplicationGroupsReader.GetColor(key));

    public static int GetCommonId(string key) => ReportActivityReader.GetId(key.ToLowerInvariant());
}

