using ModelContextProtocol.Protocol;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshotImage;

/// <summary>
/// Returns the screenshot as an image content block, or its note as an error text.
/// </summary>
public static class GetScreenshotImageCallToolResultFactory
{
    public static CallToolResult Create(GetScreenshotImageForMcpResponse response) =>
        response.Data == null
            ? new CallToolResult { IsError = true, Content = [new TextContentBlock { Text = response.Notes ?? "No image." }] }
            : new CallToolResult { Content = [ImageContentBlock.FromBytes(response.Data, response.MimeType ?? "image/jpeg")] };
}
