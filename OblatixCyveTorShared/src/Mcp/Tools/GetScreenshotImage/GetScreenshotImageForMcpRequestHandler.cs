/*
 * Returns one screenshot's bytes. It finds the current user's device capture folder, looks for the
 * capture file whose sequence equals the requested one, and reads that whole file. Errors are
 * logged and returned as the note.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshotImage;

/// <summary>
/// Reads the screenshot file whose sequence is asked for from the device's capture folder.
/// </summary>
public class GetScreenshotImageForMcpRequestHandler(
    ILogger<GetScreenshotImageForMcpRequestHandler> logger,
    IMcpScreenshotDeviceReader deviceReader,
    IUserAccessor userAccessor)
    : IRequestHandler<GetScreenshotImageForMcpRequest, GetScreenshotImageForMcpResponse>
{
    public async Task<GetScreenshotImageForMcpResponse> Handle(GetScreenshotImageForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var device = await deviceReader.GetDeviceCaptureDirectoryAsync(userAccessor.User.UserId, request.EnvironmentId, cancellationToken).ConfigureAwait(false);
            var folder = device == null ? null : new DirectoryInfo(device.Folder);
            // device! holds because folder is non-null only when device is. The scan goes through
            // the folder's capture files and takes the first one whose Unix-millisecond time
            // matches.
            var file = folder is { Exists: true }
                ? ScreenshotCaptureFileService.GetAll(folder, device!.UserId, device.StorageId).FirstOrDefault(f => ScreenshotModel.GetSequence(f) == request.Sequence)
                : null;
            // A missing device, a missing folder and an unmatched sequence all give this same
            // note.
            if (file == null)
            {
                return new GetScreenshotImageForMcpResponse($"No screenshot {request.Sequence} in environment {request.EnvironmentId}.");
            }

            var data = await File.ReadAllBytesAsync(Path.Combine(folder!.FullName, file.FileName), cancellationToken).ConfigureAwait(false);
            // E.g. the extension 'JPG' gives image/jpeg, and 'PNG' gives image/png.
            return new GetScreenshotImageForMcpResponse(Data: data, MimeType: ScreenshotModel.GetMimeType(file.Extension));
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting screenshot image");
            return new GetScreenshotImageForMcpResponse(e.Message);
        }
    }
}
