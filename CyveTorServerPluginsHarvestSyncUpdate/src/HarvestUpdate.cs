using HarvestModels = CyveTor.Server.Plugins.Harvest.DataAccess.Models;

namespace CyveTor.Server.Plugins.Harvest.Sync.Update;

/// <summary>
/// One change of a remote time entry: no Old is an add, no New a delete, both a change.
/// </summary>
public record HarvestUpdate(HarvestModels.TimeEntry? Old, HarvestModels.TimeEntry? New);
