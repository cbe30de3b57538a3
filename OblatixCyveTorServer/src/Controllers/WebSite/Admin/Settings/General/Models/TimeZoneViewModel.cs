using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// A time zone to choose; the system default has no id, which saves no time zone.
/// </summary>
public record TimeZoneViewModel(string IanaId, string DisplayName)
{
    public static TimeZoneViewModel SystemDefault(Translation translation) => new(string.Empty, translation.Translate("settings.timeZone.systemDefault"));
}
