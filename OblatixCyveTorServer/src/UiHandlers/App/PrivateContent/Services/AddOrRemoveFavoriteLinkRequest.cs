/*
 * Mediator request carrying a URL, an add flag and a link type. It can be called from the UI with
 * View access and is answered with no value.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using System.Reactive;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

[UiRequest(UiRequestAccess.View)]
public record AddOrRemoveFavoriteLinkRequest(string Url, bool Add, FavoriteLinkType Type) :
    IRequest<Unit>;
