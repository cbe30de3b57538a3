using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// The key of a device's productivity or categories timeline: the kind ("CyveTor/Productivity" or
/// "CyveTor/Categories"), a colon and the device's environment id.
/// </summary>
public static class ProductivityAndCategoriesTimelineKeyFormatter
{
    public static (string DeviceEnvironmentId, string GroupKind) Parse(string timelineKey) =>
        timelineKey.Split(':', 2) is [var groupKind, { Length: > 0 } deviceEnvironmentId]
            ? (deviceEnvironmentId, groupKind)
            : throw new ValidationException($"Invalid timeline key: {timelineKey}");
}
