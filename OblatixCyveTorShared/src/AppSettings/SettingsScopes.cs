/*
 * Builds a one-scope list naming a single user, the id turned into text.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public static class SettingsScopes
{
    public static SettingsScope[] User(int userId) => [new SettingsScope("User", userId.ToString())];
}
