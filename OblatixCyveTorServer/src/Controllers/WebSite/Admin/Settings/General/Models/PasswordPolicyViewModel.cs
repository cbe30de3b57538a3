/*
 * Carries the password policy's minimum length and minimum count of character groups;
 * CreateFromSettings copies both from a single global settings snapshot.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

public class PasswordPolicyViewModel
{
    public int MinPasswordLength { get; set; }
    public int MinPasswordCharacterGroups { get; set; }

    public static PasswordPolicyViewModel CreateFromSettings(IGlobalAppSettingsSnapshot snapshot) => new()
    {
        MinPasswordLength = snapshot.GetPasswordPolicyMinLength(),
        MinPasswordCharacterGroups = snapshot.GetPasswordPolicyMinCharacterGroups()
    };
}
