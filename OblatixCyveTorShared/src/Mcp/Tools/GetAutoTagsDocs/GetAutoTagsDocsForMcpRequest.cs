/*
 * Request with no arguments for the auto-tag settings JSON documentation.
 */
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

public record GetAutoTagsDocsForMcpRequest : IRequest<GetAutoTagsDocsForMcpResponse>;
