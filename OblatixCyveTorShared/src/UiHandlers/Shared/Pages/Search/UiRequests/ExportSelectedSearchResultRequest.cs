using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// A file of the chosen activities of the current user's timelines.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record ExportSelectedSearchResultRequest(ActivityIdWithTimelineKey[] Activities, string ExportType, string FileName) : IRequest<FileStreamResponse>;

public record ActivityIdWithTimelineKey(string TimelineKey, int ActivityId);
