namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// What activities are grouped by: a tag, or the name of an application, document and the like.
/// </summary>
public record ReportGroup(int GroupId, string Key, string? Color = null, bool SkipColor = false);

/// <summary>
/// The groups of an activity together, such as the tags of a tag combination.
/// </summary>
public record ReportGroupList(int GroupListId, string Key, int[]? GroupIds, string? Color = null);
