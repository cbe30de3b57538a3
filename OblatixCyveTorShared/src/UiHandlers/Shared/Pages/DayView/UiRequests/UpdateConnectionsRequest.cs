using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Reads the tags of all outside tag sources (the plug-ins' connections) again.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record UpdateConnectionsRequest : IRequest<Unit>;
