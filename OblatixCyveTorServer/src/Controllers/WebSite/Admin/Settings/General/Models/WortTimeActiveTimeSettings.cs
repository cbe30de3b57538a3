using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// The active-time settings in the form postWorktime takes them: the source and tags type as
/// numbers, and the tag combinations one a line.
/// </summary>
public class WortTimeActiveTimeSettings(ServerActiveTimeSettings settings)
{
    public int ActiveTimeSource { get; } = (int)settings.Source;
    public int ActiveTagsType { get; } = (int)settings.TagsType;
    public string ActiveTags { get; } = string.Join("\n", settings.Tags ?? []);
}
