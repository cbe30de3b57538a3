using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

public class ExportSelectedSearchResultRequestHandler : IRequestHandler<ExportSelectedSearchResultRequest, FileStreamResponse>
{
    private readonly IUserAccessor _userAccessor;
    private readonly SearchService _searchService;

    public ExportSelectedSearchResultRequestHandler(
        IUserAccessor userAccessor,
        SearchService searchService)
    {
        _userAccessor = userAccessor;
        _searchService = searchService;
    }

    public async Task<FileStreamResponse> Handle(
        ExportSelectedSearchResultRequest request, 
        CancellationToken cancellationToken)
    {
        // Matching ignores case. If the name is not recognized, exportType keeps the default
        // ExportType value.
        Enum.TryParse<ExportType>(request.ExportType, true, out var exportType);

        // Only the file name part is kept, so no directory from the request is used. It is written
        // inside a new directory of its own under the temp path, so the download keeps that name.
        var exportDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var fileName = Path.Combine(exportDir, GetExportFileName(request.FileName));
        Directory.CreateDirectory(exportDir);

        // Exports only the activities the client chose. They are scoped to the signed-in user's
        // id, not to any id in the request.
        await _searchService
            .ExportSelectedAsync(
                _userAccessor.User.UserId,
                request.Activities,
                exportType,
                fileName,
                cancellationToken)
            .ConfigureAwait(false);

        // Opened after the export has finished, from the same per-request path the export wrote to,
        // and removed once the stream is closed.
        return new FileStreamResponse(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose));
    }

    private static string GetExportFileName(string fileName)
    {
        var name = Path.GetFileName(fileName);
        if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            throw new ArgumentException("Invalid export file name.", nameof(fileName));
        return name;
    }
}
