/*
 * Holds one on/off choice for automatic category assignment; the Unit response carries no data,
 * only completion.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

[UiRequest(UiRequestAccess.Modify)]
public record SaveEnableAutomaticCategoriesRequest(bool Enable) : IRequest<Unit>;
