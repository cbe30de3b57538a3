namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// The Scoro company the server connects to, with its API key.
/// </summary>
public record Configuration(string ApiKey, string CompanyAccountId, string SubDomain)
{
    public static Configuration FromForm(ConfigurationForm form) => new(form.ApiKey, form.CompanyAccountId, form.SubDomain);
}

public record ConfigurationForm(string ApiKey, string CompanyAccountId, string SubDomain);

public record UserSettingsForm(string Username, string Password);

public record SettingsForm(string? StartingTags, bool ShowResolved, int? ResolvedWithinDays, bool Assigned, bool SyncToScoro);

/// <summary>
/// Which Scoro tasks are offered as tags (open ones, completed ones of the last days too, all or
/// those of the user), the tags put before them, and whether tagged time goes to Scoro.
/// </summary>
public record ScoroSettings(string[] StartingTags, bool ShowResolved, int? ResolvedWithinDays, bool AssignedOnly, bool SyncToScoro);

/// <summary>
/// A server user's Scoro user, signed in once with its password.
/// </summary>
public record ScoroUser(string Username, int UserId, string UserToken);
