/*
 * Serves the MCP tool that lists screenshot metadata for an environment over a time range, and
 * adapts the server's screenshot storage for the shared MCP code. The tool converts the client
 * request into the shared mediator request, sends it, and copies the notes and table into a server
 * response. Because the tool sets UseStructuredContent, that response record is returned as typed
 * structured output. The device reader resolves a user and environment to a screenshot storage
 * device, using the screenshots database first and then the device service.
 */
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetScreenshots;

public record GetScreenshotsServerMcpRequest(
    [Description("Fields to include. Available fields: sequence, time, width, height, fileSize, mimeType.")] string[] Fields,
    [Description("Id of the environment to read screenshots from.")] string EnvironmentId,
    [Description("From time. Format: 'YYYY-MM-DDTHH:MM:SS'")] string FromTime,
    [Description("To time. Format: 'YYYY-MM-DDTHH:MM:SS'")] string ToTime,
    [Description("OData $filter to apply to the results. All fields can be used. Use case-insensitive filtering by default. Local times: 'YYYY-MM-DDTHH:MM:SS' (with quotes).\nExamples:\n- time gt '2025-01-01T00:00:00'\n- fileSize gt 100000\n- contains(mimeType, 'png')")] string? Filter = null,
    [Description("Maximum number of rows to return. Valid range is 1 to 10000. Default is 10000.")] int MaxRowCount = 10000)
{
    public GetScreenshotsForMcpRequest CreateMediatorRequest()
    {
        // The mediator request takes its arguments in a different order from this record: times
        // come before the environment id. Filter and MaxRowCount pass through unchanged, so an
        // omitted filter stays null and an omitted row limit stays 10000.
        return new GetScreenshotsForMcpRequest(Fields, FromTime, ToTime, EnvironmentId, Filter, MaxRowCount);
    }
}

public record GetScreenshotsServerMcpResponse(
    [Description("Result notes.")] string? Notes = null,
    [Description("Screenshots table. Columns depend on selected fields.")] McpTableModel? Screenshots = null)
{
    public static GetScreenshotsServerMcpResponse CreateFromMediatorResponse(GetScreenshotsForMcpResponse response)
    {
        // Only the notes and the table are copied, so either one can be null when the mediator
        // leaves it unset.
        return new GetScreenshotsServerMcpResponse(response.Notes, response.Screenshots);
    }
}

[McpServerToolType]
public class GetScreenshotsServerMcpTool
{
    private readonly Shared.Mcp.Mediators.IMcpMediator _mcpMediator;

    public GetScreenshotsServerMcpTool(Shared.Mcp.Mediators.IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    [McpServerTool(UseStructuredContent = true, Destructive = false)]
    [Description("Returns captured screenshots for the specified time range. Useful for finding screenshots taken during activity. Before using this tool, use the get timelines or get environments tool to obtain an environment id. Use filtering and fields to limit the amount of returned data.")]
    public async Task<GetScreenshotsServerMcpResponse> GetScreenshots(GetScreenshotsServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        var r = request.CreateMediatorRequest();
        var response = await _mcpMediator.SendAsync(r, cancellationToken);
        return GetScreenshotsServerMcpResponse.CreateFromMediatorResponse(response);
    }
}

public class ServerMcpScreenshotDeviceReader : IMcpScreenshotDeviceReader
{
    private readonly ScreenshotsDatabase _screenshotsDatabase;
    private readonly ScreenshotDeviceService _screenshotDeviceService;

    public ServerMcpScreenshotDeviceReader(ScreenshotsDatabase screenshotsDatabase, ScreenshotDeviceService screenshotDeviceService)
    {
        _screenshotsDatabase = screenshotsDatabase;
        _screenshotDeviceService = screenshotDeviceService;
    }

    /// <summary>
    /// Returns null when no user id is given, or when the database holds no screenshot collection
    /// for that user and environment. Otherwise it returns the device built from the collection's
    /// storage id.
    /// </summary>
    public async Task<DeviceCaptureDirectory?> GetDeviceCaptureDirectoryAsync(int? userId, string environmentId, CancellationToken cancellationToken = default)
    {
        if (userId == null)
            return null;

        // The collection is looked up with the user id as a string key. For example, user 42 is
        // looked up as "42" together with the environment id.
        var screenshotCollection = await _screenshotsDatabase.GetAsync(userId.ToString()!, environmentId, cancellationToken).ConfigureAwait(false);
        if (screenshotCollection == null)
            return null;

        // The device is built from the collection's StorageId rather than from the environment id,
        // so several environments can map to whatever storage the database records.
        return _screenshotDeviceService.BuildDevice(userId, screenshotCollection.StorageId);
    }
}
