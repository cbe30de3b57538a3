using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// The trackers' deployment file, kept in the setting "deployment.content".
/// </summary>
public static class DeploymentContentExtensions
{
    /// <summary>
    /// Null while none is stored.
    /// </summary>
    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DeploymentFileDto?>("deployment.content");

    /// <summary>
    /// Turns the stored form back into the one that is shown or used: the password decrypted, or
    /// left out when it is only shown.
    /// </summary>
    public static void TransformBackJson(this DeploymentFileDto? deploymentFile, bool hidePassword)
    {
        if (deploymentFile?.Server?.Password is { } password)
        {
            deploymentFile.Server.Password = hidePassword ? null : EncryptionHelper.Decrypt(password);
        }
    }
}
