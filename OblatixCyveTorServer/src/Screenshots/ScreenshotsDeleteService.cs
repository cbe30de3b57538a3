/*
 * For one user and the given devices, deletes each screenshot file whose capture time, parsed from
 * its file name, falls in any of the intervals. Files are deleted right away and synchronously,
 * and the returned task is already complete.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Events;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Startup;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// Deletes the screenshot files (in {screenshots folder}/{userId}/{environmentId}, see
/// CaptureFileHelper) taken in times given as clock times of the server's time zone.
/// </summary>
public class ScreenshotsDeleteService(GlobalAppSettings appSettings)
{
    public Task MarkScreenshotsForDeletionByIntervalAsync(int userId, string[] environmentIds, Interval<DateTimeSeconds>[] intervals, ScreenshotDeleteReason reason,
        CancellationToken cancellationToken)
    {
        // A single snapshot supplies both the time zone and the folder, so both come from the same
        // settings.
        var snapshot = appSettings.GetSnapshot();
        var timeZone = snapshot.GetTimeZoneInfoOrLocal();
        var folder = snapshot.GetScreenshotsSettings().Dir ?? Path.Combine(HostEnvironment.DataFolder, "screenshots");
        // Devices whose folder is missing are skipped, and only files that lie directly in a
        // device folder are checked.
        foreach (var file in environmentIds.Select(e => new DirectoryInfo(Path.Combine(folder, userId.ToString(), e))).Where(d => d.Exists).SelectMany(d => d.GetFiles()))
        {
            // Files whose names don't parse are kept. The parsed time is converted to the server's
            // time zone and its clock time is compared, with the start included and the end
            // excluded. For an interval of 09:00–10:00, a capture at 09:00:00 is deleted and one
            // at 10:00:00 is kept.
            if (CaptureFileHelper.TryParseFileName(file.Name, out var time, out _, out _, out _, out _, out _, out _)
                && intervals.Any(i => TimeZoneInfo.ConvertTime(time, timeZone).DateTime is var clock && clock >= i.Start.DateTime && clock < i.End.DateTime))
            {
                file.Delete();
            }
        }

        return Task.CompletedTask;
    }
}
