using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAvailableTags;

/// <summary>
/// The tag combinations the user (the current user without one) may tag with, the most recently
/// used first.
/// </summary>
public record GetAvailableTagsForMcpRequest(string[] Fields, int? UserId, bool IncludeExternalSources, string? Filter, int MaxRowCount) : IRequest<GetAvailableTagsForMcpResponse>;
