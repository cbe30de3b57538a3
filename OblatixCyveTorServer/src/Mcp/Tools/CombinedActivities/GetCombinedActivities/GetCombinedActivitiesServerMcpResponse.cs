/*
 * Defines the structured result that the combined-activities MCP tool returns: a notes string plus
 * up to six tables. The main combined-activities table points by ref into the activities table,
 * and activities point to timelines and groups. Screenshots and environments are linked to the
 * other tables by ref in the same way. Every member is optional and defaults to null. The tool
 * builds this record through CreateFromMediatorResponse, which copies each member of the shared
 * mediator response into the matching position.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;
namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public record GetCombinedActivitiesServerMcpResponse(
    [Description("Result notes.")]
    string? Notes = null,

    [Description("Combined activities table. This is the main result table. Fields: startTime, endTime, activityRefs. activityRefs contains activity ref values (or is null when activity details were not requested). Includes screenshotRefs when screenshot fields are requested.")]
    McpTableModel? CombinedActivities = null,

    [Description("Activities table. Contains activities referenced by the parent table. Fields: ref, name, notes, groupRef, timelineRef.")]
    McpTableModel? Activities = null,

    [Description("Timelines table. Contains timelines referenced by activities table. Fields: ref, key, type. Includes environmentRef when environment fields are requested.")]
    McpTableModel? Timelines = null,

    [Description("Groups table. Contains groups referenced by activities table. Fields: ref, key, name, summaryType.")]
    McpTableModel? Groups = null,

    [Description("Screenshots table. Contains screenshots referenced by combined activities via screenshotRefs. Only returned when screenshot fields are requested. Fields: ref, sequence, time, width, height, fileSize, mimeType. Includes environmentRef when environment fields are requested.")]
    McpTableModel? Screenshots = null,

    [Description("Environments table. Contains environments referenced by timelines and screenshots via environmentRef. Only returned when environment fields are requested. Fields: ref, id. Cross-reference with the getEnvironments tool for full environment details.")]
    McpTableModel? Environments = null
)
{
    // Maps member to member by position, so the order Notes, CombinedActivities, Activities,
    // Timelines, Groups, Screenshots, Environments must match this record's parameters. All six
    // tables share the type McpTableModel, so a swap would still compile and return mislabeled
    // tables.
    public static GetCombinedActivitiesServerMcpResponse CreateFromMediatorResponse(GetCombinedActivitiesForMcpResponse response)
    {
        return new(
            response.Notes,
            response.CombinedActivities,
            response.Activities,
            response.Timelines,
            response.Groups,
            response.Screenshots,
            response.Environments
        );
    }
}
