using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;

/// <summary>
/// The screenshots of one of the current user's devices taken from..to (local times).
/// </summary>
public record GetScreenshotsForMcpRequest(string[] Fields, string FromTime, string ToTime, string EnvironmentId, string? Filter, int MaxRowCount)
    : IRequest<GetScreenshotsForMcpResponse>;
