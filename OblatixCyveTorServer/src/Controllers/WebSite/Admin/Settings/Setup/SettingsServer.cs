/*
 * Converts server settings in both directions between the legacy CyveTorSettingsServer shape and
 * the SettingsServer DTO. Timelines travel as SettingsServerTimelineDto, whose Home is null when
 * it equals the default home. SettingsServerTimeline fills a null home back in with that default
 * when it is built. The legacy shape has no id, tokens, headers or intervals, so those get null or
 * fixed values going in and are dropped going out.
 */
using Oblatix.CyveTor.Shared.UserSettings.Dto;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

public class SettingsServer
{
    public string Id { get; set; }
    public string Url { get; set; }
    public string? AuthenticationType { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }

    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public int? SyncInterval { get; set; }
    public int? TagRefreshInterval { get; set; }
    public KeyValuePair<string, string>[]? DefaultRequestHeaders { get; set; }

    public SettingsServerTimelineDto[]? Timelines { get; set; }
    public bool PublishScreenshots { get; set; }

    /// <summary>
    /// Id reuses the Url and authentication is fixed to Windows. A publishInterval of null or 60
    /// becomes a null SyncInterval, so 60 gives null and 120 gives 120. Each legacy timeline passes
    /// through SettingsServerTimeline, so a null or "device" home ends up null in the DTO, while
    /// "server" is kept.
    /// </summary>
    public static SettingsServer CreateServerDtoFromLegacy(CyveTorSettingsServer server, int? publishInterval)
    {
        var serverId = server.Url; // no id in the legacy config

        return new SettingsServer
        {
            Id = serverId,
            Url = server.Url,
            AuthenticationType = "Windows",
            Username = server.Username,
            Password = server.Password,
            AccessToken = null,
            RefreshToken = null,
            SyncInterval = (publishInterval == null || publishInterval == 60 ? null : publishInterval),
            TagRefreshInterval = null,
            DefaultRequestHeaders = null,
            Timelines = server.PublishedTimelines?.Select(t => SettingsServerTimelineDto.Create(new SettingsServerTimeline(t.TimelineType, t.TimelineHome))).ToArray(),
            PublishScreenshots = server.PublishScreenshots,
        };
    }

    /// <summary>
    /// Returns null for a null server. Otherwise it copies url, credentials, the screenshot flag
    /// and timelines, and leaves out Id, authentication type, tokens, intervals and headers. Each
    /// timeline's Home is passed on as the DTO stores it, so the default home arrives as null.
    /// </summary>
    public static CyveTorSettingsServer? CreateCyveTorSettingsServerFromJsonServer(SettingsServer? server)
    {
        if (server == null)
        {
            return null;
        }

        return new CyveTorSettingsServer
        {
            Url = server.Url,
            Username = server.Username,
            Password = server.Password,
            PublishScreenshots = server.PublishScreenshots,
            PublishedTimelines = server.Timelines?
               .Select(x => new CyveTorSettingsServerPublishedTimeline()
               {
                   TimelineHome = x.Home,
                   TimelineType = x.SchemaName,
               }).ToArray()
        };
    }
}

public static class TimelineHome
{
    public static readonly string Device = "device";
    public static readonly string Server = "server";
}

public record SettingsServerTimeline
{
    /// <summary>
    /// Both Includes and SettingsServerTimelineDto.Create compare against this default.
    /// </summary>
    public static readonly string DefaultHome = TimelineHome.Device;

    public string SchemaName { get; }
    public string Home { get; }

    public SettingsServerTimeline(string schemaName, string home)
    {
        SchemaName = schemaName;
        // A null home is replaced here, so Home is never null after construction.
        Home = home ?? DefaultHome;
    }

    /// <summary>
    /// Matches when both the schema name and the home are equal, ignoring case, with a null home
    /// standing for the default. For example, a timeline built as ("A", "device") includes ("a",
    /// null).
    /// </summary>
    public bool Includes(string timelineSchemaName, string? home)
    {
        if (string.Equals(SchemaName, timelineSchemaName, StringComparison.OrdinalIgnoreCase))
        {
            return string.Equals(Home, home ?? DefaultHome, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }
}

public record SettingsServerTimelineDto
{
    public string SchemaName { get; set; }
    public string? Home { get; set; }

    /// <summary>
    /// Returns null for a null timeline. A home equal to the default under a case-sensitive == is
    /// stored as null, so "device" becomes null but "Device" is kept as written.
    /// </summary>
    public static SettingsServerTimelineDto? Create(SettingsServerTimeline? timeline)
    {
        if (timeline == null)
        {
            return null;
        }

        return new SettingsServerTimelineDto
        {
            SchemaName = timeline.SchemaName,
            Home = (timeline.Home == SettingsServerTimeline.DefaultHome ? null : timeline.Home)
        };
    }
}
