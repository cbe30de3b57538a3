namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

/// <summary>
/// A screenshot to delete: the device and the screenshot's URL.
/// </summary>
public record DeleteThumbnailViewModel(string EnvironmentId, string Image);
