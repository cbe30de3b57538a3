using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// A file (ExportType Csv or Excel) of all the activities a search finds.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record ExportSearchResultRequest(SearchParams SearchParams, string ExportType, string FileName) : IRequest<FileStreamResponse>;
