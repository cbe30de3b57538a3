/*
 * A UI request needing modify access that saves the day view's timeline selection type and time
 * snap in minutes.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

[UiRequest(UiRequestAccess.Modify)]
public record SaveDayViewSettingsRequest(TimelineSelectionType TimelineSelectionType, int TimeSnapInMinutes) : IRequest<Unit>;
