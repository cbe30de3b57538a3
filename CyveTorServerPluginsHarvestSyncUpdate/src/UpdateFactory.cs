/*
 * Compares local time entries with remote Harvest entries and returns HarvestUpdate pairs of an
 * existing remote entry and its replacement. Both sides are keyed by user, project, task, date and
 * normalized notes. Within a key, entries pair up by hours rounded to two decimals, and each
 * pairing consumes one local entry. Entries left over on either side become pairs with null on the
 * other side. The grouped-by-day path rewrites a matched remote entry whose hours differ; the
 * ungrouped path only pairs entries and can take a local duration from its start and end times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarvestModels = CyveTor.Server.Plugins.Harvest.DataAccess.Models;
using Local = CyveTor.Server.Plugins.Harvest.Sync.LocalTime;

namespace CyveTor.Server.Plugins.Harvest.Sync.Update;

public static class UpdateFactory
{
    /// <summary>
    /// useStartEndForTimeEntry only affects the ungrouped path.
    /// </summary>
    public static HarvestUpdate[] CreateUpdates(Local.LocalTimeEntry[] localEntries, HarvestModels.TimeEntry[] remoteEntries, bool groupedTimeEntriesByDay, bool useStartEndForTimeEntry)
    {
        if (groupedTimeEntriesByDay)
            return CreateGroupedByDay(localEntries, remoteEntries).ToArray();
        return CreateUngrouped(localEntries, remoteEntries, useStartEndForTimeEntry).ToArray();
    }

    private static List<HarvestUpdate> CreateGroupedByDay(Local.LocalTimeEntry[] localEntries, HarvestModels.TimeEntry[] remoteEntries)
    {
        // Local entries are bucketed by key into mutable lists that shrink as remote entries claim
        // them.
        var unMatchedLocalEntries = localEntries
            .GroupBy(CreateKey)
            .ToDictionary(gk => gk.Key, gv => gv.ToList());

        var updates = new List<HarvestUpdate>();
        foreach (var remoteEntry in remoteEntries)
        {
            var key = CreateKey(remoteEntry);
            var remoteDuration = CreateRounded(remoteEntry.Hours);
            if (unMatchedLocalEntries.TryGetValue(key, out var localEntriesForKey))
            {
                // An equal rounded duration is preferred, else the first local entry for the key,
                // so a remote entry pairs whenever its key has any local entry left.
                var matchingLocal = localEntriesForKey.FirstOrDefault(x => CreateRounded(x.Duration.TotalHours) == remoteDuration)
                                    ?? localEntriesForKey[0];

                if (CreateRounded(matchingLocal.Duration.TotalHours) != remoteDuration)
                {
                    // Example: a local entry of 2h against a remote 1.5h gives Hours 2, StartTime
                    // 00:00 and EndTime 02:00.
                    updates.Add(new HarvestUpdate(remoteEntry, remoteEntry with
                    {
                        Hours = matchingLocal.Duration.TotalHours,
                        StartTime = TimeOnly.MinValue,
                        EndTime = TimeOnly.MinValue.AddHours(matchingLocal.Duration.TotalHours),
                        Notes = remoteEntry.Notes is null ? null : CyveTorMarker.RemoveMarker(remoteEntry.Notes)
                    }));
                }

                localEntriesForKey.Remove(matchingLocal);
                // Dropping an emptied key sends a later remote entry with the same key to the
                // branch that has no replacement.
                if (localEntriesForKey.Count == 0)
                    unMatchedLocalEntries.Remove(key);
            }
            else
            {
                updates.Add(new HarvestUpdate(remoteEntry, null));
            }
        }

        // Leftover local entries become new entries with " [CyveTor]" appended to their notes.
        // Empty notes become just that text.
        updates.AddRange(unMatchedLocalEntries.Values.SelectMany(x => x)
            .Select(local => new HarvestUpdate(null, Local.LocalTimeEntry.ToTimeEntry(local with
            {
                Notes = string.IsNullOrEmpty(local.Notes) ? " [CyveTor]" : local.Notes + " [CyveTor]"
            }))));

        return updates;
    }

    private static List<HarvestUpdate> CreateUngrouped(Local.LocalTimeEntry[] localEntries, HarvestModels.TimeEntry[] remoteEntries, bool useStartEndForTimeEntry)
    {
        var unMatchedLocalEntries = localEntries
            .GroupBy(CreateKey)
            .ToDictionary(gk => gk.Key, gv => gv.ToList());

        var unmatchedRemoteEntries = remoteEntries.ToList();
        foreach (var remoteEntry in remoteEntries)
        {
            var key = CreateKey(remoteEntry);
            var remoteDuration = CreateRounded(remoteEntry.Hours);
            // A remote entry whose key has no local entry stays in unmatchedRemoteEntries.
            if (!unMatchedLocalEntries.TryGetValue(key, out var localEntriesForKey))
                continue;

            var matchingLocal = localEntriesForKey.FirstOrDefault(x =>
                GetSyncedDuration(x, useStartEndForTimeEntry) == remoteDuration);
            // Without an equal duration, both entries stay unmatched and later yield one pair with
            // a null replacement and one pair with a null remote.
            if (matchingLocal != null)
            {
                localEntriesForKey.Remove(matchingLocal);
                unmatchedRemoteEntries.Remove(remoteEntry);
            }
        }

        var updates = new List<HarvestUpdate>();
        updates.AddRange(unmatchedRemoteEntries.Select(remote => new HarvestUpdate(remote, null)));
        // Emptied lists stay in the dictionary but contribute nothing here.
        updates.AddRange(unMatchedLocalEntries.SelectMany(cyveTorEntries =>
            cyveTorEntries.Value.Select(local => new HarvestUpdate(null, Local.LocalTimeEntry.ToTimeEntry(local)))));

        return updates;
    }

    private static decimal GetSyncedDuration(Local.LocalTimeEntry? local, bool useStartEndForTimeEntry)
    {
        // Seconds are dropped before subtracting. Example: 09:00:40 to 10:30:10 becomes 09:00 to
        // 10:30, which gives 1.5.
        if (useStartEndForTimeEntry && local is not null && local.StartTime.HasValue && local.EndTime.HasValue && local.StartTime.Value <= local.EndTime.Value)
        {
            var start = new TimeOnly(local.StartTime.Value.Hour, local.StartTime.Value.Minute);
            var end = new TimeOnly(local.EndTime.Value.Hour, local.EndTime.Value.Minute);
            return CreateRounded((end - start).TotalHours);
        }

        return CreateRounded(local.Duration.TotalHours);
    }

    /// <summary>
    /// Record value equality over all five fields lets it act as a dictionary and grouping key.
    /// </summary>
    private record TimeEntryKey(long UserId, long ProjectId, long TaskId, DateOnly Date, string? Notes);

    private static TimeEntryKey CreateKey(Local.LocalTimeEntry localTimeEntry)
    {
        return new(localTimeEntry.HarvestUserId, localTimeEntry.ProjectId, localTimeEntry.TaskId, localTimeEntry.Date, NormalizeNotes(localTimeEntry.Notes));
    }

    private static TimeEntryKey CreateKey(HarvestModels.TimeEntry harvestTimeEntry)
    {
        return new(harvestTimeEntry.UserId, harvestTimeEntry.ProjectId, harvestTimeEntry.TaskId, harvestTimeEntry.SpentDate, NormalizeNotes(harvestTimeEntry.Notes));
    }

    private static string? NormalizeNotes(string? notes)
    {
        // Notes that are null, blank, or only the marker normalize to null, so they all match each
        // other.
        var normalized = notes is null ? null : CyveTorMarker.RemoveMarker(notes.Trim()).Trim();
        return string.IsNullOrEmpty(normalized) ? null : normalized;
    }

    private static decimal CreateRounded(double value)
    {
        // Rounding before the decimal cast makes, for example, 1.4999999 and 1.5 compare equal as
        // 1.50.
        return (decimal)Math.Round(value, 2);
    }
}
