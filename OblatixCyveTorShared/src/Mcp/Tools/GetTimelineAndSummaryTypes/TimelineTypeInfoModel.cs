namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelineAndSummaryTypes;

/// <summary>
/// A timeline type, how many timelines of it there are, and the summary types of its groups.
/// </summary>
public record TimelineTypeInfoModel(string Type, int TimelineCount, SummaryTypeModel[] SummaryTypes);
