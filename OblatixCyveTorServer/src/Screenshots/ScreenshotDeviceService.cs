using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// Builds the capture folder of a user's device from its storage id.
/// </summary>
public class ScreenshotDeviceService(ScreenshotStorageService screenshotStorageService)
{
    public DeviceCaptureDirectory BuildDevice(int? userId, string storageId) =>
        new(userId ?? 0, storageId, screenshotStorageService.GetFolder(userId ?? 0, storageId));
}
