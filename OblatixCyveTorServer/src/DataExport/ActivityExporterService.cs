using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.Exporter;

namespace Oblatix.CyveTor.Server.DataExport;

/// <summary>
/// Opens the file that activities are exported to (see ActivityExporter); the base type of the
/// timelines' type changes nothing in the file.
/// </summary>
public class ActivityExporterService
{
    public Task<ActivityExporter> OpenAsync(ExportSettings settings, string fileName, ExportType exportType, string? timelineType, string? baseType, bool includeDevice,
        CancellationToken cancellationToken) =>
        Task.FromResult(ActivityExporter.Open(settings, fileName, exportType, timelineType, includeDevice));
}
