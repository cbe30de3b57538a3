/*
 * Declares the View-access mediator request for teams. Its response holds one summary per team:
 * id, name, member count and an external flag.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration
{
    [UiRequest(UiRequestAccess.View)]
    public record GetTeamsRequest : IRequest<GetTeamsResponse>;

    public record GetTeamsResponse(GetTeamModel[] TeamWithUsers);
    public record GetTeamModel(int TeamId, string Name, int Count, bool IsExternal);
}
