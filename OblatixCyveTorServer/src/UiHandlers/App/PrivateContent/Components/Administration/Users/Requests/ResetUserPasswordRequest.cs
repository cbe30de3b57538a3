/*
 * A request to reset the password of the user with the given ID, answered with that user's updated
 * management model.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.View)]
public record ResetUserPasswordRequest(int UserId) : IRequest<ResetUserPasswordResponse>;

public record ResetUserPasswordResponse(UserManagementUserModel UpdatedUser);
