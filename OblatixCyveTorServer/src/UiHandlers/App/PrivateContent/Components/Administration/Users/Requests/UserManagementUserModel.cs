/*
 * Row sent to the user-management UI, with AllowedOperations carried as operation names in
 * strings.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

public record UserManagementUserModel(int UserId, string Username, string Email, string DisplayName, string? ActivationLink, int? ActiveStatus, string UserType, bool IsCurrentUser, string[] AllowedOperations);
