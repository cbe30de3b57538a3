/*
 * Holds one flag saying whether screenshots are enabled. The constructor sets it and the property
 * has only a getter, so an instance cannot be switched after creation.
 */
using System.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using ModelContextProtocol.Protocol;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public class GeneralScreenshotsSettings
{
	public bool Enabled { get; }

	public GeneralScreenshotsSettings(bool enabled)
	{
		Enabled = enabled;
	}
}
