using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshotImage;

/// <summary>
/// One screenshot of one of the current user's devices, by its sequence.
/// </summary>
public record GetScreenshotImageForMcpRequest(long Sequence, string EnvironmentId) : IRequest<GetScreenshotImageForMcpResponse>;
