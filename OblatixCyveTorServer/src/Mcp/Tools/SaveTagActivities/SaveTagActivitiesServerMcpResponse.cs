/*
 * Output record of the save tool. It holds only optional notes, copied from the mediator response,
 * and a null Notes stays null.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

namespace Oblatix.CyveTor.Server.Mcp.Tools.SaveTagActivities;

public record SaveTagActivitiesServerMcpResponse(
    [property: Description("Result notes.")] string? Notes = null
)
{
    public static SaveTagActivitiesServerMcpResponse CreateFromMediatorResponse(SaveTagActivitiesForMcpResponse response)
    {

        return new SaveTagActivitiesServerMcpResponse(response.Notes);
    }
}
