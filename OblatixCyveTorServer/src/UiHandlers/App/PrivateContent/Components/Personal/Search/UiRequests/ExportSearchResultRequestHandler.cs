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

public class ExportSearchResultRequestHandler : IRequestHandler<ExportSearchResultRequest, FileStreamResponse>
{
    private readonly IUserAccessor _userAccessor;
    private readonly SearchService _searchService;

    public ExportSearchResultRequestHandler(
        IUserAccessor userAccessor,
        SearchService searchService)
    {
        _userAccessor = userAccessor;
        _searchService = searchService;
    }

    public async Task<FileStreamResponse> Handle(
        ExportSearchResultRequest request, 
        CancellationToken cancellationToken)
    {
        // Matching ignores case. If the name is not recognized or is null, the result is ignored
        // and exportType keeps the default ExportType value.
        Enum.TryParse<ExportType>(request.ExportType, true, out var exportType);

        // Only the last path segment is kept, so "reports/x.csv" becomes "x.csv". The file is
        // written and reopened under that bare name, inside a new directory of its own under the temp path.
        var exportDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var fileName = Path.Combine(exportDir, GetExportFileName(request.FileName));
        Directory.CreateDirectory(exportDir);

        // Devices, timeline types, range and filter come from the request. The slots for max end
        // time, max count and only-untagged are left at their defaults, and the user id always
        // comes from the signed-in user.
        await _searchService
            .ExportAsync(new SearchQuery(
                _userAccessor.User.UserId,
                request.SearchParams.Devices,
                request.SearchParams.TimelineTypes,
                request.SearchParams.From,
                request.SearchParams.To,
                default,
                request.SearchParams.Filter,
                default,
                default),
                exportType,
                fileName, 
                cancellationToken)
            .ConfigureAwait(false);

        // The file is opened only after the export has been awaited, so it is complete when the
        // stream is handed back, and it is removed once the stream is closed.
        return new FileStreamResponse(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose));
    }

    /// <summary>
    /// Throws for a null or empty name, for a name that ends in a separator, and for "." or "..".
    /// None of these has a file name part that can be used.
    /// </summary>
    private static string GetExportFileName(string fileName)
    {
        var name = Path.GetFileName(fileName);
        if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            throw new ArgumentException("Invalid export file name.", nameof(fileName));
        return name;
    }
}
