using System.ComponentModel;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;

/// <summary>
/// A field of the combined activities ('activity/name'), for the activities of that summary type
/// and timeline type only when those are given.
/// </summary>
public record FieldToInclude(
    [Description("Field name, '<output table>/<column>'.")] string Name,
    [Description("Summary type the field applies to. Null for all.")] SummaryTypeModel? SummaryType = null,
    [Description("Timeline type the field applies to. Null for all.")] string? TimelineType = null);
