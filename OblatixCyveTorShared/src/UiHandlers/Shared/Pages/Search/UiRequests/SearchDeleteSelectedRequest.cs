using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// Deletes the chosen activities of the current user's timelines.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SearchDeleteSelectedRequest(ActivityIdWithTimelineKey[] Activities) : IRequest<Unit>;
