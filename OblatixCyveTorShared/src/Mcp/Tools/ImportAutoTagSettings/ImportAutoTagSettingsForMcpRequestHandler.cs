/*
 * Imports auto-tag settings. The JSON is parsed first, so a bad file returns a note before any
 * timeline is created or locked. Then the target timeline is taken or created, locked, and checked
 * to be an auto-tag timeline owned by the current user. Its settings property is then replaced as
 * a whole.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.ImportAutoTagSettings;

/// <summary>
/// Replaces the auto-tag settings of one of the current user's auto-tag timelines with the
/// imported ones; a file that does not read as AutoTagSettingsModel changes nothing.
/// </summary>
public class ImportAutoTagSettingsForMcpRequestHandler(
    ILogger<ImportAutoTagSettingsForMcpRequestHandler> logger,
    IAutoTagTimelineService autoTagTimelineService,
    ITimelineService timelineService,
    TimelineLockService timelineLockService,
    IUserAccessor userAccessor)
    : IRequestHandler<ImportAutoTagSettingsForMcpRequest, ImportAutoTagSettingsForMcpResponse>
{
    public async Task<ImportAutoTagSettingsForMcpResponse> Handle(ImportAutoTagSettingsForMcpRequest request, CancellationToken cancellationToken)
    {
        // Only JSON and argument errors from parsing become a note here; any other exception from
        // Parse is not caught by this handler.
        AutoTagSettingsModel settings;
        try
        {
            settings = AutoTagSettingsModel.Parse(request.AutoTagSettings ?? "");
        }
        catch (Exception e) when (e is JsonException or ArgumentException)
        {
            return new ImportAutoTagSettingsForMcpResponse($"The auto tag settings were not imported: {e.Message}");
        }

        try
        {
            // Without a key, a timeline is requested from CreateAutoTagTimelineAsync and its key
            // is used.
            var timelineKey = request.TimelineKey ?? (await autoTagTimelineService.CreateAutoTagTimelineAsync(cancellationToken).ConfigureAwait(false)).TimelineKey;
            // Waits up to 10 seconds for the lock. The using holds it until the method returns,
            // the early return included.
            using var timelineLock = await timelineLockService.LockAndGetTimelineForUpdateAsync(timelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
            var timeline = timelineLock.Timeline;
            // The check runs under the lock, so a timeline of another owner or another schema type
            // is left unchanged.
            if (timeline.OwnerId != userAccessor.User.UserId || timeline.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name)
            {
                return new ImportAutoTagSettingsForMcpResponse($"The timeline {timelineKey} is not one of the user's auto tag timelines.");
            }

            // Stores the model re-serialized, not the caller's text, together with its hash.
            var json = settings.ToJson();
            await timelineService.SetPropertyUpdatesAsync(timeline,
                TimelinePropertyUpdates.Empty.Set(AutoTagSettingsModel.PropertyName, json, json.GetHashAsBase64String(), true), cancellationToken).ConfigureAwait(false);
            // E.g. 2 auto tags with 1 and 3 rules gives 'Imported 2 auto tags with 4 rules'.
            return new ImportAutoTagSettingsForMcpResponse(
                $"Imported {settings.AutoTags.Length} auto tags with {settings.AutoTags.Sum(a => a.Rules.Length)} rules into {timelineKey}; the earlier settings were replaced.");
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error importing auto tag settings");
            return new ImportAutoTagSettingsForMcpResponse(e.Message);
        }
    }
}
