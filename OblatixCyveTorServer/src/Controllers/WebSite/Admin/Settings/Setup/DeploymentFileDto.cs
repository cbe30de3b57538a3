/*
 * Holds one deployment file's data: a server block, a paths block and an optional `_override`
 * string.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

public class DeploymentFileDto
{
    public string? _override { get; set; }
    public ClientSettingsServerDto Server { get; set; }
    public ClientSettingsPathsDto Paths { get; set; }
}
