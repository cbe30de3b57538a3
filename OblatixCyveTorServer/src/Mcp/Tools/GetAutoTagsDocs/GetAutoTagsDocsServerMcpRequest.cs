/*
 * Maps the docs tool's empty request onto the shared mediator request, which takes no arguments
 * either.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs
{
    public record GetAutoTagsDocsServerMcpRequest
    {
        public GetAutoTagsDocsForMcpRequest CreateMediatorRequest()
        {
            return new GetAutoTagsDocsForMcpRequest();
        }
    }
}
