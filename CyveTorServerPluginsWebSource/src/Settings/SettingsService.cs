/*
 * Manages web-source connections, each stored in global app settings and tied to a timeline
 * through its key. GetSettingsFormAsync loads a stored connection and its timeline name.
 * GetSettingsForm renders these as a translated form with test, save and cancel actions.
 * SaveSettingsFormAsync checks the URL and commits the connection. It then renames the existing
 * timeline or creates a new one. DisconnectUserAsync deletes the timeline before the settings
 * entry, and TestConnectionAsync reports the outcome as a URL-encoded message.
 */
using System.Web;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.TranslationServices;
using CyveTor.Server.Plugins.WebSource.DataAccess;

namespace CyveTor.Server.Plugins.WebSource.Settings;

public class SettingsService(TranslationCache translationCache, GlobalAppSettings globalAppSettings, ConnectionUrls connectionUrls,
    ITimelineService timelineService, ITenantAccessor tenantAccessor, IUserAccessor userAccessor, DataAccessApi dataAccessApi)
{
    /// <summary>
    /// Fixed id that CreateTimelineAsync combines with the tenant's user id to build the timeline's
    /// environment id.
    /// </summary>
    public static readonly string DeviceId = "2136fff6-d49d-447a-87d8-59ab0ebc7377";
    /// <summary>
    /// Serves as the timeline source key, the translation key for the form title and the change-log
    /// schema name.
    /// </summary>
    public static readonly string DefaultTimelineSourceKey = "CyveTor/WebSource";
    public static readonly string DefaultTimelineDeviceName = "Web source";
    public static readonly string ConnectionHelpLink = "https://docs.vendor.example/docs/server/administration/my-connections/web-source";
    public static readonly string SettingsUrlId = "url";
    public static readonly string SettingsTitleId = "title";

    /// <summary>
    /// UrlError is shown on the URL field. Loading a stored connection passes null here.
    /// </summary>
    public record SettingsModel(string? Name, string? Url, string? UrlError);

    public async Task<ConnectionForm> GetSettingsFormAsync(string id, CancellationToken cancellationToken = default)
    {
        var connection = globalAppSettings.GetSnapshot().GetWebSourceConnection(id);
        Timeline? timeline = null;

        // An unknown id or a connection without a timeline key yields a form with empty name and
        // URL.
        if (connection?.TimelineKey != null)
        {
            timeline = await timelineService.GetTimelineAsync(connection.TimelineKey, cancellationToken).ConfigureAwait(false);
        }

        return await GetSettingsForm(new SettingsModel(timeline?.Name, connection?.Settings?.Url, null), id, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ConnectionForm> GetSettingsForm(SettingsService.SettingsModel model, string id, CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // Test and save post to plugin API actions, with save carrying the connection id. Cancel
        // goes back to the connections page without a request.
        return new ConnectionForm($"{translation.Mapper.GetValueOrDefault(DefaultTimelineSourceKey)} - {translation.Mapper.GetValueOrDefault("settings")}",
            ConnectionHelpLink, [new ConnectionInputField(SettingsTitleId, ConnectionInputField.TypeString,
                    translation.Mapper["webSource.webSourceTimelineName"], value: model.Name),
                new ConnectionInputField(SettingsUrlId, ConnectionInputField.TypeString, translation.Mapper["webSource.webSourceUrl"],
                    value: model.Url, error: model.UrlError)], [
                new ConnectionAction(translation.Mapper["webSource.testConnection"], connectionUrls.ApiAction("testConnection"),
                    actionType: ConnectionActionType.Pull),
                new ConnectionAction(translation.Mapper["save"], connectionUrls.ApiAction("settings", id), actionType: ConnectionActionType.Pull),
                new ConnectionAction(translation.Mapper["cancel"], ConnectionUrls.MyConnections, actionType: ConnectionActionType.NoAction)
            ], "web-source.svg");
    }

    public async Task<ConnectionAction> SaveSettingsFormAsync(SettingsForm form, string id, CancellationToken cancellationToken = default)
    {
        // Only the URL is required, and a missing one returns a field error without touching
        // settings. An empty title falls back to a default name.
        if (form.Url.IsNullOrEmpty())
        {
            var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
            return new ConnectionAction("settings error", formErrors:
            [
                new ConnectionFormError(SettingsUrlId, translation.Mapper["webSource.urlRequired"])
            ]);
        }

        using var updater = await globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        // Numbered by how many connections already exist, counting the one being edited. With two
        // stored, the default is "Web source 3"; with none, "Web source".
        var defaultName = (updater.GetWebSourceConnections()?.Length > 0)
            ? $"{DefaultTimelineDeviceName} {updater.GetWebSourceConnections()!.Length + 1}"
            : DefaultTimelineDeviceName;
        var timelineName = form.Title.IsNullOrEmpty() ? defaultName : form.Title!;
        var connection = updater.GetWebSourceConnection(id);
        // Read before the connection is replaced, to choose rename or create once settings are
        // committed.
        var savedTimelineKey = connection?.TimelineKey;

        if (connection == null)
        {
            var timelineKey = Guid.NewGuid().ToString();
            // A new connection gets a new timeline key, which CreateTimelineAsync uses below.
            connection = new WebSourceConnection(Id: id, Name: timelineName, TimelineKey: timelineKey, new WebSourceSettings(form.Url));
        }
        else
        {
            // The with-expression keeps the stored Id and TimelineKey and only replaces name and
            // URL.
            connection = connection with { Name = timelineName, Settings = new WebSourceSettings(form.Url) };
        }

        updater.SetWebSourceConnection(connection);
        // Settings are committed before any timeline work. An exception below leaves the saved
        // connection in place.
        await updater.CommitAsync().ConfigureAwait(false);

        if (savedTimelineKey != null)
        {
            var timeline = await timelineService.GetTimelineAsync(savedTimelineKey, cancellationToken).ConfigureAwait(false);
            if (timeline == null)
            {
                // A stored key whose timeline no longer exists is reported as an error rather than
                // creating a new timeline.
                throw new InvalidOperationException($"Timeline {savedTimelineKey} not found");
            }

            await timelineService.RenameTimelineAsync(timeline, timelineName, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await CreateTimelineAsync(connection.TimelineKey, timelineName, cancellationToken).ConfigureAwait(false);
        }

        return new ConnectionAction("save settings", ConnectionUrls.MyConnections, actionType: ConnectionActionType.NoAction);
    }

    public async Task<ConnectionAction> DisconnectUserAsync(string id)
    {
        var connection = globalAppSettings.GetSnapshot().GetWebSourceConnection(id);
        // With no stored connection or key, the call still reports a disconnect.
        if (connection?.TimelineKey == null)
        {
            return new ConnectionAction("disconnected", actionType: ConnectionActionType.Disconnect);
        }

        // Runs with CancellationToken.None, and the settings entry is only removed after the
        // timeline delete completes.
        await timelineService.DeleteTimelineAsync(connection.TimelineKey, reason: "User removed Web source plugin", systemEnvironment: null,
            CancellationToken.None).ConfigureAwait(false);

        using var updater = await globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        updater.DeleteWebSourceConnection(id);
        await updater.CommitAsync().ConfigureAwait(false);
        return new ConnectionAction("disconnected", actionType: ConnectionActionType.Disconnect);
    }

    public async Task<ConnectionAction> TestConnectionAsync(SettingsForm form, CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);

        if (form.Url.IsNullOrEmpty())
        {
            // The error text travels inside the message URL, so it is URL-encoded by
            // CreateErrorMessage.
            return new ConnectionAction("test connection error",
                connectionUrls.Message(CreateErrorMessage(translation, translation.Mapper["webSource.urlRequired"]), UrlMessageType.Error), actionType: ConnectionActionType.ErrorDisplay);
        }

        try
        {
            await dataAccessApi.TestConnection(form.Url, cancellationToken).ConfigureAwait(false);
            return new ConnectionAction("test connection Successful", connectionUrls.Message(EncodeMessage(translation.Mapper["webSource.testConnectionSuccessful"]), 
                UrlMessageType.Success), actionType: ConnectionActionType.ErrorDisplay);
        }
        catch (Exception e)
        {
            return new ConnectionAction("test connection error", connectionUrls.Message(CreateErrorMessage(translation, e.Message),
                UrlMessageType.Error), actionType: ConnectionActionType.ErrorDisplay);
        }
    }

    private string CreateErrorMessage(Translation translation, string message)
    {
        // A missing prefix translation leaves just the message. The combined text is then
        // URL-encoded.
        return EncodeMessage((translation.Mapper.GetValueOrDefault("webSource.connectionError") ?? "") + message);
    }

    private string EncodeMessage(string message)
    {
        return HttpUtility.UrlEncode(message);
    }

    /// <summary>
    /// Registers the connection's timeline as an external timeline owned by the current user. It
    /// uses a schema inherited from the group schema under the source key at version 1.0.0.0.
    /// </summary>
    private async Task CreateTimelineAsync(string timelineKey, string timelineName, CancellationToken cancellationToken)
    {
        var source = new TimelineSource(DefaultTimelineSourceKey);
        // Both device names are the default name. The environment id joins DeviceId with the
        // tenant's user id.
        var systemEnvironment = new SystemEnvironment
        {
            { "deviceSystemName", DefaultTimelineDeviceName },
            { "deviceName", DefaultTimelineDeviceName },
            { "environmentId", PluginEnvironmentId.Create(DeviceId, tenantAccessor.Tenant.UserId) }
        };
        var request = CreateTimeline.External(key: timelineKey, externalAddress: null, environment: systemEnvironment, ownerId: userAccessor.User.UserId,
            name: timelineName, changeLogSchema: ChangeLogSchemas.Group.CreateInherited(SettingsService.DefaultTimelineSourceKey, new Version(1, 0, 0, 0)), properties: null,
            currentEnvironment: SystemEnvironment.CreateCurrent(SystemInfo.Current, globalAppSettings.GetSnapshot().GetEnvironment()), source);

        await timelineService.CreateTimelineAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
