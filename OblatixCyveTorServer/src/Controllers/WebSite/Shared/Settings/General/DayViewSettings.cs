/*
 * Holds the day view's timeline selection type and its time-snap step in minutes, as two public
 * fields.
 */
using System.Text.Json;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.Extensions.Configuration;


namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public class DayViewSettings
{
    public TimelineSelectionType TimelineSelectionType;
    public int TimeSnapInMinutes;
}
