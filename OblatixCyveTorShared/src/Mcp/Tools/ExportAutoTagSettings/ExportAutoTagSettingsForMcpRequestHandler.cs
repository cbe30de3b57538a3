/*
 * Exports the current user's auto-tag settings. It loads the user's auto-tag timeline for viewing
 * and returns the stored settings property as raw JSON. When no settings are saved, it returns the
 * empty settings' JSON instead. Every failure is logged and returned as the note rather than
 * thrown.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;

/// <summary>
/// Reads the auto-tag settings of the current user's auto-tag timeline; a timeline without them
/// gives the empty settings.
/// </summary>
public class ExportAutoTagSettingsForMcpRequestHandler(
    ILogger<ExportAutoTagSettingsForMcpRequestHandler> logger,
    ServerAutoTagTimelineService autoTagTimelineService,
    IUserAccessor userAccessor)
    : IRequestHandler<ExportAutoTagSettingsForMcpRequest, ExportAutoTagSettingsForMcpResponse>
{
    public async Task<ExportAutoTagSettingsForMcpResponse> Handle(ExportAutoTagSettingsForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Asks for view-content access with the current user's id. A null result means the
            // user has no auto-tag timeline.
            var timeline = await autoTagTimelineService.GetAutoTagTimelineAsync(userAccessor.User.UserId, Operation.ViewContent, cancellationToken).ConfigureAwait(false);
            if (timeline == null)
            {
                return new ExportAutoTagSettingsForMcpResponse("The user has no auto tag timeline.");
            }

            // The result is null when no property has the settings name and also when that
            // property's value is null; the first matching property wins.
            var settings = timeline.Properties.FirstOrDefault(p => p.Name == AutoTagSettingsModel.PropertyName)?.Value;
            // Both cases return exactly one entry. Stored JSON is passed on unparsed, and a note
            // is added only when the empty settings stand in.
            return new ExportAutoTagSettingsForMcpResponse(
                settings == null ? "No auto tag settings are saved yet; these are the empty settings." : null,
                [new AutoTagSettingsForMcp(settings ?? AutoTagSettingsModel.Empty.ToJson())]);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error exporting auto tag settings");
            return new ExportAutoTagSettingsForMcpResponse(e.Message);
        }
    }
}
