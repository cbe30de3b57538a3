namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

/// <summary>
/// One timeline of a tracking database on the admin timelines page.
/// </summary>
public class TimelineViewModel
{
	public string Username { get; set; }
	public string TimelineKey { get; set; }
	public string DisplayName { get; set; }
	public string SchemaName { get; set; }
	public long CurrentChangeId { get; set; }
	public System.DateTime UpdatedUtcTime { get; set; }
	public string? Version { get; set; }
	public string DeviceDisplayName { get; set; }
	public bool CanDelete { get; set; }
	public bool CanMerge { get; set; }
}
