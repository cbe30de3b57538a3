using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// Deletes all the activities a search finds.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SearchDeleteAllRequest(SearchParams SearchParams) : IRequest<Unit>;
