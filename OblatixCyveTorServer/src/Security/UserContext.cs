/*
 * Record bundling a user, that user's authorization token and settings scopes for one async flow.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public record UserContext(ServerUser User, AuthorizationToken AuthorizationToken, SettingsScope[] SettingsScopes);
