/*
 * Builds the signed-in user's client-settings model for the day view. The handler reads the cached
 * settings entry for the current user's id and deserializes its JSON Content into
 * ClientSettingsDto, matching property names without regard to case. The factory then reduces
 * those settings to one flag: whether tracked data and screenshots may be deleted.
 */
using System.Text.Json;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public record UserClientSettingsModelFactory
{
    public static UserClientSettingsModel Create(ClientSettingsDto clientSettings)
    {
        // Deletion is allowed when the settings are null, when they have no Tracking section, or
        // when the flag itself is null. Only an explicit false turns it off.
        return clientSettings == null
            ? new UserClientSettingsModel(true)
            : new UserClientSettingsModel(clientSettings.Tracking?.AllowDeleteTrackedDataAndScreenshots ?? true);
    }
}

public class GetUserClientSettingsRequestHandler : IRequestHandler<GetUserClientSettingsRequest,
    GetUserClientSettingsResponse>
{
    private readonly IClientSettingsCache _clientSettingsCache;
    private readonly IUserAccessor _userAccessor;

    public GetUserClientSettingsRequestHandler(IUserAccessor userAccessor, IClientSettingsCache clientSettingsCache)
    {
        _userAccessor = userAccessor;
        _clientSettingsCache = clientSettingsCache;
    }

    public Task<GetUserClientSettingsResponse> Handle(GetUserClientSettingsRequest request,
        CancellationToken cancellationToken)
    {
        var result = _clientSettingsCache.Get(_userAccessor.User.UserId);
        var clientSettings = JsonSerializer.Deserialize<ClientSettingsDto>(result.Content,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        var model = UserClientSettingsModelFactory.Create(clientSettings);

        return Task.FromResult(new GetUserClientSettingsResponse(model));
    }
}
