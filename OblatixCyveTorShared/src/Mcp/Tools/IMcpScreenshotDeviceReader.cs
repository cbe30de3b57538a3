using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// Finds the capture folder of a user's device for the screenshot tools.
/// </summary>
public interface IMcpScreenshotDeviceReader
{
    Task<DeviceCaptureDirectory?> GetDeviceCaptureDirectoryAsync(int? userId, string environmentId, CancellationToken cancellationToken = default);
}
