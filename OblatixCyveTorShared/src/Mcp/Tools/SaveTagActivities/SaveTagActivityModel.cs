using System.ComponentModel;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

/// <summary>
/// A tag activity to save: its tags over a time (clock times of the server's time zone, or UTC
/// times ending in Z).
/// </summary>
public record SaveTagActivityModel(
    [property: Description("Start time. Local time: YYYY-MM-DDTHH:MM:SS, UTC time: YYYY-MM-DDTHH:MM:SSZ.")] DateTime StartTime,
    [property: Description("End time, after the start time. Same format as startTime.")] DateTime EndTime,
    [property: Description("Tag combination: tags separated by comma (e.g. 'tag1, tag2').")] string TagCombination,
    [property: Description("Notes of the tag activity.")] string? Notes = null,
    [property: Description("Whether the time is billable.")] bool IsBillable = false);
