namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// The kind of groups a timeline's activities are summed by.
/// </summary>
public enum SummaryTypeModel
{
    Application,
    WebSite,
    Document,
    Tag,
    ComputerUsage
}

public static class SummaryTypeModelExtensions
{
    /// <summary>
    /// The summary type of a timeline type ("Application", "CyveTor/Tags"), none for other types.
    /// </summary>
    public static SummaryTypeModel? GetSummaryType(string timelineType)
    {
        var name = timelineType.StartsWith("CyveTor/", StringComparison.Ordinal) ? timelineType["CyveTor/".Length..].TrimEnd('s') : timelineType;
        return Enum.TryParse<SummaryTypeModel>(name, true, out var summaryType) ? summaryType : null;
    }
}
