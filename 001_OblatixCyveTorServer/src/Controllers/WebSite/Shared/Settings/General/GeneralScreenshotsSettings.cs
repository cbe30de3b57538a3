using System.Web;
using Oblatix.CyveTor.Server.Controllers.WebSite.Timelines.Analytics.Categories;
using Oblatix.CyveTor.Server.Serialization;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Database.Postgres;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Notifications.SettingsUpdate;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UiHandlers.DynamicToggles;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using ModelContextProtocol.Protocol;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.Notifications;
using Oblatix.CyveTor.Server.Serialization;
using Oblatix.CyveTor.Shared.UiHandlers.Settings.Products;
using Oblatix.CyveTor.Shared.UiHandlers.Settings.Products.General;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.Notifications;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

/// <summary>
/// An immutable screenshots setting; Enabled is set only through the constructor.
/// </summary>
public class GeneralScreenshotsSettings
{
	public bool Enabled { get; }

	public GeneralScreenshotsSettings(bool enabled)
	{
		Enabled = enabled;
	}
}
