using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Controls.Notifications;

/// <summary>
/// Cancels the current user's running task with that key.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record CancelLongRunningTaskRequest(string SingleInstanceKey) : IRequest<Unit>;
