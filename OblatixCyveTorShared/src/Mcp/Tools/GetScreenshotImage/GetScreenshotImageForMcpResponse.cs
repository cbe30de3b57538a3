namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshotImage;

/// <summary>
/// The image's bytes and MIME type, or a note saying why there is none.
/// </summary>
public record GetScreenshotImageForMcpResponse(string? Notes = null, byte[]? Data = null, string? MimeType = null);
