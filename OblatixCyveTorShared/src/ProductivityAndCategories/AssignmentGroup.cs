/*
 * Keys what an assignment applies to; Application is the only group type.
 */
using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// What an assignment is about: an application, by its key.
/// </summary>
public record AssignmentGroup(AssignmentGroupType Type, string Key);

public enum AssignmentGroupType
{
    Application
}

public static class AssignmentGroupTypeExtensions
{
    /// <summary>
    /// MainGroup and Application both map to Application; any other report group type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static AssignmentGroupType ToAssignmentGroupType(this ReportGroupType reportGroupType) => reportGroupType switch
    {
        ReportGroupType.MainGroup or ReportGroupType.Application => AssignmentGroupType.Application,
        _ => throw new ArgumentOutOfRangeException(nameof(reportGroupType), reportGroupType, null)
    };
}
