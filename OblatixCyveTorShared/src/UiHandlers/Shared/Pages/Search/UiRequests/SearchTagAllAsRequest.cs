using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// Tags the times of all the activities a search finds (TagMode Overwrite or Untagged).
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SearchTagAllAsRequest(SearchParams SearchParams, int? ActivityId, string Notes, string TagCombination, bool IsBillable, string TagMode) : IRequest<Unit>;
