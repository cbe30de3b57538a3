using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

/// <summary>
/// Tag activities to write into the current user's tag timeline.
/// </summary>
public record SaveTagActivitiesForMcpRequest(SaveTagActivityModel[] Activities, TagModeModel TagMode) : IRequest<SaveTagActivitiesForMcpResponse>;
