using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

/// <summary>
/// Whether the current user holds the operation (its name) on any resource.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record HasAnyAuthorizedResourcesRequest(string Operation) : IRequest<HasAnyAuthorizedResourcesResponse>;

public record HasAnyAuthorizedResourcesResponse(bool HasAnyAuthorizedResources);
