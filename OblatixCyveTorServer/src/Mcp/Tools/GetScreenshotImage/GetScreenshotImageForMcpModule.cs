/*
 * Exposes an MCP tool that returns one stored screenshot image for an environment and sequence
 * number. The tool turns the client request into the shared mediator request, sends it through the
 * injected mediator, and hands the mediator's response to a factory that builds the CallToolResult
 * returned to the client.
 */
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshotImage;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetScreenshotImage;

public record GetScreenshotImageServerMcpRequest(
    [Description("Id of the environment to read screenshots from.")] string EnvironmentId,
    [Description("Sequence of the screenshot to return.")] long Sequence)
{
    public GetScreenshotImageForMcpRequest CreateMediatorRequest()
    {
        // The mediator request is positional and takes the sequence before the environment id, the
        // reverse of this record's order, so keep the argument order as written.
        return new GetScreenshotImageForMcpRequest(Sequence, EnvironmentId);
    }
}

[McpServerToolType]
public class GetScreenshotImageServerMcpTool
{
    private readonly Shared.Mcp.Mediators.IMcpMediator _mcpMediator;

    public GetScreenshotImageServerMcpTool(Shared.Mcp.Mediators.IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    [McpServerTool(Destructive = false)]
    [Description("Returns a single captured screenshot image for the specified environment and sequence. Use the get screenshots tool to obtain the sequence of the screenshot to return.")]
    public async Task<CallToolResult> GetScreenshotImage(GetScreenshotImageServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        var r = request.CreateMediatorRequest();
        // The cancellation token is passed to the mediator so that a cancelled tool call also
        // stops the image lookup.
        var response = await _mcpMediator.SendAsync(r, cancellationToken);
        // This returns the factory's CallToolResult as it is, instead of a typed record, so the
        // image content is built entirely by the factory.
        return GetScreenshotImageCallToolResultFactory.Create(response);
    }
}
