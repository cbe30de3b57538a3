/*
 * This request carries a new user's username, an optional display name and role ids, and its
 * response wraps the created user model.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(CyveTor.Shared.Ui.UiRequestAccess.View)]
public record CreateUserRequest(string Username, string? DisplayName, int[] RoleIds) : IRequest<CreateUserResponse>;

public record CreateUserResponse(UserManagementUserModel CreatedUser);
