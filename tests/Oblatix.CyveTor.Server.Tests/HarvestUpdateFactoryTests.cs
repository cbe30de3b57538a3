/*
 * These tests check how local day entries are turned into Harvest updates by
 * UpdateFactory.CreateUpdates, which pairs local entries with remote ones and returns a list of
 * HarvestUpdate values. A pair of (remote, local) means change, (remote, null) means delete, and
 * (null, local) means add. They cover grouping by day, where the " [CyveTor]" marker is added to
 * and stripped from notes. They also cover comparing by start and end time instead of by duration.
 */
using CyveTor.Server.Plugins.Harvest.DataAccess.Models;
using CyveTor.Server.Plugins.Harvest.Sync.LocalTime;
using CyveTor.Server.Plugins.Harvest.Sync.Update;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

public class HarvestUpdateFactoryTests
{
    /// <summary>
    /// Every entry in these tests falls on this one day, so grouping by day puts them all in one
    /// group.
    /// </summary>
    private static readonly DateOnly Day = new(2027, 3, 1);

    /// <summary>
    /// Ids 7 and 100 are the same in every local and remote entry, so only task, hours, times and
    /// notes vary between entries.
    /// </summary>
    private static LocalTimeEntry Local(double hours, string? notes, long taskId = 1, TimeOnly? start = null, TimeOnly? end = null) =>
        new(7, 100, taskId, Day, TimeSpan.FromHours(hours), start, end, notes);

    /// <summary>
    /// Remote entries always start at 9:00 with no end, so a start and end comparison can only work
    /// from the local side.
    /// </summary>
    private static TimeEntry Remote(double hours, string? notes, long taskId = 1) =>
        new(7, 100, taskId, Day, hours, new TimeOnly(9, 0), null, notes);

    [Fact]
    public void GroupedByDayAddsChangesAndDeletesAndLeavesEqualEntries()
    {
        // 1.501 hours still counts as equal to the local 1.5. The marker is stripped before the
        // notes are compared, so this entry gives no update.
        var same = Remote(1.501, "Design [CyveTor]");
        var changed = Remote(1, "Review [CyveTor]");
        var gone = Remote(0.5, "Old", taskId: 2);
        var local = new[] { Local(1.5, "Design"), Local(2.25, " Review "), Local(3, null, taskId: 3), Local(0.75, "Call", taskId: 3) };

        // The expected order is changes first, then deletes, then adds.
        var updates = UpdateFactory.CreateUpdates(local, [same, changed, gone], groupedTimeEntriesByDay: true, useStartEndForTimeEntry: false);

        // The changed entry's notes are sent back trimmed to "Review" without the marker. Its
        // start and end are rebuilt from midnight, so 2.25 hours ends at 2:15.
        Assert.Equal(new[]
        {
            new HarvestUpdate(changed, changed with { Hours = 2.25, StartTime = new TimeOnly(0, 0), EndTime = new TimeOnly(2, 15), Notes = "Review" }),
            new HarvestUpdate(gone, null),
            new HarvestUpdate(null, new TimeEntry(7, 100, 3, Day, 3, null, null, " [CyveTor]")),
            new HarvestUpdate(null, new TimeEntry(7, 100, 3, Day, 0.75, null, null, "Call [CyveTor]"))
        }, updates);
    }

    [Fact]
    public void GroupedByDayPrefersTheLocalEntryWithEqualHoursAndMatchesBlankNotesToTheBareMarker()
    {
        // Both local entries have blank notes, and " [CyveTor]" is the marker alone. The remote 1
        // hour entry pairs with the equal 1 hour local one, so only the 3 hour entry is added.
        var remote = Remote(1, " [CyveTor]");

        var updates = UpdateFactory.CreateUpdates([Local(3, ""), Local(1, null)], [remote], true, false);

        Assert.Equal(new[] { new HarvestUpdate(null, new TimeEntry(7, 100, 1, Day, 3, null, null, " [CyveTor]")) }, updates);
    }

    [Fact]
    public void UngroupedLeavesEqualEntriesAndTurnsAChangedDurationIntoDeleteAndAdd()
    {
        var same = Remote(1, "Design");
        var changed = Remote(1, "Review");

        // When not grouped, no marker is added. A local "Design [CyveTor]" still equals a remote
        // "Design" of the same length.
        var updates = UpdateFactory.CreateUpdates([Local(1, "Design [CyveTor]"), Local(2, "Review")], [same, changed], false, false);

        // A changed duration is not edited in place: the old entry is deleted and a new one added.
        Assert.Equal(new[]
        {
            new HarvestUpdate(changed, null),
            new HarvestUpdate(null, new TimeEntry(7, 100, 1, Day, 2, null, null, "Review"))
        }, updates);
    }

    [Fact]
    public void UngroupedWithStartAndEndComparesTheirWholeMinutesUnlessStartIsAfterEnd()
    {
        // The first span counts as 9:00 to 10:30 in whole minutes, which is 1.5 hours and matches
        // the remote entry. The second starts after it ends, so its 2 hour duration is used
        // instead.
        var local = new[]
        {
            Local(1, "Design", start: new TimeOnly(9, 0, 40), end: new TimeOnly(10, 30, 10)),
            Local(2, "Review", start: new TimeOnly(11, 0), end: new TimeOnly(10, 0))
        };
        TimeEntry[] remote = [Remote(1.5, "Design"), Remote(2, "Review")];

        // The same entries compared by duration alone: Design is 1 hour locally and 1.5 hours
        // remotely, so it becomes a delete and an add.
        Assert.Empty(UpdateFactory.CreateUpdates(local, remote, false, true));
        Assert.Equal(new[] { new HarvestUpdate(remote[0], null), new HarvestUpdate(null, LocalTimeEntry.ToTimeEntry(local[0])) },
            UpdateFactory.CreateUpdates(local, remote, false, false));
    }
}
