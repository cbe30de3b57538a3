/*
 * Lists a device's screenshots in a time range. After checking the fields and the row limit, it
 * parses the range and finds the current user's device. It reads that device's capture files in
 * ascending date order and filters them as ScreenshotModel rows with an OData expression. The
 * first MaxRowCount rows come back, projected onto the requested fields. Failures, bad arguments
 * included, are logged and returned as the note.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;

/// <summary>
/// Lists the screenshots of one of the current user's devices in a time range, filtered and
/// projected onto the requested fields.
/// </summary>
public class GetScreenshotsForMcpRequestHandler(
    ILogger<GetScreenshotsForMcpRequestHandler> logger,
    IMcpScreenshotDeviceReader deviceReader,
    ScreenshotCaptureFileService captureFileService,
    IUserAccessor userAccessor)
    : IRequestHandler<GetScreenshotsForMcpRequest, GetScreenshotsForMcpResponse>
{
    /// <summary>
    /// The order here sets the column order of the table.
    /// </summary>
    private static readonly string[] AllFields = ["sequence", "time", "width", "height", "fileSize", "mimeType"];

    private static readonly IReadOnlyDictionary<string, Func<ScreenshotModel, object?>> FieldSelectors =
        new Dictionary<string, Func<ScreenshotModel, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["sequence"] = s => s.Sequence,
            ["time"] = s => s.Time,
            ["width"] = s => s.Width,
            ["height"] = s => s.Height,
            ["fileSize"] = s => s.FileSize,
            ["mimeType"] = s => s.MimeType,
        };

    private static readonly IEdmModel EdmModel;
    private static readonly IEdmEntitySet EntitySet;

    static GetScreenshotsForMcpRequestHandler()
    {
        var builder = new ODataConventionModelBuilder().EnableLowerCamelCase();
        // Lower camel case lets filters use the field names, e.g. fileSize gt 100000; Sequence is
        // the key.
        builder.EntitySet<ScreenshotModel>("Screenshots").EntityType.HasKey(x => x.Sequence);
        EdmModel = builder.GetEdmModel();
        EntitySet = EdmModel.EntityContainer.FindEntitySet("Screenshots").MustNotBeNull();
    }

    public async Task<GetScreenshotsForMcpResponse> Handle(GetScreenshotsForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            McpRequestChecks.CheckFields(request.Fields, AllFields);

            McpRequestChecks.CheckMaxRowCount(request.MaxRowCount);

            // Invariant culture makes the accepted format independent of the server locale. An
            // unparsable time throws, and the error ends up as the note.
            var from = DateTime.Parse(request.FromTime, CultureInfo.InvariantCulture);
            var to = DateTime.Parse(request.ToTime, CultureInfo.InvariantCulture);
            var device = await deviceReader.GetDeviceCaptureDirectoryAsync(userAccessor.User.UserId, request.EnvironmentId, cancellationToken).ConfigureAwait(false);
            // With no device there is no lookup: files stays null and the environment is reported
            // as having no screenshots.
            var files = device == null
                ? null
                : await captureFileService.GetScreenshotsInRangeAsync(device.UserId, device.StorageId, from, to, CaptureFileOrder.DateAsc, cancellationToken).ConfigureAwait(false);
            if (files == null)
            {
                return new GetScreenshotsForMcpResponse($"The environment {request.EnvironmentId} has no screenshots.");
            }

            // The filter runs after the date ordering and keeps that order, so the rows returned
            // are the earliest matches.
            var screenshots = files.Select(ScreenshotModel.Create).ApplyODataFilter(request.Filter, EdmModel, EntitySet).ToArray();
            var fields = AllFields.Where(f => request.Fields.Contains(f, StringComparer.OrdinalIgnoreCase)).ToArray();
            var table = McpTableFactory.Create(screenshots.Take(request.MaxRowCount), fields, FieldSelectors, false);
            // E.g. 3000 matches with MaxRowCount 1000 gives this note and the 1000 earliest; no
            // matches gives an empty table and no note.
            var notes = screenshots.Length > request.MaxRowCount ? $"Only the first {request.MaxRowCount} of {screenshots.Length} screenshots are returned." : null;

            return new GetScreenshotsForMcpResponse(notes, table);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting screenshots");
            return new GetScreenshotsForMcpResponse(e.Message);
        }
    }
}
