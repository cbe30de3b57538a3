/*
 * A plain data holder describing one database for an admin settings page: its id, users, device,
 * timeline count, update time, versions, permission flags, its timelines and screenshot
 * diagnostics, with no logic of its own.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class DatabaseViewModel
{
	public string DatabaseId { get; set; }
	public string[] Usernames { get; set; }
	public string[] UserDisplayNames { get; set; }
	public string DeviceDisplayName { get; set; }
	public int NoOfTimelines { get; set; }
	public System.DateTime UpdatedUtcTime { get; set; }
	public string[] Versions { get; set; }
	/// <summary>
	/// CanRename, CanDelete and IsServerDatabase are plain settable flags; nothing here derives
	/// them, so whoever fills the model decides them.
	/// </summary>
	public bool CanRename { get; set; }
	public bool CanDelete { get; set; }
	public bool IsServerDatabase { get; set; }
	public TimelineViewModel[] Timelines { get; set; }
	public Oblatix.CyveTor.Server.Screenshots.ScreenshotsDiagnosticsViewModel[] ScreenshotsDiagnostics { get; set; }
}
