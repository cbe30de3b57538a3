/*
 * Asks to tag the chosen activities' time intervals with one tag combination, notes and billable
 * flag, in the given tag mode.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// Tags the times of the chosen activities.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SearchTagSelectedAsRequest(SearchTimeInterval[] TimeIntervals, int? ActivityId, string Notes, string TagCombination, bool IsBillable, string TagMode) : IRequest<Unit>;

/// <summary>
/// One chosen activity's start and end.
/// </summary>
public record SearchTimeInterval(DateTimeOffset Start, DateTimeOffset End);
